/*
 * Grasshopper component that takes a run flag, a thread count and a sequester graph creator.
 * Whenever all three inputs arrive, it lists each reachable vertex pair of the creator as text.
 * Only when the run flag is true does it also ask the creator for orientations on the given number
 * of threads and send out a list of medial axes. The pair list is produced before the run flag is
 * checked.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class CreateSeqStructureCMP : GH_Component
    { 
        public CreateSeqStructureCMP() : base("Create Sequester Structure", "CreateSeqStructure", "Creates one or many sequester structures by finding the orientation of the graph that complies with the rules", "Talmeren", "Sequester") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddTextParameter("Source Labels", "S", "The list of source labels", GH_ParamAccess.list);
            pManager.AddTextParameter("Target Labels", "T", "The list of target labels", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {}

        protected override void SolveInstance(IGH_DataAccess DA) {
            bool run = false;
            int nrThreads = 2;
            SeqGraphCreator seqGCreator = null;

            // Each of the three reads returns early when its input is missing, so nothing is
            // output unless all three arrive.
            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref nrThreads)) return;
            if (!DA.GetData(2, ref seqGCreator)) return;

            List<string> rawSolutions = new List<string>();
            // Each pair is written as "source -> target", so the tuple (3, 7) becomes the string
            // "3 -> 7".
            foreach ((int, int) pair in seqGCreator.ReachableVertexPairs)
            {
                rawSolutions.Add($"{pair.Item1} -> {pair.Item2}");
            }
            DA.SetDataList(1, rawSolutions);
            
            if (run)
            {
                // The orientation search runs only when run is true; its result graphs are walked
                // below, and medialAxes is sent out at output index 2.
                List<SeqGraph> seqGraphs = seqGCreator.FindOrientation(nrThreads);
                List<MedialAxis> medialAxes = new List<MedialAxis>();

                foreach (SeqGraph seqG in seqGraphs)
                {
                }

                DA.SetDataList(2, medialAxes);
            }
        }
        protected override System.Drawing.Bitmap Icon { get { return null; } }
        public override Guid ComponentGuid { get { return new Guid("829152F9-8424-48CA-8269-B0F22DC56E0C"); } }
    }
}
