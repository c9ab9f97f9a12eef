/*
 * Holds one walker's state and advances it by one step on each call to Update. The caller supplies
 * a fresh topological isovist. When vision tracking is on, the agent grows the region it has seen.
 * It then asks its persistence rule whether to keep its target, reselects through the system's
 * primary and then secondary selection when needed, and hands the target to the movement rule,
 * which moves it. Position, heading, path, chosen targets and seen totals live here, where the
 * system, selections, movements and termination rules read them.
 */
using Clipper2Lib;
using Comuna;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using NetTopologySuite.Features;
using System.Text.Json;
using System.Diagnostics;

namespace Talmeren
{
    public class Agent
    {
        // Index of the agent
        public int Index { get; } = -1;
        public Point3d Pos { get; set; } = Point3d.Unset;
        public Vector3d Direction { get; set; } = Vector3d.Unset;
        /// <summary>
        /// Both constructors call Copy, so each agent owns its persistence rule and its step
        /// counter advances per agent, not for the whole system.
        /// </summary>
        public Persistence Persistence { get; set; }
        public List<TIsovist> TIsovists { get; set; } = new List<TIsovist>();
        /// <summary>
        /// Starts with the start position and gains one point per Update, so after n updates it
        /// holds n + 1 points.
        /// </summary>
        public List<Point3d> Path { get; set; } = new List<Point3d>();
        public ITarget Target { get; set; }
        public List<Threshold> VisitedThresholds { get; set; }
        /// <summary>
        /// Gets one entry per Update even while a target is kept, so the same target repeats across
        /// persisted steps.
        /// </summary>
        public List<ITarget> SelectedTargets { get; set; } = new List<ITarget>();
        /// <summary>
        /// Seen region in Clipper's scaled integer space; it stays null until the first Update with
        /// vision tracking on.
        /// </summary>
        public Paths64 SeenPolygon { get; set; }
        public double SeenArea { get; set; }
        public double SeenWallLength { get; set; }
        public double PrecisionScaling { get; }
        public int PrimarySelectionCount { get; set; } = 0;
        public int SecondarySelectionCount { get; set; } = 0;
        /// <summary>
        /// Holds the movement's return value; true forces a new selection on the next Update.
        /// </summary>
        public bool ReachedTarget { get; set; } = false;
        public bool Terminated { get; set; } = false;
        public Agent(int index, Point3d pos, Vector3d direction, Persistence persistence, double precisionScaling)
        {
            this.Index = index;
            this.Pos = pos;
            this.Direction = direction;
            this.Persistence = persistence.Copy();
            this.Path.Add(this.Pos);
            this.PrecisionScaling = precisionScaling;
        }
        /// <summary>
        /// Copies index, position, heading, scaling and path, plus a fresh persistence copy.
        /// Target, isovists, selected targets, seen region, counters and flags start at their
        /// defaults.
        /// </summary>
        public Agent(Agent toCopy)
        {
            this.Index = toCopy.Index;
            this.Pos = toCopy.Pos;
            this.Direction = toCopy.Direction;
            this.Persistence = toCopy.Persistence.Copy();
            this.PrecisionScaling = toCopy.PrecisionScaling;
            this.Path.AddRange(toCopy.Path);
        }

        public void Update(TIsovist tIso, Movement movement, AgentSystem agentSystem)
        {
            var sw = Stopwatch.StartNew();
            TIsovists.Add(tIso);
            if (agentSystem.TrackVision)
            {
                UpdateAreaVisionClipper(tIso, agentSystem.Environment);
                agentSystem.Logs.AppendLine($"Agent method UpdateAreaVision: {sw.Elapsed.TotalSeconds} (s)");
                sw.Restart();
            }

            sw.Restart();
            // PersistTarget runs on every step, even when the target is about to be replaced, so
            // the persistence counter moves once per Update.
            bool pt = Persistence.PersistTarget(this, agentSystem); // invert to get fire if Select() should be used instead
            agentSystem.Logs.AppendLine($"Agent method PersistTarget: {sw.Elapsed.TotalSeconds} (s)");
            if (Persistence.CurrentSteps == 962)
            {
                agentSystem.Logs.AppendLine("Aaa");
            }
            sw.Restart();
            // A new target is drawn when there is none yet, when persistence declines to keep it,
            // or when the last move reached it.
            if (Target == null || !(pt) || (ReachedTarget == true))
            {
                // Falling back to the secondary selection happens only on a null result.
                // Selection.Select returns null only for the two target-weight types; the random
                // and alignment types throw on an empty list instead.
                Target = agentSystem.PrimarySelection.Select(agentSystem, this, tIso, agentSystem.MinimumDistance);
                if (Target == null)
                {
                    // A minimum distance of 0 only drops candidates within LengthTol of the agent.
                    Target = agentSystem.SecondarySelection.Select(agentSystem, this, tIso, 0);
                    if (Target == null)
                    {
                        throw new Exception("Agent could not find a target using either primary or secondary selection strategies.");
                    }
                    else
                    {
                        SecondarySelectionCount++;
                    }
                }
                else
                {
                    PrimarySelectionCount++;
                }
                agentSystem.Logs.AppendLine($"Agent method Select: {sw.Elapsed.TotalSeconds} (s)");
                // Cleared here so a reached target does not trigger a second reselection before
                // the next move reports again.
                this.ReachedTarget = false;
            }
            this.SelectedTargets.Add(this.Target);
            ReachedTarget = movement.Move(this, agentSystem, tIso, this.Target);
            this.Path.Add(Pos);
        }

        private void UpdateAreaVisionClipper(TIsovist tIso, Environment enviro)
        {
            if (this.SeenPolygon == null)
            {
                this.SeenPolygon = new Paths64(new Path64[]
                {
                    tIso.Isovist.BoundaryPath
                });
            }
            else
            {
                // union of new isovist and seen polygon
                this.SeenPolygon = Clipper.Union(this.SeenPolygon, new Paths64(new Path64[]
                {
                    tIso.Isovist.BoundaryPath
                }), FillRule.NonZero);
            }
            // Clipper.Area sums the signed areas of all paths, so holes from the union subtract.
            // Dividing by the scaling squared returns model units: a scaling of 100 and 250,000
            // scaled units gives 25.
            double area = Clipper.Area(this.SeenPolygon);
            this.SeenArea = area / (enviro.PrecisionScaling * enviro.PrecisionScaling);
            // The seen wall length is the part of the seen region's outline that lies on the
            // environment's walls, obstacles included, as TotalPerimeter counts them.
            this.SeenWallLength = 0;
            // A segment counts when its midpoint lies within twice LengthTol of any environment
            // segment, and then its whole length is added.
            foreach (Polyline pl in Util.ClipperPathsToPolylines(this.SeenPolygon, enviro.PrecisionScaling))
                foreach (Line seg in pl.GetSegments())
                    if (enviro.Segments.Any(w => w.ClosestPoint(seg.PointAt(0.5), true).DistanceTo(seg.PointAt(0.5)) <= enviro.LengthTol * 2))
                        this.SeenWallLength += seg.Length;
        }
        private void UpdateAreaVisionNTS(TIsovist tIso)
        {
        }

    }
}
