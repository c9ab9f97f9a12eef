/*
 * Grasshopper component that lays out a setting arrangement as a planar graph drawing. The
 * arrangement and origin are required inputs, and three spacing values are optional. Any
 * arrangement that is not a directed acyclic graph is rejected, and the rest of the work goes to
 * Arrangement.LayoutGraph. That call returns a map from each setting to its point, plus the edge
 * polylines through its out parameter, and these are split across three outputs.
 */
using Grasshopper.Kernel;
using Microsoft.Msagl.Drawing;
using QuikGraph.Algorithms;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Talmeren.CMP.SettingCMPs
{
    public class ArrangementLayoutCMP : GH_Component
    {
        public ArrangementLayoutCMP()
          : base("Arrangement Layout", "Layout",
                "Creates the graph layout of a setting arrangement",
                "Talmeren", "Setting")
        {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Arrangement", "A", "Setting arrangement to create the layout", GH_ParamAccess.item);
            pManager.AddPointParameter("Origin", "O", "Origin point of the layout; and root position", GH_ParamAccess.item);
            pManager.AddNumberParameter("X Spacing", "X", "Spacing between setting points in layout in the X dimension", GH_ParamAccess.item);
            pManager.AddNumberParameter("Y Spacing", "Y", "Spacing between setting points in layout in the Y dimension", GH_ParamAccess.item);
            pManager.AddNumberParameter("Node Radius", "N", "Radius of nodes through which edge lines will not cross", GH_ParamAccess.item);

            // Indices 2 to 4 are the two spacings and the node radius. Marking them optional lets
            // the component run without them, using the fallbacks set in SolveInstance.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Setting", "S", "Settings in the arrangement", GH_ParamAccess.list);
            pManager.AddPointParameter("Setting Points", "P", "Points representing settings in the arrangement", GH_ParamAccess.list);
            pManager.AddCurveParameter("Sequestering Lines", "L", "Lines representing sequestering relationships in the arrangement", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            Arrangement arrangement = null;
            // Unset is only a placeholder; if no origin arrives, SolveInstance returns before it
            // is used.
            Point3d origin = Point3d.Unset;
            // Fallbacks for the optional inputs: 1 for both spacings and 5 for the node radius.
            double xSpacing = 1;
            double ySpacing = 1;
            double nodeRadius = 5;

            if (!DA.GetData(0, ref arrangement))
                return;

            if (!DA.GetData(1, ref origin))
                return;

            DA.GetData(2, ref xSpacing);
            DA.GetData(3, ref ySpacing);
            DA.GetData(4, ref nodeRadius);


            // The layout is only computed for acyclic arrangements. A cycle throws, which
            // Grasshopper reports as a runtime error on the component.
            if (!arrangement.IsDirectedAcyclicGraph())
            {
                throw new Exception("Arrangement is not acyclic");
            }

            Dictionary<Setting, Point3d> layout = arrangement.LayoutGraph(origin, xSpacing, ySpacing, nodeRadius, out List<Polyline> edgePolylines);
            
            // Keys and Values of one Dictionary enumerate in matching order, so the i-th setting
            // in output 0 sits at the i-th point in output 1.
            DA.SetDataList(0, layout.Keys);
            DA.SetDataList(1, layout.Values);
            DA.SetDataList(2, edgePolylines);

        }

        public string VertexIdentity(Setting vertex)
        {
            return vertex.Index.ToString();
        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_ArrangementLayout;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("CEC3377F-85F6-4FFE-BCB6-6B10AA01243B");
    }
}
