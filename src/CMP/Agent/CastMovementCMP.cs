/*
 * Builds a cast-movement setting object for agents from two inputs, a fraction and a
 * stop-at-threshold flag, and hands it on through a single generic output. The component does no
 * geometry itself: SolveInstance only reads the inputs and wraps them in a CastMovement, which
 * holds the movement rule.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.Agent
{
    /// <summary>
    /// Class that represents the cast agent movement type
    /// </summary>
    public class CastMovementCMP : GH_Component
    {
        public CastMovementCMP() : base("Cast Movement", "Cast",
          "Agent movement type. Agents cast a ray from target until hitting an obstacle. Agent moves to a fraction of the line between target and ray hit",
            "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddNumberParameter("Fraction", "F", "Fraction of line between target and ray hit in which the agent will move to", GH_ParamAccess.item, 0.5);
            pManager.AddBooleanParameter("Stop at Threshold", "S", "If true, ray cast will stop when hitting a threshold. True by default", GH_ParamAccess.item, true);
            
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("Fraction Movement", "M", "Fraction movement", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            // The locals repeat the registered defaults (0.5 and true), so the values passed on
            // equal those defaults even if a read leaves them untouched.
            double fraction = 0.5;
            bool stopAtThreshold = true;

            DA.GetData(0, ref fraction);
            DA.GetData(1, ref stopAtThreshold);

            // Fraction is not range-checked here; whatever number arrives goes straight into
            // CastMovement.
            CastMovement output = new CastMovement(fraction, stopAtThreshold);
            DA.SetData(0, output);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Agent_CastMovement;
        public override Guid ComponentGuid => new Guid("A211B03F-A902-4F01-90DA-5461D289F287");

        public override GH_Exposure Exposure => GH_Exposure.tertiary;
    }
}
