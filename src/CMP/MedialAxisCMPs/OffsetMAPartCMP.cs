using System;
using System.Linq;

using Rhino.Geometry;
using Grasshopper.Kernel;

using Talmeren;

namespace Talmeren.CMP.MedialAxisCMPs
{
    /// <summary>
    /// Offsets the medial geometry of one medial axis part to both sides, producing one curve per
    /// side.
    /// </summary>
    public class OffsetMAPartCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the OffsetMAPartCMP class.
        /// </summary>
        public OffsetMAPartCMP()
          : base("Offset MA Part", "OffsetMAPart",
              "Offsets the medial axis geometry of a medial axis part according to a input parameter t",
              "Talmeren", "MedialAxis")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis Part", "P", "Medial axis part to offset", GH_ParamAccess.item);
            // The default of 0 applies when nothing is wired; the component does not enforce the
            // stated 0 to 1 range and passes t through unchanged.
            pManager.AddNumberParameter("Offset Parameter", "t", "Offset parameter t; t should be between 0 and 1 ", GH_ParamAccess.item, 0);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Offset Geometry A", "A", "Offset of the medial axis geometry in side A", GH_ParamAccess.item);
            pManager.AddCurveParameter("Offset Geometry B", "B", "Offset of the medial axis geometry in side B", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MAPart part = null;
            double t = 0;

            // Error management
            if (!DA.GetData(0, ref part)) return;
            // With a default value this call only fails on unusable input, in which case nothing
            // is output.
            if (!DA.GetData(1, ref t)) return;

            // Offseting
            Curve A, B;
            // A and B are always set from the part's offset for the given t, with the final
            // argument fixed to true.
            part.OffsetGeometry(t, out A, out B, true);

            DA.SetData(0, A);
            DA.SetData(1, B);
        }

        protected override System.Drawing.Bitmap Icon { get { return Resources.MedialAxis_OffsetMAPart; } }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4CE59D3E-F93D-4810-A365-BEFA39840A9B"); }
        }
    }
}
