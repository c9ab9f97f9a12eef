using Grasshopper.Kernel;
using System;
using System.Drawing;





namespace Talmeren.CMP.AgentCMPs.PersistenceCMPs
{
    /// <summary>
    /// Emits a ReachPersistence object. The component takes no inputs.
    /// </summary>
    public class ReachPersistenceCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public ReachPersistenceCMP()
          : base("Reach Persistence", "ReachPs",
            "Agent will continue moving towards the target until the target is reached",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
          
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Reach Persistence", "Ps", "The Persistence object to be assigned to an AgentSystem", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
            // The constructor always receives 0. No user input feeds this value.
            ReachPersistence ps = new ReachPersistence(0);
            DA.SetData(0, ps);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_ReachPersistence;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6E178D52-C192-4A2F-BF4B-DC52167D407C");

        /// <summary>
        /// Quinary exposure places both persistence components in the fifth panel section.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quinary;
    }

    /// <summary>
    /// Emits a StepPersistence object built from its step-count input.
    /// </summary>
    public class StepPersistenceCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public StepPersistenceCMP()
          : base("Step Persistence", "StepPs",
            "Defines a fixed number of steps the agent will take towards the target",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input defaults to 5 steps and is optional.
            pManager.AddIntegerParameter("Step Count", "S", "The number of steps", GH_ParamAccess.item, 5);

            pManager[0].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Step Persistence", "Ps", "The Persistence object to be assigned to an AgentSystem", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int steps = 5;
            DA.GetData(0, ref steps);
            StepPersistence ps = new StepPersistence(steps);
            DA.SetData(0, ps);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_StepPersistence;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("1AC14C9A-D0D4-4628-9235-A00520ED92BC");

        public override GH_Exposure Exposure => GH_Exposure.quinary;
    }

    
}
