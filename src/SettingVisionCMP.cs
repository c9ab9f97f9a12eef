/*
 * Grasshopper component that asks an existing Perception for the vision values between a source
 * setting and a target setting. It outputs the exposure, the outlook and their relative forms. All
 * four inputs are required, and the cluster flag is passed through to choose whether setting
 * boundaries are treated as clusters. The component does no calculation itself, so its results
 * depend entirely on the Perception built upstream.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class SettingVisionCMP : GH_Component
    { 
        public SettingVisionCMP() : base("Setting Vision", "SettingVision", "Calculates Exposure and Outlook between two settings", "Talmeren", "Setting") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Perception", "P", "Perception component", GH_ParamAccess.item);
            pManager.AddGenericParameter("Source Setting", "S", "Setting to calculate containment distance from", GH_ParamAccess.item);
            pManager.AddGenericParameter("Target Setting", "T", "Setting to calculate containment distance to", GH_ParamAccess.item);
            pManager.AddBooleanParameter("As Cluster", "C", "Set to true use the boundary of settings as clusters", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddNumberParameter("Exposure", "E", "Exposure value of the source setting towards the target setting", GH_ParamAccess.item);
            pManager.AddNumberParameter("Outlook", "O", "Outlook value of the source setting towards the target setting", GH_ParamAccess.item);
            pManager.AddNumberParameter("Relative Exposure", "RE", "Relative exposure value of the source setting towards the target setting", GH_ParamAccess.item);
            pManager.AddNumberParameter("Relative Outlook", "RO", "Relative outlook value of the source setting towards the target setting", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA) {
            Perception perception = null;
            Setting src = null;
            Setting trg = null;
            bool cluster = false;

            if (!DA.GetData(0, ref perception)) return;
            if (!DA.GetData(1, ref src)) return;
            if (!DA.GetData(2, ref trg)) return;
            // Any missing input stops the solve and leaves all four outputs empty; this includes
            // the cluster flag, which has no default and must be wired in.
            if (!DA.GetData(3, ref cluster)) return;

            // A single GetPairVision call returns all four values through out parameters, in the
            // order exposure, outlook, relative exposure, relative outlook, which matches outputs
            // 0 to 3.
            perception.GetPairVision(src, trg, cluster, out double exposure, out double outlook, out double relExposure, out double relOutlook);

            DA.SetData(0, exposure);
            DA.SetData(1, outlook);
            DA.SetData(2, relExposure);
            DA.SetData(3, relOutlook);
        }
        protected override System.Drawing.Bitmap Icon { get { return Resources.Setting_SettingVision; } }
        public override Guid ComponentGuid { get { return new Guid("e3cb9a15-fb5a-4fb0-a3c5-2c005b4d970e"); } }
    }
}
