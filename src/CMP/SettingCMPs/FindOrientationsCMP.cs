/*
 * Grasshopper component that asks an arrangement for its acyclic orientations, capped by a count.
 * It outputs the result as a list of Arrangement instances.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren.CMP.SettingCMPs
{
    public class FindOrientationsCMP : GH_Component
    {
        public FindOrientationsCMP() : base("Find Orientations", "FindOrientations", "Finds the acyclic and source-reachable orientations of an arrangement", "Talmeren", "Setting")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Arrangement", "A", "Arrangement to find orientations from", GH_ParamAccess.item);
            // Defaults to 5. The cap is passed straight to FindAcyclicOrientations to bound how
            // many orientations come back.
            pManager.AddIntegerParameter("Max Count", "M", "Maximum number of orientations to calculate", GH_ParamAccess.item, 5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Arrangement Orientations", "AO", "Possible orientations of the input arrangement as new arrangement instances", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Arrangement arrangement = null;
            int maxCount = 5;

            if (!DA.GetData(0, ref arrangement))
                return;

            // The return value is not checked; if nothing arrives, maxCount keeps 5, which matches
            // the registered default.
            DA.GetData(1, ref maxCount);

            List<Arrangement> orientations = arrangement.FindAcyclicOrientations(maxCount);

            DA.SetDataList(0, orientations);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_FindOrientations;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2F9C1B4E-3E60-4C23-BECD-C955857C472C");
    }
}
