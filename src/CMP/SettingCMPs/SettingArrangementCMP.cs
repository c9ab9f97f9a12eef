/*
 * Builds an Arrangement from a name, a root setting, a list of settings and curves for the access
 * relationships between them. It then outputs the arrangement and its log messages. The root and
 * each listed setting are passed through new Setting(...) first, so the arrangement receives new
 * Setting objects rather than the input instances. The name is optional; root, settings and curves
 * are required.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System.Windows.Forms;
using System.Drawing;

namespace Talmeren.CMP.SettingCMPs
{
    public class SettingArrangementCMP : GH_Component
    {
        public SettingArrangementCMP()
            : base("Setting Arrangement", "SettArrangement", "Creates an arrangement of setttings", "Talmeren", "Setting")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Optional name for the arrangement", GH_ParamAccess.item, "unnamed");
            pManager.AddGenericParameter("Root Setting", "R", "The root setting of this arrangement", GH_ParamAccess.item);
            pManager.AddGenericParameter("Settings", "S", "Settings in the arrangement", GH_ParamAccess.list);
            pManager.AddCurveParameter("Spatial Edge Curves", "SE", "Curves representing access relationships between settings", GH_ParamAccess.list);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs", GH_ParamAccess.list);
            pManager.AddGenericParameter("Arrangement", "A", "The created setting arrangement", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The result of GetData is ignored for the name. An unwired name therefore keeps the
            // registered default or, failing that, this local value.
            string name = "unnammed";
            Setting root = null;
            List<Setting> settings = new List<Setting>();
            List<Curve> biCurves = new List<Curve>();

            DA.GetData(0, ref name);
            if (!DA.GetData(1, ref root)) return;
            if (!DA.GetDataList(2, settings)) return;
            if (!DA.GetDataList(3, biCurves)) return;

            // A new Setting is made for every list item and separately for the root. If the root
            // also appears in the list, the arrangement holds two distinct objects for it.
            List<Setting> copySettings = new List<Setting>();
            foreach (var s in  settings)
            {
                copySettings.Add(new Setting(s));
            }

            var arrangement = new Arrangement(name, new Setting(root), copySettings, biCurves);
            List<int> sourceIndices = new List<int>();
            List<int> targetIndices = new List<int>();
            List<bool> determines = new List<bool>();
            foreach (var edge in arrangement.Edges)
            {
                sourceIndices.Add(edge.Source.Index);
                targetIndices.Add(edge.Target.Index);
                determines.Add(edge.Determined);
            }
            DA.SetDataList(0, arrangement.Logs);
            DA.SetData(1, arrangement);
        }

        protected override System.Drawing.Bitmap Icon => Talmeren.Resources.Setting_SettingArrangement;
        public override Guid ComponentGuid => new Guid("530FC689-57F9-4C51-BF28-8E32F13640D0");
    }
}
