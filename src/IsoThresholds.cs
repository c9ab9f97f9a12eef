/*
 * Grasshopper component that builds a threshold isovist (TIsovist) from an isovist and the
 * environment it sits in. It then outputs that object and one line for each of its thresholds. The
 * lines list keeps the order of tIso.Thresholds, so the i-th line belongs to the i-th threshold.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class IsoThresholds : GH_Component
    {
        public IsoThresholds() : base("Threshold Isovist", "T-Isovist", "Computes the Threshold Isovist", "Talmeren", "Isovist") { }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Environment", "E", "Environment", GH_ParamAccess.item);
            pManager.AddGenericParameter("Isovist", "I", "Isovist to caculate the enclosure on.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Threshold Isovist", "T", "The generated threshold isovist", GH_ParamAccess.item);
            pManager.AddLineParameter("Threshold Lines", "L", "Lines representing each threshold", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Environment environment = null;
            Isovist iso = null;
            if (!DA.GetData(0, ref environment)) return;
            if (!DA.GetData(1, ref iso)) return;

            // Both inputs must be present; the constructor receives the isovist first and the
            // environment second, the reverse of the input order.
            TIsovist tIso = new TIsovist(iso, environment);

            List<Line> thresholdLines = new List<Line>();

            foreach (Threshold threshold in tIso.Thresholds)
            {
                // Only each threshold's Line is copied out; any other threshold data has to be
                // read from the TIsovist at output 0.
                thresholdLines.Add(threshold.Line);
            }

            DA.SetData(0, tIso);
            DA.SetDataList(1, thresholdLines);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.Isovist_IsovistThresholds; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("f8e7428c-63dc-4653-85e9-c28ee6b3aed3"); }
        }
    }
}
