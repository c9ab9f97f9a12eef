// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// the algorithm behind Curve.CreateBooleanRegions.
// Written from the plug-in's caller, Environment.GetBooleanRegions, which compares region vertices
// with obstacle vertices exactly (same order, or rotated, via Util.AreCyclicallyEquivalent).
//
// Conventions (Rhino's own are not documented; chosen so the caller's comparisons work):
// * Every bounded face of the planar arrangement of all curves is a region (combineRegions is not
//   modelled; a non-empty points list keeps only the regions that contain or touch a point).
// * Before noding, an end point of an open curve that lies within tolerance of another curve is
//   moved onto it: onto a vertex within tolerance if there is one, else onto the crossing of the
//   extended end segment with that curve (within 2 × tolerance), else onto the closest point; that
//   point is also inserted as a vertex of the touched curve, so the noding is exact.
// * Each region is an array of closed PolylineCurves: the outer boundary first (counter-clockwise
//   about the plane's Z axis), then its holes (clockwise). Ring vertices are the original input
//   vertices, bitwise (any noded coordinate within a tiny epsilon of an input vertex is replaced by
//   it), plus intersection points; the last point repeats the first.
// * A ring whose vertex cycle equals a closed input curve's starts at that curve's first vertex.
//   Any other ring starts at its vertex that comes first in input order (curve index, then vertex
//   index); intersection-only rings start at their lowest (x, y) point.
// * Regions are ordered by the input order of their outer ring's start vertex, then by area.

namespace Rhino.Geometry
{
    using NetTopologySuite.Algorithm;
    using NetTopologySuite.Operation.OverlayNG;
    using NetTopologySuite.Operation.Polygonize;
    using NtsCoordinate = NetTopologySuite.Geometries.Coordinate;
    using NtsFactory = NetTopologySuite.Geometries.GeometryFactory;
    using NtsGeometry = NetTopologySuite.Geometries.Geometry;
    using NtsLineString = NetTopologySuite.Geometries.LineString;
    using NtsPolygon = NetTopologySuite.Geometries.Polygon;

    internal static class CurveRegions
    {
        /// <summary>An input vertex: its 3D point and its position in input order.</summary>
        private struct Source
        {
            internal Point3d Point;
            internal long Key;
        }

        internal static CurveBooleanRegions Create(IEnumerable<Curve> curves, Plane plane, IEnumerable<Point3d> points, bool combineRegions, double tolerance)
        {
            double tol = tolerance > 0.0 ? tolerance : RhinoMath.ZeroTolerance;
            var regions = new List<Curve[]>();
            if (curves == null) return new CurveBooleanRegions(regions);

            // 1. Curves as 2D vertex lists in the plane frame, remembering each vertex's 3D original.
            var lines2d = new List<List<(double u, double v)>>();
            var lines3d = new List<List<Point3d>>();
            var closedFlags = new List<bool>();
            foreach (var c in curves)
            {
                if (c == null || !CurveGeometry.TryGetVertices(c, out var pts, out _)) continue;
                var p3 = new List<Point3d>();
                foreach (var p in pts)
                    if (p3.Count == 0 || p3[p3.Count - 1] != p) p3.Add(p); // drop exact repeats
                if (p3.Count < 2) continue;
                bool closed = c.IsClosed && p3.Count >= 4;
                if (closed) p3[p3.Count - 1] = p3[0];
                var p2 = p3.Select(p => { CurveGeometry.ToPlane(plane, p, out double u, out double v); return (u, v); }).ToList();
                lines2d.Add(p2);
                lines3d.Add(p3);
                closedFlags.Add(closed);
            }
            if (lines2d.Count == 0) return new CurveBooleanRegions(regions);

            // 2. Snap open curves' end points onto other curves within tolerance.
            for (int ci = 0; ci < lines2d.Count; ci++)
            {
                if (closedFlags[ci]) continue;
                SnapEnd(lines2d, lines3d, ci, atStart: true, tol, plane);
                SnapEnd(lines2d, lines3d, ci, atStart: false, tol, plane);
            }

            // Source vertices keyed by exact 2D coordinate (first occurrence in input order wins).
            var sources = new Dictionary<(double, double), Source>();
            var sourceList = new List<(double u, double v, Source s)>();
            for (int ci = 0; ci < lines2d.Count; ci++)
            {
                for (int vi = 0; vi < lines2d[ci].Count; vi++)
                {
                    var key = lines2d[ci][vi];
                    if (sources.ContainsKey(key)) continue;
                    var s = new Source { Point = lines3d[ci][vi], Key = ((long)ci << 32) | (uint)vi };
                    sources.Add(key, s);
                    sourceList.Add((key.u, key.v, s));
                }
            }

            // 3. Node all linework (union) and polygonize.
            var factory = new NtsFactory();
            var lineStrings = new List<NtsGeometry>();
            foreach (var l in lines2d)
                lineStrings.Add(factory.CreateLineString(l.Select(p => new NtsCoordinate(p.u, p.v)).ToArray()));
            NtsGeometry multi = factory.CreateMultiLineString(lineStrings.Cast<NtsLineString>().ToArray());
            NtsGeometry noded = OverlayNGRobust.Union(multi);
            var polygonizer = new Polygonizer(false);
            polygonizer.Add(noded);
            var polygons = polygonizer.GetPolygons().OfType<NtsPolygon>().ToList();

            // Restoration epsilon: far below any tolerance, far above noding round-off.
            double magnitude = 1.0;
            foreach (var s in sourceList) magnitude = Math.Max(magnitude, Math.Max(Math.Abs(s.u), Math.Abs(s.v)));
            double eps = Math.Min(tol * 1e-3, magnitude * 1e-9);
            if (eps < magnitude * 1e-14) eps = magnitude * 1e-14;

            // Closed input cycles (without the repeated end), as restored points, for start matching.
            var closedCycles = new List<List<Point3d>>();
            for (int ci = 0; ci < lines2d.Count; ci++)
            {
                if (!closedFlags[ci]) continue;
                var cyc = lines2d[ci].Take(lines2d[ci].Count - 1).Select(p => sources[p].Point).ToList();
                closedCycles.Add(cyc);
            }

            var pointList = points?.ToList() ?? new List<Point3d>();
            var built = new List<(long key, double area, Curve[] curves)>();
            foreach (var poly in polygons)
            {
                if (poly.IsEmpty || !(poly.Area > 0.0)) continue;
                if (pointList.Count > 0 && !pointList.Any(pt =>
                    {
                        CurveGeometry.ToPlane(plane, pt, out double u, out double v);
                        return poly.Intersects(factory.CreatePoint(new NtsCoordinate(u, v)));
                    }))
                    continue;

                var outer = BuildRing(poly.ExteriorRing.Coordinates, wantCcw: true, sources, sourceList, eps, plane, closedCycles, out long outerKey);
                if (outer == null) continue;
                var ringCurves = new List<Curve> { new PolylineCurve(outer) };
                var holes = new List<(long key, Polyline ring)>();
                foreach (var hole in poly.InteriorRings)
                {
                    var h = BuildRing(hole.Coordinates, wantCcw: false, sources, sourceList, eps, plane, closedCycles, out long hk);
                    if (h != null) holes.Add((hk, h));
                }
                foreach (var h in holes.OrderBy(h => h.key)) ringCurves.Add(new PolylineCurve(h.ring));
                built.Add((outerKey, poly.Area, ringCurves.ToArray()));
            }
            foreach (var r in built.OrderBy(r => r.key).ThenByDescending(r => r.area)) regions.Add(r.curves);
            return new CurveBooleanRegions(regions);
        }

        /// <summary>Ring as a closed polyline with restored vertices, oriented and rotated per the conventions.</summary>
        private static Polyline BuildRing(NtsCoordinate[] coords, bool wantCcw,
                                          Dictionary<(double, double), Source> sources,
                                          List<(double u, double v, Source s)> sourceList,
                                          double eps, Plane plane, List<List<Point3d>> closedCycles, out long startKey)
        {
            startKey = long.MaxValue;
            if (coords == null || coords.Length < 4) return null;
            bool ccw = Orientation.IsCCW(coords);
            var cs = coords.Take(coords.Length - 1).ToList();
            if (ccw != wantCcw) cs.Reverse();

            var pts = new List<Point3d>(cs.Count);
            var keys = new List<long>(cs.Count);
            foreach (var c in cs)
            {
                Point3d p;
                long key;
                if (sources.TryGetValue((c.X, c.Y), out var s))
                {
                    p = s.Point;
                    key = s.Key;
                }
                else
                {
                    // Nearest input vertex within eps, else the intersection point itself.
                    double best = double.PositiveInfinity;
                    Source bestSource = default;
                    foreach (var cand in sourceList)
                    {
                        double du = cand.u - c.X, dv = cand.v - c.Y;
                        double d = du * du + dv * dv;
                        if (d < best)
                        {
                            best = d;
                            bestSource = cand.s;
                        }
                    }
                    if (Math.Sqrt(best) <= eps)
                    {
                        p = bestSource.Point;
                        key = bestSource.Key;
                    }
                    else
                    {
                        p = plane.Origin + plane.XAxis * c.X + plane.YAxis * c.Y;
                        if (plane.Origin.X == 0 && plane.Origin.Y == 0 && plane.XAxis == Vector3d.XAxis && plane.YAxis == Vector3d.YAxis)
                            p = new Point3d(c.X, c.Y, plane.Origin.Z);
                        key = long.MaxValue;
                    }
                }
                // Two noded coordinates restored onto the same vertex collapse to one.
                if (pts.Count > 0 && pts[pts.Count - 1] == p) continue;
                pts.Add(p);
                keys.Add(key);
            }
            while (pts.Count > 1 && pts[0] == pts[pts.Count - 1])
            {
                pts.RemoveAt(pts.Count - 1);
                keys.RemoveAt(keys.Count - 1);
            }
            if (pts.Count < 3) return null;

            int start = -1;
            foreach (var cyc in closedCycles)
            {
                if (cyc.Count != pts.Count) continue;
                int at = pts.IndexOf(cyc[0]);
                if (at < 0) continue;
                int n = pts.Count;
                bool same = true, reversed = true;
                for (int k = 0; k < n && (same || reversed); k++)
                {
                    if (pts[(at + k) % n] != cyc[k]) same = false;
                    if (pts[((at - k) % n + n) % n] != cyc[k]) reversed = false;
                }
                if (same || reversed)
                {
                    start = at;
                    break;
                }
            }
            if (start < 0)
            {
                start = 0;
                for (int k = 1; k < pts.Count; k++)
                {
                    if (keys[k] < keys[start]
                        || (keys[k] == keys[start] && (pts[k].X < pts[start].X || (pts[k].X == pts[start].X && pts[k].Y < pts[start].Y))))
                        start = k;
                }
            }
            startKey = keys[start];
            var ring = new Polyline(pts.Count + 1);
            for (int k = 0; k < pts.Count; k++) ring.Add(pts[(start + k) % pts.Count]);
            ring.Add(ring[0]);
            return ring;
        }

        /// <summary>Moves one end point of open curve ci onto another curve within tol (see header).</summary>
        private static void SnapEnd(List<List<(double u, double v)>> l2, List<List<Point3d>> l3, int ci, bool atStart, double tol, Plane plane)
        {
            var line = l2[ci];
            int ei = atStart ? 0 : line.Count - 1;
            int ni = atStart ? 1 : line.Count - 2;
            var e = line[ei];
            var prev = line[ni];

            // Already exactly on another curve: nothing to do.
            double bestVertex = double.PositiveInfinity;
            (double u, double v) vertex = default;
            Point3d vertex3 = default;
            double bestSeg = double.PositiveInfinity;
            int segCurve = -1, segIndex = -1;
            for (int cj = 0; cj < l2.Count; cj++)
            {
                if (cj == ci) continue;
                var other = l2[cj];
                for (int k = 0; k < other.Count; k++)
                {
                    double d = Dist(e, other[k]);
                    if (d < bestVertex)
                    {
                        bestVertex = d;
                        vertex = other[k];
                        vertex3 = l3[cj][k];
                    }
                }
                for (int k = 0; k + 1 < other.Count; k++)
                {
                    double d = CurveGeometry.SegmentDistance2D(other[k].u, other[k].v, other[k + 1].u, other[k + 1].v, e.u, e.v);
                    if (d < bestSeg)
                    {
                        bestSeg = d;
                        segCurve = cj;
                        segIndex = k;
                    }
                }
            }
            if (bestVertex == 0.0 || bestSeg == 0.0) return;
            if (bestVertex <= tol)
            {
                line[ei] = vertex;
                l3[ci][ei] = vertex3;
                return;
            }
            if (bestSeg > tol || segCurve < 0) return;

            var a = l2[segCurve][segIndex];
            var b = l2[segCurve][segIndex + 1];
            double sx = b.u - a.u, sy = b.v - a.v;
            // Parameter along a → b of the crossing of the extended end segment (prev → e), if that
            // crossing is within 2 × tol of the end; else of the closest point.
            double dx = e.u - prev.u, dy = e.v - prev.v;
            double den = dx * sy - dy * sx;
            double sAlong = double.NaN;
            if (den != 0.0)
            {
                double t = ((a.u - prev.u) * sy - (a.v - prev.v) * sx) / den; // along prev → e
                double sc = ((a.u - prev.u) * dy - (a.v - prev.v) * dx) / den; // along a → b
                if (sc >= 0.0 && sc <= 1.0 && Dist((prev.u + t * dx, prev.v + t * dy), e) <= 2.0 * tol) sAlong = sc;
            }
            if (double.IsNaN(sAlong))
            {
                double dd = sx * sx + sy * sy;
                sAlong = dd > 0.0 ? ((e.u - a.u) * sx + (e.v - a.v) * sy) / dd : 0.0;
                sAlong = sAlong < 0.0 ? 0.0 : sAlong > 1.0 ? 1.0 : sAlong;
            }
            // The point on a–b; a coordinate on which a and b agree is taken exactly.
            (double u, double v) target = sAlong == 0.0 ? a : sAlong == 1.0 ? b
                : (a.u == b.u ? a.u : a.u + sAlong * sx, a.v == b.v ? a.v : a.v + sAlong * sy);
            Point3d old = l3[ci][ei];
            Vector3d n = plane.ZAxis;
            double h = (old - plane.Origin) * n;
            Point3d target3 = plane.Origin + plane.XAxis * target.u + plane.YAxis * target.v + n * h;
            line[ei] = target;
            l3[ci][ei] = target3;
            // The same point becomes a vertex of the touched curve too, so that noding sees an exact
            // shared vertex rather than a point that floating-point rounding may leave off the wall.
            if (sAlong > 0.0 && sAlong < 1.0)
            {
                l2[segCurve].Insert(segIndex + 1, target);
                l3[segCurve].Insert(segIndex + 1, target3);
            }
        }

        private static double Dist((double u, double v) p, (double u, double v) q)
        {
            double du = p.u - q.u, dv = p.v - q.v;
            return Math.Sqrt(du * du + dv * dv);
        }
    }
}
