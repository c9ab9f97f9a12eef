/*
 * Grasshopper component that reads a Perception, a setting and a cluster flag, then outputs that
 * setting's system exposure and system outlook. Each of the two values comes from a separate call
 * on the Perception.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class SystemMeasuresCMP : GH_Component
    { 
        public SystemMeasuresCMP() : base("System Measures", "SystemMeasures", "Calculates the system-level perceptual measures of a setting", "Talmeren", "Setting") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Perception", "P", "Perception object", GH_ParamAccess.item);
            pManager.AddGenericParameter("Setting", "S", "Setting to system measures on", GH_ParamAccess.item);
            pManager.AddBooleanParameter("As Cluster", "C", "Set to true use the boundary of settings as clusters", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddNumberParameter("System Exposure", "SE", "System exposure of the input setting", GH_ParamAccess.item);
            pManager.AddNumberParameter("System Outlook", "SO", "System outlook of the input setting", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA) {
            Perception perception = null;
            Setting src = null;
            bool cluster = false;

            if (!DA.GetData(0, ref perception)) return;
            if (!DA.GetData(1, ref src)) return;
            // The cluster flag has no default value, so it must be wired in; otherwise the solve
            // stops and both outputs stay empty.
            if (!DA.GetData(2, ref cluster)) return;

            // The two measures come from independent calls with the same setting and flag; output
            // 0 holds the exposure and output 1 the outlook.
            DA.SetData(0, perception.GetSystemExposure(src, cluster));
            DA.SetData(1, perception.GetSystemOutlook(src, cluster));
        }
        protected override System.Drawing.Bitmap Icon { get { return Resources.Setting_SystemMeasures; } }
        public override Guid ComponentGuid { get { return new Guid("c1ca3c66-344b-4a96-9ebd-61cf97e3d88b"); } }
        public override GH_Exposure Exposure
        {
            // GH_Exposure.primary places the component in the first group of its subcategory's
            // panel.
            get { return GH_Exposure.primary; }
        }
    }
}
