/*
 * Declares the interface for condensing the medial axis held by a Sequester Structure Creator. It
 * has one generic input for the creator and three boolean toggles choosing which adjacent part
 * categories are merged into clusters. It also declares two generic outputs, one for the updated
 * creator and one for the condensed axis.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren.CMP.SequesteringCMPs
{
    public class CondenseCMP : GH_Component
    {
        public CondenseCMP()
          : base("Condense", "Condense",
              "Condenses the underlying medial axis of a Sequester Structure Creator based on its parts types and topology",
              "Talmeren", "Sequester")
        {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Sequester Structure Creator", "SSC", "The sequester structure creator that contains the medial axis", GH_ParamAccess.item);
            // The toggles follow the same order as the switches of the Condense Medial Axis
            // component: concave, convex-convex, then convex-line. None is marked optional, so
            // each must receive a value.
            pManager.AddBooleanParameter("Condense Concave", "CC", "Whether to condense adjacent concave parts into clusters", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Convex-Convex", "CCC", "Whether to condense adjacent convex-convex parts into clusters", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Condense Convex-Line", "CCL", "Whether to condense adjacent convex-line parts into clusters", GH_ParamAccess.item);
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Sequester Structure Creator", "SSC", "The sequester structure with the condensed medial axis", GH_ParamAccess.item);
            pManager.AddGenericParameter("Condensed Medial Axis", "MA", "The condensed medial axis", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("876234A8-5868-4E8E-A076-B5A4A52AF01A");
    }
}
