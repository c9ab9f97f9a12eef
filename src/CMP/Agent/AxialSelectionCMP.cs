/*
 * Exposes AxialSelection as a Grasshopper component: it reads an optional integer selection type,
 * defaulting to 1, casts it to SelectionType and outputs a new AxialSelection built with
 * threshXweight set to false.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Talmeren;
using System;

namespace Talmeren.CMP.Agent
{
    public class AxialSelectionCMP : GH_Component
    {
        public AxialSelectionCMP()
          : base("Axial Selection", "AxialSel",
              "Target selection strategy based on the axials of the threshold isovist: the lines crossing thresholds",
              "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Selection Type", "T", "0: Random; 1: TargetWeight; 2: AlignmentWeight; 3: TargetAlignementWeight", GH_ParamAccess.item, 1);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Axial Selection", "S", "Axial selection strategy", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int selectionType = 1;
            // If the optional input has no data, selectionType keeps its default of 1.
            DA.GetData(0, ref selectionType);

            AxialSelection selection = new AxialSelection((SelectionType)selectionType, false);

            DA.SetData(0, selection);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this fixed GUID in saved definitions, so it
            // must stay unchanged.
            get { return new Guid("D6D61C68-8F8D-482B-828F-F5B36514980F"); }
        }
        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar panels.
            get { return GH_Exposure.hidden; }
        }
    }
}
