/*
 * Advances an agent system one step per Grasshopper solution. When Reset is true, it builds a
 * cached system from the input with AgentSystem's copy constructor and returns without stepping.
 * On each later solution with Reset false, it calls Update once on the cache, then outputs the
 * iteration count, the agents and, if requested, the logs. The cache lives on the component
 * instance, so it persists across solutions until the next reset.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    public class IterativeRunCMP : GH_Component
    {
        /// <summary>
        /// This is the system being advanced. It stays null until the first reset, and is replaced
        /// on every reset.
        /// </summary>
        public AgentSystem CacheASystem { get; set; }

        public IterativeRunCMP()
          : base("Iterative Run", "IterativeRun",
              "Runs an agent system one iteration at a time",
              "Talmeren", "Agent")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Reset", "R", "Set to true to reset", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Show Logs", "L", "Set to true to output the logs of the agent system execution", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agent System", "AS", "Agent system", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Time Counter", "T", "Time counter", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agents", "A", "Agents", GH_ParamAccess.list);
            pManager.AddTextParameter("Logs", "L", "Logs of the agent system execution", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool reset = false;
            bool showLogs = false;

            // The Reset input is required. Without it the solve does nothing, not even a step.
            if (!DA.GetData(0, ref reset)) return;
            DA.GetData(1, ref showLogs);

            AgentSystem agSys = null;

            if (reset)
            {
                if (!DA.GetData(2, ref agSys)) return;
                // A new AgentSystem object is constructed from the input, so the cache is a
                // separate object from the system on the input wire.
                CacheASystem = new AgentSystem(agSys);
                return; //we are resetting; do not run iterations yet
            }

            // Before any reset, nothing is output. Each recompute with Reset false advances
            // exactly one Update.
            if (CacheASystem != null)
            {
                CacheASystem.Update();     //System runs here!
                DA.SetData(0, CacheASystem.Iterations);
                DA.SetDataList(1, CacheASystem.Agents);

                // Logs are output only when requested. Otherwise output 2 stays empty.
                if (showLogs)
                    DA.SetData(2, CacheASystem.Logs.ToString());
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Talmeren.Resources.Agent_IterativeRun;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("16343fc0-6090-4489-b128-feb7c1087011"); }
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
