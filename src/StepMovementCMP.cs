/*
 * Wraps a single step size into a StepMovement object, to be wired into a movement input such as
 * the Agent System component's.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    public class StepMovementCMP : GH_Component
    {
        public StepMovementCMP()
          : base("Step Movement", "Step",
              "Agent movement type. Agents make 'steps' towards the selected target position",
              "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Step Size", "S", "Distance the agent will move towards its target", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Step Movement", "M", "Step movement", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double stepSize = 1;

            // The step size is required. Without it no movement is output. The value is passed on
            // without any range check.
            if (!DA.GetData(0, ref stepSize)) return;

            StepMovement stepMove = new StepMovement(stepSize);

            DA.SetData(0, stepMove);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Talmeren.Resources.Agent_StepMovement;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("1741DE11-FB81-4215-9E5C-75D0621FCC21"); }
        }
        /// <summary>
        /// The tertiary exposure places this component in the third group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
