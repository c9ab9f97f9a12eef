// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// Rhino.Geometry.Polyline, an ordered list of points. Written from the plug-in's callers.

namespace Rhino.Geometry
{
    using Rhino.Collections;

    /// <summary>An ordered list of points joined by straight segments.</summary>
    public class Polyline : Point3dList
    {
        public Polyline() { }

        public Polyline(int initialCapacity) : base(initialCapacity) { }

        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        /// <summary>Count &gt; 2 and the last point exactly equals the first.</summary>
        public bool IsClosed => Count > 2 && this[0] == this[Count - 1];

        /// <summary>Sum of the segment lengths.</summary>
        public double Length
        {
            get
            {
                double len = 0.0;
                for (int i = 1; i < Count; i++) len += this[i - 1].DistanceTo(this[i]);
                return len;
            }
        }

        /// <summary>Count − 1 segments in order; null when Count &lt; 2.</summary>
        public Line[] GetSegments()
        {
            if (Count < 2) return null;
            var segs = new Line[Count - 1];
            for (int i = 0; i < segs.Length; i++) segs[i] = new Line(this[i], this[i + 1]);
            return segs;
        }

        /// <summary>
        /// Length-weighted average of the segment midpoints. For a single point, that point; when all
        /// segments have zero length, the average of the points; Point3d.Unset when empty.
        /// </summary>
        public Point3d CenterPoint()
        {
            int n = Count;
            if (n == 0) return Point3d.Unset;
            if (n == 1) return this[0];
            double sx = 0, sy = 0, sz = 0, total = 0;
            for (int i = 1; i < n; i++)
            {
                Point3d a = this[i - 1], b = this[i];
                double len = a.DistanceTo(b);
                sx += len * 0.5 * (a.X + b.X);
                sy += len * 0.5 * (a.Y + b.Y);
                sz += len * 0.5 * (a.Z + b.Z);
                total += len;
            }
            if (total > 0.0) return new Point3d(sx / total, sy / total, sz / total);
            double ax = 0, ay = 0, az = 0;
            foreach (var p in this)
            {
                ax += p.X; ay += p.Y; az += p.Z;
            }
            return new Point3d(ax / n, ay / n, az / n);
        }

        /// <summary>
        /// Removes every interior vertex where the polyline turns by at most angleTolerance (radians),
        /// and exact duplicate vertices. The turn at a vertex is measured between the incoming segment
        /// (from the last kept vertex) and the outgoing segment. With includeSeam, the start/end vertex
        /// of a closed polyline is tested too; when it goes, the polyline starts at the next kept vertex
        /// and is re-closed there. Never reduces a closed polyline below a triangle or an open one below
        /// one segment. Returns true when vertices were removed.
        /// </summary>
        public bool MergeColinearSegments(double angleTolerance, bool includeSeam)
        {
            int n = Count;
            if (n < 3) return false;
            bool closed = IsClosed;
            var pts = new List<Point3d>(Items);

            // Interior pass, walking from the start; the seam (index 0 and n−1) is kept here.
            var kept = new List<Point3d>(n) { pts[0] };
            for (int i = 1; i < n - 1; i++)
            {
                Point3d prev = kept[kept.Count - 1];
                Point3d cur = pts[i];
                Point3d next = pts[i + 1];
                if (IsMergeable(prev, cur, next, angleTolerance)) continue;
                kept.Add(cur);
            }
            kept.Add(pts[n - 1]);

            // The last interior vertex was compared against pts[n−1]; the end vertex itself is never
            // removed by the interior pass. An exact duplicate at the end collapses onto the end.
            if (kept.Count > 2 && kept[kept.Count - 2] == kept[kept.Count - 1]) kept.RemoveAt(kept.Count - 2);

            if (closed && includeSeam)
            {
                // kept = [s, a, b, ..., s]: drop s while it is a straight (or duplicate) joint and at
                // least a triangle remains, then start at the next kept vertex.
                while (kept.Count > 4)
                {
                    Point3d prev = kept[kept.Count - 2];
                    Point3d seam = kept[0];
                    Point3d next = kept[1];
                    if (!IsMergeable(prev, seam, next, angleTolerance)) break;
                    kept.RemoveAt(kept.Count - 1);
                    kept.RemoveAt(0);
                    kept.Add(kept[0]);
                }
            }

            if (closed && kept.Count < 4) return false; // degenerate: leave unchanged
            if (kept.Count < 2) return false;
            if (kept.Count == n) return false;
            Items.Clear();
            Items.AddRange(kept);
            return true;
        }

        /// <summary>True when the vertex cur can go: a zero-length side, or a turn of at most angleTol.</summary>
        private static bool IsMergeable(Point3d prev, Point3d cur, Point3d next, double angleTol)
        {
            Vector3d a = cur - prev;
            Vector3d b = next - cur;
            double la = a.Length, lb = b.Length;
            if (la == 0.0 || lb == 0.0) return true;
            double c = (a * b) / (la * lb);
            if (c > 1.0) c = 1.0;
            else if (c < -1.0) c = -1.0;
            double turn = Math.Acos(c);
            return turn <= angleTol;
        }

        /// <summary>
        /// Douglas–Peucker simplification with both end points fixed (for a closed polyline the seam
        /// vertex is kept). A vertex is kept when its distance to the current chord (finite segment) is
        /// greater than tolerance. Returns the number of removed vertices; 0 when Count &lt; 3, or when
        /// closed and Count &lt; 5, or when the result would no longer be a closed triangle.
        /// </summary>
        public int ReduceSegments(double tolerance)
        {
            int n = Count;
            if (n < 3) return 0;
            bool closed = IsClosed;
            if (closed && n < 5) return 0;
            var keep = new bool[n];
            keep[0] = keep[n - 1] = true;
            var stack = new Stack<(int, int)>();
            stack.Push((0, n - 1));
            while (stack.Count > 0)
            {
                var (i0, i1) = stack.Pop();
                if (i1 - i0 < 2) continue;
                Point3d a = this[i0], b = this[i1];
                double best = -1.0;
                int bestIndex = -1;
                for (int k = i0 + 1; k < i1; k++)
                {
                    double d = SegmentDistance(a, b, this[k]);
                    if (d > best)
                    {
                        best = d;
                        bestIndex = k;
                    }
                }
                if (best > tolerance)
                {
                    keep[bestIndex] = true;
                    stack.Push((i0, bestIndex));
                    stack.Push((bestIndex, i1));
                }
            }
            int kept = 0;
            for (int i = 0; i < n; i++) if (keep[i]) kept++;
            int removed = n - kept;
            if (removed == 0) return 0;
            if (closed && kept < 4) return 0;
            var result = new List<Point3d>(kept);
            for (int i = 0; i < n; i++) if (keep[i]) result.Add(this[i]);
            Items.Clear();
            Items.AddRange(result);
            return removed;
        }

        /// <summary>Distance from p to the finite segment a–b (to a when the segment has zero length).</summary>
        internal static double SegmentDistance(Point3d a, Point3d b, Point3d p)
        {
            Vector3d d = b - a;
            double dd = d * d;
            if (!(dd > 0.0)) return a.DistanceTo(p);
            double t = ((p - a) * d) / dd;
            if (t <= 0.0) return a.DistanceTo(p);
            if (t >= 1.0) return b.DistanceTo(p);
            Point3d q = new Point3d(a.X + t * d.X, a.Y + t * d.Y, a.Z + t * d.Z);
            return q.DistanceTo(p);
        }

        /// <summary>A PolylineCurve holding a copy of these points.</summary>
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);

        /// <summary>A degree-1 NURBS curve through these points, with parameter i at vertex i.</summary>
        public NurbsCurve ToNurbsCurve() => NurbsCurve.CreatePolyline(this);
    }
}
