using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;



namespace Talmeren.CMP.GeneralCMPs
{
    /// <summary>
    /// Component that create a graph from a spatial partition
    /// </summary>
    public class CreateMapFromPartitionCMP : GH_Component
    {
        /// <summary>
        /// Constructor for CreateMapFromPartitionCMP, calls the base class constructor.
        /// </summary>
        public CreateMapFromPartitionCMP()
            : base("Create Map From Partition", "MapFromPartition",
                "Creates a graph from partition", "Talmeren", "General")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Regions", "R", "Closed polylines representing regions created from a partition of space", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // These outputs are filled with integer region indices into the input Regions list,
            // one entry per adjacent pair.
            pManager.AddGenericParameter("Source Region", "S", "Starting region", GH_ParamAccess.item);
            pManager.AddGenericParameter("Target Region", "T", "Ending space", GH_ParamAccess.item);
        }

        /// <summary>
        /// Regions must all convert to polylines; a single curve that is not a polyline aborts the
        /// whole solve with an exception instead of being skipped, so region indices stay aligned
        /// with the input list.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) {
            List<Curve> regions = new List<Curve>();

            if (!DA.GetDataList(0, regions))
                return;

            List<Polyline> regionPolylines = new List<Polyline>();

            foreach (Curve r in regions){
                if (r.TryGetPolyline(out Polyline polyline)){
                    regionPolylines.Add(polyline);
                }
                else
                    throw new Exception("A region input could not be converted to a polyline");
            }

            //Looking at every pair, if they share an edge / threshold, add it to the graph
            List<(int, int)> edges = Util.CreateMapFromPartition(regionPolylines);
            // Each adjacency pair is split into two parallel lists, so index k of Source and
            // Target together form one edge; both outputs always have the same length.
            List<int> sourceRegions = new List<int>();
            List<int> targetRegions = new List<int>();
            foreach((int sourceRegion, int targetRegion) in edges){
                sourceRegions.Add(sourceRegion);
                targetRegions.Add(targetRegion);
            }

            DA.SetDataList(0, sourceRegions);
            DA.SetDataList(1, targetRegions);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon => Resources.General_CreateMapFromPartition;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("E4D09766-30B3-4D44-AD96-AD167B6E95A5");
    }
}
