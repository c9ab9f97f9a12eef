/*
 * Lays out a sequester structure as a drawing. It passes the graph, an origin for the root and
 * spacing settings to LayoutGraphGemini. The returned vertex-to-point map is output as parallel
 * vertex and point lists, plus the edge curves reported through an out parameter. The structure
 * and origin are required; spacing and node radius may be left unwired.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren.CMP.SequesteringCMPs
{
    public class SeqLayoutCMP : GH_Component
    {
        public SeqLayoutCMP()
            : base("Sequester Graph Layout", "SeqLayout", "Produces the graph layout of a sequester structure instance", "Talmeren", "Sequester") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Sequester Structure", "SE", "Sequester structure instance to create the layout for", GH_ParamAccess.item);
            pManager.AddPointParameter("Origin", "O", "Origin point of the layout; and root position", GH_ParamAccess.item);
            pManager.AddNumberParameter("X Spacing", "X", "Spacing between setting points in layout in the X dimension", GH_ParamAccess.item, 1d);
            pManager.AddNumberParameter("Y Spacing", "Y", "Spacing between setting points in layout in the Y dimension", GH_ParamAccess.item, 1d);
            pManager.AddNumberParameter("Node Radius", "N", "Radius of nodes through which edge lines will not cross", GH_ParamAccess.item, 5d);
            // Indices 2 to 4 are optional, so the registered defaults of 1, 1 and 5 apply when
            // they are not connected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Vertices", "V", "Vertices in the sequester structure", GH_ParamAccess.list);
            pManager.AddPointParameter("Vertex Points", "P", "Points representing vertices in the structure", GH_ParamAccess.list);
            pManager.AddCurveParameter("Sequester Lines", "L", "Lines representing sequestering relationships", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SeqGraph sqStr = null;
            Point3d origin = Point3d.Unset;
            double xSpacing = 1, ySpacing = 1, nodeRadius = 5;
            if (!DA.GetData(0, ref sqStr)) return;
            if (!DA.GetData(1, ref origin)) return;
            // The results of the optional reads are ignored. When GetData supplies nothing, the
            // local initializers, which equal the registered defaults, are kept.
            DA.GetData(2, ref xSpacing);
            DA.GetData(3, ref ySpacing);
            DA.GetData(4, ref nodeRadius);

            // solve
            var vertexPtDic = sqStr.LayoutGraphGemini(origin, xSpacing, ySpacing, nodeRadius, out var edgeLinesList);

            // output
            DA.SetDataList(0, vertexPtDic.Keys);
            // Keys and Values of the same map go to outputs 0 and 1. Vertex i lines up with point
            // i as long as both enumerate in the same order.
            DA.SetDataList(1, vertexPtDic.Values);
            DA.SetDataList(2, edgeLinesList);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("B1F9ED0E-330D-4D9F-9C0C-BA433F759DF2");
    }
}
