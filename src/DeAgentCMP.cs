/*
 * Unpacks one Agent into its position, direction, path, seen region and area, selected targets,
 * per-iteration isovists and selection counts. Before output it converts data into
 * Grasshopper-friendly forms. Each TIsovist is reduced to its inner Isovist, each selected target
 * to its point, and the Clipper seen polygon to Rhino polylines. Nothing else is computed.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    public class DeAgentCMP : GH_Component
    {
        public DeAgentCMP()
          : base("Deconstruct Agent", "DeAgent",
              "Deconstructs an agent",
              "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Agent", "A", "Agent to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Position", "P", "Agent position", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction", "D", "Agent direction", GH_ParamAccess.item);
            pManager.AddPointParameter("Path", "P", "Agent path", GH_ParamAccess.list);
            pManager.AddCurveParameter("Seen Region", "SR", "Region seen by the agent across all iterations", GH_ParamAccess.list);
            pManager.AddNumberParameter("Seen Area", "SA", "Area of the seen region", GH_ParamAccess.item);
            pManager.AddPointParameter("Targets Selected", "TS", "Targets selected by the agent throughout the run", GH_ParamAccess.list);
            pManager.AddGenericParameter("Isovists", "I", "Isovists for each iteration", GH_ParamAccess.list);

            // This output carries the TIsovist objects themselves, while the Isovists output
            // carries only their inner Isovist.
            pManager.AddGenericParameter("Threshold Isovists", "TI", "Threshold isovists for each iteration", GH_ParamAccess.list);
            
            pManager.AddIntegerParameter("Primary Selection Count", "PS", "Number of targets selected by the primary selection", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Secondary Selection Count", "SS", "Number of targets selected by the secondary selection. This happens when no valid targets exist from the primary selection", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Agent agent = null;

            if (!DA.GetData(0, ref agent)) return;

            // Both lists are filled in the order of agent.TIsovists, so item i of the Isovists
            // output and of the Threshold Isovists output describe the same record.
            List<Isovist> isoList = new List<Isovist>();
            foreach (TIsovist tiso in agent.TIsovists) 
            {
                isoList.Add(tiso.Isovist);
            }

            List<Point3d> ptList = new List<Point3d>();
            foreach (ITarget target in agent.SelectedTargets)
            {
                ptList.Add(target.GetTargetPoint());
            }

            // When SeenPolygon is null the seen-region output is an empty list. Otherwise the
            // agent's PrecisionScaling is passed so the Clipper paths are converted with the
            // agent's own scale factor.
            List<Polyline> seenPolylines = new List<Polyline>();
            if(agent.SeenPolygon != null)
                seenPolylines = Util.ClipperPathsToPolylines(agent.SeenPolygon, agent.PrecisionScaling);

            // Output indices follow the registration order above. Index 2 is the path, even though
            // it shares the nickname P with the position.
            DA.SetData(0, agent.Pos);
            DA.SetData(1, agent.Direction);
            DA.SetDataList(2, agent.Path);
            DA.SetDataList(3, seenPolylines);
            DA.SetData(4, agent.SeenArea);
            DA.SetDataList(5, ptList);
            DA.SetDataList(6, isoList);

            DA.SetDataList(7, agent.TIsovists);

            DA.SetData(8, agent.PrimarySelectionCount);
            DA.SetData(9, agent.SecondarySelectionCount);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Talmeren.Resources.Agent_DeconstructAgent;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("9d8bba0a-642b-465b-a0ad-1c7880b1bc5f"); }
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
