// Stand-in for part of Grasshopper (the visual-scripting host inside Rhino), which is not served
// here. Written from the plug-in's callers; not Grasshopper's own source.
// This file: parameters, the data access handed to SolveInstance, and the casts the host makes.
using System.Collections;
using System.Globalization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>The kind of data a parameter holds; values put into it are cast to that kind.</summary>
    public enum GH_ParamKind { Generic, Boolean, Integer, Number, Text, Curve, Line, Point, Vector, Plane, Circle, Mesh, Geometry }

    public interface IGH_Param
    {
        string NickName { get; }
        GH_ParamAccess Access { get; }
        GH_ParamKind Kind { get; }
        bool Optional { get; set; }
        /// <summary>The default, used by CollectData when the input has no other data.</summary>
        GH_Structure<object> PersistentData { get; }
        /// <summary>The data the parameter holds now; items are the plain (cast) values.</summary>
        GH_Structure<object> VolatileData { get; }
        /// <summary>Outputs wired into this input; CollectData copies their data.</summary>
        List<IGH_Param> Sources { get; }
        /// <summary>Puts one item at index of the branch (replacing what is there, padding with nulls).</summary>
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void ClearData();
    }

    internal class GH_Param : IGH_Param
    {
        public GH_Param(string nickname, GH_ParamAccess access, GH_ParamKind kind)
        {
            NickName = nickname; Access = access; Kind = kind;
        }

        public string NickName { get; }
        public GH_ParamAccess Access { get; }
        public GH_ParamKind Kind { get; }
        public bool Optional { get; set; }
        public GH_Structure<object> PersistentData { get; } = new();
        public GH_Structure<object> VolatileData { get; } = new();
        public List<IGH_Param> Sources { get; } = new();

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            List<object> branch = VolatileData.EnsurePath(path);
            while (branch.Count <= index) branch.Add(null);
            branch[index] = GH_Conversion.Store(data, Kind);
        }

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            List<object> branch = VolatileData.EnsurePath(path);
            foreach (object item in list) branch.Add(GH_Conversion.Store(item, Kind));
        }

        public void ClearData() => VolatileData.Clear();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    /// <summary>
    /// One iteration of a solve. Item inputs give the item of this iteration (the last one once a
    /// shorter input runs out); list inputs give all their items, flattened. Item outputs gather
    /// on path {0}; list outputs on path {iteration} when there are several iterations, else {0}.
    /// </summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _owner;
        private readonly int _iteration, _iterations;

        public GH_DataAccess(GH_Component owner, int iteration, int iterations)
        {
            _owner = owner; _iteration = iteration; _iterations = iterations;
        }

        private List<object> Items(IGH_Param p)
        {
            // All branches are flattened into one list here, so a list input gets the items of
            // every branch at once and an item input indexes across branches; Grasshopper instead
            // matches inputs branch by branch and gives a list input one branch per iteration.
            List<object> all = p.VolatileData.AllData(false);
            if (p.Access != GH_ParamAccess.item || all.Count == 0) return all;
            return new List<object> { all[Math.Min(_iteration, all.Count - 1)] };
        }

        private bool Read<T>(IGH_Param p, object value, out T result)
        {
            result = default;
            if (!GH_Conversion.TryToKind(value, p.Kind, out object cast))
            {
                _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {value.GetType().Name} to {p.Kind}");
                return false;
            }
            if (GH_Conversion.TryCast(cast, out result)) return true;
            _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid cast: {cast.GetType().Name} » {typeof(T).Name}");
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            IGH_Param p = _owner.Params.Input[index];
            List<object> items = Items(p);
            if (items.Count == 0 || items[0] == null) return false;
            if (!Read(p, items[0], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            IGH_Param p = _owner.Params.Input[index];
            List<object> items = Items(p);
            foreach (object item in items)
                if (item != null && Read(p, item, out T value)) list.Add(value);
            return items.Count > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree)
        {
            IGH_Param p = _owner.Params.Input[index];
            tree = new GH_Structure<T>();
            for (int b = 0; b < p.VolatileData.PathCount; b++)
            {
                List<T> branch = tree.EnsurePath(p.VolatileData.Paths[b]);
                foreach (object item in p.VolatileData.Branches[b])
                    branch.Add(item != null && Read(p, item, out T value) ? value : default);
            }
            return !p.VolatileData.IsEmpty;
        }

        private GH_Path OutPath(IGH_Param p) =>
            new GH_Path(p.Access == GH_ParamAccess.item || _iterations == 1 ? 0 : _iteration);

        private bool Put(IGH_Param p, GH_Path path, object data)
        {
            object cast = null;
            if (data == null || GH_Conversion.TryToKind(data, p.Kind, out cast))
            {
                p.VolatileData.Append(cast, path);
                return true;
            }
            _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {data.GetType().Name} to {p.Kind}");
            p.VolatileData.Append(null, path);
            return false;
        }

        public bool SetData(int index, object data)
        {
            IGH_Param p = _owner.Params.Output[index];
            return Put(p, OutPath(p), data);
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            IGH_Param p = _owner.Params.Output[index];
            if (data == null) return false;
            GH_Path path = OutPath(p);
            p.VolatileData.EnsurePath(path);
            bool ok = true;
            foreach (object item in data) ok &= Put(p, path, item);
            return ok;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            IGH_Param p = _owner.Params.Output[index];
            if (tree == null) return false;
            bool ok = true;
            for (int b = 0; b < tree.Paths.Count; b++)
            {
                p.VolatileData.EnsurePath(tree.Paths[b]);
                foreach (object item in tree.Branch(b)) ok &= Put(p, tree.Paths[b], item);
            }
            return ok;
        }
    }

    /// <summary>The casts the host makes when data goes into a parameter and when it is read.</summary>
    internal static class GH_Conversion
    {
        /// <summary>The value cast to the kind, or the value itself when it cannot be cast.</summary>
        public static object Store(object value, GH_ParamKind kind) =>
            TryToKind(value, kind, out object cast) ? cast : value;

        private static bool IsNumber(object v)
        {
            if (v is Enum) return false;
            TypeCode code = Type.GetTypeCode(v.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        private static bool ParseNumber(string s, out double d) =>
            double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)
            || double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out d);

        private static bool ToInt(double d, out object result)
        {
            result = null;
            if (double.IsNaN(d) || Math.Round(d) > int.MaxValue || Math.Round(d) < int.MinValue) return false;
            result = (int)Math.Round(d);
            return true;
        }

        public static bool TryToKind(object value, GH_ParamKind kind, out object result)
        {
            result = null;
            if (value is IGH_Goo goo) value = goo.ScriptVariable();
            if (value == null) return false;
            switch (kind)
            {
                case GH_ParamKind.Generic:
                case GH_ParamKind.Geometry:
                    result = value; return true;
                case GH_ParamKind.Boolean:
                    if (value is bool) result = value;
                    else if (IsNumber(value)) result = Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
                    else if (value is string s)
                    {
                        string t = s.Trim().ToLowerInvariant();
                        if (t == "true" || t == "yes") result = true;
                        else if (t == "false" || t == "no") result = false;
                        else if (ParseNumber(t, out double d)) result = d != 0;
                    }
                    return result != null;
                case GH_ParamKind.Integer:
                    if (value is int) { result = value; return true; }
                    if (value is bool b) { result = b ? 1 : 0; return true; }
                    if (IsNumber(value)) return ToInt(Convert.ToDouble(value, CultureInfo.InvariantCulture), out result);
                    if (value is string si)
                    {
                        if (int.TryParse(si, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) { result = i; return true; }
                        return ParseNumber(si, out double d) && ToInt(d, out result);
                    }
                    return false;
                case GH_ParamKind.Number:
                    if (IsNumber(value)) result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    else if (value is bool bn) result = bn ? 1.0 : 0.0;
                    else if (value is string sn && ParseNumber(sn, out double dn)) result = dn;
                    return result != null;
                case GH_ParamKind.Text:
                    result = value as string ?? (value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString());
                    return true;
                // Only curves, polylines and lines become curves in this stub; Grasshopper's curve
                // parameter also accepts circles and arcs.
                case GH_ParamKind.Curve:
                    if (value is Curve) result = value;
                    else if (value is Polyline pl) result = new PolylineCurve(pl);
                    else if (value is Line ln) result = new LineCurve(ln);
                    return result != null;
                case GH_ParamKind.Line:
                    if (value is Line) result = value;
                    else if (value is LineCurve lc) result = lc.Line;
                    return result != null;
                // Points, vectors, planes, circles and meshes pass here only when the value is
                // already that exact type, so text such as "1,2,3" fails as a point and a brep
                // fails as a mesh; Grasshopper's point parameter parses such text and its mesh
                // parameter meshes a brep.
                case GH_ParamKind.Point: return Exact<Point3d>(value, out result);
                case GH_ParamKind.Vector: return Exact<Vector3d>(value, out result);
                case GH_ParamKind.Plane: return Exact<Plane>(value, out result);
                case GH_ParamKind.Circle: return Exact<Circle>(value, out result);
                case GH_ParamKind.Mesh: return Exact<Mesh>(value, out result);
            }
            return false;
        }

        private static bool Exact<T>(object value, out object result)
        {
            result = value is T ? value : null;
            return result != null;
        }

        /// <summary>
        /// Reads a held value as T: as it is, wrapped into a GH_Goo type, unwrapped from one, or
        /// cast as a parameter of the matching kind would (e.g. a double read as int is rounded).
        /// </summary>
        public static bool TryCast<T>(object value, out T result)
        {
            result = default;
            if (value == null) return false;
            if (value is T same) { result = same; return true; }
            Type t = typeof(T);
            if (typeof(IGH_Goo).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var goo = (IGH_Goo)Activator.CreateInstance(t);
                if (!goo.CastFrom(value)) return false;
                result = (T)goo;
                return true;
            }
            if (value is IGH_Goo wrapped)
            {
                value = wrapped.ScriptVariable();
                if (value is T inner) { result = inner; return true; }
            }
            GH_ParamKind? kind =
                t == typeof(int) ? GH_ParamKind.Integer :
                t == typeof(double) ? GH_ParamKind.Number :
                t == typeof(bool) ? GH_ParamKind.Boolean :
                t == typeof(string) ? GH_ParamKind.Text :
                t == typeof(Line) ? GH_ParamKind.Line :
                t != typeof(object) && (t.IsAssignableFrom(typeof(PolylineCurve)) || t.IsAssignableFrom(typeof(LineCurve))) ? GH_ParamKind.Curve :
                null;
            if (kind == null || !TryToKind(value, kind.Value, out object cast) || !(cast is T typed)) return false;
            result = typed;
            return true;
        }
    }
}
