/*
 * Turns an environment into a grid mesh of its interior space at a chosen cell size. The component
 * only reads its inputs and forwards them to the static Environment.CreateSpaceGridMesh, which
 * does all the meshing and returns the mesh sent to the output.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren.CMP.GeneralCMPs
{
    public class GridMeshCMP : GH_Component
    {
        public GridMeshCMP()
          : base("GridMesh", "GridMesh", "Creates a mesh grid representing the interior space of an environment", "Talmeren", "General")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
            pManager.AddGenericParameter("Environment", "E", "Environment to create a mesh grid from", GH_ParamAccess.item);
            pManager.AddNumberParameter("Cell Size", "S", "Lenght of the cell of the grid", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Remove Intersecting Faces", "X", "If true, it removes the faces of the mesh that intersect with obstacles but whose centroids are outside obstacles. True by default", GH_ParamAccess.item, true);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
            pManager.AddMeshParameter("Grid Mesh", "GM", "The created grid mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            //Input variables for method
            Environment env = null;
            double cellSize = 1.0;
            bool removeMeshFaces = true;
            
            //Checking for not null inputs
            if (!DA.GetData(0, ref env)) return;
            // Environment and cell size are required: if either read fails, the solve ends with no
            // output. The face-removal flag is optional and stays true when absent.
            if (!DA.GetData(1, ref cellSize)) return;
            DA.GetData(2, ref removeMeshFaces);

            // Cell size is not validated here; zero or negative values reach CreateSpaceGridMesh
            // as given.
            Mesh outMesh = Environment.CreateSpaceGridMesh(env, cellSize, removeMeshFaces);
            
            DA.SetData(0, outMesh);
        }

        protected override System.Drawing.Bitmap Icon => Resources.General_GridMesh;

        public override Guid ComponentGuid => new Guid("48D8D72C-E04E-4060-99CB-BAA2A1A18A2E");
    }
}
