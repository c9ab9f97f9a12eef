/*
 * Exposes the adjacency graph of a medial axis as flat lists. Graph vertices are integers, and
 * VertexPartDic maps each one to its MAPart. Each edge adds one entry to the source list, one to
 * the target list and one line joining the midpoints of the two parts' medial curves, so those
 * three lists share indices. The parts list walks Graph.Vertices in the same order as the vertex
 * output, so part i belongs to vertex i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using QuikGraph;

namespace Talmeren.CMP.MedialAxisCMPs
{
    public class DeMedialAxisCMP : GH_Component
    {
        public DeMedialAxisCMP()
            : base("Deconstruct Medial Axis", "DeMedialAxis", "Deconstructs a medial axis instance", "Talmeren", "MedialAxis") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis", "MA", "The instance of medial axis to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis Parts", "P", "Parts composing the medial axis", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Vertices", "V", "Integers representing medial axis parts in the graph", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Source", "S", "Source vertex from each edge in the graph", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Target", "T", "Target from each edge in the graph", GH_ParamAccess.list);
            pManager.AddLineParameter("Line Edges", "LE", "Lines joining middle point of medial axis pars represnting edge connectivity", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MedialAxis? medialAxis = null;
            if (!DA.GetData(0, ref medialAxis)) return;

            List<int> sources = new List<int>();
            List<int> targets = new List<int>();
            List<Line> lines = new List<Line>();
            // GetData returned true above, and the null-forgiving operator only silences the
            // compiler's nullable warning. For example, an edge from vertex 3 to vertex 7 yields
            // source 3, target 7, and a line from the mid point of vertex 3's medial curve to that
            // of vertex 7's.
            foreach (Edge<int> edge in medialAxis!.Graph.Edges)
            {
                sources.Add(edge.Source);
                targets.Add(edge.Target);
                MAPart a = medialAxis.VertexPartDic[edge.Source], b = medialAxis.VertexPartDic[edge.Target];
                lines.Add(new Line(a.Medial.PointAtMid, b.Medial.PointAtMid));
            }

            List<MAPart> parts = new List<MAPart>();
            foreach (var v in medialAxis.Graph.Vertices)
            {
                parts.Add(medialAxis.VertexPartDic[v]);
            }

            DA.SetDataList(0, parts);
            DA.SetDataList(1, medialAxis.Graph.Vertices);
            DA.SetDataList(2, sources);
            DA.SetDataList(3, targets);
            DA.SetDataList(4, lines);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("F7F54493-3516-434A-B8FC-DEFCEF94FBE4");
    }
}
