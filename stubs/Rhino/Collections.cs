// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// the list types Rhino.Collections.RhinoList<T> and Point3dList that Polyline derives from.
// Written from the plug-in's callers.

namespace Rhino.Collections
{
    using System.Collections;
    using Rhino.Geometry;

    /// <summary>A growable list (IList&lt;T&gt;) that Rhino's point lists derive from.</summary>
    public class RhinoList<T> : IList<T>
    {
        internal readonly List<T> Items;

        internal RhinoList() { Items = new List<T>(); }

        internal RhinoList(int initialCapacity) { Items = new List<T>(Math.Max(0, initialCapacity)); }

        internal RhinoList(IEnumerable<T> collection) { Items = collection == null ? new List<T>() : new List<T>(collection); }

        public int Count => Items.Count;

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public void Add(T item) => Items.Add(item);

        public void Insert(int index, T item) => Items.Insert(index, item);

        public void RemoveAt(int index) => Items.RemoveAt(index);

        public bool Remove(T item) => Items.Remove(item);

        public void Clear() => Items.Clear();

        public bool Contains(T item) => Items.Contains(item);

        public int IndexOf(T item) => Items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);

        /// <summary>Reverses the order of the items in place.</summary>
        public void Reverse() => Items.Reverse();

        bool ICollection<T>.IsReadOnly => false;

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A list of points.</summary>
    public class Point3dList : RhinoList<Point3d>
    {
        internal Point3dList() { }

        internal Point3dList(int initialCapacity) : base(initialCapacity) { }

        internal Point3dList(IEnumerable<Point3d> collection) : base(collection) { }

        /// <summary>Adds the point (x, y, z).</summary>
        public void Add(double x, double y, double z) => Add(new Point3d(x, y, z));
    }
}
