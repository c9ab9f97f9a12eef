/*
 * Splits an Isovist object into its boundary curve, origin, isovist points and three measures.
 * SolveInstance reads one item and writes each property to the output at the matching index from
 * RegisterOutputParams. The only list output is the set of isovist points. The two methods must
 * keep the same index order.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// DeconstructIsovistCMP component
    /// </summary>
    public class DeconstructIsovistCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructIsovistCMP class.
        /// </summary>
        public DeconstructIsovistCMP()
          : base("Deconstruct Isovist", "DeIsovist",
              "Deconstructs and isovist instance.",
              "Talmeren", "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Any object can be connected. SolveInstance only continues when GetData can read the
            // value as an Isovist.
            pManager.AddGenericParameter("Isovist", "I", "Isovist to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Isovist boundary", GH_ParamAccess.item);
            pManager.AddPointParameter("Origin", "O", "Isovist origin", GH_ParamAccess.item);
            pManager.AddGenericParameter("Isovist Points", "P", "Isovist points in the isovist", GH_ParamAccess.list);
            pManager.AddNumberParameter("Area", "A", "Isovist area", GH_ParamAccess.item);
            pManager.AddNumberParameter("Perimeter", "P", "Isovist perimeter", GH_ParamAccess.item);
            pManager.AddNumberParameter("Occlusivity", "O", "Isovist occlusivity", GH_ParamAccess.item);
            pManager.AddNumberParameter("Compactness", "C", "Isovist occlusivity", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Isovist isovist = null;
            // A missing input, or one that cannot be read as an Isovist, returns without setting
            // any output.
            if (!DA.GetData(0, ref isovist))
            {
                return;
            }

            // The Bound property feeds a curve output, so it must be something Grasshopper can
            // convert to a curve.
            DA.SetData(0, isovist.Bound);
            DA.SetData(1, isovist.Origin);
            // SetDataList is used because the isovist holds a collection of points, and output 2
            // was registered with list access.
            DA.SetDataList(2, isovist.IsoPoints);
            DA.SetData(3, isovist.Area);
            DA.SetData(4, isovist.Perimeter);
            DA.SetData(5, isovist.Occlusivity);
            DA.SetData(6, isovist.Compactness);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Isovist_DeconstructIsovist;
            }
        }

        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved definitions and must not change.
            get { return new Guid("7ba97c1e-d9cd-4aff-b2f0-6c1e29fdaa5a"); }
        }
    }
}
