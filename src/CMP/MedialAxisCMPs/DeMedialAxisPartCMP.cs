/*
 * Deconstructs a single MAPart into seven outputs: its medial curve, the two Voronoi cells that
 * generate it, a category name, the region it covers, and its two chords. No geometry is computed
 * here; each output is a property of the part, written to the index registered for it.
 */
using System;
using Grasshopper.Kernel;
using System.Linq;

namespace Talmeren.CMP.MedialAxisCMPs
{
    public class DeMedialAxisPartCMP : GH_Component
    {
        public DeMedialAxisPartCMP()
            : base("Deconstruct Medial Axis Part", "DePart", "Deconstructs a medial axis part", "Talmeren", "MedialAxis") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Medial Axis Part", "P", "Medial axis part to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Geometry", "G", "Medial axis geometry; it can either a line or a parabola", GH_ParamAccess.item);
            pManager.AddGenericParameter("Cell A", "CA", "First voronoi cell creating this part", GH_ParamAccess.item);
            pManager.AddGenericParameter("Cell B", "CB", "Second voronoi cell creating this part", GH_ParamAccess.item);
            pManager.AddTextParameter("Category", "C", "Category of this part; it can be either 'ConvexConvex', 'ConvexLine', 'LineLine', or 'Concave'", GH_ParamAccess.item);
            pManager.AddCurveParameter("Region", "R", "Space this part covers", GH_ParamAccess.item);
            pManager.AddLineParameter("Chord A", "ChA", "Chord A", GH_ParamAccess.item);
            pManager.AddLineParameter("Chord B", "ChB", "Chord B", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MAPart part = null;
            if (!DA.GetData(0, ref part)) return;

            // outputs
            DA.SetData(0, part.Medial);
            DA.SetData(1, part.CellA);
            DA.SetData(2, part.CellB);
            // The category comes from the part's runtime type. The full type name is split on dots
            // and only the last segment is kept, so a class in a namespace yields just its class
            // name. The category names given in the output description therefore match only if the
            // part subclasses carry those names.
            DA.SetData(3, part.GetType().ToString().Split('.').Last());
            DA.SetData(4, part.Region);
            DA.SetData(5, part.ChordA);
            DA.SetData(6, part.ChordB);
        }

        protected override System.Drawing.Bitmap Icon => Talmeren.Resources.MedialAxis_DeconstructMedialAxisPart;
        public override Guid ComponentGuid => new Guid("C56FD972-2986-4175-910C-1E09CCE910A7");
    }
}
