/*
 * Deconstructs an isovist Threshold into its line, its left and right occluding points, its depth
 * and potency, its containing threshold and its local boundary. SolveInstance reads one item from
 * the generic input and copies seven properties, one to each output, in the order that
 * RegisterOutputParams creates them. All outputs use item access. The occluding points and the
 * container are passed on as plain objects.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// DeconstructThresholdCMP component
    /// </summary>
    public class DeconstructThresholdCMP : GH_Component
    {

        /// <summary>
        /// Initializes a new instance of the DeconstructThreshold class.
        /// </summary>
        public DeconstructThresholdCMP()
          : base("Deconstruct Threshold", "DeThreshold",
              "Deconstructs an Isovist threshold",
              "Talmeren", "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Generic access accepts any object. GetData in SolveInstance only succeeds for a
            // value that can be read as a Threshold.
            pManager.AddGenericParameter("Threshold", "T", "The threshold to be deconstructed", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Threshold Line", "TL", "Line of the threshold", GH_ParamAccess.item);
            pManager.AddGenericParameter("Left Occluding Point", "L", "Left isovist point of this threshold", GH_ParamAccess.item);
            pManager.AddGenericParameter("Right Occluding Point", "R", "Right isovist point point of this threshold", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Depth", "D", "Depth of the threshold", GH_ParamAccess.item);
            pManager.AddNumberParameter("Potency", "P", " The length of the occluding edges relative to the length of the isovist radii that contain the occluding edges", GH_ParamAccess.item);
            pManager.AddGenericParameter("Container", "C", "Threshold that contains this threshold, if any", GH_ParamAccess.item);
            pManager.AddCurveParameter("Local Boundary", "LB", "Local boundary of this threshold", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Threshold threshold = null;
            // With no input, or one that is not a Threshold, the method returns and every output
            // stays empty.
            if (!DA.GetData(0, ref threshold))
            {
                return;
            }

            DA.SetData(0, threshold.Line);
            // The left and right occluding points go to generic outputs, so they keep their own
            // type and are not turned into geometry.
            DA.SetData(1, threshold.LeftOccludingPt);
            DA.SetData(2, threshold.RightOccludingPt);
            // Depth goes to an integer output.
            DA.SetData(3, threshold.Depth);
            DA.SetData(4, threshold.Potency);
            // The container goes out exactly as the property holds it, so the output carries
            // whatever reference the threshold stores.
            DA.SetData(5, threshold.Container);
            DA.SetData(6, threshold.LocalBoundary);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Isovist_DeconstructThreshold;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper stores and finds this component by this GUID, so it must remain the
            // same.
            get { return new Guid("eb680d59-3e93-4dd8-b1db-3f5d1a5bb35d"); }
        }
    }
}
