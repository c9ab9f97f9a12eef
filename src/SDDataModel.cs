/*
 * Turns flat CSV element records into a building, floor and unit hierarchy, and derives floor-plan
 * masks from it. Each SDUnit sorts its SDElement records into area, feature, opening and separator
 * lists by parsing EntityType. SDFloor holds the units of one floor, and SDBuilding holds the
 * floors of one building. SDFloor.GetPolylinesByLevel reads the separator and door boundaries of
 * all its units and merges them with Clipper2 at an integer scale. It then sorts the resulting
 * polygon tree into outer outlines, rooms and small projections, keyed by level.
 */
using System;
using System.Collections.Generic;
using CsvHelper.Configuration.Attributes;
using Rhino.Geometry;
using System.Runtime;
using System.Drawing.Drawing2D;
using CsvHelper.TypeConversion;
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
using CsvHelper;
using CsvHelper.Configuration;



namespace Talmeren
{
    /// <summary>
    /// One CSV row. The class maps in SDDataParser decide which columns fill which properties, and
    /// Zoning and RoomType stay null unless the modified map finds their columns.
    /// </summary>
    public class SDElement
    {
        public string ApartmentId { get; set; }
        public int BuildingId { get; set; }
        public int PlanID { get; set; }
        public int FloorId { get; set; }
        public int? UnitId { get; set; }
        public int? AreaId { get; set; }

        public string UnitUsage { get; set; }
        public string EntityType { get; set; }

        public string EntitySubtype { get; set; }
        public Polyline Boundary { get; set; }
        public double Elevation { get; set; }
        public double Height { get; set; }
        public string Zoning { get; set; }
        public string RoomType { get; set; }

        public override string ToString()
        {
            return $"DwellingElement: Apartment ID: {ApartmentId}, Building ID: {BuildingId}, Floor ID: {FloorId}, Unit Usage: {UnitUsage}";
        }
    }

    public class SDBuilding
    {
        public int BuildingId { get; }
        public List<SDFloor> Floors { get; } = new List<SDFloor>();

        public SDBuilding(int buildingId, List<SDFloor> floors)
        {
            BuildingId = buildingId;
            // The passed list replaces the initializer's empty list, so the building shares the
            // caller's list, and a null argument leaves Floors null.
            Floors = floors;
        }

        public override string ToString()
        {
            return $"Building ID: {BuildingId}, Floor Count: {Floors.Count}";
        }
    }

    public class SDFloor
    {
        public int BuildingId { get; }
        public int FloorId { get; }
        public List<SDUnit> Units { get; } = new List<SDUnit>();

        public SDFloor(int buildingId, int floorId, List<SDUnit> units)
        {
            BuildingId = buildingId;
            FloorId = floorId;
            // As with SDBuilding, Units is the caller's list itself, not a copy.
            Units = units;
        }

        public override string ToString()
        {
            return $"Floor ID: {FloorId}, Unit Count: {Units.Count}";
        }

        /// <summary>
        /// Coordinates go into Clipper2's 64-bit integer space through the Util converters with
        /// this scale and come back with the same scale, so an integer area divided by scale
        /// squared gives input units squared.
        /// </summary>
        public Dictionary<int, List<Polyline>> GetPolylinesByLevel(double scale = 10000)
        {
            // Step 1: Collect and preprocess
            var featureEntities = new List<Polyline>();
            var doorPolylines = new List<Polyline>();
            var separatorPolylines = new List<Polyline>();

            foreach (var unit in Units)
            {
                foreach (var entity in unit.FeatureEntities)
                {
                    featureEntities.Add(entity.Boundary);
                }

                foreach (var entity in unit.OpeningEntities)
                {
                    // Only openings whose subtype is exactly DOOR or ENTRANCE_DOOR are kept. The
                    // comparison is case-sensitive, and other openings never reach the door test
                    // below.
                    if (entity.EntitySubtype == "DOOR" || entity.EntitySubtype == "ENTRANCE_DOOR")
                    {
                        doorPolylines.Add(entity.Boundary);
                    }
                }

                foreach (var entity in unit.SeparatorEntities)
                {
                    separatorPolylines.Add(entity.Boundary);
                }
            }

            Paths64 rawSeparatorPaths = Util.PolylinesToClipperPaths(separatorPolylines, scale);
            Paths64 separatorPaths = Util.MergeClosePolygons(rawSeparatorPaths, 0.01, scale  ,2);
            Paths64 doorPaths = Util.PolylinesToClipperPaths(doorPolylines, scale);

            // Step 2: Merge wall-like elements
            Paths64 separatorUnion = Clipper.Union(separatorPaths, FillRule.NonZero);

            // Step 3: Extract closed areas (bases)
            Clipper64 baseClipper = new Clipper64();
            // Running the union again into a PolyTree64 gives the outer and hole nesting. Only the
            // top-level nodes are copied below, so baseOutPaths holds outer outlines and drops
            // their holes.
            baseClipper.AddSubject(separatorUnion);
            PolyTree64 baseOutTree = new PolyTree64();
            baseClipper.Execute(ClipType.Union, FillRule.NonZero, baseOutTree);

            Paths64 baseOutPaths = new Paths64();
            foreach (PolyPath64 node in baseOutTree)
                baseOutPaths.Add(node.Polygon);

            // Step 4: Identify walkable projections from doors
            Paths64 projectionPaths = new Paths64();

            foreach (var doorPath in doorPaths)
            {
                Clipper64 fClipper = new Clipper64();
                var doorSubject = new Paths64 { doorPath };
                // The outlines go in as open paths and the door as a closed clip. Clipper2 puts
                // closed results in the third Execute argument and open results in the fourth, so
                // closedOut receives the outline pieces that lie inside the door.
                fClipper.AddOpenSubject(baseOutPaths);
                fClipper.AddClip(doorSubject);

                Paths64 openOut = new Paths64();
                Paths64 closedOut = new Paths64();
                fClipper.Execute(ClipType.Intersection, FillRule.NonZero, openOut, closedOut);

                // A door that no outer outline passes through becomes a projection to cut out of
                // the walls; a door an outline runs through is left alone.
                if (closedOut.Count == 0)
                {
                    projectionPaths.Add(doorPath);
                }
            }

            // Step 5: Subtract projections from base → walkable paths
            Paths64 walkablePaths = Clipper.Difference(separatorUnion, projectionPaths, FillRule.NonZero);

            Clipper64 finalClipper = new Clipper64();
            finalClipper.AddSubject(walkablePaths);
            PolyTree64 finalTree = new PolyTree64();
            finalClipper.Execute(ClipType.Union, FillRule.NonZero, finalTree);

            // Step 6: Separate walkable polygons from child polygons
            var floorMasks = new List<Polyline>();
            var roomMasks = new List<Polyline>();
            var projectionMasks = new List<Polyline>();
            var childProjectionMasks = new List<Polyline>();

            // Holes at or above this area count as rooms, and smaller holes count as projections.
            // Abs is needed because hole orientation can make Clipper.Area negative. Example: at
            // scale 10000, a 2 by 1 hole has an absolute area of 2e8, which gives 2.0 and counts
            // as a room; a 1 by 1 hole gives 1.0 and does not.
            double parentAreaThreshold = 1.5; // square meters

            // Top-level nodes are outer outlines, their children are holes, and grandchildren are
            // islands inside holes. Levels deeper than grandchildren are not collected.
            foreach (PolyPath64 node in finalTree)
            {
                // Save root floor mask
                floorMasks.Add(Util.ClipperPathToPolyline(node.Polygon, scale));

                foreach (PolyPath64 child in node)
                {
                    double area = Math.Abs(Clipper.Area(child.Polygon)) / (scale * scale);
                    var childPolyline = Util.ClipperPathToPolyline(child.Polygon, scale);

                    if (area >= parentAreaThreshold)
                    {
                        roomMasks.Add(childPolyline);

                        // Islands are kept only inside room-sized holes; islands inside small
                        // holes are dropped.
                        foreach (PolyPath64 grandchild in child)
                        {
                            childProjectionMasks.Add(Util.ClipperPathToPolyline(grandchild.Polygon, scale));
                        }
                    }
                    else
                    {
                        projectionMasks.Add(childPolyline);
                    }
                }
            }

            // Key 0 holds outer outlines, 1 rooms, 2 islands inside rooms, 3 small holes, and -1
            // the outer outlines from before the door cuts.
            return new Dictionary<int, List<Polyline>>()
            {
                { 0, floorMasks },
                { 1, roomMasks },
                { 2, childProjectionMasks },
                { 3, projectionMasks },
                { -1, Util.ClipperPathsToPolylines(baseOutPaths, scale) }  // base outlines
            };
        }
    }

    public class SDUnit
    {
        public int FloorId { get; }
        public int? UnitId { get; }
        public List<SDElement> AreaEntities { get; } = new List<SDElement>();
        public List<SDElement> FeatureEntities { get; } = new List<SDElement>();
        public List<SDElement> OpeningEntities { get; } = new List<SDElement>();
        public List<SDElement> SeparatorEntities { get; } = new List<SDElement>();

        /// <summary>
        /// Each element goes into at most one of the four lists, chosen by its EntityType.
        /// </summary>
        public SDUnit(int floorId, int? unitId, List<SDElement> elements)
        {
            FloorId = floorId;
            UnitId = unitId;
            foreach (var element in elements)
            {
                // Parsing ignores case, so area and AREA both match. A null or unknown name
                // throws, which stops the whole unit. A string that parses to a value outside the
                // four cases is added to no list.
                if (Enum.TryParse(element.EntityType, true, out SDEntityType entityType))
                {
                    switch (entityType)
                    {
                        case SDEntityType.Area:
                            AreaEntities.Add(element);
                            break;
                        case SDEntityType.Feature:
                            FeatureEntities.Add(element);
                            break;
                        case SDEntityType.Opening:
                            OpeningEntities.Add(element);
                            break;
                        case SDEntityType.Separator:
                            SeparatorEntities.Add(element);
                            break;
                    }
                }
                else
                {
                    throw new Exception("Unknown EntityType: " + element.EntityType);
                }
            }
        }

        public override string ToString()
        {
            return $"Unit ID: {UnitId}, Area Entities: {AreaEntities.Count}; Feature Entities: {FeatureEntities.Count}; Opening Entities: {OpeningEntities.Count}; Separator Entities: {SeparatorEntities.Count}";
        }
    }
}
