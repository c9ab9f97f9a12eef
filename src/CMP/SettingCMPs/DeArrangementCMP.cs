/*
 * Grasshopper component that breaks an arrangement into its vertices and an edge table. The edges
 * are flattened in one pass into three parallel lists, so position i in each list describes the
 * same edge: its source setting's index, its target setting's index and its determined flag.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren.CMP.SettingCMPs
{
    public class DeArrangementCMP : GH_Component
    {
        public DeArrangementCMP()
          : base("Deconstruct Arrangement", "DeArrangement",
              "Deconstructs an arrangement",
              "Talmeren", "Setting")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Arrangement", "A", "Arrangement to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Settings", "S", "Settings in the arrangement", GH_ParamAccess.list);
            // Edges are reported by setting Index rather than as setting objects, so they can be
            // matched against the Index of the settings in output 0.
            pManager.AddIntegerParameter("Sequesterer", "Se", "Sequesterer setting in arrangement edges", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Sequestered", "Sd", "Sequestered setting in arrangement edges", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Determined", "D", "True if the edge is determined", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Arrangement arrangement = null;
            if (!DA.GetData(0, ref arrangement))
                return;

            List<int> sequestererIndices = new List<int>();
            List<int> sequesteredIndices = new List<int>();
            List<bool> determinedValues = new List<bool>();

            // Example: edges 0->1 (determined) and 0->2 (not determined) yield sequesterer [0, 0],
            // sequestered [1, 2] and determined [true, false].
            foreach (var edge in arrangement.Edges)
            {
                sequestererIndices.Add(edge.Source.Index);
                sequesteredIndices.Add(edge.Target.Index);
                determinedValues.Add(edge.Determined);
            }

            // Vertices are output in the arrangement's own enumeration order, separately from the
            // edge lists.
            DA.SetDataList(0, arrangement.Vertices);
            DA.SetDataList(1, sequestererIndices);
            DA.SetDataList(2, sequesteredIndices);
            DA.SetDataList(3, determinedValues);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Setting_DeconstructArrangement;

        public override Guid ComponentGuid => new Guid("839834F1-C545-4C30-8083-110BF6BCC936");
    }
}
