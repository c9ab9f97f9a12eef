/*
 * Grasshopper component that computes one number, the inner vision of a setting, by passing the
 * setting to a Perception object. Both inputs are required, and the component stops without output
 * if either is missing.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.SettingCMPs
{
    public class InnerMeasuresCMP : GH_Component
    {
        public InnerMeasuresCMP() : base("Inner Measures", "InnerMeasures", "Calculates the inner perceptual measures of a setting", "Talmeren", "Setting") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Perception", "P", "Perception object", GH_ParamAccess.item);
            pManager.AddGenericParameter("Setting", "S", "Setting to system measures on", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Setting Inner Vision", "IV", "Inner vision of the input setting", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Perception perception = null;
            Setting setting = null;

            // Perception is read first, so a missing perception returns before the setting is even
            // read.
            if (!DA.GetData(0, ref perception))
                return;

            if (!DA.GetData(1, ref setting))
                return;

            // The value from GetInnerVision is output as a number without further change.
            DA.SetData(0, perception.GetInnerVision(setting));
        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_InnerMeasures;
        public override Guid ComponentGuid => new Guid("EA585A32-3019-402F-8765-5A9BEC29B5CB");
    }
}
