/*
 * Creates a single isovist from an origin point inside an Environment. SolveInstance first rejects
 * an origin that is not strictly inside the environment boundary or that lies inside an obstacle,
 * checking both in the world XY plane with the active document's tolerance. It then asks the
 * environment for an isovist by ray casting and outputs the isovist object and its boundary curve.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// IsovistCMP component
    /// </summary>
    public class IsovistCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the IsovistCMP class.
        /// </summary>
        public IsovistCMP()
          : base("Isovist", "Isovist",
              "Creates an isovist",
              "Talmeren", "Isovist")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Generic access accepts any object. SolveInstance only proceeds when GetData can read
            // the value as an Environment.
            pManager.AddGenericParameter("Environment", "E", "Environment in which the isovist will be generated", GH_ParamAccess.item);
            pManager.AddPointParameter("Origin", "O", "Origin of the isovist", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Isovist", "I", "The generated isovist instance", GH_ParamAccess.item);
            pManager.AddCurveParameter("Boundary", "B", "The boundary of the isovist", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Environment enviro = null;
            Point3d origin = new Point3d();

            // Both inputs are required. A failed read returns with no outputs and no message.
            if (!DA.GetData(0, ref enviro))
            {
                return;
            }
            if (!DA.GetData(1, ref origin))
            {
                return;
            }

            //Check if origin is inside boundary
            if (enviro.Bound.ToPolylineCurve().Contains(origin, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) != PointContainment.Inside)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Origin outside boundary");
                return;
            }

            //Check if origin is inside an obstacle
            foreach (Polyline obi in enviro.Obstacles)
            {
                // Only a result of Inside rejects the origin, so an origin lying on an obstacle
                // edge passes this check.
                if (obi.ToPolylineCurve().Contains(origin, Plane.WorldXY, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance) == PointContainment.Inside)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Origin inside obstacle");
                    return;
                }
            }

            // The ray points and end corners returned through the out parameters are not used by
            // this component. Only the returned isovist goes to the outputs.
            Isovist isovist = enviro.IsovistFromRayCastOptimized(origin, 100000, out List<Point3d> rayPts, out List<Corner> endCorners, -1, false);

            DA.SetData(0, isovist);
            // The boundary output uses the isovist's BoundCurve property.
            DA.SetData(1, isovist.BoundCurve);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Isovist_Isovist;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("ee3bfaaf-2c64-4433-a6de-3d44a7892fa2"); }
        }
    }
}
