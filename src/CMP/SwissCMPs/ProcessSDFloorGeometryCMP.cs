/*
 * Grasshopper component that turns a Swiss Dwelling floor into curves for building an environment.
 * It asks the floor for its polylines grouped by level. The first three groups go to the outside
 * boundary, inside boundary and obstacle outputs, in that order.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace Talmeren.CMP.SwissCMPs
{
    public class ProcessSDFloorGeometryCMP : GH_Component
    {
        public ProcessSDFloorGeometryCMP() : base("ProcessSDFloorGeometry", "ProcessSDFloor", "Process the geometry of a Swiss Dwelling Floor instance and returns a clean boundary and obstacles to create an Environment", "Talmeren", "SwissDwellings")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("SD Floor", "F", "The SD Floor instance to process", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Outside Boundary", "OB", "The boundary facing outside", GH_ParamAccess.list);
            pManager.AddCurveParameter("Inside Boundary", "IB", "The boundary facing inside", GH_ParamAccess.list);
            pManager.AddCurveParameter("Obstacles", "O", "The clean curves representing obstacles within the floor", GH_ParamAccess.list);
            pManager.AddCurveParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SDFloor f = null;
            if (!DA.GetData(0, ref f))
            {
                // Unlike the other Swiss Dwelling components, a missing floor raises a visible
                // error on the component before returning.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to retrieve SD Floor input.");
                return;
            }

            // The result is indexed 0, 1 and 2 below, so it must hold at least three groups. The
            // group order decides which curves count as outside boundary, inside boundary or
            // obstacles.
            var levels = f.GetPolylinesByLevel();

            DA.SetDataList(0, levels[0]);
            DA.SetDataList(1, levels[1]);
            DA.SetDataList(2, levels[2]);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("94F31843-06EC-4B63-AF94-1FDF7D01901A");
    }
}
