/*
 * Grasshopper component that builds a Perception from an arrangement of settings, an environment
 * and a mesh whose faces act as analysis cells. When run is true, it outputs the Perception's
 * logs, the Perception object and the vertices of its SettingVision as the list of settings. All
 * four inputs must be present even when run is false, and nothing is output until run is true.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class PerceptionCMP : GH_Component
    { 
        public PerceptionCMP() : base("Perception", "Perception", "Perceptual analysis of an arrangement of settings", "Talmeren", "Setting") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddBooleanParameter("Run", "R", "Set to true to run functional analysis", GH_ParamAccess.item);
            pManager.AddGenericParameter("Arrangement", "A", "Arrangement of settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Environment", "E", "The environments in which settings exist", GH_ParamAccess.item);
            pManager.AddMeshParameter("Grid Mesh", "M", "Mesh whose faces represent cells in the perceptual analysis", GH_ParamAccess.item);
        }
        
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddTextParameter("Logs", "L", "Execution logs", GH_ParamAccess.list);
            pManager.AddGenericParameter("Perception", "P", "The created perception of settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Settings", "S", "All the settings in the system", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            bool run = false;
            Arrangement arr = null;
            Environment env = null;
            Mesh gridMesh = null;

            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref arr)) return;
            if (!DA.GetData(2, ref env)) return;
            if (!DA.GetData(3, ref gridMesh)) return;

            if (run)
            {
                // The Perception is given a new Arrangement constructed from the input one with a
                // false flag, not the input instance itself.
                Perception perception = new Perception(new Arrangement(arr, false), env, gridMesh);
                DA.SetDataList(0, perception.Logs);
                DA.SetData(1, perception);
                // The Settings output is taken from the vertices of the perception's
                // SettingVision, so its order follows that vertex list.
                DA.SetDataList(2, perception.SettingVision.Vertices);
            }
        }
        protected override System.Drawing.Bitmap Icon { get { return Resources.Setting_Perception; } }
        public override Guid ComponentGuid { get { return new Guid("d9789c47-bc86-446e-9a9f-8c5fedac37ff"); } }
    }
}
