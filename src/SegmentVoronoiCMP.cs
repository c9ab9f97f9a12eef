/*
 * Grasshopper component that computes a segment Voronoi diagram by running a Python 3 script
 * embedded in the assembly through Rhino's script runtime. It reads the line segments, loads the
 * script text from a manifest resource and finds a Python 3 language engine. It then rewrites the
 * script header so that it starts with exactly the Python 3 and package directives, and runs it
 * with the segments as input_segments. The three script outputs are converted into lists of
 * polylines, site indices and cell categories. A missing resource, a missing engine, a script
 * failure and a conversion failure each end in a runtime message on the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using System.IO;

namespace Talmeren
{
    public class SegmentVoronoiCMP : GH_Component
    { 
        public SegmentVoronoiCMP() : base("Segment Voronoi", "SegVoronoi", "Computes a segment Voronoi diagram using the pyvoronoi Python library.\nhttps://github.com/fabanc/pyvoronoi " +
            "\n For this component to work, you need to first initialize the Python engine by executing the command 'ScriptEditor' in Rhinoceros. \n" +
            "This component only works with an Environment instance with a value of Precision Scaling of '0'", "Talmeren", "MedialAxis"){ }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddLineParameter("Line Segments", "S", "A collection of line segments to compute the Segment Voronoi", GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("Cells", "C", "The generated segment voronoi cells", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Site Indices", "SI", "The indices of the segments generating each cell", GH_ParamAccess.list);
            pManager.AddTextParameter("Cell Types", "CT", "The type of each cell:\n" +
                "     - SOURCE_CATEGORY_SINGLE_POINT: 0\r\n" +
                "     - SOURCE_CATEGORY_SEGMENT_START_POINT: 1\r\n" +
                "     - SOURCE_CATEGORY_SEGMENT_END_POINT: 2\r\n" +
                "     - SOURCE_CATEGORY_INITIAL_SEGMENT: 3", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA) {
            // Process input:
            List<Line> inputLines = new List<Line>();
            // When the segment list cannot be read, the solve stops before any script work is
            // done.
            if (!DA.GetDataList(0, inputLines)) return;

            // Load python script from embedded source:
            string scriptCode = "";
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The manifest name is the default namespace followed by the folder and file name
            // joined with dots. Moving or renaming the .py file, or not embedding it, makes
            // GetManifestResourceStream return null and triggers the error below.
            string resourceName = "Talmeren.Python.SegmentVoronoi.py";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not find embedded python script.");
                    return;
                }

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true)) // detectEncodingFromByteOrderMarks = true
                {
                    scriptCode = reader.ReadToEnd();
                }
            }

            // Python target: Find engine
            ILanguage python3 = null;

            foreach (ILanguage lang in Rhino.Runtime.Code.RhinoCode.Languages)
            {
                // Language ids are compared in lower case; the first one containing "python" but
                // not "iron" is taken, so an IronPython entry is skipped.
                string name = lang.Id.ToString().ToLower();
                if (name.Contains("python") && !name.Contains("iron")) { python3 = lang; break; }
            }

            if (python3 == null)
            {
                string msg = "The Python 3 Engine is currently asleep.\n" +
                             "To fix this:\n" +
                             "1. Type 'ScriptEditor' in the Rhino command line, hit Enter, and then close the ScriptEditor.\n" +
                             "2. Recompute this component. This can be done by middle-mouse-clicking the component and clicking on 'Enable'.";
                // A missing engine is reported as a warning rather than an error, and the solve
                // ends with all outputs empty.
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                return;
            }

            // Normalize line endings before prepending:
            // Replace all instances of Windows CRLF (\r\n) and old Mac CR (\r) with pure Unix LF (\n)
            scriptCode = scriptCode.Replace("\r\n", "\n").Replace("\r", "\n");

            // Now we can safely ensure only one directive exists by stripping any existing ones
            scriptCode = scriptCode.Replace("#! python 3\n", "");
            // Each directive is removed only when it ends a line, which is why line endings were
            // normalised to LF first; the prepend below then restores a single copy of each
            // directive.
            scriptCode = scriptCode.Replace("#! python3\n", "");
            scriptCode = scriptCode.Replace("# r: pyvoronoi\n", "");
            
            // Strip any leading BOMs or whitespace newlines from the embedded text
            scriptCode = scriptCode.TrimStart(new char[] { '\uFEFF', '\u200B', ' ', '\t', '\n' });
            
            // Prepend the exact directives on line 1 and 2
            scriptCode = "#! python 3\n# r: pyvoronoi\n" + scriptCode;

            // Setup Context:
            RunContext ctx = new RunContext(false, false) { AutoApplyParams = true };
            // These keys must match the variable names the embedded script reads and assigns; the
            // three output keys are registered with null before the run and read back after it.
            ctx.Inputs["input_segments"] = inputLines;
            ctx.Outputs["out_cells"] = null;
            ctx.Outputs["out_sites"] = null;
            ctx.Outputs["out_categories"] = null;

            // Execute code:
            try
            {
                // The script text is compiled and run in one step; any exception from either step
                // is caught below, shown as an error with its message, and leaves all outputs
                // unset.
                python3.CreateCode(scriptCode).Run(ctx);
            }
            catch (Exception e)
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Python Error: " + e.Message);
                return;
            }

            // Retrieve data:
            try
            {
                // Each output is expected to be a List<object>: any other type makes the cast
                // throw and lands in the catch below, while a null value just skips that output.
                var resultCells = (System.Collections.Generic.List<object>)ctx.Outputs["out_cells"].Value;
                if (resultCells != null)
                {
                    var cleanCells = new System.Collections.Generic.List<Polyline>();
                    foreach (var item in resultCells)
                    {
                        // Each cell item is cast straight to Polyline, so a single item of another
                        // type aborts the rest of the extraction, including the sites and
                        // categories not yet set.
                        cleanCells.Add((Polyline)item);
                    }
                    DA.SetDataList(0, cleanCells);
                }

                var resultSites = (System.Collections.Generic.List<object>)ctx.Outputs["out_sites"].Value;
                if (resultSites != null)
                {
                    var cleanSites = new System.Collections.Generic.List<int>();
                    foreach (var item in resultSites)
                    {
                        // Convert.ToInt32 accepts whatever numeric type the script returns, such
                        // as a long or a double; a double is rounded to the nearest even integer
                        // at a half, so 2.5 becomes 2 and 3.5 becomes 4.
                        cleanSites.Add(Convert.ToInt32(item));
                    }
                    DA.SetDataList(1, cleanSites);
                }

                var resultTypes = (System.Collections.Generic.List<object>)ctx.Outputs["out_categories"].Value;
                if (resultTypes != null)
                {
                    var cleanTypes = new System.Collections.Generic.List<int>();
                    foreach (var item in resultTypes)
                    {
                        // Categories are converted the same way and are expected to be the codes 0
                        // to 3 listed in the Cell Types description.
                        cleanTypes.Add(Convert.ToInt32(item));
                    }
                    DA.SetDataList(2, cleanTypes);
                }
            }
            catch (Exception e)
            {
                // A failure during extraction becomes a single error message; outputs set before
                // the failing one keep their data.
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Output Extraction Error: " + e.Message);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("B22A6C4A-48BB-4D4D-AFD3-4E12E2BB8F64"); } }
    }
}
