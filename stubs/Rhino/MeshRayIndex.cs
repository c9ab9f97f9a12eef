// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// not a RhinoCommon type. The acceleration structure behind the mesh intersections of
// Intersect.Mesh.cs and Mesh.ClosestMeshPoint, written for the plug-in's callers:
// one floor plan at z = 0 whose walls are vertical triangles, rays and lines at z = 0.
//
// The mesh's faces are split into triangles (quads along A–C) and registered in a uniform 2D grid
// over their XY projections (each triangle in every cell its padded projection overlaps). Casts walk
// the grid cells along the ray's XY projection in order (a 2D DDA) and run an exact 3D
// Möller–Trumbore test on the triangles found, so non-vertical meshes work too.
//
// Thread safety: an index is immutable once built. Get() returns the mesh's cached index when it
// was built for the mesh's current Version, otherwise builds one under the mesh's CacheLock.
// Concurrent queries on an unchanging mesh are therefore safe.

namespace Rhino.Geometry
{
    internal sealed class MeshRayIndex
    {
        /// <summary>Barycentric slack of the inclusive triangle test (hits on edges and diagonals count).</summary>
        internal const double BaryEps = 1e-9;

        /// <summary>A ray is parallel to a triangle's plane when |d·n| ≤ ParallelEps·|d|·|n| (n = e1 × e2).</summary>
        internal const double ParallelEps = 1e-10;

        internal readonly int Version;
        internal readonly int VertexCount, FaceCount;

        // Triangles: corners and the mesh face they come from.
        internal readonly Point3d[] TA, TB, TC;
        internal readonly int[] TFace;
        internal readonly int TriCount;

        // Grid over the padded XY bounds.
        private readonly double _minX, _minY, _maxX, _maxY, _cw, _ch;
        private readonly int _nx, _ny;
        private readonly int[] _cellStart; // length nx*ny + 1
        private readonly int[] _cellTris;

        /// <summary>Distance below which two hits are the same point, and the registration padding.</summary>
        internal readonly double DistTol;
        private readonly double _pad;

        internal static MeshRayIndex Get(Mesh mesh)
        {
            var idx = mesh.RayIndexCache;
            int v = mesh.Version;
            if (idx != null && idx.Version == v && idx.Matches(mesh)) return idx;
            lock (mesh.CacheLock)
            {
                idx = mesh.RayIndexCache;
                v = mesh.Version;
                if (idx != null && idx.Version == v && idx.Matches(mesh)) return idx;
                idx = new MeshRayIndex(mesh, v);
                mesh.RayIndexCache = idx;
                return idx;
            }
        }

        private bool Matches(Mesh mesh) => mesh.Vertices.Points.Count == VertexCount && mesh.Faces.Items.Count == FaceCount;

        private MeshRayIndex(Mesh mesh, int version)
        {
            Version = version;
            var pts = mesh.Vertices.Points;
            var faces = mesh.Faces.Items;
            VertexCount = pts.Count;
            FaceCount = faces.Count;

            var ta = new List<Point3d>(); var tb = new List<Point3d>(); var tc = new List<Point3d>(); var tf = new List<int>();
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var f = faces[fi];
                if (!mesh.FaceIndicesValid(f)) continue;
                ta.Add(pts[f.A]); tb.Add(pts[f.B]); tc.Add(pts[f.C]); tf.Add(fi);
                if (f.IsQuad) { ta.Add(pts[f.A]); tb.Add(pts[f.C]); tc.Add(pts[f.D]); tf.Add(fi); }
            }
            TA = ta.ToArray(); TB = tb.ToArray(); TC = tc.ToArray(); TFace = tf.ToArray();
            TriCount = TA.Length;

            double x0 = double.PositiveInfinity, y0 = double.PositiveInfinity, x1 = double.NegativeInfinity, y1 = double.NegativeInfinity;
            double zAbs = 0;
            for (int i = 0; i < TriCount; i++)
            {
                foreach (var p in new[] { TA[i], TB[i], TC[i] })
                {
                    x0 = Math.Min(x0, p.X); x1 = Math.Max(x1, p.X);
                    y0 = Math.Min(y0, p.Y); y1 = Math.Max(y1, p.Y);
                    zAbs = Math.Max(zAbs, Math.Abs(p.Z));
                }
            }
            if (TriCount == 0) { x0 = y0 = 0; x1 = y1 = 1; }
            double extent = Math.Max(Math.Max(x1 - x0, y1 - y0), Math.Max(Math.Max(Math.Abs(x0), Math.Abs(x1)), Math.Max(Math.Max(Math.Abs(y0), Math.Abs(y1)), zAbs)));
            DistTol = 1e-9 * Math.Max(1.0, extent);
            _pad = 10 * DistTol;

            _minX = x0 - _pad; _minY = y0 - _pad; _maxX = x1 + _pad; _maxY = y1 + _pad;
            double w = _maxX - _minX, h = _maxY - _minY;
            // About two cells per triangle, shaped like the bounds, at most 512 per axis.
            double target = Math.Max(1, Math.Min(2.0 * TriCount, 512.0 * 512.0));
            int nx = (int)Math.Ceiling(Math.Sqrt(target * w / h));
            nx = Math.Max(1, Math.Min(512, nx));
            int ny = (int)Math.Ceiling(target / nx);
            ny = Math.Max(1, Math.Min(512, ny));
            _nx = nx; _ny = ny;
            _cw = w / nx; _ch = h / ny;

            var cellLists = new List<int>[nx * ny];
            for (int t = 0; t < TriCount; t++)
            {
                Point3d a = TA[t], b = TB[t], c = TC[t];
                double bx0 = Math.Min(a.X, Math.Min(b.X, c.X)) - _pad, bx1 = Math.Max(a.X, Math.Max(b.X, c.X)) + _pad;
                double by0 = Math.Min(a.Y, Math.Min(b.Y, c.Y)) - _pad, by1 = Math.Max(a.Y, Math.Max(b.Y, c.Y)) + _pad;
                int ix0 = CellX(bx0), ix1 = CellX(bx1), iy0 = CellY(by0), iy1 = CellY(by1);
                for (int ix = ix0; ix <= ix1; ix++)
                    for (int iy = iy0; iy <= iy1; iy++)
                    {
                        double rx0 = _minX + ix * _cw - _pad, rx1 = _minX + (ix + 1) * _cw + _pad;
                        double ry0 = _minY + iy * _ch - _pad, ry1 = _minY + (iy + 1) * _ch + _pad;
                        if (!TriangleOverlapsRect(a, b, c, rx0, ry0, rx1, ry1)) continue;
                        int ci = iy * nx + ix;
                        (cellLists[ci] ??= new List<int>()).Add(t);
                    }
            }
            _cellStart = new int[nx * ny + 1];
            int total = 0;
            for (int i = 0; i < cellLists.Length; i++) { _cellStart[i] = total; total += cellLists[i]?.Count ?? 0; }
            _cellStart[cellLists.Length] = total;
            _cellTris = new int[total];
            for (int i = 0; i < cellLists.Length; i++)
                cellLists[i]?.CopyTo(_cellTris, _cellStart[i]);
        }

        private int CellX(double x) => Math.Max(0, Math.Min(_nx - 1, (int)Math.Floor((x - _minX) / _cw)));
        private int CellY(double y) => Math.Max(0, Math.Min(_ny - 1, (int)Math.Floor((y - _minY) / _ch)));

        /// <summary>Separating-axis test of a triangle's XY projection against an axis-aligned rectangle.</summary>
        private static bool TriangleOverlapsRect(Point3d a, Point3d b, Point3d c, double rx0, double ry0, double rx1, double ry1)
        {
            if (Math.Max(a.X, Math.Max(b.X, c.X)) < rx0 || Math.Min(a.X, Math.Min(b.X, c.X)) > rx1) return false;
            if (Math.Max(a.Y, Math.Max(b.Y, c.Y)) < ry0 || Math.Min(a.Y, Math.Min(b.Y, c.Y)) > ry1) return false;
            var p = new[] { a, b, c };
            for (int k = 0; k < 3; k++)
            {
                var s = p[k]; var e = p[(k + 1) % 3];
                double nx = -(e.Y - s.Y), ny = e.X - s.X;
                if (nx == 0 && ny == 0) continue;
                double t0 = double.PositiveInfinity, t1 = double.NegativeInfinity;
                foreach (var q in p) { double d = nx * q.X + ny * q.Y; t0 = Math.Min(t0, d); t1 = Math.Max(t1, d); }
                double r0 = double.PositiveInfinity, r1 = double.NegativeInfinity;
                foreach (var (qx, qy) in new[] { (rx0, ry0), (rx1, ry0), (rx0, ry1), (rx1, ry1) })
                { double d = nx * qx + ny * qy; r0 = Math.Min(r0, d); r1 = Math.Max(r1, d); }
                if (t1 < r0 || r1 < t0) return false;
            }
            return true;
        }

        // ---- ray / segment casting --------------------------------------------------------------

        /// <summary>
        /// Möller–Trumbore with an inclusive barycentric test. Returns false when the ray is parallel to
        /// the triangle's plane (including lying in it) or misses; t is in units of |d|.
        /// </summary>
        internal bool RayTriangle(int tri, Point3d p, Vector3d d, double dLen, out double t)
        {
            t = 0;
            Point3d a = TA[tri];
            Vector3d e1 = TB[tri] - a, e2 = TC[tri] - a;
            Vector3d pv = Vector3d.CrossProduct(d, e2);
            double det = e1 * pv;
            double nLen = Vector3d.CrossProduct(e1, e2).Length;
            if (!(Math.Abs(det) > ParallelEps * dLen * nLen)) return false;
            double inv = 1.0 / det;
            Vector3d tv = p - a;
            double u = (tv * pv) * inv;
            if (u < -BaryEps || u > 1 + BaryEps) return false;
            Vector3d qv = Vector3d.CrossProduct(tv, e1);
            double v = (d * qv) * inv;
            if (v < -BaryEps || u + v > 1 + BaryEps) return false;
            t = (e2 * qv) * inv;
            return true;
        }

        /// <summary>
        /// Collects (t, face) hits of the ray p + t·d with t in [tLo − tol, tHi + tol] (tol = DistTol/|d|),
        /// visiting grid cells in ray order. With firstOnly the walk stops once the best hit lies within
        /// the cells already visited; then hits only contain candidates from those cells (the first hit
        /// and every face touching it are among them). Each face appears once, with its smallest t.
        /// </summary>
        internal void Cast(Point3d p, Vector3d d, double tLo, double tHi, bool firstOnly, Dictionary<int, double> hits)
        {
            double dLen = d.Length;
            if (!(dLen > 0) || double.IsInfinity(dLen) || TriCount == 0) return;
            double tol = DistTol / dLen;
            double lo = tLo - tol, hi = tHi + tol;
            double best = double.PositiveInfinity;

            void TestCell(int ci)
            {
                for (int k = _cellStart[ci]; k < _cellStart[ci + 1]; k++)
                {
                    int tri = _cellTris[k];
                    if (!RayTriangle(tri, p, d, dLen, out double t)) continue;
                    if (t < lo || t > hi) continue;
                    int face = TFace[tri];
                    if (!hits.TryGetValue(face, out double old) || t < old) hits[face] = t;
                    if (t < best) best = t;
                }
            }

            double dxy = Math.Sqrt(d.X * d.X + d.Y * d.Y);
            if (dxy <= 1e-12 * dLen)
            {
                // (Nearly) vertical ray: it stays in the cell of its start point.
                if (p.X < _minX || p.X > _maxX || p.Y < _minY || p.Y > _maxY) return;
                TestCell(CellY(p.Y) * _nx + CellX(p.X));
                return;
            }

            // Clip the parameter range to the grid rectangle (slab method).
            double t0 = lo, t1 = hi;
            if (!ClipSlab(p.X, d.X, _minX, _maxX, ref t0, ref t1)) return;
            if (!ClipSlab(p.Y, d.Y, _minY, _maxY, ref t0, ref t1)) return;
            if (t0 > t1) return;

            double sx = p.X + t0 * d.X, sy = p.Y + t0 * d.Y;
            int ix = CellX(sx), iy = CellY(sy);
            int stepX = d.X > 0 ? 1 : d.X < 0 ? -1 : 0;
            int stepY = d.Y > 0 ? 1 : d.Y < 0 ? -1 : 0;
            double tMaxX = stepX > 0 ? (_minX + (ix + 1) * _cw - p.X) / d.X : stepX < 0 ? (_minX + ix * _cw - p.X) / d.X : double.PositiveInfinity;
            double tMaxY = stepY > 0 ? (_minY + (iy + 1) * _ch - p.Y) / d.Y : stepY < 0 ? (_minY + iy * _ch - p.Y) / d.Y : double.PositiveInfinity;
            double tDX = stepX != 0 ? _cw / Math.Abs(d.X) : double.PositiveInfinity;
            double tDY = stepY != 0 ? _ch / Math.Abs(d.Y) : double.PositiveInfinity;

            int guard = _nx + _ny + 4;
            while (guard-- > 0)
            {
                TestCell(iy * _nx + ix);
                double exit = Math.Min(tMaxX, tMaxY);
                if (firstOnly && best <= exit) return;
                if (exit > t1) return;
                if (tMaxX < tMaxY) { ix += stepX; tMaxX += tDX; }
                else { iy += stepY; tMaxY += tDY; }
                if (ix < 0 || ix >= _nx || iy < 0 || iy >= _ny) return;
            }
        }

        private static bool ClipSlab(double p, double d, double min, double max, ref double t0, ref double t1)
        {
            if (d == 0) return p >= min && p <= max;
            double a = (min - p) / d, b = (max - p) / d;
            if (a > b) { var s = a; a = b; b = s; }
            if (a > t0) t0 = a;
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        /// <summary>Faces whose padded triangle projections overlap the cells along the XY segment p → p + d (t in [0, 1]).</summary>
        internal HashSet<int> CandidateFacesAlong(Point3d p, Vector3d d)
        {
            var faces = new HashSet<int>();
            if (TriCount == 0) return faces;
            double x0 = Math.Min(p.X, p.X + d.X), x1 = Math.Max(p.X, p.X + d.X);
            double y0 = Math.Min(p.Y, p.Y + d.Y), y1 = Math.Max(p.Y, p.Y + d.Y);
            if (x1 < _minX || x0 > _maxX || y1 < _minY || y0 > _maxY) return faces;
            // Cells of the segment's bounding box, filtered by a segment–rectangle overlap test.
            int ix0 = CellX(x0), ix1 = CellX(x1), iy0 = CellY(y0), iy1 = CellY(y1);
            var q = p + d;
            for (int ix = ix0; ix <= ix1; ix++)
                for (int iy = iy0; iy <= iy1; iy++)
                {
                    double rx0 = _minX + ix * _cw - _pad, rx1 = _minX + (ix + 1) * _cw + _pad;
                    double ry0 = _minY + iy * _ch - _pad, ry1 = _minY + (iy + 1) * _ch + _pad;
                    if (!TriangleOverlapsRect(p, q, q, rx0, ry0, rx1, ry1)) continue;
                    int ci = iy * _nx + ix;
                    for (int k = _cellStart[ci]; k < _cellStart[ci + 1]; k++) faces.Add(TFace[_cellTris[k]]);
                }
            return faces;
        }

        // ---- closest point ----------------------------------------------------------------------

        internal MeshPoint ClosestPoint(Point3d q, double maxDistance)
        {
            if (TriCount == 0) return null;
            bool limited = maxDistance > 0 && !double.IsInfinity(maxDistance);
            IEnumerable<int> candidates;
            if (limited)
            {
                double x0 = q.X - maxDistance, x1 = q.X + maxDistance, y0 = q.Y - maxDistance, y1 = q.Y + maxDistance;
                if (x1 < _minX || x0 > _maxX || y1 < _minY || y0 > _maxY) return null;
                var set = new SortedSet<int>();
                for (int ix = CellX(x0); ix <= CellX(x1); ix++)
                    for (int iy = CellY(y0); iy <= CellY(y1); iy++)
                    {
                        int ci = iy * _nx + ix;
                        for (int k = _cellStart[ci]; k < _cellStart[ci + 1]; k++) set.Add(_cellTris[k]);
                    }
                candidates = set;
            }
            else candidates = Enumerable.Range(0, TriCount);

            int bestTri = -1;
            double bestD2 = double.PositiveInfinity;
            double bu = 0, bv = 0, bw = 0;
            Point3d bestPt = Point3d.Unset;
            foreach (int t in candidates)
            {
                var cp = ClosestOnTriangle(q, TA[t], TB[t], TC[t], out double wa, out double wb, out double wc);
                double d2 = cp.DistanceToSquared(q);
                if (d2 < bestD2 || (d2 == bestD2 && TFace[t] < TFace[bestTri]))
                {
                    bestD2 = d2; bestTri = t; bestPt = cp; bu = wa; bv = wb; bw = wc;
                }
            }
            if (bestTri < 0) return null;
            if (limited && Math.Sqrt(bestD2) > maxDistance) return null;

            // Weights of the face corners A, B, C, D. The second triangle of a quad is (A, C, D).
            int face = TFace[bestTri];
            var w = new double[4];
            bool secondOfQuad = bestTri > 0 && TFace[bestTri - 1] == face;
            if (secondOfQuad) { w[0] = bu; w[2] = bv; w[3] = bw; }
            else { w[0] = bu; w[1] = bv; w[2] = bw; }
            return new MeshPoint(bestPt, face, w);
        }

        /// <summary>Closest point of a triangle to q, with its barycentric weights (wa + wb + wc = 1).</summary>
        internal static Point3d ClosestOnTriangle(Point3d q, Point3d a, Point3d b, Point3d c, out double wa, out double wb, out double wc)
        {
            Vector3d ab = b - a, ac = c - a;
            Vector3d n = Vector3d.CrossProduct(ab, ac);
            double nn = n * n;
            if (nn > 0)
            {
                // Project onto the plane and take barycentrics; inside means done.
                Vector3d aq = q - a;
                double s = (Vector3d.CrossProduct(aq, ac) * n) / nn; // weight of b
                double t = (Vector3d.CrossProduct(ab, aq) * n) / nn; // weight of c
                if (s >= 0 && t >= 0 && s + t <= 1)
                {
                    wa = 1 - s - t; wb = s; wc = t;
                    return a + ab * s + ac * t;
                }
            }
            // Outside (or degenerate): the closest of the three edges.
            var best = ClosestOnSegment(q, a, b, out double u1);
            double bd = best.DistanceToSquared(q);
            wa = 1 - u1; wb = u1; wc = 0;
            var p2 = ClosestOnSegment(q, b, c, out double u2);
            double d2 = p2.DistanceToSquared(q);
            if (d2 < bd) { best = p2; bd = d2; wa = 0; wb = 1 - u2; wc = u2; }
            var p3 = ClosestOnSegment(q, c, a, out double u3);
            double d3 = p3.DistanceToSquared(q);
            if (d3 < bd) { best = p3; bd = d3; wa = u3; wb = 0; wc = 1 - u3; }
            return best;
        }

        private static Point3d ClosestOnSegment(Point3d q, Point3d a, Point3d b, out double u)
        {
            Vector3d ab = b - a;
            double l2 = ab * ab;
            u = l2 > 0 ? Math.Max(0, Math.Min(1, ((q - a) * ab) / l2)) : 0;
            return a + ab * u;
        }
    }
}
