using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.MedialAxisCMPs
{
    /// <summary>
    /// Grasshopper component meant to merge medial axis parts by category, with one boolean flag
    /// for each kind of part.
    /// </summary>
    public class CondenseMACMP : GH_Component
    {
        public CondenseMACMP()
            : base("Condense Medial Axis", "CondenseMA", "Description", "Category", "Subcategory")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis", "MA", "The medial axis to condense.", GH_ParamAccess.item);
            // Concave parts are condensed as a whole set, while the convex-convex and convex-line
            // flags apply only to adjacent pairs.
            pManager.AddBooleanParameter("Condense Concave Parts", "Cv", "Set to true to condense all concave parts", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Convex-Convex Parts", "Cx", "Set to true to condense adjacent convex-convex parts", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Convex-Line Parts", "CL", "Set to true to condense adjacent convex-line parts", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // It has a single output, the condensed medial axis, with no logs.
            pManager.AddGenericParameter("Condensed Medial Axis", "CMA", "The condensed medial axis.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("D81B280D-56A9-44C4-A5FD-E92585D36736");
    }
}
