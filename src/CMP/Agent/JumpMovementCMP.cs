/*
 * Provides the jump movement type for agents, which the description says moves agents straight
 * onto their chosen target. The component has no inputs, so each solve just outputs a fresh
 * JumpMovement carrying no settings. Its tertiary exposure matches the cast movement component.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Class that represents the jump agent movement type
    /// </summary>
    public class JumpMovementCMP : GH_Component
    {
        public JumpMovementCMP() : base("Jump Movement", "Jump",
          "Agent movement type. Agents 'jump' into the selected target position",
            "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("Jump Movement", "M", "Jump movement", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            JumpMovement output = new JumpMovement();
            DA.SetData(0, output);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Agent_JumpMovement;
        public override Guid ComponentGuid => new Guid("FF996DA2-F0BE-488B-87ED-30D8A71B2943");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
