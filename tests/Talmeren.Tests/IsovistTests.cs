using System.Linq;
using Rhino.Geometry;
using Talmeren.CMP.GeneralCMPs;
using Talmeren.CMP.IsovistCMPs;
using Xunit;
using DeThresholdIsovistCMP = Talmeren.CMP.Isovist.DeThresholdIsovistCMP;

namespace Talmeren.Tests
{
    /// <summary>
    /// Environment, grid mesh, isovists, threshold isovists, grid isovists, VGA and mesh gradient,
    /// solved from their components on small plans: a 10 x 6 room with a 2 x 2 obstacle at
    /// [4,6] x [2,4], an L-shaped room, and a room with a 1-wide doorway between two obstacles.
    /// </summary>
    public class IsovistTests
    {

        private static PolylineCurve Rect(double x0, double y0, double x1, double y1) => Host.Poly(x0, y0, x1, y0, x1, y1, x0, y1);

        // Precision Scaling is a count of decimals: 3 gives the scale factor 1000.
        private static Environment Env(PolylineCurve bound, params PolylineCurve[] obstacles) =>
            (Environment)Host.Solve(new EnvironmentCMP(), null, bound, obstacles.Cast<object>().ToArray(), 3).Item(0);

        private static Environment RoomWithObstacle() => Env(Rect(0, 0, 10, 6), Rect(4, 2, 6, 4));

        // L: 6 x 6 minus the 4 x 4 square [2,6] x [2,6]; reflex corner at (2,2).
        private static PolylineCurve LShape() => Host.Poly(0, 0, 6, 0, 6, 2, 2, 2, 2, 6, 0, 6);

        // Obstacles [4,5] x [0.5,2.5] and [4,5] x [3.5,5.5] leave a doorway x = 5, y in [2.5, 3.5]
        // as seen from (1,3).
        private static Environment Doorway() => Env(Rect(0, 0, 10, 6), Rect(4, 0.5, 5, 2.5), Rect(4, 3.5, 5, 5.5));

        private static Isovist Iso(Environment env, double x, double y) =>
            (Isovist)Host.Solve(new IsovistCMP(), env, new Point3d(x, y, 0)).Item(0);

        private static Mesh Grid(Environment env, double cell, bool? removeCut = null) =>
            (Mesh)Host.Solve(new GridMeshCMP(), env, cell, removeCut).Item(0);

        [Fact]
        public void Environment_RoomWithObstacle_GivesAreaCornersAndWalls()
        {
            var e = Host.Solve(new EnvironmentCMP(), null, Rect(0, 0, 10, 6), new object[] { Rect(4, 2, 6, 4) }, 3);
            Assert.Empty(e.Errors());
            Assert.Equal(56.0, (double)e.Item(6), 9);
            // The room's four corners are concave, the obstacle's four convex.
            var concave = e.Out(1).Select(c => (bool)Host.Solve(new DeCornerCMP(), c).Item(6)).ToList();
            Assert.Equal(4, concave.Count(b => b));
            Assert.Equal(4, concave.Count(b => !b));
            Assert.Equal(8, e.Out(5).Count);
            // Eight wall quads, two triangles each.
            Assert.Equal(16, ((Mesh)e.Item(4)).Faces.Count);
        }

        // A smooth closed curve through the points, as boundary or as obstacle.
        [Fact]
        public void Environment_CurveThatIsNoPolyline_IsAnError()
        {
            var blob = NurbsCurve.CreateFromFitPoints(new[] { new Point3d(4, 2, 0), new Point3d(6, 3, 0), new Point3d(5, 4, 0) }, 0.01, true);
            var b = Host.Solve(new EnvironmentCMP(), null, blob, null, 3);
            Assert.Equal("Boundary must be a polyline", b.Errors().Single());
            var o = Host.Solve(new EnvironmentCMP(), null, Rect(0, 0, 10, 6), new object[] { Rect(1, 1, 2, 2), blob }, 3);
            Assert.Equal("Obstacles must be polylines", o.Errors().Single());
            Assert.Empty(o.Out(0));
        }

        [Fact]
        public void Environment_LRoom_MergesColinearPointAndMakesTheReflexCornerConvex()
        {
            // (3,0) lies on the bottom wall and is merged away.
            var e = Host.Solve(new EnvironmentCMP(), null, Host.Poly(0, 0, 3, 0, 6, 0, 6, 2, 2, 2, 2, 6, 0, 6), null, 3);
            Assert.Equal(20.0, (double)e.Item(6), 9);
            Assert.True(((Curve)e.Item(2)).TryGetPolyline(out var bound));
            Assert.Equal(7, bound.Count);
            var convex = e.Out(1).Cast<Corner>().Where(c => !c.IsConcave).Select(c => c.Pos).ToList();
            Assert.Equal(new[] { new Point3d(2, 2, 0) }, convex);
        }

        [Fact]
        public void GridMesh_UnitCells_CoverTheFreeSpace()
        {
            // 60 cells minus the 4 under the obstacle; the L keeps 36 - 16.
            Assert.Equal(56, Grid(RoomWithObstacle(), 1).Faces.Count);
            Assert.Equal(20, Grid(Env(LShape()), 1).Faces.Count);
        }

        [Fact]
        public void GridMesh_SmallObstacleOffTheCentres_RemovesCutCellsOnlyWhenAsked()
        {
            // [4.6,5.4] x [2.6,3.4] cuts four cells but holds none of their centres.
            var env = Env(Rect(0, 0, 10, 6), Rect(4.6, 2.6, 5.4, 3.4));
            Assert.Equal(56, Grid(env, 1).Faces.Count);
            Assert.Equal(60, Grid(env, 1, false).Faces.Count);
        }

        [Fact]
        public void Isovist_FromPointBesideObstacle_LosesTheShadowBehindIt()
        {
            var iso = Iso(RoomWithObstacle(), 1, 1);
            // Shadow (4,4) (6,6) (10,6) (10,2.8) (6,2) (6,4) has area 16.4; 60 - 4 - 16.4 = 39.6.
            var d = Host.Solve(new DeconstructIsovistCMP(), iso);
            Assert.Equal(39.6, (double)d.Item(3), 6);
            // Corners (0,0) (10,0) (0,6) (4,2), and (6,2) (4,4) each with their shadow's far end.
            Assert.Equal(8, d.Out(2).Count);
            double occl = System.Math.Sqrt(16.64) + System.Math.Sqrt(8);
            double perim = 10 + 2.8 + 2 + 2 + 6 + 6 + occl;
            Assert.Equal(perim, (double)d.Item(4), 6);
            Assert.Equal(occl / perim, (double)d.Item(5), 6);
            // The occluding point at (6,2) has the edge to (10,2.8).
            var edges = d.Out(2).Select(p => Host.Solve(new DeconstructIsoPointCMP(), p))
                .Where(p => (bool)p.Item(3) || (bool)p.Item(4)).Select(p => (Line)p.Item(5)).ToList();
            Assert.Contains(edges, l => l.From == new Point3d(6, 2, 0) && l.To.DistanceTo(new Point3d(10, 2.8, 0)) < 1e-6);
        }

        [Fact]
        public void Isovist_OriginOutsideOrInObstacle_IsAnError()
        {
            var env = RoomWithObstacle();
            Assert.Equal("Origin outside boundary", Host.Solve(new IsovistCMP(), env, new Point3d(11, 1, 0)).Errors().Single());
            Assert.Equal("Origin inside obstacle", Host.Solve(new IsovistCMP(), env, new Point3d(5, 3, 0)).Errors().Single());
        }

        [Fact]
        public void MaximalDiameter_InLRoom_TiesTheFourArmDiagonals()
        {
            // From (1,1) all six corners are seen. The chords through (6,0), (6,2), (2,6) and
            // (0,6) each run sqrt(26) to the corner and sqrt(1.04) to the opposite wall.
            var c = Host.Solve(new MaximalDiameterCMP(), Iso(Env(LShape()), 1, 1), 0.001);
            Assert.Equal(6, c.Out(1).Count);
            var max = c.Out(0).Cast<Line>().ToList();
            Assert.Equal(4, max.Count);
            Assert.All(max, l => Assert.Equal(System.Math.Sqrt(26) + System.Math.Sqrt(1.04), l.Length, 6));
        }

        [Fact]
        public void ThresholdIsovist_ThroughDoorway_HasOneThresholdWithItsPotency()
        {
            var env = Doorway();
            var t = Host.Solve(new IsoThresholds(), env, Iso(env, 1, 3));
            var line = (Line)t.Item(1);
            Assert.Equal(1.0, line.Length, 9);
            Assert.Equal(5.0, line.From.X, 9);
            var d = Host.Solve(new DeThresholdIsovistCMP(), t.Item(0));
            Assert.Equal(1, (int)d.Item(2));
            var th = Host.Solve(new DeconstructThresholdCMP(), d.Item(3));
            Assert.Equal(1, (int)th.Item(3));
            // Inner cross line 1 (at x = 5), outer 2.25 (at x = 10): potency 1 - 1/2.25.
            double potency = 5.0 / 9.0;
            Assert.Equal(potency, (double)th.Item(4), 9);
            // The room beyond the door: trapezoid x in [5,10], heights 1 and 2.25.
            double local = 8.125;
            var lb = (Curve)th.Item(6);
            Assert.Equal(local, AreaMassProperties.Compute(lb).Area, 6);
            // Isovist: 60 - 4 (obstacles) - 2 * 11.2875 (shadows) = 33.425.
            Assert.Equal(1 + potency * local / 33.425, (double)d.Item(6), 6);
            Assert.Equal(1.0, (double)d.Item(7), 9);
        }

        [Fact]
        public void ThresholdIsovist_ThreeDoors_MirrorImageGivesTheSameDistributedness()
        {
            // Room [0,6]² seen from (3,3), with 1-wide doors through 0.2-thick walls into rooms beyond:
            // right at 0°, top and bottom at x 4.4..5.4 (about ±57.7°).
            double[] plan = { 0, 0, 4.4, 0, 4.4, -0.2, 3.4, -0.2, 3.4, -2, 6.4, -2, 6.4, -0.2, 5.4, -0.2, 5.4, 0, 6, 0,
                6, 2.5, 6.2, 2.5, 6.2, 1, 8, 1, 8, 5, 6.2, 5, 6.2, 3.5, 6, 3.5, 6, 6,
                5.4, 6, 5.4, 6.2, 6.4, 6.2, 6.4, 8, 3.4, 8, 3.4, 6.2, 4.4, 6.2, 4.4, 6, 0, 6 };
            double[] mirror = Enumerable.Range(0, plan.Length / 2).Reverse().SelectMany(i => new[] { 6 - plan[2 * i], plan[2 * i + 1] }).ToArray();
            double Distributedness(double[] xy)
            {
                var env = Env(Host.Poly(xy));
                var d = Host.Solve(new DeThresholdIsovistCMP(), Host.Solve(new IsoThresholds(), env, Iso(env, 3, 3)).Item(0));
                Assert.Equal(3, d.Out(3).Count);
                return (double)d.Item(7);
            }
            Assert.Equal(Distributedness(mirror), Distributedness(plan), 9);
        }

        [Fact]
        public void Crossline_ThroughDoorway_CrossesItsThreshold()
        {
            var env = Doorway();
            var tIso = Host.Solve(new IsoThresholds(), env, Iso(env, 1, 3)).Item(0);
            var c = Host.Solve(new CrosslineCMP(), tIso);
            var cross = (Line)c.Item(0);
            // From the origin through the door's midpoint (5,3): wall to wall along y = 3.
            Assert.Equal(10.0, cross.Length, 6);
            Assert.Equal(1.0, (double)c.Item(1), 9);
            var x = Host.Solve(new EvaluateCrosslineCMP(), new Line(3, 3, 0, 8, 3, 0), tIso, true);
            Assert.Equal(1.0, (double)x.Item(0), 9);
            Assert.Equal(5.0 / 9.0, (double)x.Item(1), 9);
            var miss = Host.Solve(new EvaluateCrosslineCMP(), new Line(1, 1, 0, 3, 1, 0), tIso);
            Assert.Equal(0.0, (double)miss.Item(0), 9);
        }

        [Fact]
        public void ThresholdIsovist_SingleOccluder_HasNoThresholdAndUnitAdjustedDepth()
        {
            // From (5,1) in the L only the reflex corner (2,2) occludes; it has no partner.
            var env = Env(LShape());
            var d = Host.Solve(new DeThresholdIsovistCMP(), Host.Solve(new IsoThresholds(), env, Iso(env, 5, 1)).Item(0));
            Assert.Empty(d.Out(3));
            Assert.Single(d.Out(1));
            Assert.Equal(1.0, (double)d.Item(6), 9);
            Assert.Equal(-1.0, (double)d.Item(7), 9);
        }

        [Fact]
        public void GridIsovist_InLRoom_GivesOneIsovistPerCell()
        {
            var env = Env(LShape());
            var g = Host.Solve(new GridIsovistCMP(), env, Grid(env, 1), true);
            var de = Host.Solve(new DeGridIsovistCMP(), g.Item(0));
            var areas = de.Out(1).Cast<double>().ToList();
            Assert.Equal(20, areas.Count);
            Assert.Equal(20, de.Out(0).Count);
            // The cell at (0.5,0.5) sees the whole L. The least is seen from (5.5,1.5) and (1.5,5.5):
            // their own arm (12) and the sliver of the other arm up to y = 2 + 2/7 past (2,2).
            Assert.Equal(20.0, areas.Max(), 6);
            Assert.Equal(12 + 2.0 / 7, areas.Min(), 6);
        }

        [Fact]
        public void Vga_InLRoom_GivesMeanDepthPerCell()
        {
            var env = Env(LShape());
            var grid = Grid(env, 1);
            var md = Host.Solve(new vgaCMP(), true, grid, env).Out(0).Cast<double>().ToList();
            Assert.Equal(20, md.Count);
            int Cell(double x, double y) => Enumerable.Range(0, 20).First(i => grid.Faces.GetFaceCenter(i).DistanceTo(new Point3d(x, y, 0)) < 1e-9);
            // (0.5,0.5) sees every cell; (5.5,1.5) sees the 11 other cells of its arm and reaches
            // the 8 of the other arm in two steps.
            Assert.Equal(1.0, md[Cell(0.5, 0.5)], 9);
            Assert.Equal(27.0 / 19, md[Cell(5.5, 1.5)], 9);
            Assert.Empty(Host.Solve(new vgaCMP(), false, grid, env).Out(0));
        }

        [Fact]
        public void MeshGradient_ColoursEachFaceByItsValue()
        {
            var grid = Grid(Env(Rect(0, 0, 2, 1)), 1);
            var m = (Mesh)Host.Solve(new MeshGradientCMP(), grid, new object[] { 0.0, 10.0 }, 8).Item(0);
            // Grayscale: the lowest value black, the highest white; unwelded, 4 vertices per face.
            Assert.Equal(8, m.Vertices.Count);
            var f0 = m.Faces[0]; var f1 = m.Faces[1];
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), m.VertexColors[f0.A].ToArgb());
            Assert.Equal(System.Drawing.Color.White.ToArgb(), m.VertexColors[f1.C].ToArgb());
        }
    }
}
