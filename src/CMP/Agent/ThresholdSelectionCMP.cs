using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Grasshopper component that packages selection type, weight type, target type and exponent
    /// into a ThresholdSelection object.
    /// </summary>
    public class ThresholdSelectionCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public ThresholdSelectionCMP()
          : base("Threshold Selection", "ThreshSel",
            "Target selection strategy based on thresholds",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs 0 and 2 share the nickname "T". The code reads inputs by index, so only the
            // canvas labels are ambiguous.
            pManager.AddIntegerParameter("Selection Type", "T", "0: Random; 1: TargetWeight; 2: AlignmentWeight; 3: TargetAlignementWeight", GH_ParamAccess.item, 1);
            // Weight and target types are passed on as raw integers, with no cast or range check
            // in this component.
            pManager.AddIntegerParameter("Weight Type", "W", "0 = PotencyWeighted; 1 = DepthWeighted; ", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("TargetType", "T", " 0 = Bisector Point; 1 = Local Boundary Center;  ", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Alignment Weight Exponent", "A", "Exponent for power of alignment weight (only used if Selection Type 2 or 3 are used)", GH_ParamAccess.item, 1.00);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Threshold Selection", "S", "Threshold selection strategy", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals repeat the registered defaults, so an empty optional input keeps the
            // same value whichever path supplies it.
            int selType = 1;
            int weightType = 0;
            int targetType = 0;
            double alignWeightExp = 1.0;

            if (!DA.GetData(0, ref selType)) { }
            if (!DA.GetData(1, ref weightType)) { }
            if (!DA.GetData(2, ref targetType)) { }
            if (!DA.GetData(3, ref alignWeightExp)) { }


            // Argument order is exponent, then weight type, then target type. This differs from
            // the input order, so keep it in step with the ThresholdSelection constructor.
            Selection selection = new ThresholdSelection((SelectionType)selType, alignWeightExp, weightType, targetType);

            DA.SetData(0, selection);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_ThresholdSelection;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("232FF5B5-8455-4A93-B7EE-F6FDFDF16B59");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
