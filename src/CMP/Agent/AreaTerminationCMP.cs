using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Grasshopper component that builds a SeenAreaTermination from a seen-area fraction.
    /// </summary>
    public class AreaTerminationCMP : GH_Component
    {

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public AreaTerminationCMP()
          : base("Area Termination", "AreaTerm",
            "Termination criteria. Terminates an agent when a fraction of the total area of the environment has been seen",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This input is not marked optional, so Grasshopper treats it as required. Its
            // registered default of 0.85 fills it when nothing is wired.
            pManager.AddNumberParameter("Fraction", "F", "Fraction of total area seen for termination", GH_ParamAccess.item, 0.85);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Termination Criteria", "T", "Termination criteria created", GH_ParamAccess.item);            
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The local default repeats the registered default. A failed read leaves 0.85
            // unchanged.
            double seenAreaFraction = 0.85;
            if (!DA.GetData(0, ref seenAreaFraction)) { }

            // The fraction is passed through unvalidated, so values outside 0 to 1 reach
            // SeenAreaTermination as given.
            SeenAreaTermination term = new SeenAreaTermination(seenAreaFraction);

            DA.SetData(0, term);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_AreaTermination;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("723EF86B-EE09-4175-A833-3EA25321938E");

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
    }
}
