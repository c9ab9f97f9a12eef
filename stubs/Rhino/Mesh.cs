// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// indexed meshes (Mesh, MeshFace, MeshPoint, MeshingParameters) and the mesh member collections in
// Rhino.Geometry.Collections. Written from the plug-in's callers.
//
// Storage: vertices are kept as doubles (List<Point3d>) and rounded to float only by the vertex
// indexer; faces are MeshFace values (triangles store D == C); normals are kept as Vector3d, one per
// vertex when present; colours one per vertex when present.
//
// Every edit of the vertex or face lists goes through a member of this file and calls Mesh.Touch(),
// which bumps Mesh.Version. Cached derived data (the ray-cast index of MeshRayIndex.cs and the
// topology edges) is tagged with the version it was built from and rebuilt when it no longer
// matches. Code that edits Vertices.Points or Faces.Items directly must call Touch() afterwards.

namespace Rhino.Geometry
{
    using Rhino.Geometry.Collections;

    /// <summary>A mesh face: four vertex indices. A triangle stores D == C.</summary>
    public struct MeshFace : IEquatable<MeshFace>
    {
        private readonly int _a, _b, _c, _d;

        public MeshFace(int a, int b, int c, int d)
        {
            _a = a; _b = b; _c = c; _d = d;
        }

        public int A => _a;
        public int B => _b;
        public int C => _c;
        public int D => _d;

        /// <summary>C != D.</summary>
        public bool IsQuad => _c != _d;

        public static bool operator ==(MeshFace x, MeshFace y) => x._a == y._a && x._b == y._b && x._c == y._c && x._d == y._d;
        public static bool operator !=(MeshFace x, MeshFace y) => !(x == y);

        public bool Equals(MeshFace other) => this == other;
        public override bool Equals(object obj) => obj is MeshFace f && this == f;
        public override int GetHashCode() => HashCodes.Combine(_a, _b, _c, _d);
        public override string ToString() => $"{_a},{_b},{_c},{_d}";
    }

    /// <summary>A point on a mesh: the point, the face index and the barycentric weights of the face's corners.</summary>
    public class MeshPoint
    {
        internal MeshPoint(Point3d point, int faceIndex, double[] t)
        {
            Point = point;
            FaceIndex = faceIndex;
            T = t;
        }

        public Point3d Point { get; }

        internal int FaceIndex { get; }

        /// <summary>Barycentric weights of the face corners A, B, C, D.</summary>
        internal double[] T { get; }
    }

    /// <summary>Meshing settings. Only the default analysis preset is used; it has no effect in the stand-in.</summary>
    public class MeshingParameters
    {
        internal MeshingParameters() { }

        public static MeshingParameters DefaultAnalysisMesh => new MeshingParameters();
    }

    /// <summary>An indexed polygon mesh of triangles and quads.</summary>
    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList(this);
            VertexColors = new MeshVertexColorList();
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshVertexNormalList Normals { get; }
        public MeshVertexColorList VertexColors { get; }

        // ---- change tracking and caches -------------------------------------------------------

        private int _version;

        /// <summary>Incremented by every edit of the vertices or faces.</summary>
        internal int Version => Volatile.Read(ref _version);

        /// <summary>Marks the geometry as changed, so cached indexes are rebuilt on next use.</summary>
        internal void Touch() => Interlocked.Increment(ref _version);

        /// <summary>Lock guarding the lazy construction of the caches below.</summary>
        internal readonly object CacheLock = new object();

        /// <summary>Ray-cast index (MeshRayIndex.cs); read without the lock, replaced under it.</summary>
        internal volatile MeshRayIndex RayIndexCache;

        private volatile MeshTopologyEdgeList _topologyEdges;

        /// <summary>Edges of the mesh topology (coincident vertices merged).</summary>
        public MeshTopologyEdgeList TopologyEdges
        {
            get
            {
                var t = _topologyEdges;
                int v = Version;
                if (t != null && t.Version == v) return t;
                lock (CacheLock)
                {
                    t = _topologyEdges;
                    if (t != null && t.Version == v) return t;
                    t = new MeshTopologyEdgeList(this, v);
                    _topologyEdges = t;
                    return t;
                }
            }
        }

        // ---- validity ----------------------------------------------------------------------

        /// <summary>At least one face, all face indices in range, finite vertices, normals and colours absent or one per vertex.</summary>
        public override bool IsValid
        {
            get
            {
                int nv = Vertices.Points.Count;
                if (nv == 0 || Faces.Items.Count == 0) return false;
                foreach (var f in Faces.Items)
                {
                    if (f.A < 0 || f.B < 0 || f.C < 0 || f.D < 0) return false;
                    if (f.A >= nv || f.B >= nv || f.C >= nv || f.D >= nv) return false;
                }
                foreach (var p in Vertices.Points)
                {
                    if (double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z)) return false;
                    if (double.IsInfinity(p.X) || double.IsInfinity(p.Y) || double.IsInfinity(p.Z)) return false;
                }
                if (Normals.Items.Count != 0 && Normals.Items.Count != nv) return false;
                if (VertexColors.Items.Count != 0 && VertexColors.Items.Count != nv) return false;
                return true;
            }
        }

        internal bool FaceIndicesValid(MeshFace f)
        {
            int nv = Vertices.Points.Count;
            return f.A >= 0 && f.B >= 0 && f.C >= 0 && f.D >= 0 && f.A < nv && f.B < nv && f.C < nv && f.D < nv;
        }

        // ---- combining and copying ----------------------------------------------------------

        /// <summary>Appends a copy of the other mesh (indices offset). Normals and colours are kept only if both meshes have them for every vertex.</summary>
        public void Append(Mesh other)
        {
            if (other == null) return;
            int offset = Vertices.Points.Count;
            int otherCount = other.Vertices.Points.Count;
            bool keepNormals = Normals.Items.Count == offset && other.Normals.Items.Count == otherCount;
            bool keepColors = VertexColors.Items.Count == offset && other.VertexColors.Items.Count == otherCount;
            // Copies first, so appending a mesh to itself is safe.
            var otherPoints = new List<Point3d>(other.Vertices.Points);
            var otherFaces = new List<MeshFace>(other.Faces.Items);
            var otherNormals = new List<Vector3d>(other.Normals.Items);
            var otherColors = new List<System.Drawing.Color>(other.VertexColors.Items);
            Vertices.Points.AddRange(otherPoints);
            foreach (var f in otherFaces)
                Faces.Items.Add(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset));
            if (keepNormals) Normals.Items.AddRange(otherNormals);
            else Normals.Items.Clear();
            if (keepColors) VertexColors.Items.AddRange(otherColors);
            else VertexColors.Items.Clear();
            Touch();
        }

        /// <summary>Appends each mesh in turn.</summary>
        public void Append(IEnumerable<Mesh> meshes)
        {
            if (meshes == null) return;
            foreach (var m in meshes.ToList()) Append(m);
        }

        /// <summary>Replaces this mesh's data with a copy of the source's.</summary>
        public void CopyFrom(Mesh other)
        {
            if (other == null || ReferenceEquals(other, this)) return;
            Vertices.Points.Clear();
            Vertices.Points.AddRange(other.Vertices.Points);
            Faces.Items.Clear();
            Faces.Items.AddRange(other.Faces.Items);
            Normals.Items.Clear();
            Normals.Items.AddRange(other.Normals.Items);
            VertexColors.Items.Clear();
            VertexColors.Items.AddRange(other.VertexColors.Items);
            Touch();
        }

        /// <summary>An independent copy.</summary>
        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.CopyFrom(this);
            return m;
        }

        // ---- compaction ---------------------------------------------------------------------

        /// <summary>
        /// Removes faces with out-of-range indices, then every vertex no face uses (with its normal and
        /// colour). The remaining faces and vertices keep their relative order; faces are reindexed.
        /// </summary>
        public bool Compact()
        {
            var faces = Faces.Items;
            faces.RemoveAll(f => !FaceIndicesValid(f));
            RemoveUnusedVertices();
            Touch();
            return true;
        }

        /// <summary>Drops unused vertices (and their normals and colours when those are per vertex) and reindexes the faces.</summary>
        internal void RemoveUnusedVertices()
        {
            var pts = Vertices.Points;
            int nv = pts.Count;
            var used = new bool[nv];
            foreach (var f in Faces.Items)
            {
                used[f.A] = true; used[f.B] = true; used[f.C] = true; used[f.D] = true;
            }
            var map = new int[nv];
            int next = 0;
            for (int i = 0; i < nv; i++) map[i] = used[i] ? next++ : -1;
            if (next == nv) return;

            bool hasNormals = Normals.Items.Count == nv;
            bool hasColors = VertexColors.Items.Count == nv;
            var newPts = new List<Point3d>(next);
            var newNormals = new List<Vector3d>(hasNormals ? next : 0);
            var newColors = new List<System.Drawing.Color>(hasColors ? next : 0);
            for (int i = 0; i < nv; i++)
            {
                if (!used[i]) continue;
                newPts.Add(pts[i]);
                if (hasNormals) newNormals.Add(Normals.Items[i]);
                if (hasColors) newColors.Add(VertexColors.Items[i]);
            }
            pts.Clear(); pts.AddRange(newPts);
            Normals.Items.Clear(); if (hasNormals) Normals.Items.AddRange(newNormals);
            VertexColors.Items.Clear(); if (hasColors) VertexColors.Items.AddRange(newColors);
            var faces = Faces.Items;
            for (int i = 0; i < faces.Count; i++)
            {
                var f = faces[i];
                faces[i] = new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]);
            }
            Touch();
        }

        // ---- closest point and normals ------------------------------------------------------

        /// <summary>
        /// Closest point on the mesh within maximumDistance (no limit when maximumDistance ≤ 0); null
        /// when farther. The result carries the face index and the barycentric weights of the face's
        /// corners A, B, C, D (quads are split along A–C for the search). On ties the lower face index wins.
        /// </summary>
        public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
        {
            var index = MeshRayIndex.Get(this);
            return index.ClosestPoint(testPoint, maximumDistance);
        }

        /// <summary>Vertex normals interpolated with the mesh point's barycentric weights and unitised; the face normal when the mesh has no vertex normals.</summary>
        public Vector3d NormalAt(MeshPoint meshPoint)
        {
            if (meshPoint == null || meshPoint.FaceIndex < 0 || meshPoint.FaceIndex >= Faces.Items.Count) return Vector3d.Unset;
            var f = Faces.Items[meshPoint.FaceIndex];
            var w = meshPoint.T;
            Vector3d n;
            if (Normals.Items.Count == Vertices.Points.Count)
            {
                var ns = Normals.Items;
                n = ns[f.A] * w[0] + ns[f.B] * w[1] + ns[f.C] * w[2];
                if (f.IsQuad) n = n + ns[f.D] * w[3];
            }
            else
            {
                n = FaceNormal(f);
            }
            n.Unitize();
            return n;
        }

        /// <summary>Unit normal of a face by the right-hand rule on (A, B, C[, D]); zero for a degenerate face.</summary>
        internal Vector3d FaceNormal(MeshFace f)
        {
            var v = Vertices.Points;
            Vector3d n;
            if (f.IsQuad)
                n = Vector3d.CrossProduct(v[f.C] - v[f.A], v[f.D] - v[f.B]);
            else
                n = Vector3d.CrossProduct(v[f.B] - v[f.A], v[f.C] - v[f.A]);
            if (!n.Unitize()) return Vector3d.Zero;
            return n;
        }

        // ---- boundary -----------------------------------------------------------------------

        /// <summary>
        /// Boundary edges (topology edges used by one face) chained into polylines, each closed (last
        /// point = first) when the chain comes back to its start. Edges are followed in the direction of
        /// their face. An empty array when there are no naked edges (callers foreach over the result).
        /// </summary>
        public Polyline[] GetNakedEdges()
        {
            var topo = TopologyEdges;
            var next = new Dictionary<int, List<int>>(); // topology vertex -> naked edge ids leaving it
            var from = new List<int>();
            var to = new List<int>();
            for (int e = 0; e < topo.Count; e++)
            {
                if (topo.EdgeFaces[e].Length != 1) continue;
                int a = topo.EdgeDirFrom[e], b = topo.EdgeDirTo[e];
                int id = from.Count;
                from.Add(a); to.Add(b);
                if (!next.TryGetValue(a, out var list)) next[a] = list = new List<int>();
                list.Add(id);
            }
            if (from.Count == 0) return new Polyline[0];

            var used = new bool[from.Count];
            var result = new List<Polyline>();
            for (int s = 0; s < from.Count; s++)
            {
                if (used[s]) continue;
                var pl = new Polyline();
                int start = from[s];
                pl.Add(topo.VertexPosition(start));
                int cur = s;
                while (true)
                {
                    used[cur] = true;
                    int end = to[cur];
                    pl.Add(topo.VertexPosition(end));
                    if (end == start) break;
                    int nxt = -1;
                    if (next.TryGetValue(end, out var cands))
                        foreach (var c in cands)
                            if (!used[c]) { nxt = c; break; }
                    if (nxt < 0) break;
                    cur = nxt;
                }
                result.Add(pl);
            }
            return result.ToArray();
        }

        // ---- unweld -------------------------------------------------------------------------

        /// <summary>
        /// Splits the mesh along edges whose face normals differ by more than the angle (0: every edge),
        /// so faces on either side no longer share vertices. The first group of faces around a vertex
        /// keeps the original vertex; the others get appended copies (with the original's colour). With
        /// modifyNormals each vertex's normal becomes the average of its group's face normals, otherwise
        /// copies keep the original normal.
        /// </summary>
        public void Unweld(double angleToleranceRadians, bool modifyNormals)
        {
            var pts = Vertices.Points;
            var faces = Faces.Items;
            int nv = pts.Count;
            int nf = faces.Count;
            bool hadNormals = Normals.Items.Count == nv;
            bool hasColors = VertexColors.Items.Count == nv;
            var faceNormals = new Vector3d[nf];
            for (int i = 0; i < nf; i++) faceNormals[i] = FaceIndicesValid(faces[i]) ? FaceNormal(faces[i]) : Vector3d.Zero;

            // Corners of every vertex: (face, corner slot).
            var corners = new List<(int face, int slot)>[nv];
            for (int fi = 0; fi < nf; fi++)
            {
                var f = faces[fi];
                if (!FaceIndicesValid(f)) continue;
                int[] ids = CornerIds(f);
                for (int k = 0; k < ids.Length; k++)
                {
                    int vi = ids[k];
                    (corners[vi] ??= new List<(int, int)>()).Add((fi, k));
                }
            }

            var faceIds = new int[nf][];
            for (int fi = 0; fi < nf; fi++) faceIds[fi] = FaceIndicesValid(faces[fi]) ? CornerIds(faces[fi]) : null;

            double cosTol = Math.Cos(Math.Max(0.0, angleToleranceRadians));
            bool splitAll = !(angleToleranceRadians > 0.0);

            var newNormals = hadNormals ? new List<Vector3d>(Normals.Items) : new List<Vector3d>(new Vector3d[nv]);
            var newColors = hasColors ? new List<System.Drawing.Color>(VertexColors.Items) : null;

            for (int vi = 0; vi < nv; vi++)
            {
                var cs = corners[vi];
                if (cs == null) continue;
                // Group the faces around the vertex: two faces join when they share an edge through
                // this vertex and their normals are within the tolerance.
                int m = cs.Count;
                var parent = new int[m];
                for (int i = 0; i < m; i++) parent[i] = i;
                int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
                if (!splitAll)
                {
                    for (int i = 0; i < m; i++)
                        for (int j = i + 1; j < m; j++)
                        {
                            if (!SharesEdgeThrough(faceIds[cs[i].face], faceIds[cs[j].face], vi)) continue;
                            if (faceNormals[cs[i].face] * faceNormals[cs[j].face] < cosTol - 1e-12) continue;
                            parent[Find(i)] = Find(j);
                        }
                }
                var groupVertex = new Dictionary<int, int>();
                var groupNormal = new Dictionary<int, Vector3d>();
                for (int i = 0; i < m; i++)
                {
                    int g = Find(i);
                    if (!groupVertex.TryGetValue(g, out int target))
                    {
                        if (groupVertex.Count == 0) target = vi;
                        else
                        {
                            target = pts.Count;
                            pts.Add(pts[vi]);
                            newNormals.Add(newNormals[vi]);
                            newColors?.Add(newColors[vi]);
                        }
                        groupVertex[g] = target;
                        groupNormal[g] = Vector3d.Zero;
                    }
                    var (face, slot) = cs[i];
                    faceIds[face][slot] = target;
                    groupNormal[g] = groupNormal[g] + faceNormals[face];
                }
                if (modifyNormals)
                {
                    foreach (var kv in groupVertex)
                    {
                        var n = groupNormal[kv.Key];
                        n.Unitize();
                        newNormals[kv.Value] = n;
                    }
                }
            }

            for (int fi = 0; fi < nf; fi++)
            {
                var ids = faceIds[fi];
                if (ids == null) continue;
                faces[fi] = ids.Length == 4 ? new MeshFace(ids[0], ids[1], ids[2], ids[3]) : new MeshFace(ids[0], ids[1], ids[2], ids[2]);
            }
            Normals.Items.Clear();
            if (hadNormals || modifyNormals) Normals.Items.AddRange(newNormals);
            VertexColors.Items.Clear();
            if (newColors != null) VertexColors.Items.AddRange(newColors);
            Touch();
        }

        private static int[] CornerIds(MeshFace f) => f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };

        private static bool SharesEdgeThrough(int[] f, int[] g, int v)
        {
            // Neighbours of v along f's boundary must also be neighbours of v along g's boundary.
            int i = Array.IndexOf(f, v), j = Array.IndexOf(g, v);
            if (i < 0 || j < 0) return false;
            int fp = f[(i + f.Length - 1) % f.Length], fn = f[(i + 1) % f.Length];
            int gp = g[(j + g.Length - 1) % g.Length], gn = g[(j + 1) % g.Length];
            return fp == gp || fp == gn || fn == gp || fn == gn;
        }

        // ---- construction -------------------------------------------------------------------

        /// <summary>
        /// A strip of quads along the curve (lines and polylines: its vertices; other curves: 64
        /// samples), swept along the direction. Every strip edge lies at a constant level s along the
        /// unit direction: from s = min − d to s = max + d, where [min, max] is the box's extent along the
        /// direction and d = max(1, box diagonal length). With an invalid box the curve's own box is
        /// used. Vertex normals are computed. Null for a zero direction or a curve with fewer than two points.
        /// </summary>
        public static Mesh CreateFromCurveExtrusion(Curve curve, Vector3d direction, MeshingParameters parameters, BoundingBox boundingBox)
        {
            if (curve == null) return null;
            var u = direction;
            if (!u.Unitize()) return null;
            var pts = CurvePoints(curve);
            if (pts == null || pts.Count < 2) return null;

            var box = boundingBox;
            if (box.Min == Point3d.Unset || box.Max == Point3d.Unset || !IsFinite(box.Min) || !IsFinite(box.Max))
                box = new BoundingBox(pts);
            double sMin = double.PositiveInfinity, sMax = double.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                var c = new Point3d((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z);
                double s = c.X * u.X + c.Y * u.Y + c.Z * u.Z;
                sMin = Math.Min(sMin, s); sMax = Math.Max(sMax, s);
            }
            double d = Math.Max(1.0, box.Diagonal.Length);
            double lo = sMin - d, hi = sMax + d;

            var mesh = new Mesh();
            int n = pts.Count;
            foreach (var p in pts)
            {
                double s = p.X * u.X + p.Y * u.Y + p.Z * u.Z;
                mesh.Vertices.Points.Add(p + u * (lo - s));
            }
            foreach (var p in pts)
            {
                double s = p.X * u.X + p.Y * u.Y + p.Z * u.Z;
                mesh.Vertices.Points.Add(p + u * (hi - s));
            }
            for (int i = 0; i < n - 1; i++)
                mesh.Faces.Items.Add(new MeshFace(i, i + 1, n + i + 1, n + i));
            mesh.Touch();
            mesh.Normals.ComputeNormals();
            return mesh;
        }

        private static bool IsFinite(Point3d p) =>
            !(double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z) || double.IsInfinity(p.X) || double.IsInfinity(p.Y) || double.IsInfinity(p.Z));

        /// <summary>The curve's vertices for polylines, lines and degree-1 NURBS; else 64 equal parameter samples.</summary>
        private static List<Point3d> CurvePoints(Curve curve)
        {
            if (curve is NurbsCurve nc && nc.Degree == 1 && nc.ControlPoints != null)
                return DropRepeats(nc.ControlPoints);
            if (curve.TryGetPolyline(out var pl) && pl != null)
                return DropRepeats(pl);
            var dom = curve.Domain;
            var res = new List<Point3d>();
            const int samples = 64;
            for (int i = 0; i <= samples; i++)
                res.Add(curve.PointAt(dom.T0 + (dom.T1 - dom.T0) * i / samples));
            return DropRepeats(res);
        }

        private static List<Point3d> DropRepeats(IEnumerable<Point3d> pts)
        {
            var res = new List<Point3d>();
            foreach (var p in pts)
                if (res.Count == 0 || res[res.Count - 1] != p) res.Add(p);
            return res;
        }

        // ---- GeometryBase -------------------------------------------------------------------

        /// <summary>Transforms the vertices; normals are transformed by the linear part and unitised.</summary>
        public override bool Transform(Transform xform)
        {
            var pts = Vertices.Points;
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                p.Transform(xform);
                pts[i] = p;
            }
            var ns = Normals.Items;
            for (int i = 0; i < ns.Count; i++)
            {
                var n = ns[i];
                var t = new Vector3d(
                    xform.M00 * n.X + xform.M01 * n.Y + xform.M02 * n.Z,
                    xform.M10 * n.X + xform.M11 * n.Y + xform.M12 * n.Z,
                    xform.M20 * n.X + xform.M21 * n.Y + xform.M22 * n.Z);
                t.Unitize();
                ns[i] = t;
            }
            Touch();
            return true;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    using System.Collections;
    using System.Drawing;
    using Rhino.Geometry;

    /// <summary>The vertices of a mesh.</summary>
    public class MeshVertexList
    {
        internal readonly Mesh Mesh;
        internal readonly List<Point3d> Points = new List<Point3d>();

        internal MeshVertexList(Mesh mesh) { Mesh = mesh; }

        public int Count => Points.Count;

        /// <summary>The vertex rounded to float precision.</summary>
        public Point3f this[int index]
        {
            get
            {
                var p = Points[index];
                return new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
        }

        /// <summary>Adds a vertex and returns its index.</summary>
        public int Add(Point3d vertex)
        {
            Points.Add(vertex);
            Mesh.Touch();
            return Points.Count - 1;
        }

        /// <summary>The vertices in double precision.</summary>
        public Point3d[] ToPoint3dArray() => Points.ToArray();
    }

    /// <summary>The faces of a mesh.</summary>
    public class MeshFaceList : IEnumerable<MeshFace>
    {
        internal readonly Mesh Mesh;
        internal readonly List<MeshFace> Items = new List<MeshFace>();

        internal MeshFaceList(Mesh mesh) { Mesh = mesh; }

        public int Count => Items.Count;

        public MeshFace this[int index] => Items[index];

        /// <summary>Adds a face and returns its index.</summary>
        public int AddFace(MeshFace face)
        {
            Items.Add(face);
            Mesh.Touch();
            return Items.Count - 1;
        }

        /// <summary>Adds a face (a triangle when c == d) and returns its index.</summary>
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

        /// <summary>Average of the face's 3 or 4 vertices (double precision).</summary>
        public Point3d GetFaceCenter(int faceIndex)
        {
            var f = Items[faceIndex];
            var v = Mesh.Vertices.Points;
            Point3d a = v[f.A], b = v[f.B], c = v[f.C];
            if (f.IsQuad)
            {
                Point3d d = v[f.D];
                return new Point3d((a.X + b.X + c.X + d.X) / 4.0, (a.Y + b.Y + c.Y + d.Y) / 4.0, (a.Z + b.Z + c.Z + d.Z) / 4.0);
            }
            return new Point3d((a.X + b.X + c.X) / 3.0, (a.Y + b.Y + c.Y) / 3.0, (a.Z + b.Z + c.Z) / 3.0);
        }

        /// <summary>
        /// Splits every quad into two triangles along its shorter diagonal (A–C on ties): (A, B, C) +
        /// (A, C, D), or (A, B, D) + (B, C, D). The first triangle replaces the quad in place; the second
        /// is appended after all existing faces, in quad order. Returns true if any quad was split.
        /// </summary>
        public bool ConvertQuadsToTriangles()
        {
            var v = Mesh.Vertices.Points;
            var appended = new List<MeshFace>();
            for (int i = 0; i < Items.Count; i++)
            {
                var f = Items[i];
                if (!f.IsQuad || !Mesh.FaceIndicesValid(f)) continue;
                double ac = v[f.A].DistanceToSquared(v[f.C]);
                double bd = v[f.B].DistanceToSquared(v[f.D]);
                if (ac <= bd)
                {
                    Items[i] = new MeshFace(f.A, f.B, f.C, f.C);
                    appended.Add(new MeshFace(f.A, f.C, f.D, f.D));
                }
                else
                {
                    Items[i] = new MeshFace(f.A, f.B, f.D, f.D);
                    appended.Add(new MeshFace(f.B, f.C, f.D, f.D));
                }
            }
            Items.AddRange(appended);
            if (appended.Count > 0) Mesh.Touch();
            return appended.Count > 0;
        }

        /// <summary>Deletes the faces, keeping the order of the rest, then removes unused vertices. Returns the number deleted.</summary>
        public int DeleteFaces(IEnumerable<int> faceIndexes)
        {
            if (faceIndexes == null) return 0;
            var del = new bool[Items.Count];
            int count = 0;
            foreach (int i in faceIndexes)
            {
                if (i < 0 || i >= del.Length || del[i]) continue;
                del[i] = true;
                count++;
            }
            if (count == 0) return 0;
            var kept = new List<MeshFace>(Items.Count - count);
            for (int i = 0; i < Items.Count; i++)
                if (!del[i]) kept.Add(Items[i]);
            Items.Clear();
            Items.AddRange(kept);
            Mesh.Touch();
            Mesh.RemoveUnusedVertices();
            return count;
        }

        /// <summary>
        /// Moves the faces (in increasing index order, with their vertices, normals and colours) into a
        /// new mesh and removes them from this one (whose unused vertices are then removed).
        /// </summary>
        public Mesh ExtractFaces(IEnumerable<int> faceIndices)
        {
            var result = new Mesh();
            if (faceIndices == null) return result;
            var pick = new bool[Items.Count];
            foreach (int i in faceIndices)
                if (i >= 0 && i < pick.Length) pick[i] = true;

            var pts = Mesh.Vertices.Points;
            bool hasNormals = Mesh.Normals.Items.Count == pts.Count;
            bool hasColors = Mesh.VertexColors.Items.Count == pts.Count;
            var map = new Dictionary<int, int>();
            // New vertex order follows the source's vertex order.
            var usedVerts = new SortedSet<int>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (!pick[i]) continue;
                var f = Items[i];
                usedVerts.Add(f.A); usedVerts.Add(f.B); usedVerts.Add(f.C); usedVerts.Add(f.D);
            }
            foreach (int vi in usedVerts)
            {
                map[vi] = result.Vertices.Points.Count;
                result.Vertices.Points.Add(pts[vi]);
                if (hasNormals) result.Normals.Items.Add(Mesh.Normals.Items[vi]);
                if (hasColors) result.VertexColors.Items.Add(Mesh.VertexColors.Items[vi]);
            }
            var toDelete = new List<int>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (!pick[i]) continue;
                var f = Items[i];
                result.Faces.Items.Add(new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]));
                toDelete.Add(i);
            }
            result.Touch();
            DeleteFaces(toDelete);
            return result;
        }

        public IEnumerator<MeshFace> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The vertex normals of a mesh.</summary>
    public class MeshVertexNormalList
    {
        internal readonly Mesh Mesh;
        internal readonly List<Vector3d> Items = new List<Vector3d>();

        internal MeshVertexNormalList(Mesh mesh) { Mesh = mesh; }

        /// <summary>
        /// Computes one unit normal per vertex: the unitised sum of the unit normals of the faces that
        /// use the vertex index (right-hand rule on the face order; quads use the cross product of the
        /// diagonals). Vertices used by no face (or only degenerate faces) get a zero vector.
        /// </summary>
        public bool ComputeNormals()
        {
            var pts = Mesh.Vertices.Points;
            var sums = new Vector3d[pts.Count];
            foreach (var f in Mesh.Faces.Items)
            {
                if (!Mesh.FaceIndicesValid(f)) continue;
                var n = Mesh.FaceNormal(f);
                sums[f.A] = sums[f.A] + n;
                sums[f.B] = sums[f.B] + n;
                sums[f.C] = sums[f.C] + n;
                if (f.IsQuad) sums[f.D] = sums[f.D] + n;
            }
            Items.Clear();
            for (int i = 0; i < sums.Length; i++)
            {
                var n = sums[i];
                if (!n.Unitize()) n = Vector3d.Zero;
                Items.Add(n);
            }
            return pts.Count > 0;
        }
    }

    /// <summary>The vertex colours of a mesh.</summary>
    public class MeshVertexColorList
    {
        internal readonly List<Color> Items = new List<Color>();

        internal MeshVertexColorList() { }

        /// <summary>The colour of vertex index.</summary>
        public Color this[int index] => Items[index];

        public void Clear() => Items.Clear();

        /// <summary>Adds a colour and returns its index.</summary>
        public int Add(Color color)
        {
            Items.Add(color);
            return Items.Count - 1;
        }

        /// <summary>Sets the colour of a vertex; false if the index is out of range.</summary>
        public bool SetColor(int index, Color color)
        {
            if (index < 0 || index >= Items.Count) return false;
            Items[index] = color;
            return true;
        }
    }

    /// <summary>
    /// The topological edges of a mesh: vertices at the same (float-rounded) location are merged
    /// into one topology vertex, and each unordered pair of distinct topology vertices joined by a face
    /// side is one edge. Edges are numbered in order of first appearance (faces in order, sides A–B,
    /// B–C, C–D, D–A or C–A). A snapshot built by Mesh.TopologyEdges for one mesh version.
    /// </summary>
    public class MeshTopologyEdgeList
    {
        internal readonly Mesh Mesh;
        internal readonly int Version;

        /// <summary>Faces of each edge, in face order, each face once.</summary>
        internal readonly List<int[]> EdgeFaces = new List<int[]>();

        /// <summary>Topology vertices of each edge in the direction of its first face.</summary>
        internal readonly List<int> EdgeDirFrom = new List<int>();
        internal readonly List<int> EdgeDirTo = new List<int>();

        /// <summary>Mesh vertex index -> topology vertex index.</summary>
        internal readonly int[] TopologyVertexOf;

        /// <summary>Topology vertex -> a mesh vertex at that location (the first).</summary>
        private readonly List<int> _firstMeshVertex = new List<int>();

        internal MeshTopologyEdgeList(Mesh mesh, int version)
        {
            Mesh = mesh;
            Version = version;
            var pts = mesh.Vertices.Points;
            TopologyVertexOf = new int[pts.Count];
            var byLocation = new Dictionary<(float, float, float), int>();
            for (int i = 0; i < pts.Count; i++)
            {
                var key = ((float)pts[i].X, (float)pts[i].Y, (float)pts[i].Z);
                if (!byLocation.TryGetValue(key, out int tv))
                {
                    tv = _firstMeshVertex.Count;
                    _firstMeshVertex.Add(i);
                    byLocation[key] = tv;
                }
                TopologyVertexOf[i] = tv;
            }

            var edgeOf = new Dictionary<(int, int), int>();
            var faces = new List<List<int>>();
            var faceItems = mesh.Faces.Items;
            for (int fi = 0; fi < faceItems.Count; fi++)
            {
                var f = faceItems[fi];
                if (!mesh.FaceIndicesValid(f)) continue;
                int[] c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int k = 0; k < c.Length; k++)
                {
                    int a = TopologyVertexOf[c[k]], b = TopologyVertexOf[c[(k + 1) % c.Length]];
                    if (a == b) continue;
                    var key = a < b ? (a, b) : (b, a);
                    if (!edgeOf.TryGetValue(key, out int e))
                    {
                        e = faces.Count;
                        edgeOf[key] = e;
                        faces.Add(new List<int>());
                        EdgeDirFrom.Add(a);
                        EdgeDirTo.Add(b);
                    }
                    var lst = faces[e];
                    if (lst.Count == 0 || lst[lst.Count - 1] != fi) lst.Add(fi);
                }
            }
            foreach (var l in faces) EdgeFaces.Add(l.ToArray());
        }

        internal Point3d VertexPosition(int topologyVertex) => Mesh.Vertices.Points[_firstMeshVertex[topologyVertex]];

        public int Count => EdgeFaces.Count;

        /// <summary>Indices of the faces that use the edge (a copy).</summary>
        public int[] GetConnectedFaces(int topologyEdgeIndex) => (int[])EdgeFaces[topologyEdgeIndex].Clone();
    }
}
