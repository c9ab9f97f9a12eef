/*
 * Reads a SeqGraph and reports its root and every vertex with its depth. It also reports the
 * leaves found from the root, the largest number of vertices sharing one rank, and the average
 * leaf depth. Breadth and average leaf depth are computed by the graph at each solve.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren.CMP.SequesteringCMPs
{
    public class DeSeqStructureCMP : GH_Component
    {
        public DeSeqStructureCMP()
            : base("Deconstruct Sequester Structure", "DeSeqStructure", "Deconstructs a sequester structure instance", "Talmeren", "Sequester") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Sequester Structure", "SE", "Sequestering structure instance to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Root", "R", "Root vertex of the structure", GH_ParamAccess.item);
            pManager.AddGenericParameter("Vertices", "V", "Vertices of the structure", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Vertex Depth", "V", "The depth of each vertex in the structure", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Leaves", "L", "The leaves in the structure", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Maximum Breadth", "MB", "The number of nodes of the rank with more nodes", GH_ParamAccess.item);
            pManager.AddNumberParameter("Average Leaf Depth", "ALD", "Average depth of leaves in the structure", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SeqGraph sqStr = null;
            if (!DA.GetData(0, ref sqStr)) return;

            // output
            DA.SetData(0, sqStr.Root);
            // Vertices and depths are the keys and values of the same VertexRanks collection.
            // Vertex i pairs with depth i as long as its Keys and Values enumerate in the same
            // order.
            DA.SetDataList(1, sqStr.VertexRanks.Keys);
            DA.SetDataList(2, sqStr.VertexRanks.Values);
            DA.SetDataList(3, sqStr.GetLeaves(sqStr.Root));
            DA.SetData(4, sqStr.GetMaxBreadth());
            DA.SetData(5, sqStr.GetAverageLeafDepth());
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("527C8708-201F-455A-99B7-F52934B03B94");
    }
}
