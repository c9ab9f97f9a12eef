// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// mesh intersections of Rhino.Geometry.Intersect.Intersection (rays, lines, polylines).
// Written from the plug-in's callers. Must be safe to call concurrently.
//
// All queries go through the mesh's MeshRayIndex (MeshRayIndex.cs): a uniform XY grid over the
// mesh triangles, built once per mesh version under a lock and read-only afterwards, so concurrent
// calls on one shared mesh are safe as long as nobody edits the mesh meanwhile.
// Ray and line tests are exact 3D Möller–Trumbore tests with an inclusive barycentric slack
// (MeshRayIndex.BaryEps): hits on triangle edges (a wall's vertical edge at a corner, a quad's
// diagonal) count; a ray or line parallel to a triangle's plane (e.g. lying in a wall) never hits it.

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        /// <summary>First hit parameter t ≥ 0 (in units of the direction vector's length); negative on a miss.</summary>
        public static double MeshRay(Mesh mesh, Ray3d ray) => MeshRay(mesh, ray, out _);

        /// <summary>
        /// As MeshRay; meshFaceIndices = all faces touched at the first hit (hits within the index's
        /// distance tolerance of it, in increasing face order), null on a miss. A hit slightly behind
        /// the start (within the tolerance) is reported as t = 0.
        /// </summary>
        public static double MeshRay(Mesh mesh, Ray3d ray, out int[] meshFaceIndices)
        {
            meshFaceIndices = null;
            if (mesh == null) return -1.0;
            var index = MeshRayIndex.Get(mesh);
            var d = ray.Direction;
            double dLen = d.Length;
            if (!(dLen > 0) || double.IsInfinity(dLen)) return -1.0;
            var hits = new Dictionary<int, double>();
            index.Cast(ray.Position, d, 0.0, double.PositiveInfinity, true, hits);
            if (hits.Count == 0) return -1.0;
            double best = double.PositiveInfinity;
            foreach (var t in hits.Values) if (t < best) best = t;
            double tol = index.DistTol / dLen;
            var faces = new List<int>();
            foreach (var kv in hits) if (kv.Value <= best + tol) faces.Add(kv.Key);
            faces.Sort();
            meshFaceIndices = faces.ToArray();
            return Math.Max(0.0, best);
        }

        /// <summary>All intersection points of the finite segment with the mesh; empty, not null, when none.</summary>
        public static Point3d[] MeshLine(Mesh mesh, Line line) => MeshLine(mesh, line, out _);

        /// <summary>
        /// As MeshLine, with the index of the face of each point: one point per face the closed segment
        /// meets (end points included), ordered along the line (ties by face index). Empty arrays when
        /// none. A segment lying in a face's plane does not meet that face.
        /// </summary>
        public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds)
        {
            faceIds = new int[0];
            if (mesh == null) return new Point3d[0];
            var index = MeshRayIndex.Get(mesh);
            var p = line.From;
            var d = line.To - line.From;
            if (!(d.Length > 0)) return new Point3d[0];
            var hits = new Dictionary<int, double>();
            index.Cast(p, d, 0.0, 1.0, false, hits);
            if (hits.Count == 0) return new Point3d[0];
            var list = hits.Select(kv => (face: kv.Key, t: Math.Max(0.0, Math.Min(1.0, kv.Value))))
                           .OrderBy(h => h.t).ThenBy(h => h.face).ToList();
            faceIds = list.Select(h => h.face).ToArray();
            return list.Select(h => line.PointAt(h.t)).ToArray();
        }

        /// <summary>
        /// For a polyline coplanar with a horizontal mesh (the grid mesh at z = 0): the faces whose open
        /// interior some polyline segment passes through, tested in XY. A segment running exactly along
        /// face edges, or touching a face only at an edge or corner, does not count, so a wall on a grid
        /// line removes no cell. faceIds are in order of first meeting along the polyline; each point is
        /// where the segment enters that face's interior (z = the segment's). Empty arrays when none.
        /// </summary>
        public static Point3d[] MeshPolyline(Mesh mesh, PolylineCurve curve, out int[] faceIds)
        {
            faceIds = new int[0];
            if (mesh == null || curve == null || !curve.TryGetPolyline(out var pl) || pl == null || pl.Count < 2)
                return new Point3d[0];
            var index = MeshRayIndex.Get(mesh);
            var pts = mesh.Vertices.Points;
            var faces = mesh.Faces.Items;
            double eps = index.DistTol;
            var seen = new HashSet<int>();
            var ids = new List<int>();
            var hitPts = new List<Point3d>();
            for (int s = 0; s + 1 < pl.Count; s++)
            {
                Point3d a = pl[s], b = pl[s + 1];
                var d = b - a;
                if (d.X == 0 && d.Y == 0) continue;
                var cands = index.CandidateFacesAlong(a, d).ToList();
                var found = new List<(double t, int face)>();
                foreach (int fi in cands)
                {
                    if (seen.Contains(fi)) continue;
                    var f = faces[fi];
                    var poly = f.IsQuad ? new[] { pts[f.A], pts[f.B], pts[f.C], pts[f.D] } : new[] { pts[f.A], pts[f.B], pts[f.C] };
                    if (SegmentEntersOpenPolygonXY(a, d, poly, eps, out double tIn))
                        found.Add((tIn, fi));
                }
                foreach (var (t, fi) in found.OrderBy(h => h.t).ThenBy(h => h.face))
                {
                    if (!seen.Add(fi)) continue;
                    ids.Add(fi);
                    hitPts.Add(a + d * t);
                }
            }
            faceIds = ids.ToArray();
            return hitPts.ToArray();
        }

        /// <summary>
        /// Whether the XY segment a + t·d, t ∈ [0, 1], meets the interior of the convex polygon shrunk by
        /// eps (Cyrus–Beck clipping against each edge's inward half-plane). tIn = entry parameter.
        /// </summary>
        private static bool SegmentEntersOpenPolygonXY(Point3d a, Vector3d d, Point3d[] poly, double eps, out double tIn)
        {
            tIn = 0;
            int m = poly.Length;
            double area2 = 0;
            for (int k = 0; k < m; k++)
            {
                var p = poly[k]; var q = poly[(k + 1) % m];
                area2 += p.X * q.Y - q.X * p.Y;
            }
            if (Math.Abs(area2) <= eps * eps) return false;
            double sign = area2 > 0 ? 1 : -1;
            double lo = 0, hi = 1;
            for (int k = 0; k < m; k++)
            {
                var p = poly[k]; var q = poly[(k + 1) % m];
                double ex = q.X - p.X, ey = q.Y - p.Y;
                double len = Math.Sqrt(ex * ex + ey * ey);
                if (len == 0) continue;
                double nx = -ey * sign / len, ny = ex * sign / len; // inward unit normal
                double f0 = nx * (a.X - p.X) + ny * (a.Y - p.Y);     // signed distance at t = 0
                double fd = nx * d.X + ny * d.Y;                      // its change per unit t
                if (fd == 0)
                {
                    if (f0 <= eps) return false;
                    continue;
                }
                double tc = (eps - f0) / fd;
                if (fd > 0) { if (tc > lo) lo = tc; }
                else { if (tc < hi) hi = tc; }
                if (lo >= hi) return false;
            }
            tIn = lo;
            return lo < hi;
        }
    }
}
