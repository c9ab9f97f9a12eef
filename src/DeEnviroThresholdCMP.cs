/*
 * Breaks an environment threshold (EThreshold) into its line, its validation statistics, the
 * isovists that see it and the mesh area that validates it. SolveInstance reads one item and
 * copies its properties to seven outputs, using indices that match the registration order in
 * RegisterOutputParams. Three of the outputs are lists, so they are written with SetDataList. The
 * other four are single items written with SetData.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// DeEnviroThresholdCMP component
    /// </summary>
    public class DeEnviroThresholdCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeEnviroThresholdCMP class.
        /// </summary>
        public DeEnviroThresholdCMP()
          : base("Deconstruct Environment Threshold", "DeEnviroThreshold",
              "Deconstructs an environment threshold instance",
              "Talmeren",
              "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Any object can arrive here. Only one that GetData can read as an EThreshold produces
            // outputs.
            pManager.AddGenericParameter("Environment Threshold", "ET", "Environment thresholds to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Threshold Line", "TL", "Line of the environment threshold", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Validation Count", "VC", "Number of cells that see this threshold", GH_ParamAccess.item);
            pManager.AddNumberParameter("Mean Potency", "MP", "Mean value of the potency of thresholds that match this environment threshold", GH_ParamAccess.item);
            // Registered as a list because SolveInstance writes the whole TIsovists collection to
            // it in one call.
            pManager.AddGenericParameter("Isovists", "I", "Isovists that see the threshold", GH_ParamAccess.list);
            pManager.AddGenericParameter("Isovists Visible Depth", "IVD", "Visible depth of the threshold seen by the isovist", GH_ParamAccess.list);
            pManager.AddMeshParameter("Validation Area", "VA", "The area of the environment that sees this environment threshold", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Valid Face Indices", "VFI", "The indices of the mesh faces that see this threshold", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            EThreshold threshold = null;
            // A missing input, or one that cannot be read as an EThreshold, ends the solve with
            // every output left empty.
            if (!DA.GetData(0, ref threshold))
            {
                return;
            }

            DA.SetData(0, threshold.Line);
            DA.SetData(1, threshold.ValidationCount);
            DA.SetData(2, threshold.MeanPotency);
            // The isovists are passed through as objects, so other components can deconstruct them
            // further.
            DA.SetDataList(3, threshold.TIsovists);
            // The depth of each matching threshold feeds the "Isovists Visible Depth" output, one
            // entry per isovist in TIsovists.
            DA.SetDataList(4, threshold.Thresholds.ConvertAll(t => t.Depth));
            DA.SetData(5, threshold.ValidationAreaMesh);
            DA.SetDataList(6, threshold.ValidFaceIndices);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Returning null leaves the component without a custom icon.
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this GUID to identify the component in saved files, so it must not
            // change.
            get { return new Guid("193bb44d-f5a1-4b18-b243-f407786def66"); }
        }
    }
}
