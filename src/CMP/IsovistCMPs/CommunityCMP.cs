/*
 * Runs community detection on an E-threshold map and publishes the result as Grasshopper data.
 * SolveInstance reads the map and two tuning values and hands them to EThresholdMap.LouvianMethod.
 * That call returns a Comuna network of communities and gives back the modularity score and the
 * vertex clusters through out parameters. The clusters become a data tree with one branch per
 * cluster. The network is flattened into a vertex list plus two edge-endpoint lists that line up
 * index by index.
 */
using Comuna;
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace Talmeren.CMP.IsovistCMPs
{
    public class CommunityCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the CommunityCMP class.
        /// </summary>
        public CommunityCMP() : base("Community", "Community",
            "Uses the Louvian method to calculate the community meaasures on a E-Threshold Map",
            "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("E-Threshold Map", "E-Threshold Map", "The E-Threshold Map to calculate the community measures on", GH_ParamAccess.item);
            // The defaults here, -1 passes and 1E-06, match the initial values of the locals in
            // SolveInstance, so an unconnected input and an empty one lead to the same run.
            pManager.AddIntegerParameter("Number of Passes", "Passes", "The number of passes to perform in the Louvian method. Default is -1, which means it will continue until no improvement is made.", GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("Minimum Modularity", "MinModularity", "The minimum modularity improvement required to continue the Louvian method. Default is 1E-06.", GH_ParamAccess.item, 0.000001);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Modularity", "M", "The modularity of the community structure found by the Louvian method", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Communities", "C", "The communities of vertices found", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Community Vertices", "V", "The vertices of the community network", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Community Edge Sources", "ES", "The source vertices of the community network edges", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Community Edge Targets", "ET", "The target vertices of the community network edges", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input declaration
            EThresholdMap eThresholdMap = null;
            // The GetData results for inputs 1 and 2 are not checked, so these initial values are
            // used whenever those inputs supply nothing.
            int passes = -1;
            double minimumModularity = 0.000001;

            // Retrieval
            if (!DA.GetData(0, ref eThresholdMap)) return;
            DA.GetData(1, ref passes);
            DA.GetData(2, ref minimumModularity);

            // Run
            List<List<int>> comClusters;
            double modularity;
            // Passes and minimum modularity are forwarded unchanged. Their meaning, including -1
            // for continuing until there is no improvement, belongs to LouvianMethod.
            Comuna.Network com = eThresholdMap.LouvianMethod(out modularity, out comClusters, passes, minimumModularity);

            // Output
            Grasshopper.DataTree<int> members = new Grasshopper.DataTree<int>();
            // Cluster i is written to branch path {i}, so branch index equals cluster index. For
            // clusters [[0,3],[1,2]] the tree holds {0}: 0,3 and {1}: 1,2.
            for (int i = 0; i < comClusters.Count; i++)
            {
                if (comClusters.Count != 0) members.AddRange(comClusters[i], new Grasshopper.Kernel.Data.GH_Path(i));
            }

            List<int> comVertices = new List<int>();
            foreach (var vertex in com.Vertices)
            {
                // Each network vertex is cast to int so it can be sent to an integer output.
                comVertices.Add((int)vertex);
            }

            List<int> comEdgeSource = new List<int>();
            List<int> comEdgeTarget = new List<int>();
            foreach (var edge in com.Edges)
            {
                // Source and target are added in the same loop, which keeps both lists the same
                // length and aligned, so entry i of each describes one edge.
                comEdgeSource.Add((int)edge.Source);
                comEdgeTarget.Add((int)edge.Target);
            }

            DA.SetData(0, modularity);
            DA.SetDataTree(1, members);
            DA.SetDataList(2, comVertices);
            DA.SetDataList(3, comEdgeSource);
            DA.SetDataList(4, comEdgeTarget);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Returning null leaves Grasshopper to draw its default component icon.
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("C06C39D6-0047-4611-BEB7-AEE46EDFB22B"); }
        }
    }
}
