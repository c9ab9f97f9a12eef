// Stand-in for part of Grasshopper (the visual-scripting host inside Rhino), which is not served
// here. Written from the plug-in's callers and host-api.md; not Grasshopper's own source.
// This file: data paths, trees (GH_Structure, DataTree) and the GH_Goo wrappers.
using System.Collections;
using System.Globalization;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address such as {0;2}; equal when the indices are equal.</summary>
    public sealed class GH_Path : IEquatable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = (int[])(indices ?? new int[0]).Clone(); }

        public int[] Indices { get; }
        public int Length => Indices.Length;

        public bool Equals(GH_Path other) => other is not null && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public static bool operator ==(GH_Path a, GH_Path b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);
        public override string ToString() => "{" + string.Join(";", Indices.Select(i => i.ToString(CultureInfo.InvariantCulture))) + "}";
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
        public int DataCount => _branches.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        /// <summary>The branch at path, made (empty) if there is none.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            int i = _paths.IndexOf(path);
            if (i >= 0) return _branches[i];
            _paths.Add(path);
            _branches.Add(new List<T>());
            return _branches[_branches.Count - 1];
        }

        /// <summary>The branch at path, or null.</summary>
        public List<T> this[GH_Path path] { get { int i = _paths.IndexOf(path); return i < 0 ? null : _branches[i]; } }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>All items, branch by branch.</summary>
        public List<T> AllData(bool skipNulls) =>
            _branches.SelectMany(b => b).Where(x => !skipNulls || x != null).ToList();

        public void Clear() { _paths.Clear(); _branches.Clear(); }

        IList IGH_DataTree.Branch(int index) => _branches[index];

        public override string ToString() =>
            string.Join(" ", _paths.Select((p, i) => $"{p}:{_branches[i].Count}"));
    }
}

namespace Grasshopper
{
    public class DataTree<T> : IGH_DataTree
    {
        private readonly GH_Structure<T> _data = new();

        public IList<GH_Path> Paths => _data.Paths;
        public int BranchCount => _data.PathCount;
        public int DataCount => _data.DataCount;

        public void Add(T data, GH_Path path) => _data.Append(data, path);
        public void AddRange(IEnumerable<T> data, GH_Path path) => _data.AppendRange(data, path);
        public List<T> Branch(int index) => _data.Branches[index];
        public List<T> Branch(GH_Path path) => _data[path];
        public List<T> AllData() => _data.AllData(false);

        IList IGH_DataTree.Branch(int index) => Branch(index);
    }
}

namespace Grasshopper.Kernel.Types
{
    using Grasshopper.Kernel;

    public interface IGH_Goo
    {
        /// <summary>The plain value inside the wrapper.</summary>
        object ScriptVariable();
        /// <summary>Takes the value from source if it can be cast; false otherwise.</summary>
        bool CastFrom(object source);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }

        public virtual T Value { get => m_value; set => m_value = value; }

        public virtual object ScriptVariable() => Value;

        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is not T value) return false;
            Value = value;
            return true;
        }

        public override string ToString() => Value?.ToString() ?? "";
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }

        /// <summary>Takes any value as text, as a Text parameter does (numbers in invariant culture).</summary>
        public override bool CastFrom(object source)
        {
            if (!GH_Conversion.TryToKind(source, GH_ParamKind.Text, out object text)) return false;
            Value = (string)text;
            return true;
        }
    }
}
