/*
 * Builds an Environment from a boundary curve and a list of obstacle curves, then exposes its
 * corners, simplified outlines, barrier mesh, segments and area. SolveInstance gathers the inputs,
 * requires the boundary and every non-null obstacle to convert to polylines, and turns the
 * precision input into a power-of-ten scale factor. It then passes everything to the Environment
 * constructor and copies that instance's properties to seven outputs. If any conversion fails, an
 * error message is added and the Environment is never built.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// EnvironmentCMP component
    /// </summary>
    public class EnvironmentCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EnvironmentCMP class.
        /// </summary>
        public EnvironmentCMP()
          : base("Environment", "Environment",
              "Constructs an environment from a boundary and a list of obstacles.\n" +
              "The Environment and all geometrical elements created from it work with integer values.\n" +
              "The Precision Scaling value is used to scale the geometry internally and thus increase the precision of the numerical representation while keeping them as integers. \n" +
              "",
              "Talmeren",
              "General")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The name defaults to "NN", and SolveInstance starts with the same value.
            pManager.AddTextParameter("Name", "N", "Name of the environment (optional)", GH_ParamAccess.item, "NN");
            pManager.AddCurveParameter("Bound", "B", "Boundary of the environment", GH_ParamAccess.item);
            pManager.AddCurveParameter("Obstacles", "O", "Obstacles of the environment", GH_ParamAccess.list);
            // The default of 0 gives a scale factor of 10^0 = 1 when SolveInstance builds the
            // Environment.
            pManager.AddIntegerParameter("Precision Scaling", "PS", "Determines the number of decimals to use in geometry processing. '0' is no decimals; '1' is one decimal, etc...", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Angle Tolerance", "AT", "Angle Tolerance in radians", GH_ParamAccess.item, 0.01);
            // The boundary is marked optional, but SolveInstance still returns early when no
            // boundary is supplied, so the component only becomes quiet instead of reporting a
            // missing input.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Environment", "E", "The generate environment instance", GH_ParamAccess.item);
            pManager.AddGenericParameter("Corners", "C", "The corners of the environment", GH_ParamAccess.list);
            pManager.AddCurveParameter("Simplified Bound", "SB", "The bound polyline after simplification process", GH_ParamAccess.item);
            pManager.AddCurveParameter("Simplified Obstacles", "SO", "The obstacles polylines after simplification process", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "M", "Mesh used to test for ray hits", GH_ParamAccess.item);
            pManager.AddLineParameter("Segments", "S", "All segments from boundary and obstacles for mexial axis computation", GH_ParamAccess.list);
            pManager.AddNumberParameter("Area", "A", "Environment area", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "NN";
            Curve bCurve = null;
            List<Curve> objList = new List<Curve>();
            int precisionScaling = 0;
            double angleTolerance = 0.01;

            // The return values of the optional reads are discarded, so a failed read leaves the
            // local defaults in place.
            _ = DA.GetData(0, ref name);
            if (!DA.GetData(1, ref bCurve))
            {
                return;
            }
            // This second check also stops the solve when GetData succeeds but yields a null
            // curve.
            if (bCurve is null)
            {
                return;
            }

            _ = DA.GetDataList(2, objList);
            _ = DA.GetData(3, ref precisionScaling);
            _ = DA.GetData(4, ref angleTolerance);

            // Only a curve that converts exactly to a polyline is accepted. A smooth or
            // non-polyline boundary stops the solve with an error.
            if (!bCurve.TryGetPolyline(out Polyline boundPoly))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Boundary must be a polyline");
                return;
            }
            List<Polyline> objsPolys = new List<Polyline>();
            // A single obstacle that cannot convert to a polyline aborts the whole solve, even if
            // the other obstacles are valid.
            foreach (var c in objList)
            {
                // Null obstacle curves are skipped.
                if (c is not null)
                {
                    if (!c.TryGetPolyline(out Polyline objPoly))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Obstacles must be polylines");
                        return;
                    }
                    objsPolys.Add(objPoly);
                }
            }

            // The precision input becomes an integer factor through Math.Pow. For example, 2 gives
            // (int)100.0 = 100. A negative input such as -1 gives 0.1, which truncates to 0.
            Environment enviro = new Environment(name, boundPoly, objsPolys, (int)System.Math.Pow(10, precisionScaling), angleTolerance);

            DA.SetData(0, enviro);
            DA.SetDataList(1, enviro.Corners);
            DA.SetData(2, enviro.Bound);
            // SetDataList writes every obstacle polyline to output 3.
            DA.SetDataList(3, enviro.Obstacles);
            // The barrier mesh is the mesh that the output description says is used to test for
            // ray hits.
            DA.SetData(4, enviro.BarrierMesh);
            DA.SetDataList(5, enviro.Segments);
            DA.SetData(6, enviro.TotalArea);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.General_Environment;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("fa70c438-1860-43cd-880f-3a7722f30ee1"); }
        }
    }
}
