// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// curves (Curve, PolylineCurve, LineCurve, NurbsCurve) and curve measures and regions
// (PointContainment, AreaMassProperties, CurveBooleanRegions). Written from the plug-in's callers.
// The shared curve helpers (CurveGeometry: vertices of a curve, division, joining) are at the end
// of this file; boolean regions are in Regions.cs.
//
// Parameterisation: PolylineCurve has parameter i at vertex i; LineCurve has domain [0, length];
// NurbsCurve stores a full (clamped) knot vector of length ControlPoints + Degree + 1 and no weights.

namespace Rhino.Geometry
{
    /// <summary>Result of a point-in-closed-curve test.</summary>
    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident
    }

    /// <summary>Base of all curves.</summary>
    public abstract class Curve : GeometryBase
    {
        /// <summary>The parameter interval of the curve.</summary>
        public abstract Interval Domain { get; }

        /// <summary>Whether the curve's end point equals its start point (base: within ZeroTolerance).</summary>
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance;

        public virtual Point3d PointAtStart => PointAt(Domain.T0);
        public virtual Point3d PointAtEnd => PointAt(Domain.T1);

        /// <summary>The point at half the arc length.</summary>
        public virtual Point3d PointAtMid => throw new NotImplementedException();

        public virtual Vector3d TangentAtStart => TangentAt(Domain.T0);
        public virtual Vector3d TangentAtEnd => TangentAt(Domain.T1);

        public virtual Point3d PointAt(double t) => throw new NotImplementedException();

        /// <summary>Unit tangent at parameter t.</summary>
        public virtual Vector3d TangentAt(double t) => throw new NotImplementedException();

        public virtual double GetLength() => throw new NotImplementedException();

        /// <summary>Parameter of the globally closest point.</summary>
        public virtual bool ClosestPoint(Point3d testPoint, out double t) => throw new NotImplementedException();

        /// <summary>Containment of a point in this closed planar curve, with a Coincident band of the given tolerance.</summary>
        /// <remarks>
        /// Works on the curve's polyline (exact for polyline-like curves, sampled otherwise), projected
        /// onto the plane. Coincident when the projected point is within tolerance of the projected
        /// curve; otherwise even-odd crossing test. Unset for an open curve.
        /// </remarks>
        public virtual PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            if (!CurveGeometry.TryGetVertices(this, out var pts, out _)) return PointContainment.Unset;
            int n = pts.Count;
            if (n < 3) return PointContainment.Unset;
            double tol = tolerance > 0.0 ? tolerance : 0.0;
            CurveGeometry.ToPlane(plane, testPoint, out double px, out double py);
            var us = new double[n];
            var vs = new double[n];
            for (int i = 0; i < n; i++) CurveGeometry.ToPlane(plane, pts[i], out us[i], out vs[i]);

            // Coincident band.
            for (int i = 0; i + 1 < n; i++)
            {
                if (CurveGeometry.SegmentDistance2D(us[i], vs[i], us[i + 1], vs[i + 1], px, py) <= tol)
                    return PointContainment.Coincident;
            }

            // Even-odd crossings of the ray to +u.
            bool inside = false;
            for (int i = 0; i + 1 < n; i++)
            {
                double ax = us[i], ay = vs[i], bx = us[i + 1], by = vs[i + 1];
                if ((ay > py) != (by > py))
                {
                    double x = ax + (py - ay) * (bx - ax) / (by - ay);
                    if (px < x) inside = !inside;
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>The control points as a polyline.</summary>
        public virtual Polyline ControlPolygon() => throw new NotImplementedException();

        /// <summary>Divides the curve into segmentCount pieces of equal arc length; returns the parameters.</summary>
        /// <remarks>
        /// Generic on the base class: polyline-like curves (PolylineCurve, LineCurve, degree-1
        /// NurbsCurve) are divided exactly along their segments; any other curve is divided through
        /// PointAt over Domain (dense chord-length table, then bisection on the parameter), so a
        /// NurbsCurve only needs PointAt. For a closed curve with includeEnds the end point (equal to the
        /// start) is not repeated: segmentCount points. Without includeEnds: the segmentCount − 1
        /// interior points. Null (points null) when segmentCount &lt; 1 or the curve has zero length.
        /// </remarks>
        public virtual double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            points = null;
            if (segmentCount < 1) return null;
            return CurveGeometry.DivideByCount(this, segmentCount, includeEnds, out points);
        }

        public abstract Curve DuplicateCurve();

        /// <summary>Fits a curve of the given degree through this curve.</summary>
        public virtual Curve Fit(int degree, double fitTolerance, double angleTolerance)
        {
            throw new NotImplementedException();
        }

        /// <summary>Reverses the direction of the curve in place.</summary>
        public virtual bool Reverse() => throw new NotImplementedException();

        public virtual NurbsCurve ToNurbsCurve() => throw new NotImplementedException();

        /// <summary>Gets the curve as a polyline when it is one. polyline is a copy.</summary>
        public virtual bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            return false;
        }

        /// <summary>Joins curves end to end.</summary>
        /// <remarks>
        /// Closed curves come back as copies, unchanged. Open polyline-like curves are chained end to end
        /// (either end, reversing pieces as needed) when end points are within 2.1 × the document's
        /// absolute tolerance; each chain becomes one PolylineCurve (closed, with its last point set to
        /// its first, when its ends meet). Shared joint points are taken from the chain built so far.
        /// Other open curves that touch nothing come back as copies. Output order follows the first
        /// input curve of each chain.
        /// </remarks>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            return CurveGeometry.Join(inputCurves);
        }

        /// <summary>Bounded regions of the planar arrangement of the curves.</summary>
        /// <remarks>See Regions.cs (CurveRegions) for the algorithm and its conventions.</remarks>
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, IEnumerable<Point3d> points, bool combineRegions, double tolerance)
        {
            return CurveRegions.Create(curves, plane, points, combineRegions, tolerance);
        }
    }

    /// <summary>A curve made of a polyline; parameter i at vertex i.</summary>
    public class PolylineCurve : Curve
    {
        internal readonly Polyline Points;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            Points = new Polyline(points);
        }

        public override Interval Domain => new Interval(0, Math.Max(0, Points.Count - 1));

        public override bool IsClosed => Points.IsClosed;

        public override Point3d PointAtStart => Points.Count > 0 ? Points[0] : Point3d.Unset;
        public override Point3d PointAtEnd => Points.Count > 0 ? Points[Points.Count - 1] : Point3d.Unset;

        /// <summary>Segment index for parameter t, clamped to the existing segments.</summary>
        private int SegmentIndex(double t)
        {
            int last = Points.Count - 2;
            if (last < 0) return -1;
            int i = (int)Math.Floor(t);
            if (i < 0) i = 0;
            if (i > last) i = last;
            return i;
        }

        public override Point3d PointAt(double t)
        {
            if (Points.Count == 0) return Point3d.Unset;
            if (Points.Count == 1) return Points[0];
            int i = SegmentIndex(t);
            double s = t - i;
            if (s == 0.0) return Points[i];
            if (s == 1.0) return Points[i + 1];
            return new Line(Points[i], Points[i + 1]).PointAt(s);
        }

        public override Vector3d TangentAt(double t)
        {
            int i = SegmentIndex(t);
            if (i < 0) return Vector3d.Zero;
            Vector3d d = Points[i + 1] - Points[i];
            d.Unitize();
            return d;
        }

        public override double GetLength() => Points.Length;

        public override Point3d PointAtMid
        {
            get
            {
                int n = Points.Count;
                if (n == 0) return Point3d.Unset;
                double half = 0.5 * Points.Length;
                double acc = 0.0;
                for (int i = 1; i < n; i++)
                {
                    double len = Points[i - 1].DistanceTo(Points[i]);
                    if (acc + len >= half && len > 0.0)
                        return new Line(Points[i - 1], Points[i]).PointAt((half - acc) / len);
                    acc += len;
                }
                return Points[n - 1];
            }
        }

        public override bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0.0;
            int n = Points.Count;
            if (n == 0) return false;
            if (n == 1) return true;
            double best = double.PositiveInfinity;
            for (int i = 0; i + 1 < n; i++)
            {
                Point3d a = Points[i], b = Points[i + 1];
                Vector3d d = b - a;
                double dd = d * d;
                double s = dd > 0.0 ? ((testPoint - a) * d) / dd : 0.0;
                if (s < 0.0) s = 0.0;
                else if (s > 1.0) s = 1.0;
                Point3d p = new Line(a, b).PointAt(s);
                double dist = p.DistanceToSquared(testPoint);
                if (dist < best)
                {
                    best = dist;
                    t = i + s;
                }
            }
            return true;
        }

        public override Polyline ControlPolygon() => new Polyline(Points);

        public override Curve DuplicateCurve() => new PolylineCurve(Points);

        /// <summary>Reverses the point order (the domain stays [0, Count − 1]).</summary>
        public override bool Reverse()
        {
            Points.Reverse();
            return true;
        }

        public override NurbsCurve ToNurbsCurve() => NurbsCurve.CreatePolyline(Points);

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(Points);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                var p = Points[i];
                p.Transform(xform);
                Points[i] = p;
            }
            return true;
        }
    }

    /// <summary>A curve made of one line segment; domain [0, length] at construction.</summary>
    public class LineCurve : Curve
    {
        internal Line Line;
        private Interval _domain;

        public LineCurve(Line line)
        {
            Line = line;
            _domain = new Interval(0.0, line.Length);
        }

        private LineCurve(Line line, Interval domain)
        {
            Line = line;
            _domain = domain;
        }

        public override Interval Domain => _domain;

        public override bool IsClosed => false;

        public override Point3d PointAtStart => Line.From;
        public override Point3d PointAtEnd => Line.To;
        public override Point3d PointAtMid => Line.PointAt(0.5);

        /// <summary>Normalised line parameter of curve parameter t.</summary>
        private double LineParameter(double t)
        {
            double len = _domain.T1 - _domain.T0;
            return len != 0.0 ? (t - _domain.T0) / len : 0.0;
        }

        public override Point3d PointAt(double t)
        {
            if (t == _domain.T0) return Line.From;
            if (t == _domain.T1) return Line.To;
            return Line.PointAt(LineParameter(t));
        }

        public override Vector3d TangentAt(double t)
        {
            Vector3d d = Line.Direction;
            d.Unitize();
            return d;
        }

        public override double GetLength() => Line.Length;

        public override bool ClosestPoint(Point3d testPoint, out double t)
        {
            Vector3d d = Line.Direction;
            double dd = d * d;
            double s = dd > 0.0 ? ((testPoint - Line.From) * d) / dd : 0.0;
            if (s < 0.0) s = 0.0;
            else if (s > 1.0) s = 1.0;
            t = _domain.T0 + s * (_domain.T1 - _domain.T0);
            return true;
        }

        public override Polyline ControlPolygon() => new Polyline(new[] { Line.From, Line.To });

        public override Curve DuplicateCurve() => new LineCurve(Line, _domain);

        /// <summary>Swaps the end points (the domain is kept).</summary>
        public override bool Reverse()
        {
            Line.Flip();
            return true;
        }

        public override NurbsCurve ToNurbsCurve() => NurbsCurve.CreateLine(Line, _domain);

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(new[] { Line.From, Line.To });
            return true;
        }

        /// <summary>Transforms the end points; the domain is kept.</summary>
        public override bool Transform(Transform xform)
        {
            Point3d a = Line.From, b = Line.To;
            a.Transform(xform);
            b.Transform(xform);
            Line = new Line(a, b);
            return true;
        }
    }

    /// <summary>Area and area centroid of a closed planar curve.</summary>
    public class AreaMassProperties
    {
        internal AreaMassProperties(double area, Point3d centroid)
        {
            Area = area;
            Centroid = centroid;
        }

        /// <summary>Absolute enclosed area.</summary>
        public double Area { get; }

        /// <summary>Area centroid.</summary>
        public Point3d Centroid { get; }

        /// <summary>Area properties of a closed planar curve; null for an open curve.</summary>
        /// <remarks>
        /// On the curve's polyline (exact for polyline-like curves, sampled otherwise): Area = |N|/2 with
        /// N the Newell normal (the absolute shoelace area for a curve in the XY plane), Centroid = the
        /// signed-area-weighted centroid of the fan triangles from the first vertex. Null when the curve
        /// is null or open. A zero-area loop gives Area 0 and the vertex average as Centroid.
        /// </remarks>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
            if (!CurveGeometry.TryGetVertices(closedPlanarCurve, out var pts, out _)) return null;
            int n = pts.Count;
            if (n < 2) return null;
            Point3d o = pts[0];
            // Newell normal of the loop, relative to the first vertex.
            double nx = 0, ny = 0, nz = 0;
            for (int i = 1; i + 1 < n; i++)
            {
                Vector3d a = pts[i] - o, b = pts[i + 1] - o;
                nx += a.Y * b.Z - a.Z * b.Y;
                ny += a.Z * b.X - a.X * b.Z;
                nz += a.X * b.Y - a.Y * b.X;
            }
            double len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (!(len > 0.0))
            {
                double ax = 0, ay = 0, az = 0;
                int m = n - 1 > 0 ? n - 1 : n;
                for (int i = 0; i < m; i++) { ax += pts[i].X; ay += pts[i].Y; az += pts[i].Z; }
                return new AreaMassProperties(0.0, new Point3d(ax / m, ay / m, az / m));
            }
            double ux = nx / len, uy = ny / len, uz = nz / len;
            double sw = 0, cx = 0, cy = 0, cz = 0;
            for (int i = 1; i + 1 < n; i++)
            {
                Vector3d a = pts[i] - o, b = pts[i + 1] - o;
                // Twice the signed area of triangle (o, p_i, p_i+1) along the unit normal.
                double w = (a.Y * b.Z - a.Z * b.Y) * ux + (a.Z * b.X - a.X * b.Z) * uy + (a.X * b.Y - a.Y * b.X) * uz;
                sw += w;
                cx += w * (a.X + b.X) / 3.0;
                cy += w * (a.Y + b.Y) / 3.0;
                cz += w * (a.Z + b.Z) / 3.0;
            }
            var centroid = new Point3d(o.X + cx / sw, o.Y + cy / sw, o.Z + cz / sw);
            return new AreaMassProperties(0.5 * len, centroid);
        }
    }

    /// <summary>Result of Curve.CreateBooleanRegions: per region, its boundary curves (outer first, then holes).</summary>
    public class CurveBooleanRegions
    {
        private readonly List<Curve[]> _regions;

        internal CurveBooleanRegions(List<Curve[]> regions)
        {
            _regions = regions ?? new List<Curve[]>();
        }

        public int RegionCount => _regions.Count;

        public Curve[] RegionCurves(int regionIndex) => _regions[regionIndex];
    }

    /// <summary>Shared helpers of the curve stand-ins (vertices of a curve, plane coordinates, division, joining).</summary>
    internal static class CurveGeometry
    {
        /// <summary>Samples used when a curve is not polyline-like.</summary>
        internal const int SampleCount = 256;

        /// <summary>
        /// Vertices of a polyline-like curve (PolylineCurve, LineCurve, degree-1 NurbsCurve) with the curve
        /// parameter at each vertex. Returns false for other curves.
        /// </summary>
        internal static bool TryGetExactVertices(Curve curve, out List<Point3d> points, out List<double> parameters)
        {
            points = null;
            parameters = null;
            switch (curve)
            {
                case PolylineCurve pc:
                    points = new List<Point3d>(pc.Points);
                    parameters = new List<double>(points.Count);
                    for (int i = 0; i < points.Count; i++) parameters.Add(i);
                    return true;
                case LineCurve lc:
                    points = new List<Point3d> { lc.Line.From, lc.Line.To };
                    parameters = new List<double> { lc.Domain.T0, lc.Domain.T1 };
                    return true;
                case NurbsCurve nc when nc.Degree == 1 && nc.ControlPoints != null && nc.Knots != null
                                        && nc.Knots.Length == nc.ControlPoints.Length + 2:
                    points = new List<Point3d>(nc.ControlPoints);
                    parameters = new List<double>(points.Count);
                    for (int i = 0; i < points.Count; i++) parameters.Add(nc.Knots[i + 1]);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Vertices of the curve: exact for polyline-like curves, otherwise SampleCount + 1 samples of
        /// PointAt over the domain (the last sample is PointAtEnd). False if the curve cannot be evaluated.
        /// </summary>
        internal static bool TryGetVertices(Curve curve, out List<Point3d> points, out List<double> parameters)
        {
            if (curve == null)
            {
                points = null;
                parameters = null;
                return false;
            }
            if (TryGetExactVertices(curve, out points, out parameters)) return true;
            try
            {
                Interval d = curve.Domain;
                points = new List<Point3d>(SampleCount + 1);
                parameters = new List<double>(SampleCount + 1);
                for (int i = 0; i <= SampleCount; i++)
                {
                    double t = i == SampleCount ? d.T1 : d.T0 + (d.T1 - d.T0) * i / SampleCount;
                    parameters.Add(t);
                    points.Add(i == 0 ? curve.PointAtStart : i == SampleCount ? curve.PointAtEnd : curve.PointAt(t));
                }
                return true;
            }
            catch (NotImplementedException)
            {
                points = null;
                parameters = null;
                return false;
            }
        }

        /// <summary>Coordinates of p in the plane's frame (relative to its origin).</summary>
        internal static void ToPlane(Plane plane, Point3d p, out double u, out double v)
        {
            Vector3d d = p - plane.Origin;
            u = d * plane.XAxis;
            v = d * plane.YAxis;
        }

        /// <summary>Distance from (px, py) to the finite 2D segment (ax, ay)–(bx, by).</summary>
        internal static double SegmentDistance2D(double ax, double ay, double bx, double by, double px, double py)
        {
            double dx = bx - ax, dy = by - ay;
            double dd = dx * dx + dy * dy;
            double t = dd > 0.0 ? ((px - ax) * dx + (py - ay) * dy) / dd : 0.0;
            if (t < 0.0) t = 0.0;
            else if (t > 1.0) t = 1.0;
            double qx = ax + t * dx - px, qy = ay + t * dy - py;
            return Math.Sqrt(qx * qx + qy * qy);
        }

        /// <summary>See Curve.DivideByCount.</summary>
        internal static double[] DivideByCount(Curve curve, int n, bool includeEnds, out Point3d[] points)
        {
            points = null;
            bool closed = curve.IsClosed;
            int kFirst = includeEnds ? 0 : 1;
            int kLast = includeEnds ? (closed ? n - 1 : n) : n - 1;
            int count = kLast - kFirst + 1;
            if (count < 0) count = 0;
            var pts = new Point3d[count];
            var prm = new double[count];

            if (TryGetExactVertices(curve, out var v, out var vp))
            {
                int m = v.Count;
                if (m < 2) return null;
                var cum = new double[m];
                for (int i = 1; i < m; i++) cum[i] = cum[i - 1] + v[i - 1].DistanceTo(v[i]);
                double total = cum[m - 1];
                if (!(total > 0.0)) return null;
                int j = 0;
                for (int k = kFirst; k <= kLast; k++)
                {
                    int idx = k - kFirst;
                    if (k == 0) { pts[idx] = v[0]; prm[idx] = vp[0]; continue; }
                    if (k == n) { pts[idx] = v[m - 1]; prm[idx] = vp[m - 1]; continue; }
                    double target = total * k / n;
                    while (j < m - 2 && cum[j + 1] < target) j++;
                    while (j < m - 2 && !(cum[j + 1] > cum[j])) j++;
                    double len = cum[j + 1] - cum[j];
                    double s = len > 0.0 ? (target - cum[j]) / len : 0.0;
                    if (s < 0.0) s = 0.0;
                    else if (s > 1.0) s = 1.0;
                    pts[idx] = s == 0.0 ? v[j] : s == 1.0 ? v[j + 1] : new Line(v[j], v[j + 1]).PointAt(s);
                    prm[idx] = vp[j] + s * (vp[j + 1] - vp[j]);
                }
                points = pts;
                return prm;
            }

            // Generic curve: chord-length table over the domain, then linear inversion per sample interval.
            Interval d = curve.Domain;
            int samples = Math.Max(1024, 64 * n);
            var ts = new double[samples + 1];
            var cl = new double[samples + 1];
            Point3d prev = curve.PointAtStart;
            ts[0] = d.T0;
            for (int i = 1; i <= samples; i++)
            {
                ts[i] = i == samples ? d.T1 : d.T0 + (d.T1 - d.T0) * i / samples;
                Point3d p = i == samples ? curve.PointAtEnd : curve.PointAt(ts[i]);
                cl[i] = cl[i - 1] + prev.DistanceTo(p);
                prev = p;
            }
            double length = cl[samples];
            if (!(length > 0.0)) return null;
            int q = 0;
            for (int k = kFirst; k <= kLast; k++)
            {
                int idx = k - kFirst;
                if (k == 0) { pts[idx] = curve.PointAtStart; prm[idx] = d.T0; continue; }
                if (k == n) { pts[idx] = curve.PointAtEnd; prm[idx] = d.T1; continue; }
                double target = length * k / n;
                while (q < samples - 1 && cl[q + 1] < target) q++;
                double len = cl[q + 1] - cl[q];
                double s = len > 0.0 ? (target - cl[q]) / len : 0.0;
                double t = ts[q] + s * (ts[q + 1] - ts[q]);
                prm[idx] = t;
                pts[idx] = curve.PointAt(t);
            }
            points = pts;
            return prm;
        }

        /// <summary>See Curve.JoinCurves.</summary>
        internal static Curve[] Join(IEnumerable<Curve> inputCurves)
        {
            var result = new List<Curve>();
            if (inputCurves == null) return result.ToArray();
            double tol = 2.1 * (RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001);
            var curves = inputCurves.Where(c => c != null).ToList();
            // Open polyline-like pieces available for chaining (null for curves passed through).
            var pieces = new List<Point3d>[curves.Count];
            for (int i = 0; i < curves.Count; i++)
            {
                if (!curves[i].IsClosed && TryGetExactVertices(curves[i], out var pts, out _) && pts.Count >= 2)
                    pieces[i] = pts;
            }
            var used = new bool[curves.Count];
            for (int i = 0; i < curves.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                if (pieces[i] == null)
                {
                    result.Add(curves[i].DuplicateCurve());
                    continue;
                }
                var chain = new List<Point3d>(pieces[i]);
                bool closed = false;
                // Grow the tail as far as it goes, then the head, so a chain starts with its first piece
                // whenever possible.
                foreach (bool atTail in new[] { true, false })
                {
                    bool grown = true;
                    while (grown && !closed)
                    {
                        grown = false;
                        for (int j = 0; j < curves.Count && !closed; j++)
                        {
                            if (used[j] || pieces[j] == null) continue;
                            var pj = pieces[j];
                            Point3d head = chain[0], tail = chain[chain.Count - 1];
                            if (atTail && tail.DistanceTo(pj[0]) <= tol)
                                chain.AddRange(pj.Skip(1));
                            else if (atTail && tail.DistanceTo(pj[pj.Count - 1]) <= tol)
                                chain.AddRange(Enumerable.Reverse(pj).Skip(1));
                            else if (!atTail && head.DistanceTo(pj[pj.Count - 1]) <= tol)
                                chain.InsertRange(0, pj.Take(pj.Count - 1));
                            else if (!atTail && head.DistanceTo(pj[0]) <= tol)
                                chain.InsertRange(0, Enumerable.Reverse(pj).Take(pj.Count - 1));
                            else
                                continue;
                            used[j] = true;
                            grown = true;
                            if (chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol)
                            {
                                chain[chain.Count - 1] = chain[0];
                                closed = true;
                            }
                        }
                    }
                }
                if (!closed && chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol)
                    chain[chain.Count - 1] = chain[0];
                if (curves[i] is PolylineCurve || chain.Count != pieces[i].Count)
                    result.Add(new PolylineCurve(chain));
                else
                    result.Add(curves[i].DuplicateCurve());
            }
            return result.ToArray();
        }
    }
}
