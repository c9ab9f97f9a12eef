/*
 * Writes a Grasshopper text tree to a CSV file when the Write flag is true. The whole file is
 * built in memory first: one header line from the column names, then one line per tree branch,
 * with every field passed through EscapeCsvField. The text is then written in one call, and the
 * full path is output only if that write succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Grasshopper.Kernel.Data;

namespace Talmeren.CMP.GeneralCMPs
{
    public class ExportCSVCMP : GH_Component
    {
        public ExportCSVCMP() : base("ExportToCSV", "ToCSV", "Exports data into a .csv file", "Talmeren", "General") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
            pManager.AddBooleanParameter("Write", "W", "Set to true to create the file", GH_ParamAccess.item);
            pManager.AddTextParameter("Data", "D", "Data to export (DataTree)", GH_ParamAccess.tree);
            pManager.AddTextParameter("Column Names", "CN", "Column headers", GH_ParamAccess.list);
            pManager.AddTextParameter("File Name", "FN", "Name of the file (without extension)", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory", "Dir", "Directory where the file will be written", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
            pManager.AddTextParameter("Path", "P", "The full path of the created file", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            bool write = false;
            GH_Structure<GH_String> data = new GH_Structure<GH_String>();
            List<string> columnNames = new List<string>();
            string fileName = "";
            string directory = "";

            // Write is read before anything else, so a false flag costs no further reading or file
            // work and leaves the output empty.
            if (!DA.GetData(0, ref write)) 
                return;
            if (!write)
                return;
            if (!DA.GetDataTree(1, out data)) 
                return;
            if (!DA.GetDataList(2, columnNames)) 
                return;
            if (!DA.GetData(3, ref fileName)) 
                return;
            if (!DA.GetData(4, ref directory)) 
                return;

            // For example, directory "out" and name "run1" give out/run1.csv, joined with the
            // platform's separator.
            string fullPath = Path.Combine(directory, fileName + ".csv");

            StringBuilder csv = new StringBuilder();

            // Add header
            IEnumerable<string> escapedHeaders = columnNames.Select(EscapeCsvField);
            csv.AppendLine(string.Join(",", escapedHeaders));

            // Loop through each branch
            foreach (List<GH_String> row in data.Branches)
            {
                // Convert GH_String to string and escape
                IEnumerable<string> cleanRow = row.Select(ghStr => EscapeCsvField(ghStr.Value));
                csv.AppendLine(string.Join(",", cleanRow));
            }

            try {
                // File.WriteAllText creates or overwrites the file. Any exception becomes an error
                // message on the component instead of propagating.
                File.WriteAllText(fullPath, csv.ToString());
                DA.SetData(0, fullPath); // Output file path
            } catch (Exception ex) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to write file: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns "" for null or empty input. A field containing a comma, a double quote or a
        /// newline is wrapped in quotes with its inner quotes doubled, so a"b,c becomes "a""b,c".
        /// Other fields are returned unchanged.
        /// </summary>
        private string EscapeCsvField(string field) {
            if (string.IsNullOrEmpty(field)) return "";
            if (field.Contains(",") || field.Contains("\"") || field.Contains("\n")) {
                // Escape double quotes by doubling them and wrap in quotes
                return $"\"{field.Replace("\"", "\"\"")}\"";
            }
            return field;
        }

        protected override System.Drawing.Bitmap Icon => Resources.General_ExportToCsv;

        public override Guid ComponentGuid => new Guid("3E56A517-C512-4422-8D78-1F36C865D77C");

    }
}
