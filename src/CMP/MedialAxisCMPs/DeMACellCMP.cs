/*
 * Takes one MACell and splits it into six outputs: its boundary as a NURBS curve, the runtime type
 * name of the cell, its site geometry, the medial axis segments and connector lines belonging to
 * it, and the index of its site segment. Nothing is computed here; every value is read from a
 * property of the cell. Each SetData index must stay aligned with the order of the registrations
 * in RegisterOutputParams.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.MedialAxisCMPs
{
    public class DeMACellCMP : GH_Component
    {
        public DeMACellCMP()
            : base("Deconstruct Medial Axis Cell", "DeMedialAxisCell", "Deconstructs a medial axis cell", "Talmeren", "MedialAxis") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("MACell", "C", "Medial axis cell to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Cell boundary", GH_ParamAccess.item);
            pManager.AddTextParameter("Sites Type", "ST", "Type of site", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Site", "S", "Site of this cell", GH_ParamAccess.item);
            pManager.AddLineParameter("Medial Axis Segments", "Sg", "Medial axis segments corresponding to this cell", GH_ParamAccess.list);
            pManager.AddLineParameter("Medial Axis Connectors", "C", "Lines from obstacle to medial axis segments", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Segment Site Index", "ESI", "Origin index of the segment generating this cell", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MACell cell = null;
            if (!DA.GetData(0, ref cell)) return;

            // output
            DA.SetData(0, cell.Cell.ToNurbsCurve());
            // The full type name, namespace included, is output here, unlike the part
            // deconstructor, which keeps only the last dot-separated segment.
            DA.SetData(1, cell.GetType().ToString());
            DA.SetData(2, cell.Site);
            DA.SetDataList(3, cell.MASegments);
            DA.SetDataList(4, cell.MAConnectors);
            DA.SetData(5, cell.SiteSegmentIndex);
        }

        protected override System.Drawing.Bitmap Icon => Talmeren.Resources.MedialAxis_DeconstructMedialAxisCell;
        public override Guid ComponentGuid => new Guid("28542DA5-9E71-4C7C-BF7F-68BD35649ADE");
    }
}
