/*
 * Packages a diameter-based target selection setting for agents. The four inputs are read and
 * passed unchanged into a DiameterSelection, which is sent out as one generic item. No selection
 * logic runs here; the component only collects settings, and its secondary exposure places it with
 * the occluding edge selection.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.Agent
{
    public class DiamSelectionCMP : GH_Component
    {
        public DiamSelectionCMP() : base("Diameter Selection", "DiamSel",
          "Target selection strategy based on the diameter of an isovist",
            "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The integer becomes a SelectionType by a plain cast, so the numbers listed in this
            // description must stay in step with that enum's order.
            pManager.AddIntegerParameter("Selection Type", "T", "0: Random; 1: TargetWeight; 2: AlignmentWeight; 3: TargetAlignementWeight", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Alignment Weight Exponent", "A", "Exponent for power of alignment weight (only used if Selection Type 2 or 3 are used)", GH_ParamAccess.item, 1);
            // Neither this fraction nor the alignment exponent is clamped; both pass through
            // exactly as read.
            pManager.AddNumberParameter("Fraction", "F", "Value between -1 and 1 indicating where along the diameter to place the target. -1 is at the closest diamater end point from the agent; 1 is at the furthest diameter end point from the agent", GH_ParamAccess.item, 0.5);
            pManager.AddIntegerParameter("Weight Type", "W", "0 = Diameter Length; 1 = Number of Thresholds Crossed; 2 = Potency of Thresholds Crossed; 3 = Depth of Thresholds Crossed", GH_ParamAccess.item, 0);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Maximum Diameter Selection", "S", "Maximum diameter selection strategy",GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int selection = 1;
            double alignmentWeightExponent = 1;
            double fraction = 0.5;
            int weightType = 0;
            DA.GetData(0, ref selection);
            DA.GetData(1, ref alignmentWeightExponent);
            DA.GetData(2, ref fraction);
            DA.GetData(3, ref weightType);

            // Weight type goes in as a raw integer, while selection is cast to the enum. The
            // constructor arguments follow the input order 0 to 3.
            DiameterSelection output = new DiameterSelection((SelectionType)selection, alignmentWeightExponent, fraction, weightType);
            DA.SetData(0, output);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Agent_MaximumDiameterSelection;

        public override Guid ComponentGuid => new Guid("0B93A499-6E64-4F7A-97FC-D646D38563CF");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
