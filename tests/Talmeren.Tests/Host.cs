using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Talmeren.Tests
{
    /// <summary>Drives a component as Grasshopper does: data into the inputs, one solve, data out.</summary>
    public static class Host
    {
        /// <summary>
        /// Sets input i to inputs[i] and solves. null leaves the input as it is (its default); an
        /// object[][] is a tree with branch b at {b}; any other IEnumerable&lt;object&gt; is a list at
        /// {0}; anything else is one item. Pass at least two values, or a lone array is spread.
        /// </summary>
        public static T Solve<T>(T c, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                IGH_Param p = c.Params.Input[i];
                if (inputs[i] == null) continue;
                p.ClearData();
                if (inputs[i] is object[][] tree)
                    for (int b = 0; b < tree.Length; b++) p.AddVolatileDataList(new GH_Path(b), tree[b]);
                else if (inputs[i] is IEnumerable<object> list)
                    p.AddVolatileDataList(new GH_Path(0), list);
                else
                    p.AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            c.CollectData();
            c.ComputeData();
            return c;
        }

        /// <summary>All items of output j, branch by branch (nulls kept).</summary>
        public static List<object> Out(this GH_Component c, int j) => c.Params.Output[j].VolatileData.AllData(false);

        /// <summary>The single item of output j.</summary>
        public static object Item(this GH_Component c, int j) => c.Out(j).Single();

        /// <summary>A closed polyline curve in the XY plane through the points (x0, y0, x1, y1, ...).</summary>
        public static PolylineCurve Poly(params double[] xy)
        {
            var pl = new Polyline();
            for (int i = 0; i < xy.Length; i += 2) pl.Add(new Point3d(xy[i], xy[i + 1], 0));
            pl.Add(pl[0]);
            return pl.ToPolylineCurve();
        }

        public static IList<string> Errors(this GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error);
    }
}
