/*
 * Computes construction lines for an environment: the s-partition lines, obtained by projecting
 * the environment's corners, and the threshold lines between reflex corners. Both come from calls
 * on the Environment object; this component only reads the environment and routes the returned
 * lists to outputs 0 and 2. Its hidden exposure keeps it off the toolbar.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.GeneralCMPs
{
    public class ProjectCornersCMP : GH_Component
    {
        public ProjectCornersCMP():base("Project Corners", "ProjectCorners", "Computes the lines from projecting the corners of an environment until colliding with an obstacle", "Talmeren", "General") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Environment", "E", "Environment to project corners from", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
            pManager.AddLineParameter("s-Lines", "s", "Lines from s partition", GH_ParamAccess.list);
            pManager.AddLineParameter("o-Lines", "o", "Lines from o partition", GH_ParamAccess.list);

            pManager.AddLineParameter("Thresholds", "T", "Lines joining reflex corners", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            Environment env = null;

            if (!DA.GetData(0, ref env)) 
                return;

            // o-Lines stays empty: the o-partition needs e-thresholds, which this component does
            // not get.
            DA.SetDataList(0, env.GetSPartition(1000000));
            // The corner lists returned through the out parameters are discarded; only the
            // threshold lines are sent out.
            DA.SetDataList(2, env.GetEnvironmentThresholds(out List<Corner> inflectionThreshold, out List<Corner> reflexThreshold));
        }

        protected override System.Drawing.Bitmap Icon => Resources.General_ProjectCorners;
        public override Guid ComponentGuid => new Guid("F2B71112-D93F-4003-B498-646D8D049ABD");

        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
