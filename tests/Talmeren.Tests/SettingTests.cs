using Rhino.Geometry;
using Talmeren.CMP.GeneralCMPs;
using Talmeren.CMP.SettingCMPs;
using Xunit;

namespace Talmeren.Tests
{
    public class SettingTests
    {

        private static PolylineCurve Rect(double x0, double y0, double x1, double y1) => Host.Poly(x0, y0, x1, y0, x1, y1, x0, y1);

        private static LineCurve Ln(double x0, double y0, double x1, double y1) => new LineCurve(new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)));

        // Plan 10 x 8: corridor y 0..2 (the root), a wall band y 2..3 with doors at x 1..2 (room A)
        // and x 5..6 (room B), rooms y 3..8: A x 0..3, a full wall x 3..4, B x 4..8, C x 8..10 open
        // to B (no wall between B and C). Lines: corridor->A, corridor->B, B->C.
        private static readonly PolylineCurve FreeSpace = Host.Poly(0, 0, 10, 0, 10, 2, 6, 2, 6, 3, 10, 3, 10, 8, 4, 8, 4, 3, 5, 3, 5, 2,
                                                              2, 2, 2, 3, 3, 3, 3, 8, 0, 8, 0, 3, 1, 3, 1, 2, 0, 2);

        private static Setting Root() => (Setting)Host.Solve(new RootSettingCMP(), Rect(0, 0, 10, 2)).Item(0);
        private static Setting Room(PolylineCurve b, string n) => (Setting)Host.Solve(new SettingCMP(), b, n).Item(0);
        private static object[] Rooms() => new object[] { Room(Rect(0, 3, 3, 8), "A"), Room(Rect(4, 3, 8, 8), "B"), Room(Rect(8, 3, 10, 8), "C") };
        private static object[] Lines() => new object[] { Ln(1.5, 1, 1.5, 5), Ln(5.5, 1, 5.5, 5), Ln(7, 5, 9, 5) };

        private static Arrangement Arrange(object[] lines)
        {
            var c = Host.Solve(new SettingArrangementCMP(), "plan", Root(), Rooms(), lines);
            Assert.Empty(c.Errors());
            return (Arrangement)c.Item(1);
        }

        [Fact]
        public void ArrangementHasTheSettingsEdgesLevelsAndParentsTheLinesImply()
        {
            var arr = Arrange(Lines());
            var de = Host.Solve(new DeArrangementCMP(), arr);
            var settings = de.Out(0).Cast<Setting>().ToList();
            Assert.Equal(new[] { "root", "A", "B", "C" }, settings.Select(s => s.Name));
            var edges = de.Out(1).Zip(de.Out(2), (s, t) => $"{s}>{t}");
            Assert.Equal(new[] { "0>1", "0>2", "2>3" }, edges);

            var rows = settings.Select(s => Host.Solve(new DeSettingCMP(), s))
                .Select(d => $"{d.Item(1)} L{d.Item(5)} P{d.Item(6)} sink:{d.Item(4)} seq:{d.Item(8)} in:{d.Item(9)} out:{d.Item(10)}");
            Assert.Equal(new[]
            {
                "root L1 P-1 sink:False seq:3 in:0 out:2",
                "A L2 P0 sink:True seq:0 in:1 out:0",
                "B L2 P0 sink:False seq:1 in:1 out:1",
                "C L3 P2 sink:True seq:0 in:1 out:0",
            }, rows);
        }

        [Fact]
        public void ArrangementsFromOneRootSettingEachKeepTheirOwnRoot()
        {
            var root = Root();
            var first = Host.Solve(new SettingArrangementCMP(), "plan", root, Rooms(), Lines()).Item(1);
            Host.Solve(new SettingArrangementCMP(), "plan", root, Rooms(), Lines().Append(Ln(1, 1, 9, 6)).ToArray());
            var firstRoot = Host.Solve(new DeArrangementCMP(), first).Out(0)[0];
            Assert.Equal(2, Host.Solve(new DeSettingCMP(), firstRoot).Item(10));
        }

        [Fact]
        public void MeasuresCountSettingsPerDepthAndSplits()
        {
            var m = Host.Solve(new ArrangementMeasuresCMP(), Arrange(Lines()));
            Assert.Equal(new object[] { "4", "Depth 1: 1 | Depth 2: 2 | Depth 3: 1 | ", "3", "2", "1", "1", "2", "0.75" },
                Enumerable.Range(0, 8).Select(j => m.Item(j)));
        }

        [Fact]
        public void LayoutPutsTheRootAtTheOriginAndEachLevelBelowTheLast()
        {
            var c = Host.Solve(new ArrangementLayoutCMP(), Arrange(Lines()), new Point3d(10, 20, 0), 2.0, 3.0, 0.5);
            Assert.Empty(c.Errors());
            var at = c.Out(0).Cast<Setting>().Zip(c.Out(1).Cast<Point3d>(), (s, p) => (s.Name, p)).ToDictionary(x => x.Name, x => x.p);
            Assert.Equal(new Point3d(10, 20, 0), at["root"]);
            Assert.Equal(at["A"].Y, at["B"].Y);
            Assert.True(at["B"].Y < 20 && at["C"].Y < at["B"].Y);
            Assert.NotEqual(at["A"].X, at["B"].X);
            Assert.Equal(3, c.Out(2).Count);
        }

        [Fact]
        public void FindOrientationsListsTheAcyclicOrientationsTheRootReachesUpToTheCount()
        {
            // A fourth line corridor->C closes the undirected loop root-B-C: of its 8 orientations
            // 6 are acyclic and in 2 the root reaches every setting; edge root-A must leave the root.
            var arr = Arrange(Lines().Append(Ln(1, 1, 9, 6)).ToArray());
            var all = Host.Solve(new FindOrientationsCMP(), arr, null).Out(0).Cast<Arrangement>();
            Assert.Equal(new[] { "0>1 0>2 0>3 2>3", "0>1 0>2 0>3 3>2" },
                all.Select(a => string.Join(" ", a.Edges.Select(e => $"{e.Source.Index}>{e.Target.Index}").OrderBy(x => x))));
            Assert.Single(Host.Solve(new FindOrientationsCMP(), arr, 1).Out(0));

            // Each orientation has its own levels and measures: with C->B, B is the deeper sink.
            var measures = Host.Solve(new ArrangementMeasuresCMP(), all.Cast<object>().ToList());
            Assert.Empty(measures.Errors());
            Assert.Equal(new object[] { "3", "3" }, measures.Out(2));
            var b = Host.Solve(new DeSettingCMP(), all.Last().Vertices.Single(v => v.Name == "B"));
            var c = Host.Solve(new DeSettingCMP(), all.Last().Vertices.Single(v => v.Name == "C"));
            Assert.Equal(new object[] { 3, true, 2, false }, new[] { b.Item(5), b.Item(4), c.Item(5), c.Item(4) });
        }

        [Fact]
        public void SequesterDistanceCountsStepsWithAndAgainstTheLines()
        {
            var arr = Arrange(Lines());
            var s = Host.Solve(new DeArrangementCMP(), arr).Out(0);
            // A to C: A<-root (against), root->B->C (with).
            var d = Host.Solve(new SequesterDistanceCMP(), arr, s[1], s[3]);
            Assert.Equal(new object[] { 2, 1, 3 }, new[] { d.Item(0), d.Item(1), d.Item(2) });
            d = Host.Solve(new SequesterDistanceCMP(), arr, s[2], s[2]);
            Assert.Equal(new object[] { 0, 0, 0 }, new[] { d.Item(0), d.Item(1), d.Item(2) });
        }

        [Theory]
        [InlineData(new[] { 2, 5, 5, 5, 5, 6, 2, 6, 7, 5, 9, 5 }, "could NOT form a single Polygon")] // A<->B, a wall apart
        [InlineData(new[] { 7, 5, 11, 5 }, "is not inside any setting")]
        [InlineData(new[] { 7, 6, 9, 6, 7, 5, 9, 5 }, "More than one line drawn between setting '2' and setting '3'")]
        [InlineData(new int[0], "disconnected settings")]
        [InlineData(new[] { 9, 5, 7, 5 }, "Name: 'C'' has no IN edges")] // C->B: nothing enters C
        public void ArrangementRejectsLinesThatDoNotMakeARootedAcyclicGraph(int[] xy, string error)
        {
            var lines = new List<object> { Ln(1.5, 1, 1.5, 5), Ln(5.5, 1, 5.5, 5) };
            for (int i = 0; i < xy.Length; i += 4) lines.Add(Ln(xy[i], xy[i + 1], xy[i + 2], xy[i + 3]));
            var c = Host.Solve(new SettingArrangementCMP(), "plan", Root(), Rooms(), lines.ToArray());
            Assert.Contains(error, Assert.Single(c.Errors()));
            Assert.Empty(c.Out(1));
        }

        [Fact]
        public void LinesBothWaysBetweenAdjacentRoomsMergeThemAndLevelsFollowTheLongestPath()
        {
            var merged = Arrange(Lines().Append(Ln(9, 6, 7, 6)).ToArray());
            Assert.Equal(new[] { "root0 L1", "A1 L2", "B_C2 L2" }, merged.Vertices.Select(v => $"{v.Name}{v.Index} L{v.Level}"));
            Assert.Equal(new[] { "0>1", "0>2" }, merged.Edges.Select(e => $"{e.Source.Index}>{e.Target.Index}"));
            Assert.Equal(20 + 10, merged.Vertices.Last().NTSPolygon.Area, 9);

            // C->A as well: A's longest path is root, B, C, A.
            var deep = Arrange(Lines().Append(Ln(9, 5, 1.5, 7)).ToArray());
            var a = deep.Vertices.Single(v => v.Name == "A");
            Assert.Equal((4, 3), (a.Level, a.ParentIndex));

            // A root reaching up to y = 3, touching A, and A->root as well: the merged setting is the root.
            var tall = Host.Solve(new RootSettingCMP(), Rect(0, 0, 10, 3)).Item(0);
            var rooted = (Arrangement)Host.Solve(new SettingArrangementCMP(), "plan", tall, Rooms(), Lines().Append(Ln(1, 5, 1, 1)).ToArray()).Item(1);
            Assert.Equal(new[] { "root_A2 L1", "B0 L2", "C1 L3" }, rooted.Vertices.Select(v => $"{v.Name}{v.Index} L{v.Level}"));
        }

        private static (Perception, Dictionary<string, Setting>) Perceive()
        {
            var env = Host.Solve(new EnvironmentCMP(), null, FreeSpace, null, 3).Item(0);
            var grid = (Mesh)Host.Solve(new GridMeshCMP(), env, 1.0).Item(0);
            Assert.Equal(80 - 13, grid.Faces.Count); // the walls take 13 of the 10 x 8 cells
            var c = Host.Solve(new PerceptionCMP(), true, Arrange(Lines()), env, grid);
            Assert.Empty(c.Errors());
            return ((Perception)c.Item(1), c.Out(2).Cast<Setting>().ToDictionary(s => s.Name));
        }

        private static double[] Num(Grasshopper.Kernel.GH_Component c, int n) => Enumerable.Range(0, n).Select(j => Math.Round(Convert.ToDouble(c.Item(j)), 9)).ToArray();
        private static double[] R(params double[] x) => x.Select(d => Math.Round(d, 9)).ToArray();

        [Fact]
        public void PerceptionGivesTheRoomsTheirCellsAndVisionOnlyThroughOpenings()
        {
            var (p, s) = Perceive();
            // The root corridor gets no cells; A 3x5, B 4x5, C 2x5 cells of area 1.
            Assert.Equal(new[] { "A15", "B20", "C10" }, s.Values.Select(x => x.Name + x.Cells.Count).OrderBy(x => x));
            // B and C share one open room: B sees all 10 cells of C, C all 20 of B. Relative exposure
            // divides by the source's mesh vertex count (B 5x6), relative outlook by the target's (C 3x6).
            var v = Host.Solve(new SettingVisionCMP(), p, s["B"], s["C"], false);
            Assert.Equal(R(20, 10, 20 / 30.0, 10 / 18.0), Num(v, 4));
            // A full wall stands between A and B.
            v = Host.Solve(new SettingVisionCMP(), p, s["A"], s["B"], false);
            Assert.Equal(new[] { 0.0, 0, 0, 0 }, Num(v, 4));
            // As clusters, C is inside B's cluster, so the pair has no relation.
            v = Host.Solve(new SettingVisionCMP(), p, s["B"], s["C"], true);
            Assert.Equal(new[] { -1.0, -1, -1, -1 }, Num(v, 4));
        }

        [Fact]
        public void SystemAndInnerMeasuresSumTheVisionOfTheOtherSettings()
        {
            var (p, s) = Perceive();
            var m = Host.Solve(new SystemMeasuresCMP(), p, s["B"], false);
            Assert.Equal(R(20 / 30.0, 10 / 18.0), Num(m, 2));
            // B's cluster holds C, and no other setting is sequestered by a room: nothing outside.
            m = Host.Solve(new SystemMeasuresCMP(), p, s["B"], true);
            Assert.Equal(new[] { -1.0, -1 }, Num(m, 2));

            Assert.Equal(20 / 30.0 + 10 / 18.0, (double)Host.Solve(new InnerMeasuresCMP(), p, s["B"]).Item(0), 9);
            Assert.Equal(-1.0, Host.Solve(new InnerMeasuresCMP(), p, s["A"]).Item(0));
            // B and C share a room, so access joins them: C is one step from B.
            Assert.Equal(1.0, p.GetInnerDistance(s["B"], DistanceType.DiscreteSteps));
        }
    }
}
