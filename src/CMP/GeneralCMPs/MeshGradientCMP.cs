/*
 * Colors a copy of a mesh face by face from a list of numbers. SolveInstance normalises each value
 * against the list's minimum and maximum into a parameter t between 0 and 1, optionally flips it,
 * and looks up a color on one of ten preset gradients built by GetPresetGradient. It then paints
 * every vertex of the matching face with that color. The input mesh is left untouched because all
 * edits go to a duplicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.GUI.Gradient;
using Rhino.Geometry;

namespace Talmeren.CMP.GeneralCMPs
{
    public class MeshGradientCMP : GH_Component
    {
        public MeshGradientCMP()
            : base("Mesh Gradient", "MeshGradient",
                "Creates a color gradient on a mesh from a list of values. Number of values must be the same as the number of mesh vertices",
                "Talmeren", "General")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Input mesh to color.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Values", "V", "List of values to map to colors.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Gradient Index", "G", "Index of the gradient to use. 0 = Thermal; 1 = Turbo; 2 = Viridis; 3 = Ocean Depth; 4 = Magma; 5 = Topographic; 6 = Neon; 7 = Traffic Light; 8 = Grayscale; 9 = Copper", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Invert", "I", "Invert Gradient", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Colored Mesh", "CM", "Mesh with vertex colors applied.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            List<double> values = new List<double>();
            int gradientIndex = 0;
            bool invert = false;

            if (!DA.GetData(0, ref mesh)) return;
            if (!DA.GetDataList(1, values)) return;
            DA.GetData(2, ref gradientIndex);
            DA.GetData(3, ref invert);

            // A null mesh or an empty value list ends the solve with no output.
            if (mesh == null || values.Count == 0) return;

            Mesh mesh2 = mesh.DuplicateMesh();
            // The copy is unwelded before coloring because faces are painted through their
            // vertices. A vertex still shared by two faces ends up with the color of whichever
            // face is painted last.
            mesh2.Unweld(0, true);

            GH_Gradient gradient = GetPresetGradient(gradientIndex);

            double min = values.Min();
            double max = values.Max();
            // Range falls back to 1 when all values are equal within 1e-9, which avoids dividing
            // by zero. In that case every t is 0, so the whole mesh takes the gradient's start
            // color, or its end color when inverted.
            double range = Math.Abs(max - min) < 1e-9 ? 1 : max - min;

            // Vertex colors are reset and filled with white, one per vertex, so the color list
            // matches the vertex count and SetColor below has an entry to overwrite. A vertex used
            // by no face stays white.
            mesh2.VertexColors.Clear();
            for (int i = 0; i < mesh2.Vertices.Count; i++)
                mesh2.VertexColors.Add(System.Drawing.Color.White);

            for (int fi = 0; fi < mesh2.Faces.Count; fi++)
            {
                // Values are matched to faces by index, not to vertices. With fewer values than
                // faces, the remaining faces reuse the last value; extra values beyond the face
                // count still count toward the min and max.
                double val = fi < values.Count ? values[fi] : values.Last();
                // Example: values 2, 4 and 10 give min 2 and range 8, so 4 maps to t = 0.25, or to
                // 0.75 with Invert. The clamp keeps t inside 0 to 1.
                double t = Math.Max(0.0, Math.Min(1.0, (val - min) / range));

                if (invert)
                    t = 1.0 - t;

                System.Drawing.Color c = gradient.ColourAt(t);

                var face = mesh2.Faces[fi];
                mesh2.VertexColors.SetColor(face.A, c);
                mesh2.VertexColors.SetColor(face.B, c);
                mesh2.VertexColors.SetColor(face.C, c);
                // Triangles have no fourth vertex, so D is set only for quads.
                if (face.IsQuad)
                    mesh2.VertexColors.SetColor(face.D, c);
            }

            DA.SetData(0, mesh2);
        }
        

        private GH_Gradient GetPresetGradient(int index)
        {
            // Builds a fresh gradient on each call. Each case adds grips at positions from 0 to 1,
            // and ColourAt in SolveInstance blends between the grips on either side of t.
            GH_Gradient grad = new GH_Gradient();

            // The index wraps modulo 10, e.g. 12 picks Viridis and -1 the last preset.
            switch ((index % 10 + 10) % 10)
            {
                // The case numbers must match the list in the Gradient Index input description.
                case 0: // Thermal
                    grad.AddGrip(0.0, System.Drawing.Color.Black);
                    grad.AddGrip(0.2, System.Drawing.Color.DarkRed);
                    grad.AddGrip(0.5, System.Drawing.Color.OrangeRed);
                    grad.AddGrip(0.8, System.Drawing.Color.Yellow);
                    grad.AddGrip(1.0, System.Drawing.Color.White);
                    break;

                case 1: // Turbo
                    grad.AddGrip(0.0, System.Drawing.Color.FromArgb(48, 18, 59));
                    grad.AddGrip(0.3, System.Drawing.Color.FromArgb(70, 134, 251));
                    grad.AddGrip(0.5, System.Drawing.Color.FromArgb(162, 255, 61));
                    grad.AddGrip(0.7, System.Drawing.Color.FromArgb(255, 122, 33));
                    grad.AddGrip(1.0, System.Drawing.Color.FromArgb(122, 1, 1));
                    break;

                case 2: // Viridis
                    grad.AddGrip(0.0, System.Drawing.Color.FromArgb(68, 1, 84));
                    grad.AddGrip(0.5, System.Drawing.Color.FromArgb(33, 145, 140));
                    grad.AddGrip(1.0, System.Drawing.Color.FromArgb(253, 231, 37));
                    break;

                case 3: // Ocean depth
                    grad.AddGrip(0.0, System.Drawing.Color.MidnightBlue);
                    grad.AddGrip(0.5, System.Drawing.Color.MediumBlue);
                    grad.AddGrip(1.0, System.Drawing.Color.Cyan);
                    break;

                case 4: // Magma
                    grad.AddGrip(0.0, System.Drawing.Color.FromArgb(0, 0, 4));
                    grad.AddGrip(0.3, System.Drawing.Color.FromArgb(81, 18, 124));
                    grad.AddGrip(0.6, System.Drawing.Color.FromArgb(183, 55, 121));
                    grad.AddGrip(0.9, System.Drawing.Color.FromArgb(252, 137, 97));
                    grad.AddGrip(1.0, System.Drawing.Color.FromArgb(252, 253, 191));
                    break;

                case 5: // Terrain
                    grad.AddGrip(0.0, System.Drawing.Color.RoyalBlue);
                    grad.AddGrip(0.1, System.Drawing.Color.SandyBrown);
                    grad.AddGrip(0.4, System.Drawing.Color.ForestGreen);
                    grad.AddGrip(0.7, System.Drawing.Color.SaddleBrown);
                    grad.AddGrip(1.0, System.Drawing.Color.White);
                    break;

                case 6: // Neon
                    grad.AddGrip(0.0, System.Drawing.Color.DeepPink);
                    grad.AddGrip(0.5, System.Drawing.Color.DarkViolet);
                    grad.AddGrip(1.0, System.Drawing.Color.Cyan);
                    break;

                case 7: // Red - Green
                    grad.AddGrip(0.0, System.Drawing.Color.Red);
                    grad.AddGrip(0.5, System.Drawing.Color.Gold);
                    grad.AddGrip(1.0, System.Drawing.Color.LimeGreen);
                    break;

                case 8: // Grayscale
                    grad.AddGrip(0.0, System.Drawing.Color.Black);
                    grad.AddGrip(1.0, System.Drawing.Color.White);
                    break;

                case 9: // Copper gradient
                    grad.AddGrip(0.0, System.Drawing.Color.FromArgb(61, 13, 10));
                    grad.AddGrip(0.5, System.Drawing.Color.FromArgb(184, 115, 51));
                    grad.AddGrip(1.0, System.Drawing.Color.FromArgb(255, 224, 189));
                    break;
            }

            return grad;
        }


        protected override System.Drawing.Bitmap Icon => Resources.General_MeshGradient;

        public override Guid ComponentGuid => new Guid("59BC6ECB-9775-4177-BB28-20D7E1EC9C34");
    }
}
