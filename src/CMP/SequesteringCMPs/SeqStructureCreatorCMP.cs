/*
 * Builds a SeqGraphCreator from a medial axis, a list of entrance points, and optional setting
 * positions with their labels. The medial axis and the entrance list are required; a failed read
 * of either ends the solve before construction. Positions and labels reach the creator as two
 * separate lists, which the label input describes as corresponding item by item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren.CMP.SequesteringCMPs
{
    public class SeqStructureCreatorCMP : GH_Component
    {
        public SeqStructureCreatorCMP()
            : base("Sequester Structure Creator", "SqCreator",
                  "Initializes a Sequester Structure Creator object from a medial axis instance and loci", "Talmeren",
                  "Sequester")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "Set to true to attempt to find the orientations of the medial axis", GH_ParamAccess.item);
            // Per its description, a value of -1 means no limit on the number of oriented medial
            // axes.
            pManager.AddIntegerParameter("Number of Orientations", "N", "The maximum number of oriented medial axes to output. Set to -1 to define no limit", GH_ParamAccess.item);
            pManager.AddGenericParameter("Medial Axis", "MA", "Medial axis to orientate", GH_ParamAccess.item);
            pManager.AddPointParameter("Entrance Positions", "E", "Points that represent entrances to the medial axis.\n" +
                                                                  "Entrances are assigned to a single medial axis part.\n" +
                                                                  "Any part adjacent to entrance parts are going otwards from it.", GH_ParamAccess.list);
            // Setting positions are registered as generic data but read into a list of Point3d, so
            // each item is converted to a point when read. Indices 4 and 5 are the optional pair.
            pManager.AddGenericParameter("Setting Positions", "S", "Locus positions of settings in the building", GH_ParamAccess.list);
            pManager.AddTextParameter("Setting Labels", "S", "The list of setting labels corresponding to the setting positions", GH_ParamAccess.list);
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs from the orientation procedure", GH_ParamAccess.item);
            pManager.AddTextParameter("Reachable Pairs", "RP", "Pairs of vertices that must be reachable for the graph to be valid", GH_ParamAccess.list);
            pManager.AddGenericParameter("Oriented Medial Axes", "OMA", "The list of medial axes instances with valid orientations", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // retreive data
            MedialAxis? medialAxis = null;
            // The lists are created before reading because GetDataList fills an existing list
            // rather than returning a new one.
            List<Point3d> entrancePositions = new List<Point3d>();
            List<Point3d> settingPositions = new List<Point3d>();
            List<string> settingNames = new List<string>();
            List<string> logs = new List<string>();
            List<string> reachablePairs = new List<string>();
            if (!DA.GetData(2, ref medialAxis)) return;
            if (!DA.GetDataList(3, entrancePositions)) return;
            // The results of the optional list reads are ignored. Unwired settings or labels leave
            // empty lists, and the creator is still built with them.
            DA.GetDataList(4, settingPositions);
            DA.GetDataList(5, settingNames);

            // solve
            var sqCreator = new SeqGraphCreator(medialAxis, entrancePositions, settingPositions, settingNames);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("4ADAE859-3028-4C22-8746-0E66484DA3CB");
    }
}
