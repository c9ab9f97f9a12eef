/*
 * Splits a Corner value into separate outputs. SolveInstance reads one Corner from the generic
 * input. It writes the corner's position, its two segment directions, its plane, its normal and
 * its concavity flag to outputs 0 through 5, in the order those outputs are registered.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;
using static Talmeren.Register;
using System.Drawing.Drawing2D;


namespace Talmeren
{
    public class DeconstructCornerCMP: GH_Component
    {
        public DeconstructCornerCMP()
            : base("Deconstruct Corner", "DeCorner",
                "Deconstructs a corner.",
                "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input is generic because Corner is a plugin type, not a built-in Grasshopper
            // parameter type.
            pManager.AddGenericParameter("Corner", "C", "Corner to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registration order fixes output indices 0 to 5, which SolveInstance uses in SetData,
            // so inserting or reordering an output here shifts every later index.
            pManager.AddPointParameter("Position", "P", "Corner position.", GH_ParamAccess.item);
            pManager.AddVectorParameter("DirectionA", "A", "Direction of the first corner segment.", GH_ParamAccess.item);
            pManager.AddVectorParameter("DirectionB", "B", "Direction of the second corner segment.", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Corner Plane.", GH_ParamAccess.item);
            pManager.AddVectorParameter("Normal", "N", "Normal vector of the corner.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IsConcave", "C", "True if the corner is concave.", GH_ParamAccess.item);
           
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get Corner
            Corner corner = null;
            // If the incoming item cannot be read as a Corner, GetData returns false and the
            // method returns without setting any outputs.
            if (!DA.GetData(0, ref corner)) return;

            // Output
            DA.SetData(0, corner.Pos);
            DA.SetData(1, corner.DirectionA);
            DA.SetData(2, corner.DirectionB);
            DA.SetData(3, corner.Plane);
            DA.SetData(4, corner.Normal);
            DA.SetData(5, corner.IsConcave);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Decodes the embedded corner icon bytes into a bitmap, or returns null when the
                // resource yields no bytes.
                byte[] iconData = Resources.corner;
                if (iconData != null)
                {
                    using (var ms = new System.IO.MemoryStream(iconData))
                    {
                        // A copy is returned, since the stream is disposed at the end of the using
                        // block.
                        return new System.Drawing.Bitmap(new System.Drawing.Bitmap(ms));
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// This GUID identifies the component in saved definitions and must stay fixed for existing
        /// files to load it.
        /// </summary>
        public override Guid ComponentGuid =>new Guid("9a9eb8ea-a674-4933-8fec-7e7a04ed6e95");
    }
}
