/*
 * Evaluates a medial axis part at a normalized parameter and outputs the maximum inscribed circle
 * there, along with two lines returned with it. The parameter defaults to 0.5. The input
 * description asks for values from 0 to 1, but no clamping is done here, so any value goes
 * straight to GetMaxCircle.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.MedialAxisCMPs
{
    public class MaxCircleCMP : GH_Component
    {
        public MaxCircleCMP()
            : base("Maximum Circle", "MaxCircle", "Gets the maximum circle along a medial axis part given a parameter t", "Talmeren", "MedialAxis") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis Part", "P", "Medial axis part to evaluate", GH_ParamAccess.item);
            pManager.AddNumberParameter("Parameter t", "t", "Parameter t along the medial axis part to evaluate the maximum inscribed circle; t should be between 0 and 1", GH_ParamAccess.item, 0.5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCircleParameter("Maximum Circle", "C", "Maximum inscribed circle at the given parameter t along the medial axis part", GH_ParamAccess.item);
            pManager.AddLineParameter("Line A", "A", "Line A", GH_ParamAccess.item);
            pManager.AddLineParameter("Line B", "B", "Line B", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MAPart? medialAxisPart = null;
            double t = 0.5;
            if (!DA.GetData(0, ref medialAxisPart)) return;
            if (!DA.GetData(1, ref t)) return;

            // GetMaxCircle returns the circle and hands back the two lines through out parameters.
            // They are written to outputs 1 and 2 in that order.
            Circle maxCircle = medialAxisPart.GetMaxCircle(t, out var chordA, out var chordB);
            DA.SetData(0, maxCircle);
            DA.SetData(1, chordA);
            DA.SetData(2, chordB);
        }
        
        protected override System.Drawing.Bitmap Icon => Talmeren.Resources.MedialAxis_MaximumCircle;
        public override Guid ComponentGuid => new Guid("340E1A15-3122-4276-B9C7-EBF5FA5C127B");
    }
}
