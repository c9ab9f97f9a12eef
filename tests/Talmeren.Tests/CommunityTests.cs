using Grasshopper.Kernel;
using Rhino.Geometry;
using Talmeren.CMP.GeneralCMPs;
using Talmeren.CMP.IsovistCMPs;
using Xunit;

namespace Talmeren.Tests
{
    /// <summary>
    /// Grid Threshold Isovist, Deconstruct Environment Threshold, E-Threshold Map and Community,
    /// solved from their components on three 6 x 6 rooms in a row (x 0-6, 7-13, 14-20), joined by
    /// 1-wide door openings through 1-thick walls at y 2.5-3.5, drawn as one boundary polyline
    /// and gridded into 1 x 1 cells (108 of them; the cells cut by the door jambs are removed).
    /// </summary>
    public class CommunityTests
    {

        private static readonly PolylineCurve ThreeRooms = Host.Poly(0, 0, 6, 0, 6, 2.5, 7, 2.5, 7, 0, 13, 0, 13, 2.5, 14, 2.5, 14, 0,
            20, 0, 20, 6, 14, 6, 14, 3.5, 13, 3.5, 13, 6, 7, 6, 7, 3.5, 6, 3.5, 6, 6, 0, 6);
        private static readonly PolylineCurve TwoRooms = Host.Poly(0, 0, 6, 0, 6, 2.5, 7, 2.5, 7, 0, 13, 0, 13, 6, 7, 6, 7, 3.5, 6, 3.5, 6, 6, 0, 6);

        // Environment (precision 3 decimals = scaling 1000), grid mesh, grid isovist, grid threshold isovist.
        private static (Mesh grid, GH_Component gti) Chain(PolylineCurve bound, double? sizeTolerance = null)
        {
            var env = Host.Solve(new EnvironmentCMP(), null, bound, null, 3).Item(0);
            var grid = (Mesh)Host.Solve(new GridMeshCMP(), env, 1.0).Item(0);
            var gi = Host.Solve(new GridIsovistCMP(), env, grid, null).Item(0);
            return (grid, Host.Solve(new GridTIsovistCMP(), env, gi, sizeTolerance));
        }

        private static bool Is(EThreshold t, double x0, double y0, double x1, double y1)
        {
            var a = new Point3d(x0, y0, 0); var b = new Point3d(x1, y1, 0);
            return (t.Line.From == a && t.Line.To == b) || (t.Line.From == b && t.Line.To == a);
        }

        [Fact]
        public void GridThresholdIsovist_ThreeRooms_SeesTheDoorDiagonalsAndNotTheDoorFaces()
        {
            var (grid, gti) = Chain(ThreeRooms);
            Assert.Empty(gti.Errors());
            Assert.Equal(108, gti.Out(1).Count);
            var valid = gti.Out(2).Cast<EThreshold>().ToList();
            var invalid = gti.Out(3).Cast<EThreshold>().ToList();
            // 8 door corners give 28 pairs: less the 4 jambs and the 6 pairs lying along a jamb line.
            Assert.Equal(18, valid.Count + invalid.Count);
            // Each door is seen through its diagonals (left and right occluding corners), the
            // door faces by no cell; the long diagonals reach through both doors.
            Assert.Equal(6, valid.Count);
            foreach (var x in new[] { 6, 7, 13, 14 }) Assert.Contains(invalid, t => Is(t, x, 2.5, x, 3.5));
            Assert.Contains(valid, t => Is(t, 6, 3.5, 14, 2.5));
            Assert.Contains(valid, t => Is(t, 6, 2.5, 14, 3.5));
            Assert.All(invalid, t => Assert.Equal(0, t.ValidationCount));
            // The plan is mirror-symmetric about x = 10: the door-1 diagonal from (6,3.5) matches
            // the door-2 diagonal from (14,3.5).
            var d1 = valid.Single(t => Is(t, 6, 3.5, 7, 2.5));
            var d2 = valid.Single(t => Is(t, 14, 3.5, 13, 2.5));
            Assert.True(d1.ValidationCount > 0);
            Assert.Equal(d1.ValidationCount, d2.ValidationCount);
            Assert.Equal(d1.ValidationCount, d1.ValidFaceIndices.Count);

            // A size tolerance wider than the doors leaves no threshold in any isovist.
            var wide = Chain(ThreeRooms, 2).gti;
            Assert.Empty(wide.Out(2));
            Assert.Equal(18, wide.Out(3).Count);
        }

        [Fact]
        public void DeconstructEnvironmentThreshold_DoorDiagonal_GivesOneDepthPerSeeingIsovist()
        {
            var t = Chain(ThreeRooms).gti.Out(2).Cast<EThreshold>().Single(e => Is(e, 6, 3.5, 7, 2.5));
            var d = Host.Solve(new DeEnviroThresholdCMP(), t);
            Assert.Empty(d.Errors());
            Assert.Equal(t.Line, (Line)d.Item(0));
            int n = (int)d.Item(1);
            Assert.Equal(n, d.Out(3).Count);
            Assert.InRange((double)d.Item(2), 0.0, 1.0);
            // Every cell that sees the door sees it directly: depth 1, one entry per isovist.
            Assert.Equal(Enumerable.Repeat(1, n), d.Out(4).Cast<int>());
            // The validation area is one grid cell per seeing isovist.
            Assert.Equal(n, ((Mesh)d.Item(5)).Faces.Count);
            Assert.Equal(n, d.Out(6).Count);
        }

        [Fact]
        public void DeconstructEnvironmentThreshold_DoorFaceSeenByNone_HasZeroPotencyAndNoArea()
        {
            var t = Chain(ThreeRooms).gti.Out(3).Cast<EThreshold>().Single(e => Is(e, 6, 2.5, 6, 3.5));
            var d = Host.Solve(new DeEnviroThresholdCMP(), t);
            Assert.Equal(0, (int)d.Item(1));
            // No matching threshold: the mean potency stays 0, not 0/0.
            Assert.Equal(0.0, (double)d.Item(2));
            Assert.Empty(d.Out(3));
            Assert.Empty(d.Out(4));
            Assert.Equal(0, ((Mesh)d.Item(5)).Faces.Count);
        }

        [Fact]
        public void EThresholdMap_ThreeRooms_JoinsTheDoorDiagonalsSeenFromTheMiddleRoom()
        {
            var (grid, gti) = Chain(ThreeRooms);
            var m = Host.Solve(new EThresholdMapCMP(), gti.Item(0));
            Assert.Empty(m.Errors());
            var eth = m.Out(1).Cast<EThreshold>().ToList();
            var lines = m.Out(2).Cast<Line>().ToList();
            var w = m.Out(3).Cast<int>().ToList();
            var s = m.Out(4).Cast<int>().ToList();
            var tg = m.Out(5).Cast<int>().ToList();
            Assert.Equal(2, lines.Count);
            Assert.Equal(new[] { 2, 2, 2 }, new[] { w.Count, s.Count, tg.Count });
            for (int i = 0; i < lines.Count; i++)
            {
                var a = eth[s[i]]; var b = eth[tg[i]];
                Assert.True(s[i] < tg[i]);
                // Line i joins the midpoints of source i and target i: one door's diagonal each.
                Assert.Equal(new Line(a.Line.PointAt(0.5), b.Line.PointAt(0.5)), lines[i]);
                Assert.Equal(new Point3d(6.5, 3, 0), lines[i].From);
                Assert.Equal(new Point3d(13.5, 3, 0), lines[i].To);
                // Weight i counts the cells that see both, and only the middle room sees both doors.
                var shared = a.ValidFaceIndices.Intersect(b.ValidFaceIndices).ToList();
                Assert.Equal(shared.Count, w[i]);
                Assert.All(shared, f => Assert.InRange(grid.Faces.GetFaceCenter(f).X, 7, 13));
            }
            // The two edges are mirror images (about y = 3): the same weight.
            Assert.Equal(w[0], w[1]);
        }

        [Fact]
        public void Community_ThreeRooms_PairsTheThresholdsSeenFromOneHalfOfTheMiddleRoom()
        {
            var m = Host.Solve(new EThresholdMapCMP(), Chain(ThreeRooms).gti.Item(0));
            var s = m.Out(4).Cast<int>().ToList();
            var tg = m.Out(5).Cast<int>().ToList();
            var c = Host.Solve(new CommunityCMP(), m.Item(0), null, null);
            Assert.Empty(c.Errors());
            // Two separate edges of equal weight, each its own community: Q = 2 (1/2 - (1/2)^2).
            Assert.Equal(0.5, (double)c.Item(0), 9);
            var tree = c.Params.Output[1].VolatileData;
            var branches = tree.Paths.Select(p => tree[p].Cast<int>().OrderBy(v => v).ToList()).ToList();
            // Six thresholds: the two joined pairs and the two long diagonals on their own.
            Assert.Equal(4, branches.Count);
            Assert.Equal(6, branches.Sum(b => b.Count));
            for (int i = 0; i < s.Count; i++) Assert.Contains(branches, b => b.SequenceEqual(new[] { s[i], tg[i] }));
            // The community network: one vertex per community, each pair's weight as a self-loop.
            Assert.Equal(new[] { 0, 1, 2, 3 }, c.Out(2).Cast<int>());
            var loops = c.Out(3).Cast<int>().Zip(c.Out(4).Cast<int>(), (a, b) => (a, b)).ToList();
            Assert.Equal(2, loops.Count);
            Assert.All(loops, e => Assert.Equal(e.a, e.b));
        }

        [Fact]
        public void Community_TwoRoomsWithNoSharedCell_GivesNoEdgesZeroModularityAndSingletons()
        {
            // Each door diagonal is seen from one half of each room, and the halves do not meet.
            var gti = Chain(TwoRooms).gti;
            Assert.Equal(2, gti.Out(2).Count);
            Assert.Equal(2, gti.Out(3).Count);
            var m = Host.Solve(new EThresholdMapCMP(), gti.Item(0));
            Assert.Empty(m.Out(2));
            Assert.Empty(m.Out(4));
            var c = Host.Solve(new CommunityCMP(), m.Item(0), null, null);
            Assert.Empty(c.Errors());
            Assert.Equal(0.0, (double)c.Item(0));
            Assert.Equal(2, c.Params.Output[1].VolatileData.PathCount);
            Assert.Equal(new[] { 0, 1 }, c.Out(1).Cast<int>());
            Assert.Empty(c.Out(3));
        }
    }
}
