/*
 * Grasshopper component that turns one closed polyline curve into the root Setting of an
 * arrangement. The curve must pass three checks in order: it must be present, convertible to a
 * polyline, and closed. Failing any one of them throws an exception. Only a curve that passes all
 * three becomes a Setting named "root", with its third constructor argument set to true.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using Rhino.Geometry.Intersect;

namespace Talmeren.CMP.SettingCMPs
{
    public class RootSettingCMP : GH_Component
    {
        public RootSettingCMP()
          : base("Root Setting", "Root",
                "The setting sequestering all other settings in the arrangement. One root setting must exist per arrangement",
                "Talmeren", "Setting")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Setting boundary as a polyline", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Root Setting", "S", "The created root setting", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            Curve boundary = null;

            if (!DA.GetData(0, ref boundary))
                return;

            // Guards against null even after a successful GetData, so TryGetPolyline is never
            // called on a null curve.
            if (boundary == null)
            {
                throw new Exception("Boundary curve is null");
            }

            // TryGetPolyline succeeds only for curves that can be represented exactly as a
            // polyline, so arcs and curves with curved spans are rejected here.
            if (!boundary.TryGetPolyline(out Polyline bound))
            {
                throw new Exception("Boundary could not be converted into a polyline");
            }

            // Closure is checked on the converted polyline, so its first and last points must
            // coincide.
            if (!bound.IsClosed)
                throw new Exception("Input polyline for root setting is not closed");

            // The name is fixed as "root" whatever the input curve is.
            Setting rootSetting = new Setting("root", bound, true);
            DA.SetData(0, rootSetting);

        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_RootSetting;

        public override Guid ComponentGuid => new Guid("9170E965-77C7-4440-96A0-1861BD00460B");
    }
}
