using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren.CMP.GeneralCMPs
{
    /// <summary>
    /// Component that partitions an environment into regions using splitting curves.
    /// </summary>
    public class CreatePartitionCMP : GH_Component
    {
        /// <summary>
        /// Constructor for CreatePartitionCMP, calls the base class constructor.
        /// </summary>
        public CreatePartitionCMP()
            : base("Create Partition", "CreatePartition",
                "Creates a partition graph from an environment and a collection of splitting curves", "Talmeren", "General")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Environment", "E", "Environment to compute the e-Partition in", GH_ParamAccess.item);
            // Splitters that do not lie inside and touch the boundary are passed on unchanged; the
            // component does no checking of its own.
            pManager.AddCurveParameter("Splitters", "S", "Curves splitting the environment boundary. They must be completely inside and touching the boundary", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Regions", "R", "Closed curves found after partioning the environment", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Region Indices", "I", "Indices of the e-Spaces in the environment", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Environment env = null;
            List<Curve> splittingCurves = new List<Curve>();

            if (!DA.GetData(0, ref env))
                return;

            if (!DA.GetDataList(1, splittingCurves))
                return;

            // Each entry pairs a region index with its boundary polyline; the index is kept as
            // reported rather than renumbered, so it may not match the position in the output
            // list.
            List<(int, Polyline)> partition = env.GetBooleanRegions(splittingCurves);

            List<int> outIndex = new List<int>();
            List<Curve> outRegions = new List<Curve>();

            // Indices and curves are appended in the same order, keeping Region Indices and
            // Regions aligned item for item.
            foreach((int, Polyline) p in partition){
                outIndex.Add(p.Item1);
                outRegions.Add(new PolylineCurve(p.Item2));
            }

            DA.SetDataList(0, outRegions);
            DA.SetDataList(1, outIndex);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon => Resources.General_CreatePartition;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0C432910-499B-4CA8-B088-84DCD0EB8B18");
    }
}
