/*
 * Packages an occluding-edge target selection setting. Selection type, fraction and alignment
 * exponent are read and passed into an OccludingEdgeSelection, which is output as one generic
 * item. Like the diameter selection it sits in the secondary exposure group and does no geometry
 * work itself.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.Agent
{
    public class OccludingSelectionCMP : GH_Component
    {
        public OccludingSelectionCMP() : base("Occluding Edge Selection", "OccSel",
          "Target selection strategy based on the occluding edges in the isovist",
            "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Selection Type", "T", "0: Random; 1: TargetWeight; 2: AlignmentWeight; 3: TargetAlignementWeight", GH_ParamAccess.item, 1);
            // Fraction is input 1 here but input 2 in the diameter selection component, so the two
            // components do not share an input order.
            pManager.AddNumberParameter("Fraction", "F", "Fraction of the occluding edge to travel to", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Alignment Weight Exponent", "A", "Exponent for power of alignment weight (only used if Selection Type 2 or 3 are used)", GH_ParamAccess.item, 1);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Occluding Edge Selection", "S", "Occluding edge selection strategy",GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int selection = 1;
            double fraction = 0.5;
            double alignmentWeightExponent = 1;

            DA.GetData(0, ref selection);
            DA.GetData(1, ref fraction);
            DA.GetData(2, ref alignmentWeightExponent);

            // The constructor takes the exponent before the fraction, which is the reverse of the
            // input indices. Both are doubles, so swapping these arguments would still compile and
            // would silently exchange the values.
            OccludingEdgeSelection output = new OccludingEdgeSelection((SelectionType)selection, alignmentWeightExponent, fraction);
            DA.SetData(0, output);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Agent_OccludingEdgeSelection;
        public override Guid ComponentGuid => new Guid("7527D2F5-D438-4A51-9189-F0B4EA6A6741");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
