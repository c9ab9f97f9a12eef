/*
 * Computes an isovist at each face centre of a grid mesh inside an environment and outputs the
 * per-isovist measures. SolveInstance reads the environment and mesh, hands both to the
 * GridIsovist constructor, and then copies that object's area, perimeter, occlusivity and
 * compactness collections to separate outputs. The isovist objects themselves are only output when
 * the optional boolean is true, so large grids need not push every isovist downstream.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// GridIsovistCMP component
    /// </summary>
    public class GridIsovistCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the GridIsovistCMP class.
        /// </summary>
        public GridIsovistCMP()
          : base("Grid Isovist", "GridIsovist", 
              "Computes an Isovist in each face center of a grid mesh",
              "Talmeren", "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Generic access accepts any object. SolveInstance only continues when GetData can
            // read the value as an Environment.
            pManager.AddGenericParameter("Environment", "E", "Environment to compute isovist on", GH_ParamAccess.item);
            pManager.AddMeshParameter("Grid Mesh", "M", "Grid mesh to compute isovists at face centers", GH_ParamAccess.item);
            // This input is optional. If it is left unconnected, the local variable stays false
            // and the isovists output receives nothing.
            pManager.AddBooleanParameter("Output Isovists", "O", "Optionally, output the isovists", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Grid Isovist", "GI", "The created grid isovist", GH_ParamAccess.item);
            pManager.AddNumberParameter("Isovist Area", "A", "Area values of the isovists", GH_ParamAccess.item);
            pManager.AddNumberParameter("Isovist Perimeter", "P", "Perimeter values of the isovists", GH_ParamAccess.item);
            pManager.AddNumberParameter("Isovist Occlusivity", "O", "Sum of the length of the occluding edges", GH_ParamAccess.item);
            pManager.AddNumberParameter("Isovist Compactness", "C", "Compactness values of the isovists", GH_ParamAccess.item);
            pManager.AddGenericParameter("Isovists", "I", "The isovists created by this grid isovist", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Environment enviro = null;
            Mesh gridMesh = null;
            bool outputIsovists = false;

            // A missing environment or mesh ends the solve before any GridIsovist is built.
            if (!DA.GetData(0, ref enviro)) return;
            if (!DA.GetData(1, ref gridMesh)) return;
            // The return value is ignored because a missing value simply keeps the false default.
            DA.GetData(2, ref outputIsovists);

            // All isovist computation for the grid happens inside this constructor. The following
            // lines only read its results.
            GridIsovist gridIsovist = new GridIsovist(enviro, gridMesh);

            DA.SetData(0, gridIsovist);
            // Each measure collection is written with SetDataList, so output 1 to output 4 carry
            // the whole collection for the grid.
            DA.SetDataList(1, gridIsovist.Areas);
            DA.SetDataList(2, gridIsovist.Perimeter);
            DA.SetDataList(3, gridIsovist.Occlusivity);
            DA.SetDataList(4, gridIsovist.Compactness);
            // Output 5 is left empty unless the flag is set.
            if (outputIsovists)
            {
                DA.SetDataList(5, gridIsovist.Isovists);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Isovist_GridIsovist;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("DB13CF58-00FF-4EAD-A947-A6B651EBA127"); }
        }
    }
}
