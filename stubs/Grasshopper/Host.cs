// Stand-in for part of Grasshopper (the visual-scripting host inside Rhino), which is not served
// here. Written from the plug-in's callers; not Grasshopper's own source.
// This file: plug-in loading (component server), the canvas, documents and template files.
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; set; } = new GH_ComponentServer();
        /// <summary>Starts as a canvas with an empty document.</summary>
        public static GH_Canvas ActiveCanvas { get; set; } = new GH_Canvas { Document = new GH_Document() };
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
        public GH_Document Document { get; set; }
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction { Proceed, Abort }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => "";
    }

    public class GH_ComponentServer
    {
        private readonly List<GH_Component> _components = new();

        /// <summary>One component object per ComponentGuid, in load order.</summary>
        public IList<GH_Component> Components => _components.AsReadOnly();
        public List<GH_AssemblyInfo> Libraries { get; } = new();
        /// <summary>"type: message" for each type whose creation or priority load threw.</summary>
        public List<string> LoadErrors { get; } = new();
        public Dictionary<string, Bitmap> CategoryIcons { get; } = new();

        public void AddCategoryIcon(string category, Bitmap icon) => CategoryIcons[category] = icon;

        /// <summary>
        /// Loads a plug-in as Grasshopper does: runs each GH_AssemblyPriority's PriorityLoad (false
        /// when one says Abort), reads the GH_AssemblyInfo, then creates one object of each
        /// concrete component type with a public parameterless constructor, by full type name,
        /// keeping the first of those that share a ComponentGuid.
        /// </summary>
        public bool LoadAssembly(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            types = types.Where(t => !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                         .OrderBy(t => t.FullName, StringComparer.Ordinal).ToArray();

            foreach (Type t in types.Where(typeof(GH_AssemblyPriority).IsAssignableFrom))
            {
                GH_LoadingInstruction instruction = GH_LoadingInstruction.Abort;
                try { instruction = ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad(); }
                catch (Exception e) { LoadErrors.Add($"{t.FullName}: {(e.InnerException ?? e).Message}"); }
                if (instruction == GH_LoadingInstruction.Abort) return false;
            }
            foreach (Type t in types.Where(typeof(GH_AssemblyInfo).IsAssignableFrom))
                Libraries.Add((GH_AssemblyInfo)Activator.CreateInstance(t));

            foreach (Type t in types.Where(typeof(GH_Component).IsAssignableFrom))
            {
                GH_Component component;
                try { component = (GH_Component)Activator.CreateInstance(t); }
                catch (Exception e) { LoadErrors.Add($"{t.FullName}: {(e.InnerException ?? e).Message}"); continue; }
                if (!_components.Any(c => c.ComponentGuid == component.ComponentGuid)) _components.Add(component);
            }
            return true;
        }

        /// <summary>A new object of the loaded component type with this ComponentGuid, or null.</summary>
        public GH_Component EmitObject(Guid componentGuid)
        {
            GH_Component loaded = _components.FirstOrDefault(c => c.ComponentGuid == componentGuid);
            return loaded == null ? null : (GH_Component)Activator.CreateInstance(loaded.GetType());
        }
    }

    public class GH_Document
    {
        private readonly List<GH_DocumentObject> _objects = new();

        public IList<GH_DocumentObject> Objects => _objects.AsReadOnly();

        public void AddObject(GH_DocumentObject obj) => _objects.Add(obj);
        public void SelectAll() => _objects.ForEach(o => o.Selected = true);
        public void DeselectAll() => _objects.ForEach(o => o.Selected = false);
        public void MutateAllIds() => _objects.ForEach(o => o.InstanceGuid = Guid.NewGuid());

        /// <summary>Adds the other document's objects (and so their wires) to this one.</summary>
        public void MergeDocument(GH_Document other) =>
            _objects.AddRange(other._objects.Where(o => !_objects.Contains(o)));
    }

    /// <summary>
    /// Opens a template file. The format is this stand-in's own (the real one is the host's
    /// binary archive):
    ///   &lt;Definition&gt;
    ///     &lt;Component guid="COMPONENT-GUID" id="a" /&gt;   (id optional; default is the position, "0", "1", ...)
    ///     &lt;Wire from="a" output="0" to="b" input="2" /&gt;
    ///   &lt;/Definition&gt;
    /// Each component is a new object of the type Instances.ComponentServer loaded with that
    /// ComponentGuid; a wire adds the output to the input's Sources.
    /// </summary>
    public class GH_DocumentIO
    {
        public GH_Document Document { get; private set; }

        /// <summary>False (and no Document) when the file is missing or malformed, or names an unknown component.</summary>
        public bool Open(string path)
        {
            Document = null;
            try
            {
                XElement root = XDocument.Load(path).Root;
                if (root == null || root.Name != "Definition") return false;
                var doc = new GH_Document();
                var byId = new Dictionary<string, GH_Component>();
                foreach (XElement e in root.Elements("Component"))
                {
                    GH_Component component = Instances.ComponentServer.EmitObject(Guid.Parse((string)e.Attribute("guid")));
                    if (component == null) return false;
                    byId.Add((string)e.Attribute("id") ?? byId.Count.ToString(CultureInfo.InvariantCulture), component);
                    doc.AddObject(component);
                }
                foreach (XElement w in root.Elements("Wire"))
                {
                    IGH_Param output = byId[(string)w.Attribute("from")].Params.Output[(int)w.Attribute("output")];
                    byId[(string)w.Attribute("to")].Params.Input[(int)w.Attribute("input")].Sources.Add(output);
                }
                Document = doc;
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
