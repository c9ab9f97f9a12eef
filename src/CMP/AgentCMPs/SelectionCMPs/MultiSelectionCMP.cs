using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren.CMP.AgentCMPs.SelectionCMPs
{
    /// <summary>
    /// Combines several selection strategies with per-strategy weights into one MultiSelection.
    /// </summary>
    public class MultiSelectionCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. 
        /// </summary>
        public MultiSelectionCMP()
          : base("Multi Selection", "MultiSelection",
            "Selects from multiple selection strategies based on a probability",
            "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Selections", "Ss", "List of selection strategies to choose from", GH_ParamAccess.list);
            pManager.AddNumberParameter("Weights", "Ws", "List of weights for each selection strategy given", GH_ParamAccess.list);

            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Multi Selection", "S", "Multi selection strategy", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Selection> selections = new List<Selection>();
            List<double> weights = new List<double>();

            // The result is not checked, so an empty or failed read yields an empty strategy list.
            DA.GetDataList(0, selections);
            // When no weights are supplied, every strategy gets weight 1.0. For three strategies
            // the list is [1, 1, 1], with one weight per strategy.
            if (!DA.GetDataList(1, weights))
                weights = Enumerable.Repeat(1.0, selections.Count).ToList();

            // When weights are supplied, their count is not compared with the strategy count here.
            MultiSelection selection = new MultiSelection(selections, weights);

            DA.SetData(0, selection);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6365300C-FDC3-407C-8F53-59B5FAB2456B");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
