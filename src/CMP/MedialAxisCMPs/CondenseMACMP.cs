/*
 * Reads a medial axis and three boolean switches, one per part category, and outputs a
 * CondensedMedialAxis built from them. All four inputs are required: if any GetData call fails,
 * SolveInstance returns without setting the output, so nothing flows downstream for that solve.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Talmeren.MA;

namespace Talmeren.CMP.MedialAxisCMPs
{
    public class CondenseMACMP : GH_Component
    {
        public CondenseMACMP()
            : base("Condense Medial Axis", "CondenseMA", "Condenses adjacent parts of a medial axis into single vertices by part type", "Talmeren", "MedialAxis")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis", "MA", "The medial axis to condense.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Concave Parts", "Cv", "Set to true to condense all concave parts", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Convex-Convex Parts", "Cx", "Set to true to condense adjacent convex-convex parts", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Convex-Line Parts", "CL", "Set to true to condense adjacent convex-line parts", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Condensed Medial Axis", "CMA", "The condensed medial axis.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MedialAxis medialAxis = null;
            bool condConcave = false, condConvexConvex = false, condConvexLine = false;
            // The switches reach the CondensedMedialAxis constructor in the same order as input
            // indices 1 to 3: concave, convex-convex, then convex-line. Reordering the
            // registrations without reordering these reads and arguments would swap which part
            // category each toggle controls.
            if (!DA.GetData(0, ref medialAxis)) return;
            if (!DA.GetData(1, ref condConcave)) return;
            if (!DA.GetData(2, ref condConvexConvex)) return;
            if (!DA.GetData(3, ref condConvexLine)) return;

            DA.SetData(0, new CondensedMedialAxis(medialAxis, condConcave, condConvexConvex, condConvexLine));
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("D81B280D-56A9-44C4-A5FD-E92585D36736");
    }
}
