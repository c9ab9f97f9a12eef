/*
 * Exposes a Grasshopper component that takes one threshold isovist and splits it into eight
 * outputs: the source isovist, its isolated isopoints, the maximum depth, the thresholds, the
 * inner boundary and three depth measures. It computes nothing itself. SolveInstance only reads
 * properties already held by the TIsovist object and forwards them, so every value reflects how
 * that object was built upstream. Output indices are fixed by the registration order in
 * RegisterOutputParams, so reordering or inserting an output there means renumbering the SetData
 * calls to match.
 */
using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.Isovist
{
    public class DeThresholdIsovistCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeThresholdIsovistCMP class.
        /// </summary>
        public DeThresholdIsovistCMP()
          : base("Deconstruct Threshold Isovist", "DeThreshIso",
              "Deconstructs an isovist with thresholds",
              "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // A generic parameter is used because TIsovist is a project type, and SolveInstance
            // must be able to read the incoming value as a TIsovist.
            pManager.AddGenericParameter("Threshold Isovist", "TI", "Threshold isovist to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Isovist", "I", "The isovist used to create this threshold isovist", GH_ParamAccess.item);
            pManager.AddGenericParameter("Unconjugated Isovist Points", "U", "Isopoints that occlude left or right but are isolated, as they do not belong to any enclosure edge", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Maximum Visible Depth", "MVD", "The maximum visible depth in the isovist", GH_ParamAccess.item);
            pManager.AddGenericParameter("Thresholds", "T", "Isovist thresholds", GH_ParamAccess.list);
            pManager.AddCurveParameter("Inner Boundary", "IB", "Inner boundary if the isovist", GH_ParamAccess.list);
            pManager.AddNumberParameter("Mean Threshold Depth", "MTD", "Mean Threshold Depth", GH_ParamAccess.item);
            pManager.AddNumberParameter("Adjusted Mean Threshold Depth", "AMTD", "Adjusted Mean Threshold Depth", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distributedness", "D", "Distributedness value", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TIsovist tIso = null;

            // If nothing is connected, or the value cannot be read as a TIsovist, the method
            // returns and every output stays empty.
            if (!DA.GetData(0, ref tIso)) return;

            DA.SetData(0, tIso.Isovist);
            DA.SetDataList(1, tIso.IsolatedIsoPoints);
            // The MaxThresholdDepth property is what feeds the output labelled Maximum Visible
            // Depth.
            DA.SetData(2, tIso.MaxThresholdDepth);
            DA.SetDataList(3, tIso.Thresholds);
            DA.SetData(4, tIso.Inner);
            DA.SetData(5, tIso.MeanDepth);
            DA.SetData(6, tIso.AdjustedMeanDepth);
            DA.SetData(7, tIso.Distributedness);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Isovist_DeconstructThresholdIsovist;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so changing it breaks their link
            // to the component.
            get { return new Guid("F123DBC3-0BD8-47AF-BAC4-10809D40056F"); }
        }
    }
}
