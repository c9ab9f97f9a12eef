/*
 * Tests one given line against a threshold isovist. It reports how many thresholds the line
 * crosses, the summed potency and depth of those thresholds, and, on request, the crossed
 * threshold instances. TIsovist.GetThresholdXLineIntersections does the intersection work. The
 * count output is simply the length of the list that call returns.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren.CMP.IsovistCMPs
{
    public class EvaluateCrosslineCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EvaluateCrosslineCMP class.
        /// </summary>
        public EvaluateCrosslineCMP()
          : base("Evaluate Crosslineness", "EvaluateCrossline",
              "Checks how many thresholds a line intersects",
              "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Line", "L", "Line to test against a threshold isovist", GH_ParamAccess.item);
            pManager.AddGenericParameter("Threshold Isovist", "TI", "The threshold isovist to test against", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Output Crossed Thresholds", "O", "If true, the thresholds instances will be output", GH_ParamAccess.item);

            // Only the boolean is optional; when it is left unconnected, output stays false.
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Number of Thresholds Crossed", "X", "The number of thresholds the axial line intersects", GH_ParamAccess.list);
            pManager.AddNumberParameter("Threshold Potency Crossed", "P", "the sum of the potency of thresholds crossed", GH_ParamAccess.item);
            pManager.AddNumberParameter("Threshold Depth Crossed", "D", "the sum of the depth of thresholds crossed", GH_ParamAccess.item);
            pManager.AddGenericParameter("Thresholds Crossed", "Ths", "The threshold instances being crossed", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TIsovist tIso = null;
            Line axialLine = Line.Unset;
            bool output = false;

            // The line is read before the isovist; if either cannot be read, the method returns
            // before any intersection is computed.
            if (!DA.GetData(0, ref axialLine)) return;
            if (!DA.GetData(1, ref tIso)) return;
            DA.GetData(2, ref output);

            // Potency and depth come back as totals through out parameters, together with the list
            // of thresholds the line meets.
            tIso.GetThresholdXLineIntersections(axialLine, out double potency, out double depth, out List<Threshold> crossedThresholds);

            // The count is taken from the crossed list rather than a separate value. For a line
            // crossing three thresholds the output is 3, while potency and depth are sums over
            // those same three.
            DA.SetData(0, crossedThresholds.Count);
            DA.SetData(1, potency);
            DA.SetData(2, depth);
            // Threshold instances are sent only when requested, so output 3 stays empty by
            // default.
            if (output) DA.SetDataList(3, crossedThresholds);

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
            get { return new Guid("E335102C-01CD-4664-BEA9-9B0E6B4E58F2"); }
        }
    }
}
