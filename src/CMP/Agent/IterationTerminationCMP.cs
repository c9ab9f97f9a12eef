using Grasshopper.Kernel;
using System;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Grasshopper component that builds an IterationTermination from a maximum iteration count.
    /// </summary>
    public class IterationTerminationCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public IterationTerminationCMP()
          : base("IterationTermination", "IterationTermination",
            "Terminates agent system when a number of iteration have passed",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Maximum Iterations", "I", "Maximum number of iterations to terminate model", GH_ParamAccess.item, 10);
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
            // The default of 10 matches the registered input default and is used when the read
            // fails.
            int iterations = 10;
            if (!DA.GetData(0, ref iterations)) { }
            // The count is reduced by one before construction. The default input 10 becomes 9, and
            // an input of 0 becomes -1.
            iterations--;
            IterationTermination term = new IterationTermination(iterations);
            DA.SetData(0, term);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_IterationTermination;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F700DB7E-8977-4F51-8E6A-A47250403B75");

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
    }
}
