/*
 * Grasshopper component that steps an AgentSystem forward one iteration per solution and keeps it
 * between solutions in the ASystem property. When the reset input is true, it builds a new
 * AgentSystem from the connected system, stores it, resets it and outputs nothing. When reset is
 * false, it calls Update on the stored system and outputs its Timer and Agents list. A solution
 * with reset true must run before any other, because until then ASystem is null and no output is
 * produced.
 */
using System;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Talmeren.Logic;
using talmeren.CMP;
using Rhino;
using Talmeren.Visibility.CMP;
using Talmeren.Environment.CMP;
using Talmeren.CMP.Agent;

namespace Talmeren
{
    /// <summary>
    /// Used to update an agent system.
    /// </summary>
    public class UpdateAgentSystemCMP : GH_Component
    {
        #region Properties

        /// <summary>
        /// This value is null until the first reset and is replaced by a new system on each later
        /// reset.
        /// </summary>
        public AgentSystem ASystem { get; set; }

        #endregion

        #region Constructor

        public UpdateAgentSystemCMP()
            : base("Update Agent System", "Update",
              "Update an agent system to the next iteration",
              "Talmeren", "Agent")
        {
        }

        #endregion

        #region Setup

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // There is no default and the input is not optional, so the solution returns early
            // when reset is unset.
            pManager.AddBooleanParameter("Reset", "R", "Set to true to reset", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agent System", "AS", "Agent system", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Time Counter", "T", "Time counter", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agents", "A", "Agents", GH_ParamAccess.list);
        }

        #endregion

        #region Solution

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool reset = false;

            // A missing reset value stops the solution with all outputs empty.
            if(!DA.GetData(0, ref reset)) { return; }

            AgentSystem tempAgentSystem = null; 

            if (reset)
            {
                // The agent system input is read only on reset, so changing it has no effect until
                // reset is true again.
                if (!DA.GetData(1, ref tempAgentSystem)) { return; }

                // The stored system is a new AgentSystem built from the input rather than the
                // input object itself.
                ASystem = new AgentSystem(tempAgentSystem);

                ASystem.Reset();

                // Returning here leaves both outputs unset on the reset solution, so time and
                // agents first appear on the next solution with reset false.
                return;
            }


            // Now run the update step
            if (ASystem != null)
            {
                // Each solution with reset false advances the system by exactly one iteration, so
                // every recompute steps it again.
                ASystem.Update();

                // Timer is read after Update, so it reports the state after this step.
                DA.SetData(0, ASystem.Timer);
                DA.SetDataList(1, ASystem.Agents);
            }
        }

        #endregion

        #region Assembly

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.updateagent; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("16343fc0-6090-4489-b128-feb7c1087011"); }
        }

        #region Exposure

        public override GH_Exposure Exposure => GH_Exposure.primary;

        #endregion

        #endregion
    }
}
