/*
 * Registers a component with three inputs and one mesh output. The inputs are a threshold, an
 * environment and a mesh grid. The output is the threshold's validation area, the region from
 * which the threshold is seen. Threshold and Environment are project types, so they arrive through
 * generic parameters and are read into typed locals in SolveInstance. The Exposure override keeps
 * the component hidden from the toolbar panels.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace Talmeren.CMP.IsovistCMPs
{
    public class ThresholdValidationAreaCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ThresholdValidationAreaCMP class.
        /// </summary>
        public ThresholdValidationAreaCMP()
          : base("Threshold Validation Area", "ThValidationArea",
              "Calculates the validation area of a threshold: the area in which a threshold is seen",
              "Talmeren", "Isovist")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Threshold", "Th", "The threshold to calculate the validation area for", GH_ParamAccess.item);
            pManager.AddGenericParameter("Environment", "E", "The environment to use for the calculation", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh Grid", "MG", "The mesh grid to use for the calculation", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Validation Area Mesh", "VAM", "The mesh representing the validation area of the threshold", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Threshold th = null;
            // Environment resolves to a type in an enclosing Talmeren namespace, which takes
            // precedence over System.Environment, brought in by the using System directive.
            Environment env = null;
            Mesh gridMesh = null;

            // The threshold and environment are required; if either cannot be read, the method
            // returns immediately.
            if (!DA.GetData(0, ref th)) return;
            if (!DA.GetData(1, ref env)) return;
            // The result of this read is not checked, so gridMesh stays null when nothing is
            // connected.
            DA.GetData(2, ref gridMesh);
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
            get { return new Guid("F1241C47-704C-4235-B426-96FE65B1F124"); }
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
