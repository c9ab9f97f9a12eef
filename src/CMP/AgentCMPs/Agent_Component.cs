using Grasshopper.Kernel;
using System;
using System.Drawing;

using Rhino;

namespace Talmeren.CMP.AgentCMPs
{
    /// <summary>
    /// Hidden component. It registers one input and no outputs, and SolveInstance never reads that
    /// input.
    /// </summary>
    public class AgentSystemSettingsCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public AgentSystemSettingsCMP()
          : base("Agent System Settings", "ASystemSettings",
            "Additional parameters for the agent system",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Collision Avoidance Multiplier ", "CAM", "The number of times the environment tolerance is used to fix agent positions that are too close to walls", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
         
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
           
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("318B3138-C40C-47E0-9997-FB8585FD46AF");

        /// <summary>
        /// Hidden exposure keeps this component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }

    /// <summary>
    /// Runs a copy of an agent system to completion and outputs the iteration count and final
    /// agents.
    /// </summary>
    public class BatchRunCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public BatchRunCMP()
          : base("Batch Run", "BatchRun",
                "Makes a batch run of an agent system. It returns the agents at their final iteration.",
                "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "Set to true to run the batch run", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agent System", "AS", "The agent system to run in batch mode", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Max Iterations", "MI", "Maximum number of iterations to run. Overrides agent system termination criteria", GH_ParamAccess.item, 100);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Time Counter", "T", "Time counter", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agents", "A", "Agents", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = false;
            int maxIterations = 100;

            // Without a Run value the component returns before reading anything else, so no
            // outputs are set.
            if (!DA.GetData(0, ref run)) { return; }
            // The return value is ignored, so a failed read keeps 100, the same as the registered
            // default.
            DA.GetData(2, ref maxIterations);

            if (run)
            {
                AgentSystem agents = null;

                // The system is fetched only when run is true, so nothing is read or computed
                // while Run is false.
                if (!DA.GetData(1, ref agents)) { return; }

                // A new AgentSystem is built from the input, so the batch run mutates that object
                // and not the one on the input wire.
                AgentSystem newAgents = new AgentSystem(agents);

                // maxIterations goes to BatchRun, whose behaviour with zero or negative values is
                // defined there.
                newAgents.BatchRun(maxIterations);


                // Both outputs are taken from the run object after BatchRun returns.
                DA.SetData(0, newAgents.Iterations);
                DA.SetDataList(1, newAgents.Agents);
            }

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.Agent_BatchRun;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0884CC06-85ED-4FAC-AC0A-5F3C7ED0394A");
    }
}
