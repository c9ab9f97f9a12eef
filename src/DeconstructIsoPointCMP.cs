/*
 * Unpacks an isovist point (IsoPoint) into its position, its originating corner, the vector from
 * that origin and its occlusion data. SolveInstance reads a single item from the one generic input
 * and writes six of its properties, in registration order, to the outputs defined in
 * RegisterOutputParams. Each output is a single item, and the corner is passed on as a plain
 * object, not as geometry.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// DeconstructIsoPoints component
    /// </summary>
    public class DeconstructIsoPointCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructIsoPoints class.
        /// Name: Deconstruct IsoPoint
        /// NickName: DeIsoPoint
        /// Description: Deconstructs an isovist point.
        /// Category: Talmeren
        /// Subcategory: Isovist
        /// </summary>
        public DeconstructIsoPointCMP()
          : base("Deconstruct IsoPoint", "DeIsoPoint", 
              "Deconstructs an isovist point.",
              "Talmeren", "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Generic access accepts any object. SolveInstance only produces outputs when GetData
            // can read the value as an IsoPoint.
            pManager.AddGenericParameter("Isovist Point", "I", "Isovist point to deconstruct.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Position", "P", "Isovist point position.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Origin Corner", "O", "Corner of origin of the isovist point.", GH_ParamAccess.item);
            pManager.AddVectorParameter("FromOrigin", "V", "Vector from the origin to the isovist point.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IsOccludingLeft", "L", "True if the isovist point is occluding the left side.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IsOccludingRight", "R ", "True if the isovist point is occluding the right side.", GH_ParamAccess.item);
            pManager.AddLineParameter("Occluding Edge", "O", "Occluding edge of the isovist point, if any exist.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IsoPoint isoPt = null;
            // If nothing is connected, or the value is not an IsoPoint, the method returns and no
            // output receives data.
            if (!DA.GetData(0, ref isoPt))
            {
                return;
            }
            
            DA.SetData(0, isoPt.Pos);
            // The origin corner is handed on unchanged as an object, because the output was
            // registered as a generic parameter.
            DA.SetData(1, isoPt.OCorner);
            DA.SetData(2, isoPt.FromOrigin);
            // The two occlusion flags are independent booleans and are written to separate
            // outputs.
            DA.SetData(3, isoPt.OccludesLeft);
            DA.SetData(4, isoPt.OccludesRight);
            // The occluding edge is passed to a line output exactly as the IsoPoint holds it.
            DA.SetData(5, isoPt.OccludingEdge);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Isovist_DeconstructIsoPoint;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved components by this GUID, so it must stay constant.
            get { return new Guid("c7ed57d9-a0f9-4a58-9306-7110a5bc7f26"); }
        }
    }
}
