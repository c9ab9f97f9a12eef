/*
 * Runs a visual graph analysis over a grid mesh when Run is true. It reads the grid mesh, the
 * environment and a search radius, builds a VGA from them, and outputs the list that
 * ComputeMeanDepth returns. The mesh and environment are required, and a failed read of either
 * ends the solve.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.GUI.Gradient;
using Rhino.Display;
using Grasshopper.Kernel.Geometry.Delaunay;

namespace Talmeren.CMP.GeneralCMPs
{
    public class vgaCMP : GH_Component
    {
        public vgaCMP():base("Visual Graph Analysis", "VGA", "Computes the visual graph analysis of an environment", "Talmeren", "General") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
            pManager.AddBooleanParameter("Run", "R", "Set to true to run the VGA computation", GH_ParamAccess.item, true);
            pManager.AddMeshParameter("Grid Mesh", "G", "The grid mesh representing the environment for VGA", GH_ParamAccess.item);
            pManager.AddGenericParameter("Environment", "E", "The environment containing obstacles for visibility calculations", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Radius", "R", "The maximum radius for visibility checks", GH_ParamAccess.item, 1000000.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
            pManager.AddNumberParameter("Mean Depths", "MD", "The mean depths of each cell in the VGA graph", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            bool run = true;
            Rhino.Geometry.Mesh gridMesh = null;
            Environment env = null;
            double maxRadius = 1000000.0;

            // Run is read first, so with Run false nothing else is read, no VGA is built and the
            // output stays empty.
            if (!DA.GetData(0, ref run)) 
                return;
            if (!run)
                return;

            if (!DA.GetData(1, ref gridMesh)) 
                return;

            if (!DA.GetData(2, ref env)) 
                return;

            // This read is not checked; if it fails, the local keeps 1000000.0, the same value as
            // the registered default.
            DA.GetData(3, ref maxRadius);

            // A new VGA is built on every run, so no graph state carries over between solves.
            VGA vgaGraph = new VGA(env, gridMesh, maxRadius);

            List<double> meanDepths = vgaGraph.ComputeMeanDepth();

            DA.SetDataList(0, meanDepths);
        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.General_VisualGraphAnalysis;

        public override Guid ComponentGuid => new Guid("7ACCFA88-E084-43C6-BDDB-EE3B06A580B7");

    }
}
