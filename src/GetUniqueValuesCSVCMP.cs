/*
 * Grasshopper component that reads a CSV file path and a column name and outputs the distinct
 * non-blank values found in that column. SolveInstance collects both inputs, then calls the static
 * GetUniqueColumnValues, which streams the file with CsvHelper, reads the first row as the header
 * and collects values into a HashSet. Any exception raised while reading, including a missing file
 * or a column that is not in the header, becomes a component error message rather than escaping.
 */
using CsvHelper.Configuration;
using CsvHelper;
using Grasshopper.Kernel;
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren
{
    public class GetUniqueValuesCSVCMP : GH_Component
    {
        public GetUniqueValuesCSVCMP()
            : base("GetUniqueValuesCSV", "UniqueValuesCSV", "Gets the unique values from a column belonging to a csv table", "Talmeren", "SwissDwellings")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "F", "Path to the .csv file", GH_ParamAccess.item);
            pManager.AddTextParameter("Column Name", "C", "Name of the column to extract unique values from: apartment_id; site_id; building_id; plan_id; floor_id; unit_id; area_id; unit_usage; entity_type; entity_subtype; geometry; elevation; height", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Unique Values", "UV", "Unique values from the specified column", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = string.Empty;
            string columnName = string.Empty;
            // If either input is missing, the component returns early and its output stays empty.
            if (!DA.GetData(0, ref filePath)) { return; }
            if (!DA.GetData(1, ref columnName)) { return; }

            try
            {
                HashSet<string> uniqueValues = GetUniqueColumnValues(filePath, columnName);
                // HashSet enumeration order is not defined, so the output list may not follow the
                // row order of the file.
                DA.SetDataList(0, uniqueValues);  // Set the unique values as a list output
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.SwissDwellings_GetUniqueValuesCsv;
        /// <summary>
        /// Grasshopper identifies saved components by this GUID, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("68C4AAFA-9DEF-4ACA-B382-6ACD5BB297E0");

        public static HashSet<string> GetUniqueColumnValues(string filePath, string columnName)
        {
            HashSet<string> uniqueValues = new HashSet<string>();

            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                BufferSize = 4096 // Set a reasonable buffer size
            };

            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, config))
            {
                // The first row must be read and registered as the header before GetField can look
                // up fields by column name.
                csv.Read();
                csv.ReadHeader();

                // Check if the specified column exists in the header
                if (!csv.HeaderRecord.Contains(columnName))
                {
                    throw new ArgumentException($"Column '{columnName}' not found in CSV.");
                }

                while (csv.Read())
                {
                    string value = csv.GetField<string>(columnName);
                    // Empty and whitespace-only fields are skipped. Other values are stored
                    // untrimmed, so "a" and "a " count as different values.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        uniqueValues.Add(value); // Add unique values to the HashSet
                    }
                }
            }

            return uniqueValues;
        }
    }
}
