/*
 * Grasshopper component that turns a boundary curve and a name into a Setting, accepting the curve
 * only when it converts to a closed polyline. Failed checks throw exceptions, which Grasshopper
 * reports as errors on the component, instead of returning quietly.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class SettingCMP : GH_Component
    {
        public SettingCMP() : base("Setting", "Setting", "Creates a setting instance", "Talmeren", "Setting") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Boundary", "B", "Setting boundary as a polyline", GH_ParamAccess.item);
            // Because the name input defaults to "unnamed", the read below succeeds when nothing
            // is wired in.
            pManager.AddTextParameter("Name", "N", "Setting name", GH_ParamAccess.item, "unnamed");
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Setting", "S", "The created setting", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve crv = null;
            string name = "";

            if (!DA.GetData(0, ref crv)) return;
            if (!DA.GetData(1, ref name)) return;

            if (crv == null) throw new Exception("Boundary curve is null");

            // TryGetPolyline succeeds only for curves made of straight segments, so an arc or a
            // smooth spline throws here.
            if (!crv.TryGetPolyline(out Polyline pLine))
                throw new Exception("Boundary could not be converted into a polyline");

            if (!pLine.IsClosed) throw new Exception("Input polyline for setting '" + name + "' is not closed");

            // The Setting is created with a false flag; by this point the polyline is known to be
            // closed.
            Setting st = new Setting(name, pLine, false);
            DA.SetData(0, st);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.Setting_Setting; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("D9CDB9FB-7FD3-4C5A-BDA0-490B4A556F5E"); }
        }
    }
}
