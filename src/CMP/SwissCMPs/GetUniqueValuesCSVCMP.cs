/*
 * Reads a CSV file path and a column name from Grasshopper inputs and outputs the distinct
 * non-blank values found in that column. SolveInstance returns early if either input is missing,
 * then calls the static GetUniqueColumnValues, which streams the file row by row with CsvHelper
 * under the invariant culture, checks the header for the column and gathers values into a HashSet.
 * Any exception, such as a missing column or an unreadable path, becomes an error message on the
 * component, and no output is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using System.IO;
using System.Linq.Expressions;

namespace Talmeren.CMP.SwissCMPs
{
    public class GetUniqueValuesCSVCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GetUniqueValuesCSVCMP()
          : base("GetUniqueValuesCSV", "UniqueValuesCSV",
              "Gets the unique values from a column belonging to a csv table",
              "Talmeren", "SwissDwellings")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "F", "Path to the .csv file", GH_ParamAccess.item);
            pManager.AddTextParameter("Column Name", "C", "Name of the column to extract unique values from: apartment_id; site_id; building_id; plan_id; floor_id; unit_id; area_id; unit_usage; entity_type; entity_subtype; geometry; elevation; height", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Unique Values", "UV", "Unique values from the specified column", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filePath = string.Empty;
            string columnName = string.Empty;

            // Returning here when an input has no data leaves the output empty without raising any
            // message.
            if (!DA.GetData(0, ref filePath)) return;
            if (!DA.GetData(1, ref columnName)) return;

            try
            {
                HashSet<string> unique = GetUniqueColumnValues(filePath, columnName);
                // Values come out in the set's enumeration order, which is not guaranteed to match
                // their order in the file.
                DA.SetDataList(0, unique);
            }

            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        protected override Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("68C4AAFA-9DEF-4ACA-B382-6ACD5BB297E0");

        public static HashSet<string> GetUniqueColumnValues(string filePath, string columnName)
        {
            HashSet<string> uniqueValues = new HashSet<string>();

            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                BufferSize = 4096,
            };

            // The nested using blocks close the file even when the missing-column exception is
            // thrown.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, csvConfig, leaveOpen: false))
            {
                // Read past the header row first
                csv.Read();
                // Reading the first row and then calling ReadHeader makes that row the header, so
                // HeaderRecord is filled and GetField can look fields up by name; Contains
                // compares exact strings, so "Site_ID" would not match "site_id".
                csv.ReadHeader();

                // Check if the column exists
                if (!csv.HeaderRecord.Contains(columnName))
                    throw new ArgumentException($"Column '{columnName}' not found in CSV.");

                // Read rows and pull out the unique values
                while (csv.Read())
                {
                    string? val = csv.GetField(columnName);
                    // Blank and whitespace-only fields are skipped and the set drops repeats, so
                    // the rows "a", "a", " ", "b" yield {"a", "b"}.
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        uniqueValues.Add(val);
                    }
                }
            }

            return uniqueValues;
        }

    }
}
