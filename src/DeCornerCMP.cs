/*
 * Exposes the parts of a Corner object as separate Grasshopper outputs. SolveInstance reads one
 * item from the single generic input and writes seven of its properties to the outputs registered
 * in RegisterOutputParams. The output indices used in SolveInstance must stay in the same order as
 * that registration, so adding or reordering an output means changing both methods together.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// DeconstructCorner component
    /// </summary>
    public class DeCornerCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeCornerCMP class.
        /// </summary>
        public DeCornerCMP()
          : base("Deconstruct Corner", "DeCorner",
              "Deconstructs a corner",
              "Talmeren", "General")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Generic access lets any object be wired in. GetData in SolveInstance fails for a
            // value that cannot be turned into a Corner.
            pManager.AddGenericParameter("Corner", "C", "Corner to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Position", "P", "Corner position.", GH_ParamAccess.item);
            pManager.AddVectorParameter("DirectionA", "A", "Direction of the first corner segment.", GH_ParamAccess.item);
            pManager.AddVectorParameter("DirectionB", "B", "Direction of the second corner segment.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Corner Plane.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Bisector", "B", "Bisector vector of the corner.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Angle", "A", "Corner angle", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IsConcave", "C", "True if the corner is concave.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Corner corner = null;
            // With no input, or one that cannot be read as a Corner, the method returns early and
            // all seven outputs stay empty.
            if (!DA.GetData(0, ref corner))
            {
                return;
            }

            // Indices 0 to 6 follow the order in which RegisterOutputParams adds the outputs.
            DA.SetData(0, corner.Pos);
            DA.SetData(1, corner.DirectionA);
            DA.SetData(2, corner.DirectionB);
            DA.SetData(3, corner.Plane);
            DA.SetData(4, corner.Bisector);
            DA.SetData(5, corner.Angle);
            DA.SetData(6, corner.IsConcave);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.General_DeconstructCorner;
            }
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component again in saved definitions, so it must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("342743AD-2542-4979-9B5A-6AE54664F939"); }
        }
    }
}
