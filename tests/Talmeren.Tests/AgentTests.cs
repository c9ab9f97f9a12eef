using Clipper2Lib;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Talmeren.CMP;
using Talmeren.CMP.Agent;
using Talmeren.CMP.AgentCMPs;
using Talmeren.CMP.AgentCMPs.PersistenceCMPs;
using Talmeren.CMP.AgentCMPs.SelectionCMPs;
using Xunit;

namespace Talmeren.Tests
{
    /// <summary>
    /// The walker-agent simulation, solved from its components on two 4 x 4 rooms, [0,4] x [0,4]
    /// and [5,9] x [0,4], joined by a door passage [4,5] x [1.5,2.5]: area 33, wall length 32.
    /// From (2,1) the first isovist holds room A (16), the passage above the ray through (4,1.5)
    /// (0.875) and the wedge of room B between the rays through (4,1.5) and (5,2.5) (4.75): area
    /// 21.625; its walls are room A's (15), the passage top (1), room B's top [8,9] (1) and right
    /// side [2.75,4] (1.25): 18.25. The plan is symmetric about (4.5,2), so (7,3) sees as much.
    /// </summary>
    public class AgentTests
    {
        private static readonly object[] Starts = { new Point3d(2, 1, 0), new Point3d(7, 3, 0) };


        private static Environment Env(PolylineCurve bound, params object[] obstacles) =>
            (Environment)Host.Solve(new EnvironmentCMP(), null, bound, obstacles.Length == 0 ? null : obstacles, 3).Item(0);

        private static Environment TwoRooms() => Env(Host.Poly(0, 0, 4, 0, 4, 1.5, 5, 1.5, 5, 0, 9, 0, 9, 4, 5, 4, 5, 2.5, 4, 2.5, 4, 4, 0, 4));

        // Two agents; after the start points come primary and secondary selection, movement,
        // termination, persistence and track vision; the seed is fixed at 7.
        private static GH_Component SystemCMP(Environment env, object[] starts, params object[] strategies)
        {
            var inputs = new object[10];
            inputs[0] = env; inputs[1] = 2; inputs[2] = starts; inputs[9] = 7;
            Array.Copy(strategies, 0, inputs, 3, strategies.Length);
            return Host.Solve(new AgentSystemCMP(), inputs);
        }

        private static AgentSystem System(params object[] strategies) => (AgentSystem)SystemCMP(TwoRooms(), Starts, strategies).Item(0);

        private static object Make(GH_Component c, params object[] inputs) => Host.Solve(c, inputs).Item(0);

        private static GH_Component Batch(AgentSystem sys, int cap) => Host.Solve(new BatchRunCMP(), true, sys, cap);

        // Every position strictly inside the free space, and every move through free space only
        // (the wall between the rooms is 1 thick, so a move through it leaves the space).
        private static void AssertInFreeSpace(Environment env, Agent a)
        {
            PointInPolygonResult In(Point3d p) => Clipper.PointInPolygon(new Point64(p.X * env.PrecisionScaling, p.Y * env.PrecisionScaling), env.PolygonPaths[0]);
            for (int i = 0; i < a.Path.Count; i++)
            {
                Assert.Equal(PointInPolygonResult.IsInside, In(a.Path[i]));
                if (i == 0) continue;
                var move = new Line(a.Path[i - 1], a.Path[i]);
                for (int k = 1; k < 100; k++)
                    Assert.NotEqual(PointInPolygonResult.IsOutside, In(move.PointAt(k / 100.0)));
            }
        }

        [Fact]
        public void DefaultRun_IterativeRun_ExploresBothRooms_AndIsReadBack()
        {
            var sys = System();
            var run = new IterativeRunCMP();
            Host.Solve(run, true, false, sys);
            Assert.Empty(run.Out(0));
            var seen = new List<double>();
            for (int i = 1; i <= 10; i++)
            {
                Host.Solve(run, false, false, sys);
                var agents = run.Out(1).Cast<Agent>().ToList();
                seen.Add(agents[0].SeenArea);
                // The default Area termination (0.95) turns vision on.
                if (i == 1)
                    foreach (var a in agents)
                    {
                        Assert.Equal(21.625, a.SeenArea, 2);
                        Assert.Equal(18.25, a.SeenWallLength, 2);
                    }
            }
            int t = (int)run.Item(0);
            Assert.InRange(t, 2, 9);
            Assert.Equal(seen.OrderBy(x => x), seen);
            var agent = (Agent)run.Out(1)[0];
            Assert.True(agent.Terminated);
            AssertInFreeSpace(sys.Environment, agent);

            var d = Host.Solve(new DeAgentCMP(), agent);
            var path = d.Out(2).Cast<Point3d>().ToList();
            Assert.Equal(t + 1, path.Count);
            Assert.Equal(new Point3d(2, 1, 0), path[0]);
            Assert.Equal(33, AreaMassProperties.Compute((Curve)d.Item(3)).Area, 2);
            Assert.Equal(33, (double)d.Item(4), 2);
            Assert.Equal(t, d.Out(5).Count);
            Assert.Equal(t, d.Out(6).Count);
            // Jump movement always reaches its target, so a target is selected every step.
            Assert.Equal(t, (int)d.Item(8) + (int)d.Item(9));
            // Both agents at once: a branch each of isovists and of threshold isovists.
            var both = Host.Solve(new DeAgentCMP(), run.Out(1));
            Assert.Equal(new[] { 2, 2 }, new[] { 6, 7 }.Select(j => both.Params.Output[j].VolatileData.PathCount));

            var r = Host.Solve(new GetRunDataCMP(), sys, agent);
            Assert.Equal(new object[] { "NN", "7", "0", (t + 1).ToString() }, new[] { 0, 6, 7, 8 }.Select(j => r.Item(j)));
            Assert.Equal(new Polyline(path).Length, double.Parse((string)r.Item(9)), 6);
            Assert.Equal(1, double.Parse((string)r.Item(11)), 3);
        }

        // Each strategy component in turn in its slot (0 primary selection, 2 movement,
        // 3 termination, 4 persistence), the others at their defaults, vision tracked.
        private static readonly Func<object>[] Strategies =
        {
            () => Make(new ThresholdSelectionCMP()),
            () => Make(new RadialSelectionCMP()),
            () => Make(new OccludingSelectionCMP()),
            () => Make(new DiamSelectionCMP()),
            () => Make(new AxialSelectionCMP()),
            () => Make(new MultiSelectionCMP(), new object[] { Make(new RadialSelectionCMP()), Make(new OccludingSelectionCMP()) }, null),
            () => Make(new JumpMovementCMP()),
            () => Make(new StepMovementCMP(), 0.5),
            () => Make(new CastMovementCMP()),
            () => Make(new AreaTerminationCMP()),
            () => Make(new IterationTerminationCMP()),
            () => Make(new PerimeterTerminationCMP()),
            () => Make(new ReachPersistenceCMP()),
            () => Make(new StepPersistenceCMP()),
            () => Make(new PoissonPersistenceCMP()),
            // A negative Fraction puts the target behind the agent, still inside its isovist.
            () => Make(new DiamSelectionCMP(), 1, 1, -0.5, 3),
        };

        [Theory]
        [InlineData(0, 0)] [InlineData(1, 0)] [InlineData(2, 0)] [InlineData(3, 0)] [InlineData(4, 0)] [InlineData(5, 0)]
        [InlineData(6, 2)] [InlineData(7, 2)] [InlineData(8, 2)]
        [InlineData(9, 3)] [InlineData(10, 3)] [InlineData(11, 3)]
        [InlineData(12, 4)] [InlineData(13, 4)] [InlineData(14, 4)] [InlineData(15, 0)]
        public void EachStrategyComponent_BatchRunsUpToTenIterations_InsideTheWalls(int strategy, int slot)
        {
            var inputs = new object[6];
            inputs[slot] = Strategies[strategy]();
            inputs[5] = true;
            var sys = System(inputs);
            var b = Batch(sys, 10);
            Assert.Empty(b.Errors());
            int t = (int)b.Item(0);
            Assert.InRange(t, 1, 10);
            foreach (var a in b.Out(1).Cast<Agent>())
            {
                AssertInFreeSpace(sys.Environment, a);
                Assert.InRange(a.Path.Count, 2, t + 1);
                Assert.True(a.Terminated || t == 10);
            }
        }

        // BatchRun stops after the iteration that ends the last agent, or at its cap.
        [Fact]
        public void Terminations_StopAtTheirFractionsAndCounts_BatchRunAtItsCap()
        {
            int Run(object term, bool vision, int cap = 10) => (int)Batch(System(null, null, null, term, null, vision), cap).Item(0);
            // After one step each agent has seen 21.625 of 33 (0.655) and 18.25 of 32 wall (0.570).
            Assert.Equal(1, Run(Make(new AreaTerminationCMP(), 0.65), false));
            Assert.Equal(2, Run(Make(new AreaTerminationCMP(), 0.66), false));
            Assert.Equal(1, Run(Make(new PerimeterTerminationCMP(), 0.56), false));
            Assert.Equal(2, Run(Make(new PerimeterTerminationCMP(), 0.58), false));
            Assert.Equal(3, Run(Make(new IterationTerminationCMP(), 3), false));
            Assert.Equal(6, Run(Make(new AreaTerminationCMP(), 2.0), false, 6));

            // A 10 x 6 room around a 2 x 2 obstacle at [4,6] x [2,4]: walls 40. From (1,1) the
            // walls seen are 10 + 2.8 + 6 + 6 of the room and 2 + 2 of the obstacle: 28.8.
            var env = Env(Host.Poly(0, 0, 10, 0, 10, 6, 0, 6), Host.Poly(4, 2, 6, 2, 6, 4, 4, 4));
            var sys = (AgentSystem)SystemCMP(env, new object[] { new Point3d(1, 1, 0) }, null, null, null, Make(new IterationTerminationCMP(), 1), null, true).Item(0);
            var agent = (Agent)Batch(sys, 5).Out(1)[0];
            Assert.Equal(40, env.TotalPerimeter, 6);
            Assert.Equal(28.8, agent.SeenWallLength, 2);
            Assert.Equal(39.6, agent.SeenArea, 2);
        }

        // Steps of 0.1 reach no target in ten steps: Step Count 2 keeps a target for 3 steps and
        // drops it on the 4th, so targets are chosen at steps 1, 3, 6 and 9; Reach keeps the first.
        [Fact]
        public void StepPersistence_KeepsATargetForCountPlusOneSteps_ReachUntilReached()
        {
            foreach (var (ps, selections) in new[] { (Make(new StepPersistenceCMP(), 2), 4), (Make(new ReachPersistenceCMP()), 1) })
            {
                var sys = System(null, null, Make(new StepMovementCMP(), 0.1), Make(new AreaTerminationCMP(), 2.0), ps);
                foreach (var a in Batch(sys, 10).Out(1).Cast<Agent>())
                    Assert.Equal(selections, a.PrimarySelectionCount + a.SecondarySelectionCount);
            }
        }

        // Outside the plan, on its boundary, and inside the wall between the rooms.
        [Fact]
        public void StartPoint_NotStrictlyInside_IsAnErrorOnAgentSystem()
        {
            foreach (var p in new[] { new Point3d(20, 20, 0), new Point3d(0, 2, 0), new Point3d(4.5, 3, 0) })
            {
                var c = SystemCMP(TwoRooms(), new object[] { new Point3d(2, 1, 0), p });
                Assert.Equal($"Agent start point '{p}' is outside the Environment", c.Errors().Single());
                Assert.Empty(c.Out(0));
            }
        }
    }
}
