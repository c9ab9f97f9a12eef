// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// curve and line intersections of Rhino.Geometry.Intersect.Intersection.
// Written from the plug-in's callers.
//
// Curves are handled through their vertices (exact for PolylineCurve, LineCurve and degree-1
// NurbsCurve, sampled otherwise), segment by segment. Raw hits are then cleaned up the way the
// callers need: collinear pieces within tolerance become one overlap event, hits at a shared
// vertex (or within tolerance of each other) are reported once, point hits inside an overlap are
// dropped, and events come in increasing curve-A parameter order.

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        /// <summary>Intersections of a curve with the infinite line; ParameterB is the line parameter. Empty, not null, on no hit.</summary>
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            if (curve == null || !CurveGeometry.TryGetVertices(curve, out var pts, out var prm))
                return new CurveIntersections(null);
            var b = new SegmentChain(new List<Point3d> { line.From, line.To }, new List<double> { 0.0, 1.0 }, infinite: true);
            return Compute(new SegmentChain(pts, prm, false), b, curve.IsClosed, tolerance, overlapTolerance);
        }

        /// <summary>Intersections of two curves (finite). Empty, not null, on no hit.</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            if (curveA == null || curveB == null
                || !CurveGeometry.TryGetVertices(curveA, out var pa, out var ta)
                || !CurveGeometry.TryGetVertices(curveB, out var pb, out var tb))
                return new CurveIntersections(null);
            return Compute(new SegmentChain(pa, ta, false), new SegmentChain(pb, tb, false), curveA.IsClosed, tolerance, overlapTolerance);
        }

        /// <summary>
        /// Closest-point parameters of the infinite lines (false if parallel); with finiteSegments both are
        /// clamped to [0, 1] independently; true if the two points are within tolerance.
        /// </summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            if (!LineLine(lineA, lineB, out a, out b)) return false;
            if (finiteSegments)
            {
                a = Clamp01(a);
                b = Clamp01(b);
            }
            return lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
        }

        /// <summary>Closest-point parameters of the infinite lines; false if parallel.</summary>
        /// <remarks>
        /// "Parallel" means a zero-length line or sin²(angle) ≤ 1e-20 (numerically exact parallelism);
        /// a and b are 0 then.
        /// </remarks>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            a = 0.0;
            b = 0.0;
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double uu = u * u, vv = v * v, uv = u * v, wu = w * u, wv = w * v;
            if (!(uu > 0.0) || !(vv > 0.0)) return false;
            double denom = uu * vv - uv * uv;
            if (!(denom > 1e-20 * uu * vv)) return false;
            a = (uv * wv - vv * wu) / denom;
            b = (uu * wv - uv * wu) / denom;
            return true;
        }

        private static double Clamp01(double t) => t < 0.0 ? 0.0 : t > 1.0 ? 1.0 : t;

        /// <summary>A curve as vertices with the curve parameter at each vertex; possibly one infinite line.</summary>
        private sealed class SegmentChain
        {
            internal readonly List<Point3d> P;
            internal readonly List<double> T;
            internal readonly bool Infinite;

            internal SegmentChain(List<Point3d> p, List<double> t, bool infinite)
            {
                P = p;
                T = t;
                Infinite = infinite;
            }

            internal int SegmentCount => Math.Max(0, P.Count - 1);

            internal double Param(int seg, double s) =>
                s == 0.0 ? T[seg] : s == 1.0 ? T[seg + 1] : T[seg] + s * (T[seg + 1] - T[seg]);

            internal Point3d Point(int seg, double s) =>
                s == 0.0 ? P[seg] : s == 1.0 ? P[seg + 1] : new Line(P[seg], P[seg + 1]).PointAt(s);
        }

        /// <summary>One raw or merged event, with positions as (segment, fraction) on both chains.</summary>
        private sealed class RawEvent
        {
            internal bool Overlap;
            internal int SegA, SegA2, SegB;
            internal double SA, SA2, SB;
            internal double Distance; // distance between the A and B points (point events)
            internal double KeyA;     // curve-A parameter of the start, for ordering
            internal Point3d PA, PA2;
        }

        private static CurveIntersections Compute(SegmentChain a, SegmentChain b, bool aClosed, double tol, double overlapTol)
        {
            if (!(tol > 0.0)) tol = RhinoMath.ZeroTolerance;
            var raw = new List<RawEvent>();
            for (int i = 0; i < a.SegmentCount; i++)
            {
                Point3d a0 = a.P[i], a1 = a.P[i + 1];
                double la = a0.DistanceTo(a1);
                if (!(la > 0.0)) continue;
                for (int j = 0; j < b.SegmentCount; j++)
                {
                    Point3d b0 = b.P[j], b1 = b.P[j + 1];
                    if (!(b0.DistanceTo(b1) > 0.0)) continue;
                    SegmentPair(a, i, a0, a1, la, b, j, b0, b1, tol, raw);
                }
            }

            foreach (var e in raw)
            {
                e.KeyA = a.Param(e.SegA, e.SA);
                e.PA = a.Point(e.SegA, e.SA);
                e.PA2 = e.Overlap ? a.Point(e.SegA2, e.SA2) : e.PA;
            }
            raw.Sort((x, y) => x.KeyA.CompareTo(y.KeyA));

            // Merge overlaps that continue one another along A.
            var overlaps = new List<RawEvent>();
            foreach (var e in raw.Where(e => e.Overlap))
            {
                var last = overlaps.Count > 0 ? overlaps[overlaps.Count - 1] : null;
                if (last != null && last.PA2.DistanceTo(e.PA) <= tol)
                {
                    if (a.Param(e.SegA2, e.SA2) > a.Param(last.SegA2, last.SA2))
                    {
                        last.SegA2 = e.SegA2; last.SA2 = e.SA2; last.PA2 = e.PA2;
                    }
                    continue;
                }
                overlaps.Add(e);
            }
            // An overlap running through the seam of a closed curve is one event.
            if (aClosed && overlaps.Count > 1)
            {
                var first = overlaps[0];
                var last = overlaps[overlaps.Count - 1];
                if (last.PA2.DistanceTo(first.PA) <= tol)
                {
                    last.SegA2 = first.SegA2; last.SA2 = first.SA2; last.PA2 = first.PA2;
                    overlaps.RemoveAt(0);
                }
            }
            // Drop overlaps not longer than overlapTol (their ends still count as points).
            var points = raw.Where(e => !e.Overlap).ToList();
            var kept = new List<RawEvent>();
            foreach (var o in overlaps)
            {
                double len = OverlapLength(a, o);
                if (len > Math.Max(overlapTol, 0.0)) kept.Add(o);
                else points.Add(new RawEvent { SegA = o.SegA, SA = o.SA, SegB = o.SegB, SB = o.SB, KeyA = o.KeyA, PA = o.PA, PA2 = o.PA, Distance = 0.0 });
            }
            overlaps = kept;

            // Points inside (or within tol of) an overlap are part of it.
            points = points.Where(p => !overlaps.Any(o => OnOverlap(a, o, p, tol))).ToList();
            points.Sort((x, y) => x.KeyA.CompareTo(y.KeyA));

            // Points at a shared vertex, or within tol of each other, are one event (the closest one wins).
            var merged = new List<RawEvent>();
            foreach (var p in points)
            {
                var last = merged.Count > 0 ? merged[merged.Count - 1] : null;
                if (last != null && last.PA.DistanceTo(p.PA) <= tol)
                {
                    if (p.Distance < last.Distance) merged[merged.Count - 1] = p;
                    continue;
                }
                merged.Add(p);
            }
            if (aClosed && merged.Count > 1 && merged[0].PA.DistanceTo(merged[merged.Count - 1].PA) <= tol)
            {
                // Same point at both ends of the seam: keep the one at the start of the domain.
                var lastP = merged[merged.Count - 1];
                if (lastP.Distance < merged[0].Distance && lastP.PA != merged[0].PA) merged[0] = lastP;
                merged.RemoveAt(merged.Count - 1);
            }

            var all = merged.Concat(overlaps).ToList();
            all.Sort((x, y) => x.KeyA.CompareTo(y.KeyA));
            var events = new List<IntersectionEvent>(all.Count);
            foreach (var e in all)
            {
                var ev = new IntersectionEvent
                {
                    IsOverlap = e.Overlap,
                    ParameterB = b.Param(e.SegB, e.SB),
                };
                events.Add(ev);
            }
            return new CurveIntersections(events);
        }

        /// <summary>Arc length of an overlap along A (through the seam when it wraps).</summary>
        private static double OverlapLength(SegmentChain a, RawEvent o)
        {
            double len = 0.0;
            int seg = o.SegA;
            double s = o.SA;
            int guard = 0;
            while (guard++ <= a.SegmentCount + 1)
            {
                double segLen = a.P[seg].DistanceTo(a.P[seg + 1]);
                if (seg == o.SegA2 && o.SA2 >= s)
                    return len + (o.SA2 - s) * segLen;
                len += (1.0 - s) * segLen;
                seg = (seg + 1) % a.SegmentCount;
                s = 0.0;
            }
            return len;
        }

        private static bool OnOverlap(SegmentChain a, RawEvent o, RawEvent p, double tol)
        {
            if (p.PA.DistanceTo(o.PA) <= tol || p.PA.DistanceTo(o.PA2) <= tol) return true;
            int seg = o.SegA;
            double s = o.SA;
            int guard = 0;
            while (guard++ <= a.SegmentCount + 1)
            {
                double end = seg == o.SegA2 && o.SA2 >= s ? o.SA2 : 1.0;
                if (p.SegA == seg && p.SA >= s && p.SA <= end) return true;
                if (end == o.SA2 && seg == o.SegA2) return false;
                seg = (seg + 1) % a.SegmentCount;
                s = 0.0;
            }
            return false;
        }

        /// <summary>Raw events of segment i of A against segment j of B (or B's infinite line).</summary>
        private static void SegmentPair(SegmentChain a, int i, Point3d a0, Point3d a1, double la,
                                        SegmentChain b, int j, Point3d b0, Point3d b1, double tol, List<RawEvent> raw)
        {
            bool inf = b.Infinite;
            Vector3d u = a1 - a0, v = b1 - b0;
            double uu = u * u, vv = v * v;

            // Collinear within tolerance: A's ends on B's line, or (finite B) B's ends on A's line.
            double tb0 = ((a0 - b0) * v) / vv, tb1 = ((a1 - b0) * v) / vv;
            bool aOnB = LineDistance(b0, v, vv, a0) <= tol && LineDistance(b0, v, vv, a1) <= tol;
            bool bOnA = !inf && LineDistance(a0, u, uu, b0) <= tol && LineDistance(a0, u, uu, b1) <= tol;
            if (aOnB || bOnA)
            {
                // Overlap interval as fractions of A.
                double lo = 0.0, hi = 1.0;
                if (!inf)
                {
                    double sa0 = ((b0 - a0) * u) / uu, sa1 = ((b1 - a0) * u) / uu;
                    lo = Math.Max(0.0, Math.Min(sa0, sa1));
                    hi = Math.Min(1.0, Math.Max(sa0, sa1));
                }
                double slack = tol / la;
                if (hi < lo - slack) return; // disjoint along the common line
                if (hi < lo) { double mid = 0.5 * (lo + hi); lo = hi = Clamp01(mid); }
                if ((hi - lo) * la > tol)
                {
                    raw.Add(new RawEvent
                    {
                        Overlap = true,
                        SegA = i, SA = lo, SegA2 = i, SA2 = hi,
                        SegB = j, SB = ProjectOnB(b, b0, v, vv, a.Point(i, lo)),
                    });
                    return;
                }
                double sm = 0.5 * (lo + hi);
                sm = sm <= slack ? 0.0 : sm >= 1.0 - slack ? 1.0 : sm;
                var pm = a.Point(i, sm);
                double sbm = ProjectOnB(b, b0, v, vv, pm);
                raw.Add(new RawEvent { SegA = i, SA = sm, SegB = j, SB = sbm, Distance = pm.DistanceTo(b.Point(j, sbm)) });
                return;
            }

            // Closest points of segment A and (finite or infinite) B.
            Vector3d w = a0 - b0;
            double uv = u * v, wu = w * u, wv = w * v;
            double denom = uu * vv - uv * uv;
            double s, t;
            if (denom > 1e-20 * uu * vv)
            {
                s = (uv * wv - vv * wu) / denom;
                t = (uu * wv - uv * wu) / denom;
            }
            else
            {
                s = 0.0;
                t = wv / vv;
            }
            s = Clamp01(s);
            t = ((a0 + u * s) - b0) * v / vv;
            if (!inf)
            {
                double tc = Clamp01(t);
                if (tc != t)
                {
                    t = tc;
                    s = Clamp01(((b0 + v * t) - a0) * u / uu);
                }
            }
            Point3d pa = a.Point(i, s);
            Point3d pb = b.Point(j, t);
            double dist = pa.DistanceTo(pb);
            if (dist <= tol)
                raw.Add(new RawEvent { SegA = i, SA = s, SegB = j, SB = t, Distance = dist });
        }

        private static double LineDistance(Point3d origin, Vector3d dir, double dd, Point3d p)
        {
            Vector3d w = p - origin;
            double t = (w * dir) / dd;
            Vector3d r = w - dir * t;
            return r.Length;
        }

        /// <summary>Fraction on B's segment of the projection of p (clamped for a finite B).</summary>
        private static double ProjectOnB(SegmentChain b, Point3d b0, Vector3d v, double vv, Point3d p)
        {
            double t = ((p - b0) * v) / vv;
            return b.Infinite ? t : Clamp01(t);
        }
    }
}
