/*
 * Builds a Grasshopper component that wraps a target selection strategy for agents. Each solution
 * reads one optional boolean, builds a new OccludingEdgeSelection from it with a fixed false first
 * argument, and outputs that object as a single generic item. The component has no stored state
 * and no icon, and it sits in the secondary exposure band of the Agent tab.
 */
using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Component for an occluding edge selection.
    /// </summary>
    public class OccludingSelection: GH_Component
    {
        #region Constructor

        public OccludingSelection() : base("Occluding Edge Selection", "OccSel",
              "Target selection strategy based on the occluding edges in the isovist",
              "Talmeren", "Agent")
        {
        }

        #endregion

        #region Setup

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default of false is the value used when nothing is connected to this input.
            pManager.AddBooleanParameter("Select End", "S", "If true, selects the end of the occluding edge; selects the start otherwise. False by default", GH_ParamAccess.item, false);
            // Marking the input optional lets the component solve with no wire, so the selection
            // is still produced from the default.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Occluding Edge Selection", "S", "Occluding edge selection strategy", GH_ParamAccess.item);
        }

        #endregion

        #region Solution

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get inputs

            bool end = false;
            // If GetData finds no data it returns false and leaves end unchanged, so end stays
            // false.
            DA.GetData(0, ref end);

            // Output

            OccludingEdgeSelection oES = new OccludingEdgeSelection(false, end);

            // A generic parameter carries the strategy object as it is, without converting it.
            DA.SetData(0, oES);
        }

        #endregion

        #region Assembly

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            // Returning null gives the component no custom bitmap.
            get { return null; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so changing it would break
            // existing files.
            get { return new Guid("7527D2F5-D438-4A51-9189-F0B4EA6A6741"); }
        }

        #region Exposure

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        #endregion

        #endregion
    }
}
