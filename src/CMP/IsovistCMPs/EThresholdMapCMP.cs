/*
 * Builds an E-threshold map from a grid threshold isovist and exposes it both as an object and as
 * graph data. The EThresholdMap constructor does the overlap work. The component then asks the map
 * for edge lines and weights and reads edge endpoints from the keys of OverlapEdgeWeights. The map
 * object on output 0 has the type that the Community component takes as its input.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Talmeren.CMP.IsovistCMPs
{
    public class EThresholdMapCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EThresholdMapCMP class.
        /// </summary>
        public EThresholdMapCMP()
          : base("E-Threshold Map", "E-ThreshMap",
              "Constructs the map of E-Thresholds based on the overlap of their validation areas",
              "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The input must be readable as a GridTIsovist, the type SolveInstance reads it into.
            pManager.AddGenericParameter("Grid Threshold Isovist", "GTI", "An instance of a Grid Threshold Isovist", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("E-Threshold Map", "M", "The instance of map created", GH_ParamAccess.item);
            pManager.AddGenericParameter("E-Thresholds", "ETh", "The E-Thresholds that represent nodes in the map", GH_ParamAccess.list);
            pManager.AddLineParameter("Edge Lines", "L", "The edge lines between E-Threshold midpoints in the map", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Edge Weights", "W", "The weights of the edges in the map, based on the overlap of validation areas between E-Thresholds", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Source Indices", "S", "The source indices of the edges in the map, corresponding to the index of the E-Threshold in the list of E-Thresholds", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Target Indices", "T", "The target indices of the edges in the map, corresponding to the index of the E-Threshold in the list of E-Thresholds", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GridTIsovist gridIso = null;

            if (!DA.GetData(0, ref gridIso)) return;

            // A new map is built from scratch on every solve, and nothing is kept between runs.
            EThresholdMap map = new EThresholdMap(gridIso);

            // GetEdgeLines returns lines between E-threshold midpoints and fills edgeWeights with
            // the overlap weight of each edge through an out parameter.
            List<Line> edgeLines = map.GetEdgeLines(out List<int> edgeWeights);

            List<int> edgeSource = new List<int>();
            List<int> edgeTarget = new List<int>();

            // Sources and targets are read from the weighted edges in the order GetEdgeLines uses,
            // so source i, target i, line i and weight i describe one edge.
            foreach (var edge in map.OverlapEdgeWeights.Keys)
            {
                // Source and Target are positions in map.EThresholds, which is sent to output 1.
                // An edge's endpoints can therefore be looked up in that output.
                edgeSource.Add(edge.Source);
                edgeTarget.Add(edge.Target);
            }

            // The map itself is output so later components, such as the community calculation, can
            // use it without rebuilding it.
            DA.SetData(0, map);
            DA.SetDataList(1, map.EThresholds);
            DA.SetDataList(2, edgeLines);
            DA.SetDataList(3, edgeWeights);
            DA.SetDataList(4, edgeSource);
            DA.SetDataList(5, edgeTarget);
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
            get { return new Guid("605D0F03-5A02-4AAC-ACD8-19CD3F4FA667"); }
        }
    }
}
