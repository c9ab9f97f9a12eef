/*
 * Grasshopper component that takes a list of lines; SolveInstance collects them into a list and
 * writes to neither of its two outputs. Its exposure keeps it hidden from the toolbar panel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    public class MyVoronoiComponent : GH_Component
    {
        public MyVoronoiComponent()
          : base("PyVoronoi", "Voronoi",
              "Compute a Voronoi diagram using PyVoronoi (Python)",
              "Talmeren", "MedialAxis")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Lines", "L", "Input lines", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddCurveParameter("Edges", "E", "Voronoi edges", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Line> lines = new List<Line>();
            DA.GetDataList(0, lines);
        }

        /// <summary>
        /// This Guid identifies the component in saved definitions, so changing it stops existing
        /// files from loading it.
        /// </summary>
        public override Guid ComponentGuid {
            get {
                return new Guid("B22A6C4A-48BB-4D4D-AFD3-4E12E2BB8F64");
            }
        }
        public override GH_Exposure Exposure {
            get {
                return GH_Exposure.hidden;
            }
        }
    }
}
