/*
 * Builds threshold isovists for every isovist in a GridIsovist and sorts the resulting environment
 * thresholds by whether any isovist sees them. SolveInstance reads the environment, the grid
 * isovist and a size tolerance. It passes all three to the GridTIsovist constructor, which does
 * the computation, and then outputs that instance together with its threshold isovists and its
 * valid and invalid environment threshold lists.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// GridTIsovistCMP component
    /// </summary>
    public class GridTIsovistCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the GridTIsovistCMP class.
        /// </summary>
        public GridTIsovistCMP()
          : base("Grid Threshold Isovist", "GridTIsovist", 
              "Computes the thresholds for a collection of isovists and calculates the validation area of each threshold in the environment",
              "Talmeren", "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Any object can be connected. SolveInstance requires GetData to read it as an
            // Environment.
            pManager.AddGenericParameter("Environment", "E", "The environment to use for the calculation", GH_ParamAccess.item);
            pManager.AddGenericParameter("Grid Isovist", "GI", "The grid isovist to calculate the Threshold Isovist on", GH_ParamAccess.item);
            // The size tolerance defaults to 0.01 and is passed straight to the GridTIsovist
            // constructor.
            pManager.AddNumberParameter("Size Tolerance", "S", "The size tolerance to use for the threshold calculation", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Grid Threshold Isovist", "GTI", "The instance of the created Grid Threshold Isovist", GH_ParamAccess.item);
            pManager.AddGenericParameter("Threshold Isovists", "TI", "Threshold Isovists", GH_ParamAccess.list);
            pManager.AddGenericParameter("Valid Environment Thresholds", "VET", "Environmetn thresholds that are seen by at least one isovist", GH_ParamAccess.list);
            pManager.AddGenericParameter("Invalid Environment Thresholds", "IET", "Environment thresholds that are not seen by any isovist", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Environment enviro = null;
            GridIsovist gridIsovist = null;
            double sizeTolerance = 0.01;

            // Each of the three inputs must read successfully, or the method returns with no
            // outputs.
            if (!DA.GetData(0, ref enviro)) return;
            if (!DA.GetData(1, ref gridIsovist)) return;
            if (!DA.GetData(2, ref sizeTolerance)) return;

            // All threshold and validation work happens in this constructor. The three list
            // outputs below only read its results.
            GridTIsovist gridTIsovist = new GridTIsovist(enviro, gridIsovist, sizeTolerance);

            DA.SetData(0, gridTIsovist);
            DA.SetDataList(1, gridTIsovist.TIsovists);
            // Valid and invalid environment thresholds go to separate outputs. By the output
            // descriptions, a threshold is valid when at least one isovist sees it.
            DA.SetDataList(2, gridTIsovist.ValidEThresholds);
            DA.SetDataList(3, gridTIsovist.InvalidEThresholds);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Null means the component has no custom icon.
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved definitions by this GUID, so it must not change.
            get { return new Guid("61810F5D-1193-4BEB-A989-21444D57642F"); }
        }
    }
}
