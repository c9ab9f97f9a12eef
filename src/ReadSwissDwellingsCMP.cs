using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using CsvHelper.Configuration;
using System.Globalization;
using CsvHelper;
using CsvHelper.TypeConversion;

namespace Talmeren 
{ 

	public class ReadSwissDwellingsCMP : GH_Component
	{

		public ReadSwissDwellingsCMP() : base("Read SwissDwellings CSV", "ReadSwissDwellingsCSV", "Reads the Swiss Dwellings .csv file", "Talmeren", "SwissDwellings") { }

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			// The read happens only while this is true, so the file is not reparsed on every
			// upstream change unless it is left on.
			pManager.AddBooleanParameter("Read File", "R", "Set to true to read the file", GH_ParamAccess.item, false);
			pManager.AddTextParameter("File Path", "F", "Path to the Swiss Dwellings .csv file", GH_ParamAccess.item);
			// There is no default and the input is not optional, so without an ID the solve exits
			// before reading.
			pManager.AddIntegerParameter("Building ID", "bID", "ID of the building to read", GH_ParamAccess.item);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("Swiss Dwelling Building", "SDB", "The selected Swiss Dwelling Building", GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			bool read = false;
			string filePath = "";
            // This -1 is overwritten whenever GetData succeeds. If it fails, the method returns
            // first, so -1 never reaches the parser from here.
            int buildingId = -1; // -1 means no specific building selected

            if (!DA.GetData(0, ref read)) return;
			if (!DA.GetData(1, ref filePath)) return;
			if (!DA.GetData(2, ref buildingId)) return; 

			if (read)
			{
				SDDataParser sdDataParser = new SDDataParser();
				List<SDElement> elements = sdDataParser.GetElementsForBuilding(filePath, buildingId);

				// Organize elements into Floors and Units
				List<SDFloor> floors = new List<SDFloor>();
				// Floors come out in ascending floor ID order, whatever order the rows have in the
				// file.
				var grouped = elements.GroupBy(e => e.FloorId).OrderBy(g => g.Key);
                foreach (var group in grouped)
                {
                    int floorId = group.Key;
                    List<SDUnit> units = new List<SDUnit>();
					
					// UnitId is nullable. OrderBy puts null keys first, so rows without a unit,
					// such as storeys, form the first group on each floor.
					var grouped2 = group.GroupBy(e => e.UnitId).OrderBy(g => g.Key);
					foreach (var group2 in grouped2)
					{
                        // A null unit ID is passed straight into SDUnit, keeping unit-less rows
                        // together as one unit.
                        int? unitId = group2.Key;
                        List<SDElement> unitElements = group2.ToList();
						SDUnit unit = new SDUnit(floorId, unitId, unitElements);
						units.Add(unit);
					}

                    // The floor takes its building ID from the input, not from the rows
                    // themselves.
                    SDFloor floor = new SDFloor(buildingId, floorId, units);
					floors.Add(floor);
                }

				// Create the building
				SDBuilding building = new SDBuilding(buildingId, floors);
				// Output is set only when read is true; otherwise the output is left empty for
				// that solve.
				DA.SetData(0, building);
            }

		}

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("F3A02F7A-F404-4208-8E40-4F6B96452A38");
    }

#region SwissDwellingCSV Data Structure
    /*
    The Swiss Dwelling CSV file structure is as follows:

	apartment_id	site_id	building_id	plan_id	floor_id	unit_id	area_id	unit_usage	entity_type	entity_subtype	geometry	elevation	height
	(String if unit)	(Integer)	(Integer)	(Integer)	(Integer)	(Integer if unit)	(String if area)	(String if unit)	(String - storey/unit/area)	(String if area)	(String - Polygon WKT)	(Double (m))	(Double (m))

	Where:
	- `apartment_id` (unique for each unit)
	- `site_id` indexes nonadjacent structures on the input land parcel geometry
	- `building_id` (unique for each structure on the input land parcel)
	- `plan_id` (unique for each level of stacked volumetric envelopes)
	- `floor_id` (unique for each vertical storey within the envelope)
	- `unit_id` (unique for each unit within the floor) (not unique ID for the entity for each row/for the unit as a whole, can happen that it is the same ID with many rows for the same building/storey)
	- `area_id` (unique for each indoor room)
	- `unit_usage` (unit program type)
	- `entity_type (options: Storey, Unit, Area)`
	- `entity_subtype`
	- `geometry` (Polygon for a unit/area, MultiPolygon for a storey)
	- `elevation`
	- `height`
	*/

	/// <summary>
	/// Explains how to map CSV columns to SDElement properties, including custom conversion for the Boundary (WKT polyline).
	/// </summary>
    public class SDElementMap : ClassMap<SDElement>
    {
        public SDElementMap()
        {
            Map(m => m.ApartmentId)
                .Name("apartment_id");

            Map(m => m.BuildingId)
                .Name("building_id");

            Map(m => m.PlanID)
                .Name("plan_id");

            Map(m => m.FloorId)
                .Name("floor_id");

            Map(m => m.UnitId)
                .Name("unit_id");

            // Empty, "nan", "NaN" and "null" are read as null, and Float number styles allow
            // decimal points and exponents in the ID text.
            Map(m => m.AreaId)
                .Name("area_id")
                .TypeConverterOption.NullValues("nan", "NaN", "null", "")
                .TypeConverterOption.NumberStyles(NumberStyles.Float);

            Map(m => m.UnitUsage)
                .Name("unit_usage");

           Map(m => m.EntityType)
                .Name("entity_type");

            Map(m => m.EntitySubtype)
                .Name("entity_subtype");

            Map(m => m.Elevation)
                .Name("elevation");

            Map(m => m.Height)
                .Name("height");

            // The CSV has a "geometry" column containing WKT for a Polygon.
            // We'll parse that WKT into a Rhino Polyline.
            Map(m => m.Boundary)
                .Name("geometry")
                .TypeConverter<WktPolylineConverter>(); // custom converter
        }
    }
#endregion

}
