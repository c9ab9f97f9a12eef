// Stand-in for part of Grasshopper (the visual-scripting host inside Rhino), which is not served
// here. Written from the plug-in's callers; not Grasshopper's own source.
// This file: data paths, trees (GH_Structure, DataTree) and the GH_Goo wrappers.
using System.Collections;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address such as {0;2}; equal when the indices are equal.</summary>
    public sealed class GH_Path : IEquatable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = (int[])(indices ?? new int[0]).Clone(); }

        internal int[] Indices { get; }

        public bool Equals(GH_Path other) => other is not null && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
    }

    /// <summary>A tree of data: a list of branches, each with its path, in the order they were added.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList Branch(int index);
    }

    public class GH_Structure<T> : IGH_DataTree
    {
        private readonly List<GH_Path> _paths = new();
        private readonly List<List<T>> _branches = new();

        public IList<GH_Path> Paths => _paths.AsReadOnly();
        public IList<List<T>> Branches => _branches.AsReadOnly();
        public int PathCount => _paths.Count;
        internal int DataCount => _branches.Sum(b => b.Count);
        internal bool IsEmpty => DataCount == 0;

        /// <summary>The branch at path, made (empty) if there is none.</summary>
        internal List<T> EnsurePath(GH_Path path)
        {
            int i = _paths.IndexOf(path);
            if (i >= 0) return _branches[i];
            _paths.Add(path);
            _branches.Add(new List<T>());
            return _branches[_branches.Count - 1];
        }

        /// <summary>The branch at path, or null.</summary>
        public List<T> this[GH_Path path] { get { int i = _paths.IndexOf(path); return i < 0 ? null : _branches[i]; } }

        internal void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        internal void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>All items, branch by branch.</summary>
        public List<T> AllData(bool skipNulls) =>
            _branches.SelectMany(b => b).Where(x => !skipNulls || x != null).ToList();

        internal void Clear() { _paths.Clear(); _branches.Clear(); }

        IList IGH_DataTree.Branch(int index) => _branches[index];
    }
}

namespace Grasshopper
{
    public class DataTree<T> : IGH_DataTree
    {
        private readonly GH_Structure<T> _data = new();

        IList<GH_Path> IGH_DataTree.Paths => _data.Paths;

        public void AddRange(IEnumerable<T> data, GH_Path path) => _data.AppendRange(data, path);
        internal List<T> Branch(int index) => _data.Branches[index];

        IList IGH_DataTree.Branch(int index) => Branch(index);
    }
}

namespace Grasshopper.Kernel.Types
{
    using Grasshopper.Kernel;

    internal interface IGH_Goo
    {
        /// <summary>The plain value inside the wrapper.</summary>
        object ScriptVariable();
        /// <summary>Takes the value from source if it can be cast; false otherwise.</summary>
        bool CastFrom(object source);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        private T m_value;

        internal GH_Goo() { }

        public T Value { get => m_value; internal set => m_value = value; }

        object IGH_Goo.ScriptVariable() => Value;

        bool IGH_Goo.CastFrom(object source) => CastFrom(source);

        internal virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is not T value) return false;
            Value = value;
            return true;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }

        /// <summary>Takes any value as text, as a Text parameter does (numbers in invariant culture).</summary>
        internal override bool CastFrom(object source)
        {
            if (!GH_Conversion.TryToKind(source, GH_ParamKind.Text, out object text)) return false;
            Value = (string)text;
            return true;
        }
    }
}
