/*
 * Builds a medial axis from an environment and its Voronoi cells, then publishes it three ways: as
 * an object, as its parts, and as a QuikGraph vertex and edge listing. SolveInstance checks that
 * cells and site indices are present and converts each non-null cell curve to a polyline. It
 * passes the polylines, the site indices and the condense flag to the MedialAxis constructor. It
 * then walks ma.Graph, using VertexPartDic to map each integer vertex to its MAPart. That walk
 * produces the edge endpoint lists, midpoint-to-midpoint lines and the part list.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Talmeren;
using Net = QuikGraph;

namespace Talmeren.CMP.MedialAxisCMPs
{
    /// <summary>
    /// This class represents the Grasshopper component responsible for creating the medial axis from an environment.
    /// </summary>
    public class MedialAxisCMP : GH_Component
    {
        /// <summary>
        /// Registers the component under the Talmeren tab in the MedialAxis panel; the nickname
        /// and category strings are what users see in the toolbar.
        /// </summary>
        public MedialAxisCMP()
          : base("Medial Axis", "MedialAxis",
              "Constructs the medial axis tranformation from an environment and voronoi from edges",
              "Talmeren", "MedialAxis")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Environment", "E", "Environment to construct medial axis from", GH_ParamAccess.item);
            pManager.AddCurveParameter("Voronoi Cells", "C", "Voronoi cells from segments of the environment boundary and obstacles", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Site Indices", "SI", "Indices of sites corresponding to each voronoi cell", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Condense Concave Parts", "C", "Set to true to condense the concave parts of the medial axis", GH_ParamAccess.item);
            // Only the condense flag is optional; its GetData result is not checked, so the local
            // keeps false when nothing is connected.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis", "MA", "Instance of the medial axis created", GH_ParamAccess.item);
            pManager.AddGenericParameter("Medial Axis Parts", "P", "Parts composing the medial axis", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Vertices", "V", "Integers representing medial axis parts in the graph", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Source", "S", "Source vertex from each edge in the graph", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Target", "T", "Target from each edge in the graph", GH_ParamAccess.list);
            pManager.AddLineParameter("Line Edges", "LE", "Lines joining middle point of medial axis pars represnting edge connectivity", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input declaration
            Environment env = null;
            List<Curve> cells = new List<Curve>();
            List<int> siteIndices = new List<int>();
            bool condenseConcaveParts = false;

            // Retreival
            if (!DA.GetData(0, ref env)) return;
            // If the cells or the site indices cannot be read, the method returns with no output
            // set.
            if (!DA.GetDataList(1, cells)) return;
            if (!DA.GetDataList(2, siteIndices)) return;
            DA.GetData(3, ref condenseConcaveParts);

            // Error management

            if (cells.Count == 0) throw (new Exception("No cells"));
            // Empty lists throw rather than add a runtime message, so Grasshopper shows the
            // exception text on the component.
            if (siteIndices.Count == 0) throw (new Exception("No site indices"));

            // Convert cell curves to polylines
            List<Polyline> cellPLines = new List<Polyline>();
            foreach (var cell in cells)
            {
                // Null entries are skipped without a message, so cellPLines holds only the cells
                // that are present.
                if (cell != null)
                {
                    Polyline cellPoly;
                    // TryGetPolyline fails for curves that cannot be represented as a polyline.
                    // One such cell reports an error and aborts the whole solve, even if earlier
                    // cells converted.
                    if (!cell.TryGetPolyline(out cellPoly))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Cells must be polylines");
                        return;
                    }
                    cellPLines.Add(cellPoly);
                }
            }

            // All medial axis construction happens in this constructor. Site indices are passed
            // exactly as read.
            MedialAxis ma = new MedialAxis(env, cellPLines, siteIndices, condenseConcaveParts);

            // Retreive output data
            List<int> edgeSource = new List<int>();
            List<int> edgeTarget = new List<int>();
            List<Line> medialConnections = new List<Line>();
            // Each graph edge adds one entry to source, target and line lists, so index i in
            // outputs 3, 4 and 5 describes the same edge.
            foreach (Net.Edge<int> edge in ma.Graph.Edges)
            {
                edgeSource.Add(edge.Source);
                edgeTarget.Add(edge.Target);
                // These lookups rely on VertexPartDic holding an entry for every vertex that
                // appears on an edge.
                MAPart a = ma.VertexPartDic[edge.Source];
                MAPart b = ma.VertexPartDic[edge.Target];
                // The connection line runs between the PointAtMid of each part's medial geometry,
                // so it shows adjacency rather than the medial path itself.
                medialConnections.Add(new Line(a.Medial.PointAtMid, b.Medial.PointAtMid));
            }

            List<MAPart> parts = new List<MAPart>();
            // Parts are collected in the graph's vertex enumeration order, the same order sent to
            // output 2, so part i belongs to vertex i of that list.
            foreach (int vertex in ma.Graph.Vertices)
            {
                parts.Add(ma.VertexPartDic[vertex]);
            }

            //Ouput

            DA.SetData(0, ma);
            DA.SetDataList(1, parts);
            DA.SetDataList(2, ma.Graph.Vertices);
            DA.SetDataList(3, edgeSource);
            DA.SetDataList(4, edgeTarget);
            DA.SetDataList(5, medialConnections);
        }

        // Medial Axis icon
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.MedialAxis_MedialAxis; }
        }



        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so changing it breaks their link
            // to the component.
            get { return new Guid("A9091E76-0182-482C-93B2-AA2A2CB97C45"); }
        }
    }
}
