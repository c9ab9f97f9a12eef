/*
 * Reads element records from a CSV in which each building's rows sit together, and groups them
 * into the model hierarchy. The constructor scans the file once to record the first and last data
 * row of each building_id. GetElementsForBuilding reopens the file, skips to that range, and maps
 * only those rows to SDElement through one of two class maps chosen by UseModifiedFormat.
 * OrganizeBuildingElements then groups the result into floors and units. GetUniqueColumnValues is
 * a separate pass over any file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CsvHelper.Configuration.Attributes;
using Rhino.Geometry;
using System.Runtime;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel;
using Rhino.Collections;
using System.Linq;
using Rhino;
using Grasshopper;
using Rhino.Geometry.Intersect;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.Observers;
using QuikGraph.Algorithms.ShortestPath;
using QuikGraph.Algorithms.Search;
using Clipper2Lib;
using CsvHelper.Configuration;
using CsvHelper;
using System.IO;

namespace Talmeren
{
    public class SDDataParser
    {
        public string CsvFilePath { get; }
        public bool UseModifiedFormat { get; }
        // A dictionary that maps building ID to its (start, end) row indexes
        private Dictionary<int, (long, long)> _buildingIndex;

        public SDDataParser(string csvFilePath, bool useModifiedFormat)
        {
            CsvFilePath = csvFilePath;
            UseModifiedFormat = useModifiedFormat;
            BuildIndex();
        }

        // This method scans the CSV and records the start and end row indexes for each building ID
        public void BuildIndex()
        {
            // Each call starts a fresh index, so calling it again rebuilds the index rather than
            // merging into it.
            _buildingIndex = new Dictionary<int, (long, long)>();

            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture);

            using (var reader = new StreamReader(CsvFilePath))
            using (var csv = new CsvReader(reader, csvConfig))
            {
                // Read the header first
                csv.Read();
                // ReadHeader is needed so that TryGetField can look columns up by name.
                csv.ReadHeader();

                // currentRow counts every data row, including rows whose building_id fails to
                // parse; such rows fall inside the range of the building around them.
                long currentRow = 1;
                int? currentBuildingId = null;
                long currentStart = 1;
                bool isFirstRow = true;

                while (csv.Read()) // Reads a new row
                {
                    // The index assumes each building's rows are contiguous: if a building_id
                    // reappears after another one, its later range overwrites the earlier entry.
                    // Example: ids 5,5,5,7,7 give 5 → (1,3) when row 4 is read, and 7 → (4,5)
                    // after the loop.
                    if (csv.TryGetField("building_id", out int buildingId))
                    {
                        // The first parseable row opens the first range, and any rows before it
                        // are left out of every range.
                        if (isFirstRow)
                        {
                            currentBuildingId = buildingId;
                            currentStart = currentRow;
                            isFirstRow = false;
                        }
                        else if (buildingId != currentBuildingId)
                        {
                            // This row starts a new building, so finalize the last building
                            _buildingIndex[currentBuildingId.Value] = (currentStart, currentRow - 1);

                            // Start tracking the new one
                            currentBuildingId = buildingId;
                            currentStart = currentRow;
                        }
                    }
                    currentRow++;
                }

                // Finalize the very last building in the file
                if (!isFirstRow)
                {
                    _buildingIndex[currentBuildingId.Value] = (currentStart, currentRow - 1);
                }
            }
        }

        public List<int> GetBuildingIds()
        {
            return _buildingIndex.Keys.ToList();
        }

        public List<SDElement> GetElementsForBuilding(int targetBuildingId)
        {
            List<SDElement> resultElements = new List<SDElement>();

            // Only ids recorded by the last BuildIndex are found, and the file is then read again
            // from its start.
            if (!_buildingIndex.TryGetValue(targetBuildingId, out var rows))
            {
                return resultElements; // Return an empty list if the building isn't found
            }

            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture);

            using (var reader = new StreamReader(CsvFilePath))
            using (var csv = new CsvReader(reader, csvConfig))
            {
                // Read header
                csv.Read();
                csv.ReadHeader();

                // The map must match the file. The original format reads geometry from the
                // geometry column; the modified one reads it from geom and also reads the optional
                // zoning and roomtype columns.
                if (UseModifiedFormat)
                {
                    csv.Context.RegisterClassMap<SDElementMapModified>();
                }
                else
                {
                    csv.Context.RegisterClassMap<SDElementMapOriginal>();
                }

                // Skip to the building's starting line
                long currentRow = 1;
                // Each Read consumes one row, and currentRow ends at the range start. For the
                // range (4, 6), rows 1 to 3 are skipped and rows 4, 5 and 6 are mapped. The bound
                // is tested before Read, so no row past the range is consumed, and a shorter file
                // ends both loops early.
                while (currentRow < rows.Item1 && csv.Read())
                {
                    currentRow++;
                }

                // Read all the rows that belong to this building
                while (currentRow <= rows.Item2 && csv.Read())
                {
                    // GetRecord throws if a mapped field can't be converted, and the exception
                    // leaves this method without returning the rows gathered so far.
                    var element = csv.GetRecord<SDElement>();
                    resultElements.Add(element);
                    currentRow++;
                }
            }

            return resultElements;
        }

        /// <summary>
        /// Floors come out in ascending FloorId, and units within a floor in ascending UnitId.
        /// Elements with a null unit id form one unit that sorts first. An SDUnit exception for an
        /// unknown entity type propagates from here.
        /// </summary>
        public static SDBuilding OrganizeBuildingElements(List<SDElement> elements, int buildingId)
        {
            List<SDFloor> floors = new List<SDFloor>();

            var groupedByFloor = elements
                                .GroupBy(e => e.FloorId)
                                .OrderBy(g => g.Key);

            foreach (var floorGroup in groupedByFloor)
            {
                int floorId = floorGroup.Key;
                List<SDUnit> units = new List<SDUnit>();
                var groupedByUnit = floorGroup
                                    .GroupBy(e => e.UnitId)
                                    .OrderBy(g => g.Key);

                foreach (var unitGroup in groupedByUnit)
                {
                    int? unitId = unitGroup.Key;
                    List<SDElement> elementsInUnit = unitGroup.ToList();
                    SDUnit unit = new SDUnit(floorId, unitId, elementsInUnit);
                    units.Add(unit);
                }

                SDFloor floor = new SDFloor(buildingId, floorId, units);
                floors.Add(floor);
            }

            return new SDBuilding(buildingId, floors);
        }

        /// <summary>
        /// Works on any file path, independent of the index, and reads the whole file. Values are
        /// compared exactly, so Door and DOOR count as two, and blank or whitespace-only fields are
        /// left out.
        /// </summary>
        public static HashSet<string> GetUniqueColumnValues(string filePath, string columnName)
        {
            HashSet<string> uniqueValues = new HashSet<string>();

            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                BufferSize = 4096  // optional: control memory buffer
            };

            using var reader = new StreamReader(filePath);
            using var csv = new CsvReader(reader, config);

            csv.Read();
            csv.ReadHeader();

            // The header match is exact and case-sensitive, and a missing column throws before any
            // row is read.
            if (!csv.HeaderRecord.Contains(columnName))
                throw new ArgumentException($"Column '{columnName}' not found in CSV.");

            while (csv.Read())
            {
                string value = csv.GetField(columnName);
                if (!string.IsNullOrWhiteSpace(value))
                    uniqueValues.Add(value);
            }

            return uniqueValues;
        }

        /// <summary>
        /// Maps snake_case CSV headers to SDElement. Zoning and RoomType are not mapped and stay
        /// null.
        /// </summary>
        public class SDElementMapOriginal : ClassMap<SDElement>
        {
            public SDElementMapOriginal()
            {
                Map(m => m.ApartmentId).Name("apartment_id");
                Map(m => m.BuildingId).Name("building_id");
                Map(m => m.PlanID).Name("plan_id");
                Map(m => m.FloorId).Name("floor_id");
                // The Float number style lets ids written as decimals, such as 12.0, convert to
                // 12. The values nan, NaN, null and an empty field become null.
                Map(m => m.UnitId).Name("unit_id").TypeConverterOption.NumberStyles(NumberStyles.Float).TypeConverterOption.NullValues("nan", "NaN", "null", "");
                Map(m => m.AreaId).Name("area_id").TypeConverterOption.NullValues("nan", "NaN", "null", "").TypeConverterOption.NumberStyles(NumberStyles.Float);
                Map(m => m.UnitUsage).Name("unit_usage");
                Map(m => m.EntityType).Name("entity_type");
                Map(m => m.EntitySubtype).Name("entity_subtype");
                Map(m => m.Elevation).Name("elevation");
                Map(m => m.Height).Name("height");
                // WktPolylineConverter turns the WKT text in the geometry column into a Polyline.
                Map(m => m.Boundary).Name("geometry").TypeConverter<WktPolylineConverter>();
            }
        }


        /// <summary>
        /// Same as the original map, except that geometry comes from geom, and zoning and roomtype
        /// are read when present and left null when those columns are absent.
        /// </summary>
        public class SDElementMapModified : ClassMap<SDElement>
        {
            public SDElementMapModified()
            {
                Map(m => m.ApartmentId).Name("apartment_id");
                Map(m => m.BuildingId).Name("building_id");
                Map(m => m.PlanID).Name("plan_id");
                Map(m => m.FloorId).Name("floor_id");
                Map(m => m.UnitId).Name("unit_id").TypeConverterOption.NumberStyles(NumberStyles.Float).TypeConverterOption.NullValues("nan", "NaN", "null", "");
                Map(m => m.AreaId).Name("area_id").TypeConverterOption.NullValues("nan", "NaN", "null", "").TypeConverterOption.NumberStyles(NumberStyles.Float);
                Map(m => m.UnitUsage).Name("unit_usage");
                Map(m => m.EntityType).Name("entity_type");
                Map(m => m.EntitySubtype).Name("entity_subtype");
                Map(m => m.Elevation).Name("elevation");
                Map(m => m.Height).Name("height");
                Map(m => m.Zoning).Name("zoning").Optional();
                Map(m => m.RoomType).Name("roomtype").Optional();
                Map(m => m.Boundary).Name("geom").TypeConverter<WktPolylineConverter>();
            }
        }
    }
}
