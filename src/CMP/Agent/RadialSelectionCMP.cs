using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Grasshopper component that packages the type, fraction and exponent inputs into a
    /// RadialSelection object for an agent system.
    /// </summary>
    public class RadialSelectionCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public RadialSelectionCMP()
          : base("Radial Selection", "RadialSel",
            "Target selection strategy based on isovist radii",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The integer is cast straight to SelectionType at construction, so 0 to 3 must keep
            // matching the enum's declaration order.
            pManager.AddIntegerParameter("Selection Type", "T", "0: Random; 1: TargetWeight; 2: AlignmentWeight; 3: TargetAlignementWeight", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Fraction", "F", "Fraction of the radial to travel to", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Alignment Weight Exponent", "A", "Exponent for power of alignment weight (only used if Selection Type 2 or 3 are used)", GH_ParamAccess.item, 1.00);

            // Only the first two inputs are flagged optional here. The exponent input has a
            // default value, so a missing value falls back to it.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Radial Selection", "S", "Radial selection strategy", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int selType = 1;
            double fraction = 0.5;
            double alignWeightExp = 1.0;

            // A failed read keeps the local default. The defaults match the registered ones (type
            // 1, fraction 0.5, exponent 1.0).
            if (!DA.GetData(0, ref selType)) { }
            if (!DA.GetData(1, ref fraction)) { }
            if (!DA.GetData(2, ref alignWeightExp)) { }


            // The cast does no range check, so a value such as 7 produces an undeclared
            // SelectionType instead of an error here.
            Selection selection = new RadialSelection((SelectionType)selType, alignWeightExp, fraction);

            DA.SetData(0, selection);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_RadialSelection;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("24795A3D-7B5B-419B-9ED3-4D18DDCD320D");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
