/*
 * Grasshopper component that asks an isovist for its maximal diameters, passing a length
 * tolerance, and outputs both the lines picked as maximal and every diameter measured. The
 * tolerance keeps any diameter whose length is at least the maximum minus that value. For example,
 * a maximum of 10 with a tolerance of 0.5 keeps lengths from 9.5 up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class MaximalDiameterCMP : GH_Component
    {
        public MaximalDiameterCMP() : base("Maximal Diameter", "MaxDiameter", "Calculates the maximal diameter of an IsoVist", "Talmeren", "Isovist") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("IsoVist", "I", "IsoVist to get the maximum diameter from", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance", "T", "Maximal diameters whose length is within the maximum minus this value are returned", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Maximum diameter", "M", "Line representing the maximum diameter", GH_ParamAccess.list);
            pManager.AddLineParameter("Diameters", "D", "All diameters from each corner of the isovist", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Isovist iso = null;
            // Because the read below returns early when the tolerance is missing, this 0.1 default
            // never reaches GetMaximumDiameter.
            double tolerance = 0.1;
            if (!DA.GetData(0, ref iso)) return;
            if (!DA.GetData(1, ref tolerance)) return;

            // A single call returns the maximal lines and fills the full diameter list through its
            // out parameter.
            List<Line> maximum = iso.GetMaximumDiameter(out List<Line> diameters, tolerance);
            DA.SetDataList(0, maximum);
            DA.SetDataList(1, diameters);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.Isovist_MaximalDiameter; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("1bbb395d-25b8-4aec-9f8a-e644ebb007ab"); }
        }
    }
}
