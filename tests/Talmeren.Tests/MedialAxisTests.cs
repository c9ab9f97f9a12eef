using Grasshopper.Kernel;
using Rhino.Geometry;
using Talmeren.CMP.MedialAxisCMPs;
using Talmeren.CMP.SequesteringCMPs;
using Xunit;

namespace Talmeren.Tests
{
    /// <summary>
    /// Medial axis and sequestering. The segment Voronoi cells are given as curves, as
    /// Segment Voronoi hands them on: a 10 x 6 rectangle (axis (3,3)-(7,3) with the corner
    /// bisectors) and an L of arm width 4 whose reflex corner (4,4) bends the axis into two
    /// parabolas meeting the corner bisector y = x at P = (8 - √32, 8 - √32).
    /// </summary>
    public class MedialAxisTests
    {
        static readonly double P = 8 - Math.Sqrt(32);


        /// <summary>The plan through Environment, then Medial Axis from cells given with the wall (or corner) each belongs to.</summary>
        static (object env, GH_Component ma) Plan(PolylineCurve bound, params (double[] cell, double[] site)[] cells)
        {
            var envCmp = Host.Solve(new EnvironmentCMP(), null, bound, null, 0);
            var segments = envCmp.Out(5).Cast<Line>().ToList();
            int Site(double[] s) => segments.FindIndex(l => s.Length == 2 ? l.To == new Point3d(s[0], s[1], 0) :
                (l.From == new Point3d(s[0], s[1], 0) && l.To == new Point3d(s[2], s[3], 0)) ||
                (l.To == new Point3d(s[0], s[1], 0) && l.From == new Point3d(s[2], s[3], 0)));
            var ma = Host.Solve(new MedialAxisCMP(), envCmp.Item(0),
                cells.Select(c => (object)Host.Poly(c.cell)).ToArray(), cells.Select(c => (object)Site(c.site)).ToArray());
            return (envCmp.Item(0), ma);
        }

        static GH_Component Rectangle() => Plan(Host.Poly(0, 0, 10, 0, 10, 6, 0, 6),
            (new double[] { 0, 0, 10, 0, 7, 3, 3, 3 }, new double[] { 0, 0, 10, 0 }),
            (new double[] { 10, 0, 10, 6, 7, 3 }, new double[] { 10, 0, 10, 6 }),
            (new double[] { 10, 6, 0, 6, 3, 3, 7, 3 }, new double[] { 10, 6, 0, 6 }),
            (new double[] { 0, 6, 0, 0, 3, 3 }, new double[] { 0, 6, 0, 0 })).ma;

        /// <summary>
        /// The L with each parabola cut into the given number of chords. The corner's cell runs the
        /// other way round, so both parabolas number their parts towards P.
        /// </summary>
        static GH_Component LShape(int chords = 1)
        {
            // Inner points of the parabola y = ((x - 4)² + 16) / 8 from (4, 2) towards P; m, their mirror in y = x.
            var q = Enumerable.Range(1, chords - 1).Select(i => 4 - i * (4 - P) / chords).SelectMany(x => new[] { x, ((x - 4) * (x - 4) + 16) / 8 }).ToArray();
            var m = q.Select((_, i) => q[i ^ 1]).ToArray();
            double[] Back(double[] xy) => Enumerable.Range(0, xy.Length / 2).Reverse().SelectMany(i => new[] { xy[2 * i], xy[2 * i + 1] }).ToArray();
            double[] Cell(params double[][] parts) => parts.SelectMany(x => x).ToArray();
            return Plan(Host.Poly(0, 0, 10, 0, 10, 4, 4, 4, 4, 10, 0, 10),
                (Cell(new double[] { 0, 0, 10, 0, 8, 2, 4, 2 }, q, new[] { P, P }), new double[] { 0, 0, 10, 0 }),
                (new double[] { 10, 0, 10, 4, 8, 2 }, new double[] { 10, 0, 10, 4 }),
                (new double[] { 10, 4, 4, 4, 4, 2, 8, 2 }, new double[] { 10, 4, 4, 4 }),
                (Cell(new double[] { 4, 4, 2, 4 }, m, new[] { P, P }, Back(q), new double[] { 4, 2 }), new double[] { 4, 4 }),
                (new double[] { 4, 4, 4, 10, 2, 8, 2, 4 }, new double[] { 4, 4, 4, 10 }),
                (new double[] { 4, 10, 0, 10, 2, 8 }, new double[] { 4, 10, 0, 10 }),
                (Cell(new double[] { 0, 10, 0, 0, P, P }, Back(m), new double[] { 2, 4, 2, 8 }), new double[] { 0, 10, 0, 0 })).ma;
        }

        static string Kind(object part) => (string)Host.Solve(new DeMedialAxisPartCMP(), part).Item(3);

        /// <summary>The id of the part whose axis passes nearest to (x, y).</summary>
        static int Id(GH_Component ma, double x, double y)
        {
            var parts = ma.Out(1).Cast<MAPart>().ToList();
            var pt = new Point3d(x, y, 0);
            return parts.OrderBy(p => { p.Medial.ClosestPoint(pt, out double t); return p.Medial.PointAt(t).DistanceTo(pt); }).First().ID;
        }

        static HashSet<string> Pairs(GH_Component de) => new(de.Out(2).Zip(de.Out(3), (s, t) => $"{Math.Min((int)s, (int)t)}-{Math.Max((int)s, (int)t)}"));

        [Fact]
        public void SegmentVoronoi_FindsItsScript_AndEndsAtTheEngineWarning()
        {
            var env = Host.Solve(new EnvironmentCMP(), null, Host.Poly(0, 0, 10, 0, 10, 6, 0, 6), null, 0);
            var sv = Host.Solve(new SegmentVoronoiCMP(), (object)env.Out(5).ToArray());
            Assert.Empty(sv.Errors());
            Assert.Contains(sv.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("Python 3 Engine"));
        }

        [Fact]
        public void Rectangle_PartsGraphChordsCircleOffsetAndCellSite()
        {
            var ma = Rectangle();
            Assert.Empty(ma.Errors());
            Assert.Equal(new[] { "ConcavePart", "ConcavePart", "ConcavePart", "ConcavePart", "LineLinePart" }, ma.Out(1).Select(Kind).OrderBy(k => k));
            Assert.Equal(6, ma.Out(3).Count);

            var de = Host.Solve(new DeMedialAxisCMP(), ma.Item(0));
            Assert.Equal(5, de.Out(1).Count);
            var ribbon = de.Out(0).Single(p => p is LineLinePart);
            var part = Host.Solve(new DeMedialAxisPartCMP(), ribbon);
            Assert.Equal(4, ((Curve)part.Item(0)).GetLength(), 6);
            // The chords join the matching ends of the two walls.
            foreach (Line chord in new[] { part.Item(5), part.Item(6) })
                Assert.Equal(chord.From.X, chord.To.X, 9);

            // Mid-axis circle touches both long walls; the offset halfway runs between axis and walls.
            var circle = (Circle)Host.Solve(new MaxCircleCMP(), ribbon, 0.5).Item(0);
            Assert.Equal(new Point3d(5, 3, 0), circle.Center);
            Assert.Equal(3, circle.Radius, 9);
            var off = Host.Solve(new OffsetMAPartCMP(), ribbon, 0.5);
            Assert.Equal(new[] { 1.5, 4.5 }, new[] { (Curve)off.Item(0), (Curve)off.Item(1) }.Select(c => c.PointAtMid.Y).OrderBy(y => y));
            Assert.All(new[] { off.Item(0), off.Item(1) }, c => Assert.Equal(4, ((Curve)c).GetLength(), 9));

            var corner = (Circle)Host.Solve(new MaxCircleCMP(), de.Out(0).First(p => p is ConcavePart), 0.5).Item(0);
            Assert.Equal(1.5, corner.Radius, 9);
            Assert.Equal(1.5, Math.Min(corner.Center.X, 10 - corner.Center.X), 9);

            var cell = Host.Solve(new DeMACellCMP(), part.Item(1));
            Assert.Equal(3, cell.Out(3).Count);
            var site = (Line)cell.Item(2);
            Assert.Equal(10, site.Length, 9);
            Assert.Equal(site.From.Y, site.To.Y);
        }

        [Fact]
        public void LShape_ParabolasFromTheReflexCorner_CircleTouchesWallAndCorner()
        {
            var ma = LShape();
            var kinds = ma.Out(1).Select(Kind).ToList();
            Assert.Equal(new[] { 5, 2, 2 }, new[] { "ConcavePart", "LineLinePart", "ConvexLinePart" }.Select(k => kinds.Count(x => x == k)));
            Assert.Equal(11, ma.Out(3).Count);

            var cl = ma.Out(1).Cast<MAPart>().First(p => p is ConvexLinePart && p.Medial.PointAtMid.X > p.Medial.PointAtMid.Y);
            Assert.Equal(P, Math.Min(cl.Medial.PointAtStart.X, cl.Medial.PointAtEnd.X), 3);
            var mc = Host.Solve(new MaxCircleCMP(), cl, 0.5);
            var c = (Circle)mc.Item(0);
            Assert.Equal(c.Center.Y, c.Radius, 3);                                  // tangent to the wall y = 0
            Assert.Equal(c.Radius, c.Center.DistanceTo(new Point3d(4, 4, 0)), 3); // through the corner
            // The parameter is a fraction of the axis: 1 is its end, on the corner bisector.
            Assert.Equal(cl.Medial.PointAtEnd, ((Circle)Host.Solve(new MaxCircleCMP(), cl, 1.0).Item(0)).Center);
            var off = Host.Solve(new OffsetMAPartCMP(), cl, 0.5);
            Assert.True(((Curve)off.Item(1)).PointAtMid.Y < c.Center.Y);
        }

        [Fact]
        public void Condense_EachFlagItsOwnPass_ClustersAlongEdgesBothWays_AndAllThreeComeOutWhole()
        {
            var ma = LShape().Item(0);
            int Count(bool cv, bool cx, bool cl) => Host.Solve(new DeMedialAxisCMP(), Host.Solve(new CondenseMACMP(), ma, cv, cx, cl).Item(0)).Out(1).Count;
            Assert.Equal(new[] { 9, 7, 9, 8 }, new[] { Count(false, false, false), Count(true, false, false), Count(false, true, false), Count(false, false, true) });

            var de = Host.Solve(new DeMedialAxisCMP(), Host.Solve(new CondenseMACMP(), ma, true, true, true).Item(0));
            Assert.Equal(6, de.Out(0).Count(p => p != null));
            Assert.Equal(5, Pairs(de).Count);

            // With four chords a parabola, the eight convex-line parts still make one vertex.
            var chorded = LShape(4).Item(0);
            Assert.Equal(15, Host.Solve(new DeMedialAxisCMP(), chorded).Out(1).Count);
            Assert.Equal(8, Host.Solve(new DeMedialAxisCMP(), Host.Solve(new CondenseMACMP(), chorded, false, false, true).Item(0)).Out(1).Count);
        }

        [Fact]
        public void Sequester_OneEntrance_ReachRule_AndNoLimit()
        {
            var ma = Rectangle();
            int l1 = Id(ma, 1, 1.2), l2 = Id(ma, 1, 4.8), m = Id(ma, 5, 3), r1 = Id(ma, 9, 1.2);
            object[] entrance = { new Point3d(1, 1.2, 0) }, settings = { new Point3d(1, 4.8, 0), new Point3d(9, 1.2, 0) }, labels = { "a", "b" };

            // Entrance at the bottom-left part: each triangle of parts orders itself from its entrance side, 2 x 2 ways.
            var all = Host.Solve(new SequesterMACMP(), true, -1, ma.Item(0), entrance);
            Assert.Empty(all.Errors());
            Assert.Equal(4, all.Out(2).Count);
            // Each structure gets its own branch of vertices and of depths.
            var each = Host.Solve(new DeSeqStructureCMP(), all.Out(3));
            Assert.Equal(new[] { 4, 4 }, new[] { 1, 2 }.Select(j => each.Params.Output[j].VolatileData.PathCount));
            Assert.Single(Host.Solve(new SequesterMACMP(), true, 1, ma.Item(0), entrance).Out(2));

            // "a" must reach "b": a -> the ribbon -> b, which leaves only the right triangle's 2 ways.
            var rule = Host.Solve(new SequesterMACMP(), true, -1, ma.Item(0), entrance, settings, labels, new object[] { "a" }, new object[] { "b" });
            Assert.Equal(new object[] { $"{l2} -> {r1}" }, rule.Out(1));
            Assert.Equal(2, rule.Out(2).Count);
            foreach (var oriented in rule.Out(2))
            {
                var de = Host.Solve(new DeMedialAxisCMP(), oriented);
                var edges = de.Out(2).Zip(de.Out(3), (s, t) => ((int)s, (int)t)).ToList();
                Assert.Contains((l1, l2), edges);
                Assert.Contains((l2, m), edges);
                Assert.Contains((m, r1), edges);
            }
        }

        [Fact]
        public void SequesterStructure_DeconstructAndLayout()
        {
            var ma = Rectangle();
            int l1 = Id(ma, 1, 1.2), l2 = Id(ma, 1, 4.8), m = Id(ma, 5, 3);
            var seq = Host.Solve(new SequesterMACMP(), true, 1, ma.Item(0), new object[] { new Point3d(1, 1.2, 0) },
                new object[] { new Point3d(1, 4.8, 0), new Point3d(9, 1.2, 0) }, new object[] { "a", "b" }, new object[] { "a" }, new object[] { "b" }).Item(3);

            // Root -1, then the forced chain l1, l2, the ribbon, and the right pair one under the other.
            var de = Host.Solve(new DeSeqStructureCMP(), seq);
            Assert.Equal(-1, de.Item(0));
            var depth = de.Out(1).Zip(de.Out(2), (v, d) => ((int)v, (int)d)).ToDictionary(p => p.Item1, p => p.Item2);
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { -1, l1, l2, m }.Select(v => depth[v]));
            Assert.Equal(new[] { 4, 5 }, depth.Values.Where(d => d > 3).OrderBy(d => d));
            Assert.Single(de.Out(3));
            Assert.Equal(1, de.Item(4));
            Assert.Equal(5.0, de.Item(5));

            var layout = Host.Solve(new SeqLayoutCMP(), seq, new Point3d(0, 0, 0));
            Assert.Equal(6, layout.Out(1).Count);
            Assert.Equal(new Point3d(0, 0, 0), layout.Out(1)[layout.Out(0).IndexOf(-1)]);
            Assert.Equal(7, layout.Out(2).Count);
        }
    }
}
