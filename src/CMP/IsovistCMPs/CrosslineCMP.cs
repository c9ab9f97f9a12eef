/*
 * Finds the lines through a threshold isovist that cross the most thresholds. For each line it
 * reports how many thresholds it crosses and the summed potency and depth of those thresholds. All
 * of the search happens in TIsovist.GetCrosslines, and the component only places its results on
 * outputs in registration order.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren.CMP.IsovistCMPs
{
    public class CrosslineCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the CrosslineCMP class.
        /// </summary>
        public CrosslineCMP()
          : base("Crossline", "Crossline",
              "Gets the lines that cross the most thresholds from a Threshold Isovist",
              "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Threshold Isovist", "TI", "The threshold isovist to test against", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Crosslines", "CL", "The lines that cross the most thresholds", GH_ParamAccess.list);
            pManager.AddNumberParameter("Number of Thresholds Crossed", "X", "The number of thresholds the crosslines intersects", GH_ParamAccess.list);
            pManager.AddNumberParameter("Threshold Potency Crossed", "P", "the sum of the potency of thresholds crossed", GH_ParamAccess.list);
            pManager.AddNumberParameter("Threshold Depth Crossed", "D", "the sum of the depth of thresholds crossed", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TIsovist tIso = null;

            // A missing or unreadable threshold isovist ends the solve with every output empty.
            if (!DA.GetData(0, ref tIso)) return;

            // GetCrosslines returns the lines. Through out parameters it also fills parallel lists
            // of potency sums, depth sums and crossed-threshold counts.
            List<Line> crosslines = tIso.GetCrosslines(out List<double> potencies, out List<double> depths, out List<int> numCrossed, out List<List<Threshold>> thresholdsCrossed);
            // When no crossline is found, a single zero goes into each numeric list, so downstream
            // components receive 0 rather than nothing. The crossline output itself stays empty in
            // that case.
            if (numCrossed.Count == 0)
            {
                numCrossed.Add(0);
                potencies.Add(0);
                depths.Add(0);
            }
            DA.SetDataList(0, crosslines);
            DA.SetDataList(1, numCrossed);
            DA.SetDataList(2, potencies);
            DA.SetDataList(3, depths);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("6760FF5C-FC85-443F-8561-1C4E9B0C9515"); }
        }
    }
}
