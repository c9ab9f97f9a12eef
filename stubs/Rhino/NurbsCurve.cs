// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// NurbsCurve, the free-form curve of the medial axis. Written from the
// plug-in's callers.

namespace Rhino.Geometry
{
    /// <summary>
    /// A non-rational B-spline curve: Degree, ControlPoints and a full clamped knot vector
    /// (length ControlPoints.Length + Degree + 1). Domain = [Knots[Degree], Knots[ControlPoints.Length]].
    /// </summary>
    /// <remarks>
    /// Evaluation outside the domain extends the polynomial of the first or last span (so a degree-1
    /// curve of a line extends the line). Nothing is cached: every measure is recomputed from the
    /// control points, so Transform, Reverse or direct edits of the fields need no bookkeeping.
    /// </remarks>
    public class NurbsCurve : Curve
    {
        internal int Degree;
        internal Point3d[] ControlPoints;
        internal double[] Knots;

        internal NurbsCurve(int degree, Point3d[] controlPoints, double[] knots)
        {
            Degree = degree;
            ControlPoints = controlPoints;
            Knots = knots;
        }

        /// <summary>Degree-1 curve of a line with domain [0, length].</summary>
        internal static NurbsCurve CreateLine(Line line) => CreateLine(line, new Interval(0.0, line.Length));

        internal static NurbsCurve CreateLine(Line line, Interval domain) =>
            new NurbsCurve(1, new[] { line.From, line.To }, new[] { domain.T0, domain.T0, domain.T1, domain.T1 });

        /// <summary>Degree-1 curve through the points, parameter i at vertex i; null for fewer than 2 points.</summary>
        internal static NurbsCurve CreatePolyline(IList<Point3d> points)
        {
            int n = points.Count;
            if (n < 2) return null;
            var cps = new Point3d[n];
            points.CopyTo(cps, 0);
            var knots = new double[n + 2];
            knots[0] = 0.0;
            for (int i = 0; i < n; i++) knots[i + 1] = i;
            knots[n + 1] = n - 1;
            return new NurbsCurve(1, cps, knots);
        }

        // ------------------------------------------------------------------------------------
        // Fitting
        // ------------------------------------------------------------------------------------

        /// <summary>
        /// Smooth curve through the fit points: a cubic B-spline that interpolates every point, with
        /// chord-length parameters (domain [0, total chord length]) and interior knots averaged from
        /// those parameters. Two distinct points give a degree-1 curve, three a degree-2 curve.
        /// Points that are not finite (or Unset) and consecutive duplicates are skipped; fewer than
        /// two remaining points give null. The tolerance is not used (the curve passes through the
        /// points exactly). periodic = true closes the point list and interpolates it as an open
        /// curve, so the result is closed but only position-continuous at the seam.
        /// </summary>
        public static NurbsCurve CreateFromFitPoints(IEnumerable<Point3d> points, double tolerance, bool periodic)
        {
            if (points == null) return null;

            var pts = new List<Point3d>();
            foreach (var p in points)
            {
                if (!IsFinitePoint(p)) continue;
                if (pts.Count > 0 && pts[pts.Count - 1].DistanceTo(p) <= DuplicateTolerance(p)) continue;
                pts.Add(p);
            }
            if (periodic && pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) > DuplicateTolerance(pts[0]))
                pts.Add(pts[0]);
            if (pts.Count < 2) return null;

            int n = pts.Count;
            int degree = Math.Min(3, n - 1);

            // Chord-length parameters.
            var u = new double[n];
            for (int k = 1; k < n; k++) u[k] = u[k - 1] + pts[k - 1].DistanceTo(pts[k]);
            double total = u[n - 1];
            u[n - 1] = total;

            // Clamped knots; each interior knot is the mean of `degree` consecutive parameters.
            var knots = new double[n + degree + 1];
            for (int i = 0; i <= degree; i++)
            {
                knots[i] = 0.0;
                knots[n + i] = total;
            }
            for (int j = 1; j <= n - degree - 1; j++)
            {
                double sum = 0.0;
                for (int i = j; i < j + degree; i++) sum += u[i];
                knots[j + degree] = sum / degree;
            }

            if (degree == 1)
                return new NurbsCurve(1, pts.ToArray(), knots);

            // Collocation system A·P = Q with A[k][i] = N_i(u_k). Each row has degree + 1 non-zeros
            // around the diagonal; it is stored as a band of half-width `degree`.
            int w = degree;
            var band = new double[n, 2 * w + 1];
            var shape = new NurbsCurve(degree, new Point3d[n], knots);
            var basis = new double[degree + 1];
            for (int k = 0; k < n; k++)
            {
                int span = shape.FindSpan(u[k]);
                shape.BasisFunctions(span, u[k], basis);
                for (int j = 0; j <= degree; j++)
                {
                    int col = span - degree + j;
                    int idx = col - k + w;
                    if (basis[j] == 0.0) continue;
                    if (idx < 0 || idx > 2 * w) return null; // cannot happen with averaged knots
                    band[k, idx] = basis[j];
                }
            }

            var rx = new double[n];
            var ry = new double[n];
            var rz = new double[n];
            for (int k = 0; k < n; k++)
            {
                rx[k] = pts[k].X;
                ry[k] = pts[k].Y;
                rz[k] = pts[k].Z;
            }
            if (!SolveBanded(band, n, w, rx, ry, rz)) return null;

            var cps = new Point3d[n];
            for (int i = 0; i < n; i++) cps[i] = new Point3d(rx[i], ry[i], rz[i]);
            // The end conditions are exact by construction; pin them against round-off.
            cps[0] = pts[0];
            cps[n - 1] = pts[n - 1];
            return new NurbsCurve(degree, cps, knots);
        }

        private static bool IsFinitePoint(Point3d p) =>
            IsFinite(p.X) && IsFinite(p.Y) && IsFinite(p.Z);

        private static bool IsFinite(double v) =>
            !double.IsNaN(v) && !double.IsInfinity(v) && Math.Abs(v) < 1e300;

        private static double DuplicateTolerance(Point3d p) =>
            1e-12 * (1.0 + Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))));

        /// <summary>
        /// Gaussian elimination without pivoting on a band matrix (column c of row r at index
        /// c − r + w), for three right-hand sides at once. B-spline collocation matrices are totally
        /// positive, so no pivoting is needed. The solutions replace the right-hand sides.
        /// </summary>
        private static bool SolveBanded(double[,] a, int n, int w, double[] bx, double[] by, double[] bz)
        {
            for (int k = 0; k < n; k++)
            {
                double pivot = a[k, w];
                if (pivot == 0.0 || double.IsNaN(pivot)) return false;
                int last = Math.Min(n - 1, k + w);
                for (int r = k + 1; r <= last; r++)
                {
                    double f = a[r, k - r + w] / pivot;
                    if (f == 0.0) continue;
                    for (int c = k; c <= Math.Min(n - 1, k + w); c++)
                        a[r, c - r + w] -= f * a[k, c - k + w];
                    bx[r] -= f * bx[k];
                    by[r] -= f * by[k];
                    bz[r] -= f * bz[k];
                }
            }
            for (int k = n - 1; k >= 0; k--)
            {
                double sx = bx[k], sy = by[k], sz = bz[k];
                for (int c = k + 1; c <= Math.Min(n - 1, k + w); c++)
                {
                    double v = a[k, c - k + w];
                    sx -= v * bx[c];
                    sy -= v * by[c];
                    sz -= v * bz[c];
                }
                double d = a[k, w];
                bx[k] = sx / d;
                by[k] = sy / d;
                bz[k] = sz / d;
            }
            return true;
        }

        // ------------------------------------------------------------------------------------
        // Evaluation
        // ------------------------------------------------------------------------------------

        public override Interval Domain => new Interval(Knots[Degree], Knots[ControlPoints.Length]);

        public override Point3d PointAtStart => ControlPoints[0];
        public override Point3d PointAtEnd => ControlPoints[ControlPoints.Length - 1];

        /// <summary>
        /// Index s of the knot span [Knots[s], Knots[s+1]) holding t, with Degree ≤ s &lt; ControlPoints.Length
        /// and a non-empty span; parameters outside the domain get the first or last span.
        /// </summary>
        internal int FindSpan(double t)
        {
            int p = Degree, n = ControlPoints.Length;
            double t0 = Knots[p], t1 = Knots[n];
            if (!(t < t1))
            {
                int s = n - 1;
                while (s > p && Knots[s] >= t1) s--;
                return s;
            }
            if (t <= t0)
            {
                int s = p;
                while (s < n - 1 && Knots[s + 1] <= t0) s++;
                return s;
            }
            int lo = p, hi = n; // Knots[lo] <= t < Knots[hi]
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (t < Knots[mid]) hi = mid;
                else lo = mid;
            }
            return lo;
        }

        /// <summary>The Degree + 1 basis functions that are non-zero on the span, at t (de Boor on unit coefficients).</summary>
        private void BasisFunctions(int span, double t, double[] result)
        {
            int p = Degree;
            var d = new double[p + 1];
            for (int j = 0; j <= p; j++)
            {
                for (int i = 0; i <= p; i++) d[i] = i == j ? 1.0 : 0.0;
                for (int r = 1; r <= p; r++)
                {
                    for (int i = p; i >= r; i--)
                    {
                        double lo = Knots[i + span - p], hi = Knots[i + 1 + span - r];
                        double alpha = hi > lo ? (t - lo) / (hi - lo) : 0.0;
                        d[i] = (1.0 - alpha) * d[i - 1] + alpha * d[i];
                    }
                }
                result[j] = d[p];
            }
        }

        /// <summary>
        /// The derivative of the given order (0 = the point, as a vector from the origin) at t.
        /// Works on the Degree + 1 control points of t's span: forms the derivative's control points
        /// there, then runs de Boor on the derivative's (shifted) knots.
        /// </summary>
        internal Vector3d Evaluate(double t, int order)
        {
            int p = Degree;
            if (order > p) return Vector3d.Zero;
            int s = FindSpan(t);
            var d = new Vector3d[p + 1];
            for (int j = 0; j <= p; j++)
            {
                var c = ControlPoints[s - p + j];
                d[j] = new Vector3d(c.X, c.Y, c.Z);
            }
            for (int k = 1; k <= order; k++)
            {
                for (int j = 0; j <= p - k; j++)
                {
                    int i = s - p + j;
                    double denom = Knots[i + p + 1] - Knots[i + k];
                    d[j] = denom > 0.0 ? (d[j + 1] - d[j]) * ((p - k + 1) / denom) : Vector3d.Zero;
                }
            }
            int q = p - order;
            for (int r = 1; r <= q; r++)
            {
                for (int j = q; j >= r; j--)
                {
                    double lo = Knots[j + s - q], hi = Knots[j + 1 + s - r];
                    double alpha = hi > lo ? (t - lo) / (hi - lo) : 0.0;
                    d[j] = d[j - 1] * (1.0 - alpha) + d[j] * alpha;
                }
            }
            return d[q];
        }

        public override Point3d PointAt(double t)
        {
            var dom = Domain;
            if (t == dom.T0) return ControlPoints[0];
            if (t == dom.T1) return ControlPoints[ControlPoints.Length - 1];
            var v = Evaluate(t, 0);
            return new Point3d(v.X, v.Y, v.Z);
        }

        /// <summary>Unit first derivative; where it vanishes, the direction of the next non-zero derivative.</summary>
        public override Vector3d TangentAt(double t)
        {
            for (int order = 1; order <= Degree; order++)
            {
                var d = Evaluate(t, order);
                if (d.Unitize()) return d;
            }
            // Fully degenerate span: fall back to the chord of the curve.
            var c = PointAtEnd - PointAtStart;
            return c.Unitize() ? c : Vector3d.Zero;
        }

        public override bool IsClosed
        {
            get
            {
                int n = ControlPoints.Length;
                if (n < 3) return false;
                var a = ControlPoints[0];
                var b = ControlPoints[n - 1];
                return a.DistanceTo(b) <= DuplicateTolerance(a) && !(ControlPolygonLength() <= 0.0);
            }
        }

        private double ControlPolygonLength()
        {
            double len = 0.0;
            for (int i = 1; i < ControlPoints.Length; i++) len += ControlPoints[i - 1].DistanceTo(ControlPoints[i]);
            return len;
        }

        // ------------------------------------------------------------------------------------
        // Arc length
        // ------------------------------------------------------------------------------------

        private static readonly double[] GaussNodes =
            { 0.0, -0.5384693101056831, 0.5384693101056831, -0.9061798459386640, 0.9061798459386640 };

        private static readonly double[] GaussWeights =
            { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.2369268850561891, 0.2369268850561891 };

        private double Speed(double t) => Evaluate(t, 1).Length;

        private double GaussLength(double a, double b)
        {
            double half = 0.5 * (b - a), mid = 0.5 * (a + b), sum = 0.0;
            for (int i = 0; i < GaussNodes.Length; i++) sum += GaussWeights[i] * Speed(mid + half * GaussNodes[i]);
            return sum * half;
        }

        /// <summary>Arc length between a and b, which must lie in one knot span (adaptive 5-point Gauss).</summary>
        private double SpanLength(double a, double b) => AdaptiveLength(a, b, GaussLength(a, b), 0);

        private double AdaptiveLength(double a, double b, double whole, int depth)
        {
            double m = 0.5 * (a + b);
            double left = GaussLength(a, m), right = GaussLength(m, b);
            double both = left + right;
            if (depth >= 16 || Math.Abs(both - whole) <= 1e-12 * Math.Abs(both) + 1e-300)
                return both;
            return AdaptiveLength(a, m, left, depth + 1) + AdaptiveLength(m, b, right, depth + 1);
        }

        /// <summary>The non-empty knot spans of the domain with their cumulative arc length.</summary>
        private void LengthTable(out List<double> starts, out List<double> ends, out List<double> cumulative)
        {
            starts = new List<double>();
            ends = new List<double>();
            cumulative = new List<double> { 0.0 };
            int n = ControlPoints.Length;
            double acc = 0.0;
            for (int i = Degree; i < n; i++)
            {
                double a = Knots[i], b = Knots[i + 1];
                if (!(b > a)) continue;
                acc += SpanLength(a, b);
                starts.Add(a);
                ends.Add(b);
                cumulative.Add(acc);
            }
        }

        public override double GetLength()
        {
            LengthTable(out _, out _, out var cum);
            return cum[cum.Count - 1];
        }

        /// <summary>Parameter at the given arc length from the start (clamped to the domain).</summary>
        private double ParameterAtLength(double length, List<double> starts, List<double> ends, List<double> cum)
        {
            int m = starts.Count;
            if (m == 0) return Domain.T0;
            if (length <= 0.0) return starts[0];
            if (length >= cum[m]) return ends[m - 1];

            // Span i with cum[i] <= length < cum[i + 1].
            int lo = 0, hi = m;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (length < cum[mid]) hi = mid;
                else lo = mid;
            }
            int k = lo;
            double a = starts[k], b = ends[k];
            double target = length - cum[k];
            double spanLen = cum[k + 1] - cum[k];
            if (!(spanLen > 0.0)) return a;

            // Safeguarded Newton on g(t) = length(a, t) − target, g' = speed.
            double tl = a, th = b;
            double t = a + (b - a) * (target / spanLen);
            for (int iter = 0; iter < 60; iter++)
            {
                double g = SpanLength(a, t) - target;
                if (Math.Abs(g) <= 1e-13 * (1.0 + spanLen)) break;
                if (g > 0.0) th = t;
                else tl = t;
                double sp = Speed(t);
                double tn = sp > 0.0 ? t - g / sp : double.NaN;
                if (!(tn > tl && tn < th)) tn = 0.5 * (tl + th);
                if (Math.Abs(tn - t) <= 1e-15 * (1.0 + Math.Abs(t))) { t = tn; break; }
                t = tn;
            }
            return t;
        }

        /// <summary>The point at half the arc length.</summary>
        public override Point3d PointAtMid
        {
            get
            {
                LengthTable(out var starts, out var ends, out var cum);
                double total = cum[cum.Count - 1];
                if (!(total > 0.0)) return PointAtStart;
                return PointAt(ParameterAtLength(0.5 * total, starts, ends, cum));
            }
        }

        /// <summary>
        /// Parameters (and points) dividing the curve into segmentCount pieces of equal arc length.
        /// With includeEnds the start and end are included (segmentCount + 1 values; a closed curve
        /// gives segmentCount, its end being its start); without, only the segmentCount − 1 interior
        /// ones. Null for segmentCount &lt; 1 or a curve of zero length.
        /// </summary>
        public override double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1) return null;
            LengthTable(out var starts, out var ends, out var cum);
            double total = cum[cum.Count - 1];
            if (!(total > 0.0)) return null;

            var dom = Domain;
            bool closed = IsClosed;
            var ts = new List<double>();
            for (int k = 0; k <= segmentCount; k++)
            {
                bool isEnd = k == 0 || k == segmentCount;
                if (isEnd && !includeEnds) continue;
                if (k == segmentCount && closed && segmentCount > 1) continue;
                if (k == 0) ts.Add(dom.T0);
                else if (k == segmentCount) ts.Add(dom.T1);
                else ts.Add(ParameterAtLength(total * k / segmentCount, starts, ends, cum));
            }
            var result = ts.ToArray();
            points = new Point3d[result.Length];
            for (int i = 0; i < result.Length; i++) points[i] = PointAt(result[i]);
            return result;
        }

        // ------------------------------------------------------------------------------------
        // Closest point
        // ------------------------------------------------------------------------------------

        /// <summary>Sample parameters: both domain ends, every knot, and interior samples on each span.</summary>
        private List<double> SampleParameters(int perSpan)
        {
            var ts = new List<double>();
            int n = ControlPoints.Length;
            for (int i = Degree; i < n; i++)
            {
                double a = Knots[i], b = Knots[i + 1];
                if (!(b > a)) continue;
                for (int j = 0; j < perSpan; j++) ts.Add(a + (b - a) * j / perSpan);
            }
            ts.Add(Domain.T1);
            return ts;
        }

        /// <summary>Parameter of the globally closest point on the curve (within the domain).</summary>
        public override bool ClosestPoint(Point3d testPoint, out double t)
        {
            var dom = Domain;
            t = dom.T0;
            if (!IsFinitePoint(testPoint)) return false;

            var ts = SampleParameters(Degree == 1 ? 1 : 8);
            int m = ts.Count;
            var dist = new double[m];
            for (int i = 0; i < m; i++) dist[i] = PointAt(ts[i]).DistanceToSquared(testPoint);

            // Refine from the sampled local minima, nearest first.
            var candidates = new List<int>();
            for (int i = 0; i < m; i++)
            {
                bool leftOk = i == 0 || dist[i] <= dist[i - 1];
                bool rightOk = i == m - 1 || dist[i] <= dist[i + 1];
                if (leftOk && rightOk) candidates.Add(i);
            }
            candidates.Sort((x, y) => dist[x].CompareTo(dist[y]));

            double bestT = ts[0], bestD = dist[0];
            for (int i = 1; i < m; i++)
                if (dist[i] < bestD) { bestD = dist[i]; bestT = ts[i]; }

            int tries = Math.Min(candidates.Count, 6);
            for (int c = 0; c < tries; c++)
            {
                int i = candidates[c];
                double lo = ts[Math.Max(0, i - 1)], hi = ts[Math.Min(m - 1, i + 1)];
                double tr = RefineClosest(testPoint, ts[i], lo, hi, out double dr);
                if (dr < bestD) { bestD = dr; bestT = tr; }
            }
            t = bestT;
            return true;
        }

        /// <summary>
        /// Safeguarded Newton on f(t) = C'(t)·(C(t) − P) within [lo, hi]; returns the best
        /// parameter seen and its squared distance.
        /// </summary>
        private double RefineClosest(Point3d p, double t, double lo, double hi, out double bestD)
        {
            double bestT = t;
            bestD = PointAt(t).DistanceToSquared(p);
            for (int iter = 0; iter < 60; iter++)
            {
                var c = Evaluate(t, 0);
                var d1 = Evaluate(t, 1);
                var d2 = Evaluate(t, 2);
                var diff = new Vector3d(c.X - p.X, c.Y - p.Y, c.Z - p.Z);
                double f = d1 * diff;
                double fp = d2 * diff + d1 * d1;
                if (f > 0.0) hi = t;
                else if (f < 0.0) lo = t;
                else break;
                double tn = fp > 0.0 ? t - f / fp : double.NaN;
                if (!(tn > lo && tn < hi)) tn = 0.5 * (lo + hi);
                double dn = PointAt(tn).DistanceToSquared(p);
                if (dn < bestD) { bestD = dn; bestT = tn; }
                if (Math.Abs(tn - t) <= 1e-15 * (1.0 + Math.Abs(t)) || hi - lo <= 1e-15 * (1.0 + Math.Abs(t)))
                    break;
                t = tn;
            }
            return bestT;
        }

        // ------------------------------------------------------------------------------------
        // Copies and edits
        // ------------------------------------------------------------------------------------

        public override Polyline ControlPolygon() => new Polyline(ControlPoints);

        public override Curve DuplicateCurve() =>
            new NurbsCurve(Degree, (Point3d[])ControlPoints.Clone(), (double[])Knots.Clone());

        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)DuplicateCurve();

        /// <summary>Reverses the control points and reflects the knots within the domain.</summary>
        public override bool Reverse()
        {
            Array.Reverse(ControlPoints);
            double a = Knots[Degree], b = Knots[ControlPoints.Length];
            var k = new double[Knots.Length];
            for (int i = 0; i < Knots.Length; i++) k[i] = a + b - Knots[Knots.Length - 1 - i];
            Knots = k;
            return true;
        }

        /// <summary>True (with a copy of the control points) for degree-1 curves.</summary>
        public override bool TryGetPolyline(out Polyline polyline)
        {
            if (Degree == 1)
            {
                polyline = new Polyline(ControlPoints);
                return true;
            }
            polyline = null;
            return false;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < ControlPoints.Length; i++) ControlPoints[i].Transform(xform);
            return true;
        }
    }
}
