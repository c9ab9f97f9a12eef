// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// RTree, a spatial index of points searched with a sphere. Written from the plug-in's callers.
// Searches may run concurrently once the tree is built.
//
// Not an R-tree inside: the points are kept in a list and, on the first search after an insert, a
// static k-d tree (median splits cycling X, Y, Z) is built under a lock. The built tree is never
// modified, so concurrent searches (VGA.cs runs them from Parallel.For) are safe. Inserting while
// searches run is not supported.

namespace Rhino.Geometry
{
    /// <summary>Event data for one RTree search hit.</summary>
    public class RTreeEventArgs : EventArgs
    {
        internal RTreeEventArgs(int id) { Id = id; }

        /// <summary>The id given at insertion.</summary>
        public int Id { get; }
    }

    /// <summary>A spatial index of points with integer ids.</summary>
    public class RTree : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<Point3d> _points = new List<Point3d>();
        private readonly List<int> _ids = new List<int>();
        private volatile KdTree _tree;

        public RTree() { }

        /// <summary>Holds no native memory here, so there is nothing to release.</summary>
        public void Dispose() { }

        /// <summary>Adds a point with its id. False for a non-finite point.</summary>
        public bool Insert(Point3d point, int elementId)
        {
            if (double.IsNaN(point.X) || double.IsNaN(point.Y) || double.IsNaN(point.Z) ||
                double.IsInfinity(point.X) || double.IsInfinity(point.Y) || double.IsInfinity(point.Z))
                return false;
            lock (_lock)
            {
                _points.Add(point);
                _ids.Add(elementId);
                _tree = null;
            }
            return true;
        }

        /// <summary>
        /// Calls the callback once for every id whose point lies within the sphere (distance ≤ radius),
        /// on the calling thread, in no particular order. The sender is this tree. Returns false for a
        /// null callback or a negative radius.
        /// </summary>
        public bool Search(Sphere sphere, EventHandler<RTreeEventArgs> callback)
        {
            if (callback == null || !(sphere.Radius >= 0)) return false;
            var tree = _tree;
            if (tree == null)
            {
                lock (_lock)
                {
                    tree = _tree ??= new KdTree(_points, _ids);
                }
            }
            tree.Search(sphere.Center, sphere.Radius, id => callback(this, new RTreeEventArgs(id)));
            return true;
        }

        private sealed class KdTree
        {
            private readonly Point3d[] _pts;
            private readonly int[] _ids;

            internal KdTree(List<Point3d> points, List<int> ids)
            {
                _pts = points.ToArray();
                _ids = ids.ToArray();
                Build(0, _pts.Length, 0);
            }

            private static double Coord(Point3d p, int axis) => axis == 0 ? p.X : axis == 1 ? p.Y : p.Z;

            // Implicit tree over [lo, hi): the median sits at mid, left half before, right half after.
            private void Build(int lo, int hi, int axis)
            {
                if (hi - lo <= 1) return;
                int mid = (lo + hi) / 2;
                Select(lo, hi - 1, mid, axis);
                Build(lo, mid, (axis + 1) % 3);
                Build(mid + 1, hi, (axis + 1) % 3);
            }

            // Quickselect so that position k holds the k-th smallest along the axis.
            private void Select(int lo, int hi, int k, int axis)
            {
                while (hi > lo)
                {
                    double pivot = Coord(_pts[(lo + hi) / 2], axis);
                    int i = lo, j = hi;
                    while (i <= j)
                    {
                        while (Coord(_pts[i], axis) < pivot) i++;
                        while (Coord(_pts[j], axis) > pivot) j--;
                        if (i <= j) { Swap(i, j); i++; j--; }
                    }
                    if (k <= j) hi = j;
                    else if (k >= i) lo = i;
                    else return;
                }
            }

            private void Swap(int i, int j)
            {
                (_pts[i], _pts[j]) = (_pts[j], _pts[i]);
                (_ids[i], _ids[j]) = (_ids[j], _ids[i]);
            }

            internal void Search(Point3d c, double r, Action<int> hit)
            {
                double r2 = r * r;
                var stack = new Stack<(int lo, int hi, int axis)>();
                stack.Push((0, _pts.Length, 0));
                while (stack.Count > 0)
                {
                    var (lo, hi, axis) = stack.Pop();
                    if (hi <= lo) continue;
                    int mid = (lo + hi) / 2;
                    var p = _pts[mid];
                    if (p.DistanceToSquared(c) <= r2) hit(_ids[mid]);
                    if (hi - lo == 1) continue;
                    double diff = Coord(c, axis) - Coord(p, axis);
                    int next = (axis + 1) % 3;
                    if (diff - r <= 0) stack.Push((lo, mid, next));
                    if (diff + r >= 0) stack.Push((mid + 1, hi, next));
                }
            }
        }
    }
}
