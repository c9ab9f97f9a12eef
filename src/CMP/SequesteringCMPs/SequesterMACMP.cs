/*
 * Reads a medial axis, entrance points and optional setting positions and labels, and passes them
 * all to SeqGraphCreator. Once the four required inputs arrive, each solve outputs the vertex
 * pairs that must stay reachable. Only when Run is true does the component ask the creator for up
 * to N orientations. Each resulting SeqGraph is then wrapped in a new MedialAxis built from the
 * input axis.
 */
using Talmeren.MA;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using QuikGraph;


namespace Talmeren.CMP.SequesteringCMPs
{
    public class SequesterMACMP : GH_Component
    {

        public SequesterMACMP() : base(
            "Sequester Medial Axis",
            "SeqMA",
            "Creates a sequestering structure by orientating a medial axis graph using the Z3 library",
            "Talmeren",
            "Sequester")
        { }



        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "Set to true to attempt to find the orientations of the medial axis", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Number of Orientations", "N", "The maximum number of oriented medial axes to output. Set to -1 to define no limit", GH_ParamAccess.item);
            pManager.AddGenericParameter("Medial Axis", "MA", "Medial axis to orientate", GH_ParamAccess.item);
            pManager.AddPointParameter("Entrance Positions", "E", "Points that represent entrances to the medial axis.\n Entrances are assigned to a single medial axis part.\n Any part adjacent to entrance parts are going otwards from it.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Setting Positions", "S", "Locus positions of settings in the building", GH_ParamAccess.list);
            pManager.AddTextParameter("Setting Labels", "S", "The list of setting labels corresponding to the setting positions", GH_ParamAccess.list);
            pManager.AddTextParameter("Source Labels", "S", "The list of source labels", GH_ParamAccess.list);
            pManager.AddTextParameter("Target Labels", "T", "The list of target labels", GH_ParamAccess.list);

            
            // Inputs 4 to 7 are optional, so absent setting or label data leaves those lists empty
            // and the solve still proceeds.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs from the orientation procedure", GH_ParamAccess.item);
            pManager.AddTextParameter("Reachable Pairs", "RP", "Pairs of vertices that must be reachable for the graph to be valid", GH_ParamAccess.list);
            pManager.AddGenericParameter("Oriented Medial Axes", "OMA", "The list of medial axes instances with valid orientations", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sequester Structures", "SE", "The sequester structure of each oriented medial axis", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            bool run = false;
            int num_orientations = 2;
            MedialAxis ma = null;
            List<Point3d> entrance_positions = new List<Point3d>();
            List<Point3d> setting_positions = new List<Point3d>();
            List<string> setting_labels = new List<string>();
            List<string> source_labels = new List<string>();
            List<string> target_labels = new List<string>();

            // The first four inputs are required; if any of them fails to arrive, the solve
            // returns before building the creator, so no output is set.
            if (!DA.GetData(0, ref run)) return;
            if (!DA.GetData(1, ref num_orientations)) return;
            if (!DA.GetData(2, ref ma)) return;
            if (!DA.GetDataList(3, entrance_positions)) return;

            DA.GetDataList(4, setting_positions);
            DA.GetDataList(5, setting_labels);
            DA.GetDataList(6, source_labels);
            DA.GetDataList(7, target_labels);



            // The creator is built on every solve, whether or not Run is true, because the
            // reachable pairs it exposes are output regardless.
            SeqGraphCreator seq_creator = new SeqGraphCreator(ma, entrance_positions, setting_positions, setting_labels, source_labels, target_labels);

            List<string> reachability = new List<string>();

            // Each pair is written as text in source-to-target form; for example the pair (3, 7)
            // becomes "3 -> 7".
            foreach ((int first, int second) pair in seq_creator.ReachableVertexPairs)
            {
                reachability.Add($"{pair.first} -> {pair.second}");
            }

            // Reachability is set before the Run check so the required pairs can be inspected
            // without running the orientation search.
            DA.SetDataList(1, reachability);

            if (run)
            {
                // The requested count is passed through unchanged; the input's description states
                // that -1 means no limit.
                List<SeqGraph> seqs = seq_creator.FindOrientation(num_orientations);

                List<MedialAxis> output_mas = new List<MedialAxis>();

                foreach(SeqGraph graph in seqs)
                {
                    // Each output axis combines the input axis with one graph, so outputs 2 and 3
                    // are parallel lists in the same order and of equal length.
                    output_mas.Add(new MedialAxis(ma, graph));
                }

                DA.SetDataList(2, output_mas);
                DA.SetDataList(3, seqs);

            }


        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            // Grasshopper uses this fixed GUID to identify the component in saved definitions, so
            // changing it detaches instances already placed in existing files.
            get { return new Guid("4ADAE859-3028-4C22-8746-0E66484DA3CB"); }
        }
    }

}
