/*
 * Exercises the Swiss Dwellings components end to end by calling them through Host.Solve with
 * positional inputs and reading their outputs by index. A reader built from a CSV feeds building
 * lookup, whose first item is deconstructed into floors, then units, then elements, so each step
 * depends on the previous one's output. Further tests cover floor boundary geometry, unique column
 * values, WKT polygon parsing and CSV export, including reuse of one component across two solves.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Rhino.Geometry;
using Talmeren.CMP.GeneralCMPs;
using Talmeren.CMP.SwissCMPs;
using Xunit;

namespace Talmeren.Tests
{
    /// <summary>Swiss Dwellings reading and floor geometry, and CSV export, run as the host runs them.</summary>
    public class SwissDwellingsTests
    {
        /// <summary>
        /// CallerFilePath is filled at compile time with this source file's path, so the sample
        /// resolves relative to the test folder whatever the working directory is.
        /// </summary>
        static string Sample([CallerFilePath] string here = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../../examples/data/swiss-dwellings-sample.csv"));

        /// <summary>
        /// Yields null when the curve is not a polyline, so callers that index the result would
        /// then throw.
        /// </summary>
        static Polyline Points(object curve) => ((Curve)curve).TryGetPolyline(out Polyline pl) ? pl : null;

        /// <summary>
        /// Rounded to two decimals so computed areas can be compared exactly with values such as
        /// 71.64.
        /// </summary>
        static double Area(object curve) => Math.Round(AreaMassProperties.Compute((Curve)curve).Area, 2);

        /// <summary>
        /// Looks the building up by id, deconstructs its first item, and returns output 1, the
        /// floor list.
        /// </summary>
        static List<object> Floors(object reader, int buildingId) =>
            Host.Solve(new DeconstructSwissDwellingBuildingCMP(), Host.Solve(new GetBuildingFromIDCMP(), reader, buildingId).Item(0)).Out(1);

        [Fact]
        public void OriginalFormat_ReaderBuildingFloorUnitElement()
        {
            var reader = Host.Solve(new CreateSwissDwellingsReaderCMP(), true, false, Sample());
            // Output 1 of the reader lists the building ids found in the file.
            Assert.Equal(new object[] { 1001, 1002 }, reader.Out(1));

            var building = Host.Solve(new DeconstructSwissDwellingBuildingCMP(), Host.Solve(new GetBuildingFromIDCMP(), reader.Item(0), 1001).Item(0));
            Assert.Equal(1001, building.Item(0));
            Assert.Equal(2, building.Out(1).Count);

            var floor = Host.Solve(new DeSwissDwellingFloorCMP(), building.Out(1)[0]);
            Assert.Equal(11, floor.Item(0));
            // Rows with an empty unit_id (walls, openings) form the null unit, which sorts first; "102.0" reads as 102.
            var units = floor.Out(1).Select(u => Host.Solve(new DeSwissDwellingUnitCMP(), u)).ToList();
            // Each string is the unit id, then the counts of outputs 1 to 4; the null unit prints
            // as an empty id.
            Assert.Equal(new[] { ":0,0,2,6", "101:1,0,0,0", "102:1,1,0,0" },
                units.Select(u => $"{u.Item(0)}:{u.Out(1).Count},{u.Out(2).Count},{u.Out(3).Count},{u.Out(4).Count}"));

            var e = Host.Solve(new DeconstructSwissDwellingElementCMP(), units[2].Out(1).Single());
            // Index 9 is skipped here because it holds geometry, checked separately below.
            Assert.Equal(new object[] { "b7c2", 1001, 501, 11, 102, 2, "RESIDENTIAL", "area", "KITCHEN", 0.0, 2.6, null, null },
                new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 10, 11, 12, 13 }.Select(e.Item));
            Assert.Equal(new Point3d(5.1, 0.2, 0), Points(e.Item(9))[0]);
            Assert.Equal(5, Points(e.Item(9)).Count);
        }

        [Fact]
        public void ModifiedFormat_ReadsGeomZoningRoomType_AndKeepsBuildingRowRangesApart()
        {
            string csv = Path.GetTempFileName();
            File.WriteAllText(csv,
                "apartment_id,site_id,building_id,plan_id,floor_id,unit_id,area_id,unit_usage,entity_type,entity_subtype,geom,elevation,height,zoning,roomtype\n" +
                "a,1,7,70,1,1,1,RESIDENTIAL,area,ROOM,\"POLYGON ((0 0, 1 0, 1 1, 0 0))\",0,2.5,Zone1,Bedroom\n" +
                "a,1,7,70,2,1,2,RESIDENTIAL,area,ROOM,\"POLYGON ((0 0, 2 0, 2 2, 0 0))\",3,2.5,Zone2,Kitchen\n" +
                "b,1,8,80,1,2,3,RESIDENTIAL,area,BATHROOM,\"POLYGON ((5 5, 6 5, 6 6, 5 5))\",0,2.5,Zone3,Bathroom\n");
            // The second flag selects the modified format, whose header adds geom, zoning and
            // roomtype columns.
            var reader = Host.Solve(new CreateSwissDwellingsReaderCMP(), true, true, csv);
            Assert.Equal(new object[] { 7, 8 }, reader.Out(1));
            // Building 7 owns two rows on floors 1 and 2, and both must stay with it.
            Assert.Equal(new object[] { 1, 2 }, Floors(reader.Item(0), 7).Select(f => Host.Solve(new DeSwissDwellingFloorCMP(), f).Item(0)));

            // The last building gets exactly its own row.
            var unit = Host.Solve(new DeSwissDwellingFloorCMP(), Floors(reader.Item(0), 8).Single()).Out(1).Single();
            var e = Host.Solve(new DeconstructSwissDwellingElementCMP(), Host.Solve(new DeSwissDwellingUnitCMP(), unit).Out(1).Single());
            // In this format items 12 and 13 carry zoning and roomtype, where the original sample
            // gives null.
            Assert.Equal(new object[] { "b", 8, "BATHROOM", "Zone3", "Bathroom" }, new[] { 0, 1, 8, 12, 13 }.Select(e.Item));
            // Vertex 1 of "5 5, 6 5, ..." is (6,5), confirming the geom column was parsed.
            Assert.Equal(new Point3d(6, 5, 0), Points(e.Item(9))[1]);
            File.Delete(csv);
        }

        [Fact]
        public void UniqueValues_SkipsBlanks_AndReportsAMissingColumn()
        {
            var uv = Host.Solve(new GetUniqueValuesCSVCMP(), Sample(), "unit_id");
            // Values come back as raw strings such as "101.0" and are sorted first, because the
            // order is not asserted.
            Assert.Equal(new[] { "101.0", "102.0", "103.0", "201.0" }, uv.Out(0).Cast<string>().OrderBy(s => s));

            // Reuses the same component; the column match is case-sensitive here, so the result is
            // empty and the error names the column.
            Host.Solve(uv, Sample(), "Unit_ID");
            Assert.Empty(uv.Out(0));
            Assert.Contains("Unit_ID", uv.Errors().Single());
        }

        [Fact]
        public void ProcessFloorGeometry_GivesOuterAndInnerBoundariesAndObstacles()
        {
            var reader = Host.Solve(new CreateSwissDwellingsReaderCMP(), true, false, Sample()).Item(0);
            var floors = Floors(reader, 1001).Select(f => Host.Solve(new ProcessSDFloorGeometryCMP(), f)).ToList();

            // Floor 11: the door opens the inner wall, so both rooms form one inner boundary; the
            // window is no door and leaves the outer wall shut; the free column is an obstacle.
            Assert.Equal(new[] { 80.0 }, floors[0].Out(0).Select(Area));
            // 80 minus 71.64 leaves 8.36 for the walls and everything else outside the inner
            // boundary.
            Assert.Equal(new[] { 71.64 }, floors[0].Out(1).Select(Area));
            Assert.Equal(new[] { 0.16 }, floors[0].Out(2).Select(Area));
            // Floor 12: one wall given as a polygon with a hole encloses the room.
            Assert.Equal(new[] { 30.0 }, floors[1].Out(0).Select(Area));
            Assert.Equal(new[] { 25.76 }, floors[1].Out(1).Select(Area));
            Assert.Empty(floors[1].Out(2));
        }

        [Fact]
        public void Wkt_ReadsEveryRingOfAPolygonWithHoles()
        {
            // Both rings are joined into one polyline, outer ring then hole, and "1.5e0" parses as
            // 1.5.
            var pl = (Polyline)new WktPolylineConverter().ConvertFromString("POLYGON ((0 0, 4 0, 4 -4, 0 0), (1 -1, 2 -1, 1.5e0 -2, 1 -1))", null, null);
            Assert.Equal("0,0 4,0 4,-4 0,0 1,-1 2,-1 1.5,-2 1,-1", string.Join(" ", pl.Select(p => $"{p.X},{p.Y}")));
        }

        [Fact]
        public void ExportCsv_WritesHeaderAndEscapedRows_OnlyWhenWriteIsTrue()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var tree = new[] { new object[] { "a", "1" }, new object[] { "b,c", "say \"hi\"" } };
            // With write set to false nothing is written, even though every other input is given.
            var x = Host.Solve(new ExportCSVCMP(), false, tree, new List<object> { "name", "value" }, "out", dir);
            Assert.False(File.Exists(Path.Combine(dir, "out.csv")));

            // Passing null for header, name and folder keeps the values from the first solve, as
            // the asserted path and header show.
            Host.Solve(x, true, tree, null, null, null);
            Assert.Equal(Path.Combine(dir, "out.csv"), x.Item(0));
            // Fields with a comma or a quote are wrapped in quotes and inner quotes doubled, so
            // say "hi" becomes "say ""hi""".
            Assert.Equal(new[] { "name,value", "a,1", "\"b,c\",\"say \"\"hi\"\"\"" }, File.ReadAllLines((string)x.Item(0)));
            Directory.Delete(dir, true);
        }
    }
}
