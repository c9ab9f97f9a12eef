// Stand-in for part of Grasshopper (the visual-scripting host inside Rhino), which is not served
// here. Written from the plug-in's callers; not Grasshopper's own source.
// This file: the document objects and components, their parameter managers, and the solve.
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Imitates Grasshopper's component kernel: a component registers its parameters when built,
    /// CollectData copies wired source branches (or persistent defaults) into its inputs, and
    /// ComputeData runs SolveInstance per iteration, keeping warnings and errors on the object.
    /// </summary>
    public enum GH_ParamAccess { item, list, tree }

    /// <summary>
    /// Only Warning and Error exist in this stub, while Grasshopper's enum also has Blank and
    /// Remark levels.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }

    public enum GH_Exposure
    {
        hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32
    }

    public abstract class GH_DocumentObject
    {
        internal GH_DocumentObject(string name, string category, string subCategory)
        {
            Name = name;
            Category = category; SubCategory = subCategory;
        }

        public string Name { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public abstract Guid ComponentGuid { get; }
        internal Guid InstanceGuid { get; set; } = Guid.NewGuid();
        public bool Selected { get; set; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        /// <summary>The icon shown on the canvas and in the tab (the protected Icon).</summary>
        public Bitmap Icon_24x24 => Icon;

        /// <summary>Builds the context menu of the object, as a right-click on the canvas does.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu) => true;

        /// <summary>
        /// An empty body in this stub, whereas in Grasshopper expiring an object with recompute
        /// true starts a new solution of its document.
        /// </summary>
        public virtual void ExpireSolution(bool recompute) { }
    }

    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> _messages = new();

        internal GH_ActiveObject(string name, string category, string subCategory)
            : base(name, category, subCategory) { }

        /// <summary>Adds a message to the object; the same text at the same level is kept once.</summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (_messages)
            {
                if (!_messages.TryGetValue(level, out var list)) _messages[level] = list = new List<string>();
                if (!list.Contains(text)) list.Add(text);
            }
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (_messages)
                return _messages.TryGetValue(level, out var list) ? new List<string>(list) : new List<string>();
        }

        internal void ClearRuntimeMessages()
        {
            lock (_messages) _messages.Clear();
        }
    }

    /// <summary>The input and output parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new();
        public List<IGH_Param> Output { get; } = new();
    }

    public abstract class GH_Component : GH_ActiveObject
    {
        /// <summary>Registers the parameters at once, as Grasshopper does when it creates a component.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        /// <summary>
        /// Fills every input from its wired sources (if it has any); an input that is still empty
        /// gets its default (persistent) data. Call it before ComputeData, as Grasshopper does.
        /// </summary>
        public void CollectData()
        {
            foreach (IGH_Param p in Params.Input)
            {
                if (p.Sources.Count > 0)
                {
                    p.ClearData();
                    foreach (IGH_Param s in p.Sources)
                        for (int b = 0; b < s.VolatileData.PathCount; b++)
                            p.AddVolatileDataList(s.VolatileData.Paths[b], s.VolatileData.Branches[b]);
                }
                if (p.VolatileData.IsEmpty)
                    for (int b = 0; b < p.PersistentData.PathCount; b++)
                        p.AddVolatileDataList(p.PersistentData.Paths[b], p.PersistentData.Branches[b]);
            }
        }

        /// <summary>
        /// Clears the outputs and messages and runs SolveInstance, once per item of the longest
        /// item-access input. A required input without data stops the solve with a warning; an
        /// exception thrown by SolveInstance becomes an error message.
        /// </summary>
        public void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (IGH_Param p in Params.Output) p.ClearData();

            foreach (IGH_Param p in Params.Input)
                if (!p.Optional && p.VolatileData.IsEmpty)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");
                    return;
                }

            // Iterations count only the items of item-access inputs, with branches ignored,
            // whereas Grasshopper matches inputs branch by branch and also runs list-access inputs
            // once per branch.
            int iterations = 1;
            foreach (IGH_Param p in Params.Input)
                if (p.Access == GH_ParamAccess.item)
                    iterations = Math.Max(iterations, p.VolatileData.DataCount);

            for (int i = 0; i < iterations; i++)
            {
                try { SolveInstance(new GH_DataAccess(this, i, iterations)); }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
            }
        }

        /// <summary>Clears the outputs; with recompute the component is solved again at once.</summary>
        public override void ExpireSolution(bool recompute)
        {
            // Only this component is cleared and solved again; Grasshopper also expires the
            // objects wired downstream of it.
            foreach (IGH_Param p in Params.Output) p.ClearData();
            if (!recompute) return;
            CollectData();
            ComputeData();
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> _list;
            internal GH_ParamManager(List<IGH_Param> list) { _list = list; }

            public IGH_Param this[int index] => _list[index];

            /// <summary>
            /// Only the nickname is kept, so the name and description given to every Add method are
            /// dropped, while Grasshopper stores both on the parameter.
            /// </summary>
            internal int Add(string nickname, GH_ParamAccess access, GH_ParamKind kind, object defaultValue = null)
            {
                var p = new GH_Param(nickname, access, kind);
                if (defaultValue != null) p.PersistentData.Append(GH_Conversion.Store(defaultValue, kind), new GH_Path(0));
                _list.Add(p);
                return _list.Count - 1;
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner.Params.Input) { }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Boolean);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(nickname, access, GH_ParamKind.Boolean, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Integer);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(nickname, access, GH_ParamKind.Integer, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Number);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(nickname, access, GH_ParamKind.Number, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Text);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(nickname, access, GH_ParamKind.Text, @default);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Curve);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Generic);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Line);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Mesh);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Point);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner.Params.Output) { }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Boolean);
            public int AddCircleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Circle);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Curve);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Generic);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Geometry);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Integer);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Line);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Mesh);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Number);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Plane);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Point);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Text);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(nickname, access, GH_ParamKind.Vector);
        }
    }
}
