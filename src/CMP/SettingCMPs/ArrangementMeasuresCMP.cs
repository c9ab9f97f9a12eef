/*
 * Grasshopper component that exposes an arrangement's measures as eight text outputs. It asks the
 * arrangement for its measures once, as a collection keyed by string. It then copies each named
 * entry to a fixed output slot, so both the slot order and the key names must match what
 * GetMeasures produces.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;

namespace Talmeren.CMP.SettingCMPs
{
    public class ArrangementMeasuresCMP : GH_Component
    {
        public ArrangementMeasuresCMP()
          : base("Arrangement Measures", "ArrangementMeasures",
              "Gets the measures of this arrangement",
              "Talmeren", "Setting")
        {
        }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Arrangement", "A", "The arrangement to get measures from", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Every output is a text parameter, so each measure, counts included, reaches the
            // canvas as text.
            pManager.AddTextParameter("Setting Count", "SC", "Number of settings in the system", GH_ParamAccess.item);
            pManager.AddTextParameter("Settings per Level", "SpL", "Number of settings per level", GH_ParamAccess.item);
            pManager.AddTextParameter("Max Depth", "MxD", "Maximum depth", GH_ParamAccess.item);
            pManager.AddTextParameter("Mean Depth", "MD", "Mean depth", GH_ParamAccess.item);
            pManager.AddTextParameter("Sequestering", "Sq", "Sequestering", GH_ParamAccess.item);
            pManager.AddTextParameter("Splitting", "Sp", "Splitting", GH_ParamAccess.item);
            pManager.AddTextParameter("Leaft Count", "LC", "Number of leaf settings", GH_ParamAccess.item);
            pManager.AddTextParameter("Mean Splitting", "MS", "Mean splitting", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Arrangement arrangement = null;

            if (!DA.GetData(0, ref arrangement))
                return;

            // Entries are looked up by exact string key, so renaming a key inside GetMeasures
            // breaks the matching output here.
            var measuresList = arrangement.GetMeasures();

            DA.SetData(0, measuresList["setting_count"]);
            // The key is settings_per_depth even though the output is labelled per level.
            DA.SetData(1, measuresList["settings_per_depth"]);
            DA.SetData(2, measuresList["max_depth"]);
            DA.SetData(3, measuresList["mean_depth"]);
            DA.SetData(4, measuresList["sequestering"]);
            DA.SetData(5, measuresList["splitting"]);
            DA.SetData(6, measuresList["leaf_count"]);
            DA.SetData(7, measuresList["mean_splitting"]);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_ArrangementMeasures;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("775B04D1-E079-4A35-99C0-F45A940FA4CF");
    }
}
