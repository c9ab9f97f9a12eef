/*
 * Grasshopper component that copies twelve properties of one setting to twelve outputs. These are
 * its identity, its boundary as both curve and mesh, its root and sink flags, level, parent,
 * interface flag, sequestered count and edge counts. It only reads the setting and computes
 * nothing itself.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;

namespace Talmeren.CMP.SettingCMPs
{
    public class DeSettingCMP : GH_Component
    {
        public DeSettingCMP()
          : base("Deconstruct Setting", "DeSetting",
              "Deconstructs a setting",
              "Talmeren", "Setting")
        {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Setting", "S", "Setting to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output positions here must match the DA.SetData indices in SolveInstance, since
            // inserting a parameter shifts every later slot.
            pManager.AddIntegerParameter("Index", "I", "Setting index", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Setting name", GH_ParamAccess.item);
            pManager.AddCurveParameter("Bound", "B", "Setting boundary curve", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Is Root", "R", "True if this setting is the root of the arrangement", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Is Sink", "Sk", "True if this setting is a sink", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Level Assignment", "L", "Level assignment of the setting", GH_ParamAccess.item);
            // An integer index rather than an object, so it can be matched against the Index
            // output of other settings.
            pManager.AddIntegerParameter("Parent Index", "P", "Index of primary sequesteree setting", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Is Interface", "II", "True if this setting is an interface", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Sequestered Count", "SS", "Sequestered count", GH_ParamAccess.item);
            pManager.AddIntegerParameter("In Edge Count", "I", "Number of in edges", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Out Edge Count", "O", "Number of out edges", GH_ParamAccess.item);
            pManager.AddMeshParameter("Bound Mesh", "M", "Mesh representing the cells of this setting", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Setting setting = null;
            if (!DA.GetData(0,ref setting))
                return;

            // Each value is written to the output slot registered at the same position above, from
            // 0 through 11.
            DA.SetData(0, setting.Index);
            DA.SetData(1, setting.Name);
            DA.SetData(2, setting.BoundCrv);
            DA.SetData(3, setting.IsRoot);
            DA.SetData(4, setting.IsSink);
            DA.SetData(5, setting.Level);
            DA.SetData(6, setting.ParentIndex);
            DA.SetData(7, setting.IsInterface);
            DA.SetData(8, setting.SequesteredCount);
            DA.SetData(9, setting.InEdgeCount);
            DA.SetData(10, setting.OutEdgeCount);
            // The mesh is output alongside the boundary curve in slot 2, giving two geometric
            // forms of the setting's bound.
            DA.SetData(11, setting.BoundMesh);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_DeconstructSetting;

        public override Guid ComponentGuid => new Guid("E2B0FABB-CB7C-4F36-AE7E-C4756FDAE43A");
    }
}
