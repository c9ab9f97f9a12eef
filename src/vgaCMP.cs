using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Talmeren
{
    public class vgaCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the vgaCMP class.
        /// </summary>
        public vgaCMP()
          : base("Visual Graph Analysis", "VGA",
                 "Computes the visual graph analysis of an environment",
                 "Talmeren", "General")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "Set to true to run the VGA computation", GH_ParamAccess.item, true);
            pManager.AddMeshParameter("Grid Mesh", "G", "The grid mesh representing the environment for VGA", GH_ParamAccess.item);
            pManager.AddGenericParameter("Environment", "E", "The environment containing obstacles for visibility calculations", GH_ParamAccess.item);
            // Shares the nickname "R" with the Run input, so wires and tooltips can be confused;
            // the default of 1e+06 matches the fallback in SolveInstance.
            pManager.AddNumberParameter("Max Radius", "R", "The maximum radius for visibility checks", GH_ParamAccess.item, 1e+06);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        /// <param name="pManager"></param>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Mean Depths", "MD", "The mean depths of each cell in the VGA graph", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool run = true;
            Mesh gridMesh = null;
            Environment environment = null;
            double maxRadius = 1e+06;

            // Returning early leaves the Mean Depths output empty rather than raising an error, so
            // a false Run or a missing mesh or environment shows as no data.
            if (!DA.GetData(0, ref run)) { return; }
            if (!run) { return; }
            if (!DA.GetData(1, ref gridMesh)) { return; }
            if (!DA.GetData(2, ref environment)) { return; }
            // The result is not checked, so an unwired radius keeps the 1e+06 set above.
            DA.GetData(3, ref maxRadius);

            // Generate the VGA graph
            var vga = new VGA(environment, gridMesh, maxRadius);
            // One mean depth is produced per cell of the grid mesh, in the order VGA returns them.
            var meanDepths = vga.ComputeMeanDepth();

            // Set the output list
            DA.SetDataList(0, meanDepths);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resources.General_VisualGraphAnalysis;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7ACCFA88-E084-43C6-BDDB-EE3B06A580B7");
    }
}
