/*
 * Runs a multi-agent walk through one environment. The constructor checks the start points, sets
 * up the random source and places agents at random start points with random headings. Each Update
 * computes an isovist and a topological isovist for every live agent, lets the agent select and
 * move, and then applies the termination rule. All agents share the selection, movement and
 * termination strategies, while each agent gets its own copy of the persistence rule. BatchRun
 * repeats Update until every agent has terminated or an iteration limit is hit, and timings for
 * each stage gather in Logs.
 */
using Clipper2Lib;
using Comuna;
using QuikGraph;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Talmeren
{
    public class AgentSystem
    {
        public int Iterations { get; set; }
        public Environment Environment { get; }
        public Selection PrimarySelection { get; }
        public Selection SecondarySelection { get; }
        public Movement Movement { get; }
        public Termination Termination { get; }
        public Persistence Persistence { get; }
        public List<Agent> Agents { get; set; } = new List<Agent>();
        /// <summary>
        /// Shared by agent placement, selection and Poisson persistence, so with a fixed seed the
        /// results depend on the order of those calls.
        /// </summary>
        public Random Random { get; private set; }
        /// <summary>
        /// -1 means unseeded; any other value makes placement and random choices repeatable.
        /// </summary>
        public int Seed { get; }
        public double LengthTolerance { get; } = 0.01;
        public double SizeTolerance { get; } = 0.01;
        public double AngleTolerance { get; } = 0.1;
        /// <summary>
        /// Passed to the primary selection as the distance below which candidates are dropped.
        /// </summary>
        public double MinimumDistance { get; }
        public List<Point3d> StartPts { get; } = new List<Point3d>();
        public bool TrackVision { get; }
        /// <summary>
        /// Gathers timing lines from the system and its agents on every Update; nothing here clears
        /// it.
        /// </summary>
        public StringBuilder Logs { get; set; } = new StringBuilder();

        public bool Done { get; set; }
        public AgentSystem(Environment enviro, Selection primaryselection, Selection secondarySelection, Movement movement, Termination term,
                           Persistence persist, int agentCount, List<Point3d> startPts, double lenTol, double sizeTol, double angleTol, bool trackVision, int seed = -1)
        {

            this.Environment = enviro;
            this.PrimarySelection = primaryselection;
            this.SecondarySelection = secondarySelection;
            this.Movement = movement;
            this.Termination = term;
            this.Persistence = persist;
            this.Seed = seed;
            TrackVision = trackVision;
            MinimumDistance = LengthTolerance;

            // Seen-area and seen-wall termination need the seen polygon, so vision tracking is
            // forced on whatever trackVision says.
            if (Termination is SeenAreaTermination || Termination is SeenWallTermination)
            {
                TrackVision = true;
            }

            // With step movement the primary selection ignores targets within one step: with
            // StepSize 2, a candidate 1.5 away is dropped.
            if (Movement is StepMovement)
            {
                StepMovement sm = (StepMovement)Movement;
                MinimumDistance = sm.StepSize;
            }

            // chjeck start points are in bounds
            foreach (Point3d pt in startPts)
            {
                // Start points are scaled into Clipper's integer space before the test, and only a
                // result of 1 from IsPointInPaths is accepted; any other value throws.
                Point64 pt64 = new Point64(pt.X * Environment.PrecisionScaling, pt.Y * Environment.PrecisionScaling);
                if (Util.IsPointInPaths(pt64, enviro.PolygonPaths) != 1)
                {
                    throw new Exception($"Agent start point '{pt}' is outside the Environment");
                }
            }

            if (Seed == -1)
            {
                this.Random = new Random();
            }
            else
            {
                this.Random = new Random(Seed);
            }
            this.LengthTolerance = lenTol;
            this.SizeTolerance = sizeTol;
            this.AngleTolerance = angleTol;
            this.StartPts = startPts;
            // create initial agents
            for (int i = 0; i < agentCount; i++)
            {
                // assign starting configurations
                int randomIndex = Random.Next(0, startPts.Count);
                Point3d pos = startPts[randomIndex];
                double angle = Random.NextDouble() * Math.PI * 2;
                // Unit heading in the XY plane at an angle in [0, 2π).
                Vector3d dir = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0.0);
                // Using the current count as the index numbers the agents 0 to agentCount - 1.
                this.Agents.Add(new Agent(this.Agents.Count, pos, dir, persist,enviro.PrecisionScaling));
            }
        }
        /// <summary>
        /// Agents and persistence are copied, but environment and strategy objects are shared by
        /// reference, and Iterations, Done and Logs start fresh. The random source is rebuilt from
        /// Seed, so a seeded copy replays the sequence from its start rather than continuing the
        /// original's.
        /// </summary>
        public AgentSystem(AgentSystem toCopy)
        {
            foreach (Agent toBeCopied in toCopy.Agents)
            {
                this.Agents.Add(new Agent(toBeCopied));
            }
            this.Environment = toCopy.Environment;
            this.PrimarySelection = toCopy.PrimarySelection;
            this.SecondarySelection = toCopy.SecondarySelection;
            this.Movement = toCopy.Movement;
            this.Termination = toCopy.Termination;
            this.Persistence = toCopy.Persistence.Copy();
            this.Seed = toCopy.Seed;
            if (toCopy.Seed == -1)
            {
                this.Random = new Random();
            }
            else
            {
                this.Random = new Random(toCopy.Seed);
            }
            this.LengthTolerance = toCopy.LengthTolerance;
            this.SizeTolerance = toCopy.SizeTolerance;
            this.AngleTolerance = toCopy.AngleTolerance;
            this.MinimumDistance = toCopy.MinimumDistance;
            foreach (Point3d pt in toCopy.StartPts)
            {
                StartPts.Add(pt);
            }
            this.TrackVision = toCopy.TrackVision;
        }

        public void Update()
        {
            // check if all agents have terminated
            int termCount = 0;
            foreach (Agent agent in Agents)
            {
                if (agent.Terminated == true)
                {
                    termCount += 1;
                }
            }
            // An empty agent list counts as all terminated, so Done is set on the first call. A
            // call that finds everyone terminated returns before Iterations is incremented.
            if (termCount == this.Agents.Count)
            {
                Done = true;
                return;
            }
            var sw = Stopwatch.StartNew();
            foreach (Agent agent in Agents)
            {
                if (agent.Terminated == false)
                {
                    sw.Restart();
                    // 1) Compute a new isovist
                    Isovist iso = Environment.IsovistFromRayCastOptimized(agent.Pos, 100000.0, out var boundarPts, out var boundaryCorners);
                    sw.Stop();

                    Logs.AppendLine($"IsovistFromRayCastOptimized: {sw.Elapsed.TotalSeconds} (s)");
                    // 2) Compute topological isovist information
                    sw.Restart();
                    TIsovist tIso = new TIsovist(iso, Environment);
                    sw.Stop();
                    Logs.AppendLine($"TIsovist: {sw.Elapsed.TotalSeconds} (s)");

                    // 3) Update agent
                    agent.Update(tIso, Movement, this);

                    // Termination is checked right after the agent moves, so a terminated agent
                    // keeps that last position and is skipped from the next Update on.
                    if (Termination.IsTerminated(this, agent))
                    {
                        agent.Terminated = true;
                    }
                }
            }
            // One increment per Update, however many agents moved.
            Iterations += 1;
        }

        /// <summary>
        /// Returns true when Done is reached and false when the limit stops the run. The limit is
        /// checked after each Update, but Done is only set at the start of the next one. So agents
        /// that all terminate on the last allowed iteration still give false, while a system that
        /// is already Done returns true without updating.
        /// </summary>
        public bool BatchRun(int maxIterations)
        {
            while (!Done)
            {
                Update();
                if (Iterations >= maxIterations)
                {
                    return false;
                }
            }
            return true;
        }

        public Dictionary<string, string> GetBatchResults()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds a label from each strategy's ToString and the seed.
        /// </summary>
        public override string ToString()
        {
            return (
                    $"Agent System" +
                    $"_PSel[{this.PrimarySelection}]" +
                    $"_SSel[{this.SecondarySelection}]" +
                    $"_M[{this.Movement}]" +
                    $"_T[{this.Termination}]" +
                    $"_P[{this.Persistence}]" +
                    $"_Seed[{this.Seed}]"
                );
        }
    }
}
