using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// This component allows the creation of the maximum diameter (weight) selection strategy for the Speculative Ray Tracing Algorithm implementation. 
    /// </summary>
    public class MaxDiamSelectionCMP : GH_Component
    {
        /// <summary>
        /// Constructor of the component..
        /// </summary>
        public MaxDiamSelectionCMP()
          : base("Maximum Diameter Selection", "DiamSel",
              "Target selection strategy based on the maximum diameter in the isovist",
              "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The integer is cast straight to SelectionType without a range check.
            pManager.AddIntegerParameter("Selection Type", "T", "0: Random; 1: TargetWeight; 2: AlignmentWeight; 3: TargetAlignementWeight", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Alignment Weight Exponent", "A", "Exponent for power of alignment weight (only used if Selection Type 2 or 3 are used)", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Fraction", "F", "Value between -1 and 1 indicating where along the diameter to place the target. -1 is at the closest diamater end point from the agent; 1 is at the furthest diameter end point from the agent", GH_ParamAccess.item, 0.5);
            // The description lists types 2 and 3, but MaxDiameterSelection accepts only 0 and 1,
            // and any other value throws when targets are requested.
            pManager.AddIntegerParameter("Weight Type", "W", "0 = Diameter Length; 1 = Number of Thresholds Crossed; 2 = Potency of Thresholds Crossed; 3 = Depth of Thresholds Crossed", GH_ParamAccess.item, 0);

            //optional
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            // Input 3 is not marked optional, even though SolveInstance falls back to 0 when it is
            // missing.
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Maximum Diameter Selection", "S", "Maximum diameter selection strategy", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int selectionType = 1;
            double alignWeightPower = 1.0;
            double fraction = 0.5;
            int weightType = 0;

            // Return values are ignored, so any input that is missing keeps the default set above.
            DA.GetData(0, ref selectionType);
            DA.GetData(1, ref alignWeightPower);
            DA.GetData(2, ref fraction);
            DA.GetData(3, ref weightType);

            // A fraction outside [-1, 1] makes the constructor throw, which Grasshopper shows as a
            // component error.
            MaxDiameterSelection selection = new MaxDiameterSelection((SelectionType)selectionType, alignWeightPower, fraction, weightType);

            DA.SetData(0, selection);
        }

        /// <summary>
        /// The Exposure property controls where in the panel a component icon 
        /// will appear. There are seven possible locations (primary to septenary), 
        /// each of which can be combined with the GH_Exposure.obscure flag, which 
        /// ensures the component will only be visible on panel dropdowns.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override Bitmap Icon => null;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid {
            get { return new Guid("0B93A499-6E64-4F7A-97FC-D646D38563CF"); }
        }
    }
}
