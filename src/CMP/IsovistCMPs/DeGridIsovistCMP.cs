/*
 * Splits a grid isovist into its isovists and four per-isovist measures: area, perimeter,
 * occlusivity (the summed length of occluding edges) and compactness. SolveInstance reads the
 * lists stored on the GridIsovist object and passes them straight to outputs without computing
 * anything. The Exposure override keeps the component hidden from the toolbar panels.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace Talmeren.CMP.IsovistCMPs
{
    public class DeGridIsovistCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeGridIsovistCMP class.
        /// </summary>
        public DeGridIsovistCMP()
          : base("Deconstruct Grid Isovist", "DeGridIsovist",
              "Deconstructs a grid isovist instance",
              "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Grid Isovist", "GI", "The grid isovist to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Isovists", "I", "Isovists", GH_ParamAccess.list);
            pManager.AddNumberParameter("Isovist Area", "A", "Area values of the isovists", GH_ParamAccess.list);
            pManager.AddNumberParameter("Isovist Perimeter", "P", "Perimeter values of the isovists", GH_ParamAccess.list);
            pManager.AddNumberParameter("Isovist Occlusivity", "I", "Sum of the length of the occluding edges", GH_ParamAccess.list);
            pManager.AddNumberParameter("Isovist Compactness", "C", "Compactness values of the isovists", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GridIsovist gridIso = null;

            // Without a readable grid isovist the method returns early and no output is set.
            if (!DA.GetData(0, ref gridIso)) return;

            // Each list is sent as stored. Index i across the five outputs refers to the same
            // isovist only as long as GridIsovist keeps those lists in step.
            DA.SetDataList(0, gridIso.Isovists);
            DA.SetDataList(1, gridIso.Areas);
            DA.SetDataList(2, gridIso.Perimeter);
            DA.SetDataList(3, gridIso.Occlusivity);
            DA.SetDataList(4, gridIso.Compactness);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("81BBB4FA-223F-4F5F-A189-CF44C1DF0F0A"); }
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
