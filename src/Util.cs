/*
 * Helpers for 2D geometry in a Rhino plugin. They convert shapes between Rhino polylines and
 * lines, NetTopologySuite rings and polygons, and Clipper2 integer paths, and run unions,
 * differences, point-in-region tests and gap closing on the Clipper side. Other helpers cast rays
 * against meshes and obstacle rings, compare lines and polylines, chamfer corners, build
 * parabolas, find adjacent regions, merge CSV files and install Python packages. Every Clipper
 * conversion multiplies coordinates by a caller-given scale and rounds them to integers, and
 * converting back divides by the same scale, so the same scale must be used both ways. Z is
 * dropped or set to 0 in every conversion. The methods keep no shared state.
 */
using Clipper2Lib;
using CsvHelper;
using CsvHelper.Configuration;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;
using QuikGraph;
using QuikGraph.Algorithms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks.Sources;
using System.Transactions;
using Geometry = NetTopologySuite.Geometries.Geometry;
using LineString = NetTopologySuite.Geometries.LineString;
using MathNet.Numerics.LinearAlgebra;
using System.Collections.Concurrent;
using Mat = MathNet.Numerics.LinearAlgebra.Matrix<double>;
using Vec = MathNet.Numerics.LinearAlgebra.Vector<double>;
using static System.Math;
using MathNet.Numerics;

namespace Talmeren
{
    /// <summary>
    /// Has no fields, so the methods keep no state between calls. Every member is static except
    /// FastDifference, which needs an instance to be called.
    /// </summary>
    class Util
    {
        #region TEST


        /// <summary>
        /// Sums (x2-x1)(y2+y1) over the segments, which is minus twice the signed area in a y-up
        /// frame. Example: the counterclockwise square (0,0),(1,0),(1,1),(0,1),(0,0) sums to -2 and
        /// returns false. Only segments between consecutive points count, so the polyline must
        /// repeat its first point to include the closing edge. A zero sum, for example from a
        /// degenerate or empty polyline, returns true. Z is ignored.
        /// </summary>
        public static bool IsClockWise(Polyline poly)
        {
            double area = 0;
            foreach (Line seg in poly.GetSegments())
            {
                Point3d p1 = seg.From;
                Point3d p2 = seg.To;
                area += (p2.X - p1.X) * (p2.Y + p1.Y);
            }
            if (area >= 0)
            {
                return true;
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Linear map from one range to another. Example: 5 in [0,10] to [100,200] gives
        /// 0.5*100+100 = 150. Values outside the source range extrapolate, and equal source bounds
        /// divide by zero, giving infinity or NaN.
        /// </summary>
        public static double ReMap(double value, double sMin, double sMax, double tMin, double tMax)
        {
            return (value - sMin) / (sMax - sMin) * (tMax - tMin) + tMin;
        }

        /// <summary>
        /// Copies only X and Y. The polyline must be closed, with the last point equal to the
        /// first, because a LinearRing requires a closed ring.
        /// </summary>
        public static LinearRing PolylineToLinearRing(Polyline pline)
        {
            Coordinate[] plinePts = new Coordinate[pline.Count];

            for (int i = 0; i < pline.Count; i++)
            {
                plinePts[i] = new Coordinate(pline[i].X, pline[i].Y);
            }

            return new LinearRing(plinePts);
        }

        /// <summary>
        /// Same coordinate copy as PolylineToLinearRing, wrapped as a polygon with no holes. The
        /// closed-ring requirement still applies.
        /// </summary>
        public static Polygon PolylineToPolygon(Polyline pline)
        {
            Coordinate[] plinePts = new Coordinate[pline.Count];

            for (int i = 0; i < pline.Count; i++)
            {
                plinePts[i] = new Coordinate(pline[i].X, pline[i].Y);
            }

            LinearRing LR = new(plinePts);
            return new Polygon(LR);

        }

        /// <summary>
        /// Returns the shell with Z = 0. Each hole ring becomes a separate polyline in the holes
        /// list, in NTS order. A null polygon returns null but still sets holes to an empty list.
        /// NTS rings repeat their first coordinate, so the results come out closed.
        /// </summary>
        public static Polyline PolygonToPolyline(Polygon polygon, out List<Polyline> holes)
        {
            holes = new();
            if (polygon == null)
                return null;

            Polyline polyline = new Polyline();

            foreach (var coord in polygon.ExteriorRing.Coordinates)
            {
                polyline.Add(new Point3d(coord.X, coord.Y, 0));
            }

            foreach (var lr in polygon.Holes)
            {
                Polyline holePline = new Polyline();
                foreach (var coord in lr.Coordinates)
                {
                    holePline.Add(new Point3d(coord.X, coord.Y, 0));
                }
                holes.Add(holePline);
            }

            return polyline;
        }

        /// <summary>
        /// Flattens all member polygons: shells go into the returned list and all holes into one
        /// shared list. The output does not record which shell a hole belongs to.
        /// </summary>
        public static List<Polyline> MultiPolygonToPolyline(MultiPolygon mPolygon, out List<Polyline> holes)
        {
            holes = new();
            if (mPolygon == null)
                return null;
            List<Polyline> plines = new List<Polyline>();

            foreach (Polygon polygon in mPolygon)
            {
                Polyline polyline = new Polyline();

                foreach (var coord in polygon.ExteriorRing.Coordinates)
                {
                    polyline.Add(new Point3d(coord.X, coord.Y, 0));
                }

                plines.Add(polyline);

                foreach (var lr in polygon.Holes)
                {
                    Polyline holePline = new Polyline();
                    foreach (var coord in lr.Coordinates)
                    {
                        holePline.Add(new Point3d(coord.X, coord.Y, 0));
                    }
                    holes.Add(holePline);
                }
            }

            return plines;
        }

        /// <summary>
        /// Accepts any LineString, not only rings. The polyline is closed only if the source
        /// repeats its first coordinate.
        /// </summary>
        public static Polyline LinearRingToPolyline(LineString ring)
        {
            List<Point3d> ringPoints = new List<Point3d>();
            foreach (var coord in ring.Coordinates)
            {
                ringPoints.Add(new Point3d(coord.X, coord.Y, 0));
            }

            return new Polyline(ringPoints);
        }

        /// <summary>
        /// Keeps only the first and last coordinates, so interior vertices are dropped. An empty
        /// LineString makes First() throw.
        /// </summary>
        public static Line LineStringToLine(LineString lineString)
        {
            Coordinate start = lineString.Coordinates.First();
            Coordinate end = lineString.Coordinates.Last();

            return new Line(start.X, start.Y, 0, end.X, end.Y, 0);
        }

        /// <summary>
        /// Builds a two-point 2D LineString. Z is discarded.
        /// </summary>
        public static LineString LineToLineString(Line line)
        {
            Coordinate[] ptArr = new Coordinate[2]
            {
                new(line.FromX, line.FromY),
                new(line.ToX, line.ToY)
            };
            return new LineString(ptArr);
        }

        public static Coordinate Point3dToCoordinate(Point3d pt) 
        { 
            return new Coordinate(pt.X, pt.Y);
        }
        
        public static Point3d CoordinateToPoint3d(Coordinate c) 
        { 
            return new Point3d(c.X , c.Y, 0);
        }

        /// <summary>
        /// Intersects the ray segment with each obstacle and checks every coordinate of each
        /// result. A crossing yields points, and an overlap yields segment endpoints. Returns the
        /// coordinate nearest the ray's start point, or null if nothing intersects. With equal
        /// distances the first one found is kept.
        /// </summary>
        public static Coordinate RayLineStringsIntersection(LineString ray, List<LinearRing> LRObstacles)
        {
            double minDistance = double.MaxValue;
            Coordinate closestIntersection = null;

            foreach (var LRObstacle in LRObstacles)
            {
                Geometry intersection = ray.Intersection(LRObstacle);
                if (!intersection.IsEmpty)
                {
                    foreach (var coord in intersection.Coordinates)
                    {
                        double distance = ray.StartPoint.Coordinate.Distance(coord);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            closestIntersection = coord;
                        }
                    }
                }
            }

            return closestIntersection;

        }

        /// <summary>
        /// Requires the same count and exactly equal points in the same order, with no tolerance. A
        /// reversed or rotated copy of the same shape counts as different.
        /// </summary>
        public static bool ArePolylinesEqual(Polyline polyA, Polyline polyB)
        {
            if (polyA.Count != polyB.Count) { return false; }
            else
            {
                for (int i = 0; i < polyA.Count; i++)
                {
                    if (polyA[i] != polyB[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Expects a closed polyline (last point equal to first). Each corner is replaced by two
        /// points set back filletOffset along its two edges. Example: on a 10-unit square, the
        /// corner (10,0) with neighbours (0,0) and (10,10) and offset 2 gives (8,0) and (10,2). The
        /// offset should be at most half the shortest edge, or cut points from neighbouring corners
        /// cross.
        /// </summary>
        public static Polyline ChamferPolyline(Polyline poly, double filletOffset)
        {
            Polyline ch = new Polyline();

            // Starts at index 1. The last index, which repeats point 0, stands for the first
            // corner: its next neighbour wraps to index 1 rather than 0, because index 0 is the
            // same point.
            for (int i = 1; i < poly.Count; i++)
            {
                int prev = i - 1;
                if (prev == -1)
                {
                    prev = poly.Count - 1;
                }
                int next = i + 1;
                if (next == poly.Count)
                {
                    next = 1;
                }


                Point3d thisPt = poly[i];
                Point3d prevPt = poly[prev];
                Point3d nextPt = poly[next];

                Vector3d toPrev = prevPt - thisPt;
                Vector3d toNext = nextPt - thisPt;

                toPrev.Unitize();
                toPrev *= filletOffset;
                toNext.Unitize();
                toNext *= filletOffset;

                ch.Add(thisPt + toPrev);
                ch.Add(thisPt + toNext);

            }

            // Closes the result. The output starts at the first cut of the corner at index 1.
            ch.Add(ch.First());

            return ch;
        }

        /// <summary>
        /// Extrudes a closed polyline into a vertical band of quads from z-100/PrecisionScale to
        /// z+100/PrecisionScale, with every vertex snapped by ScalePoint. Example: PrecisionScale
        /// 1000 gives a band ±0.1 high, on a 0.001 grid.
        /// </summary>
        public static Mesh MeshWallFromPolyline(Polyline poly, double PrecisionScale)
        {
            Mesh mesh = new Mesh();

            List<Point3d> ptsOg = poly.ToList();

            List<Point3d> lowerPts = ptsOg.Select(p => ScalePoint(p - 100 * Vector3d.ZAxis / PrecisionScale, PrecisionScale)).ToList();
            List<Point3d> higherPts = ptsOg.Select(p => ScalePoint(p + 100 * Vector3d.ZAxis / PrecisionScale, PrecisionScale)).ToList();

            foreach (Point3d pt in lowerPts)
            {
                mesh.Vertices.Add(pt);
            }

            foreach (Point3d pt in higherPts)
            {
                mesh.Vertices.Add(pt);
            }

            // Lower vertices occupy 0..n-1 and upper ones n..2n-1, where n is the point count.
            // pointsCount is n-1, the segment count, so pointsCount+1 offsets a lower index to its
            // upper copy.
            int pointsCount = lowerPts.Count - 1;

            for (int i = 0; i < pointsCount; i++)
            {
                int p1 = i;
                // The modulo sends the last segment back to vertex 0 instead of the duplicate
                // closing vertex. Example with a closed square of 5 points: faces
                // (0,1,6,5),(1,2,7,6),(2,3,8,7),(3,0,5,8). The unused duplicate vertices are
                // removed by Compact.
                int p2 = (i + 1) % pointsCount;
                int p3 = p2 + pointsCount + 1;
                int p4 = p1 + pointsCount + 1;

                mesh.Faces.AddFace(p1, p2, p3, p4);
            }

            mesh.Normals.ComputeNormals();
            mesh.Faces.ConvertQuadsToTriangles();
            mesh.Compact();

            return mesh;
        }

        /// <summary>
        /// The direction is scaled to length tolerance and the start is pushed one tolerance
        /// forward. The returned parameter therefore counts tolerance-sized steps from the shifted
        /// start. Example: tolerance 0.01 and param 50 puts the hit 0.51 from rayPosition, so a
        /// maxLength of 0.5 rejects it.
        /// </summary>
        public static bool MeshRay(Vector3d rayDirection, Point3d rayPosition, Mesh meshObstacle, double maxLength, double tolerance, out Point3d hit)
        {
            Vector3d dir = new Vector3d(rayDirection);
            dir.Unitize();
            dir *= tolerance;
            Point3d pos = rayPosition + dir; // avoid first hit with itself.

            double param = Intersection.MeshRay(meshObstacle, new Ray3d(pos, dir), out int[] hitFaceIds);
            // A miss, or a hit farther than maxLength from rayPosition, is no hit.
            if (param < 0 || dir.Length * (param + 1) > maxLength)
            {
                hit = Point3d.Unset;
                return false;
            }
            hit = pos + dir * param;
            return true;
        }

        /// <summary>
        /// Casts numSamples parallel rays: one from origin and the rest from a circle of radius
        /// tolerance in the plane's XY axes. It keeps hits with 0 &lt; t &lt; maxLength, where t is
        /// a distance because dir is unitized. From those hits it reports the nearest and farthest,
        /// both measured from origin rather than from each ray's own start. Returns false when
        /// there is no hit or the direction is zero, with both outputs left Unset. An invalid or
        /// null mesh throws.
        /// </summary>
        public static bool RobustMeshRay(Mesh mesh, Point3d origin, Vector3d direction, Plane plane, double tolerance, int numSamples, double maxLength, out Point3d closestPt, out Point3d furthestPt)
        {
            closestPt = Point3d.Unset;
            furthestPt = Point3d.Unset;

            // Validate inputs
            if (mesh == null || !mesh.IsValid)
                throw new ArgumentException("Invalid mesh.");

            if (numSamples < 1)
                numSamples = 1;

            Vector3d dir = direction;
            if (!dir.Unitize())
                return false; // no intersections with 0 vector

            Vector3d xAxis = plane.XAxis;
            Vector3d yAxis = plane.YAxis;

            List<Vector3d> offsets = GetOffsets(xAxis, yAxis, tolerance, numSamples);

            List<Point3d> hits = new List<Point3d>();

            foreach (var offset in offsets)
            {
                Point3d start = origin + offset;
                Ray3d ray = new Ray3d(start, dir);

                double t = Intersection.MeshRay(mesh, ray);

                if (t > 0 && t < maxLength)
                {
                    hits.Add(start + dir * t);
                }
            }

            if (hits.Count == 0)
                return false;

            double minDist = double.MaxValue;
            double maxDist = double.MinValue;

            foreach (var h in hits)
            {
                double dist = h.DistanceTo(origin);

                if (dist < minDist)
                {
                    minDist = dist;
                    closestPt = h;
                }

                if (dist > maxDist)
                {
                    maxDist = dist;
                    furthestPt = h;
                }
            }

            return true;
        }


        /// <summary>
        /// Always puts the zero offset first, then places n-1 offsets evenly spaced around the
        /// circle. Example: n=5 and radius 1 gives zero, +x, +y, -x and -y. With n=1 or a radius at
        /// or below ZeroTolerance, only the zero offset is returned.
        /// </summary>
        private static List<Vector3d> GetOffsets(Vector3d xAxis, Vector3d yAxis, double radius, int n)
        {
            List<Vector3d> offsets = new List<Vector3d>
            {
                Vector3d.Zero
            };

            if (n == 1 || radius <= RhinoMath.ZeroTolerance)
                return offsets   ;

            // iterate n-1 and use either sin or cos to locate the points on the circle
            for (int i = 0; i < n - 1; ++i)
            {
                double angle = 2 * PI * i / (n - 1);
                double cos = Cos(angle) * radius;
                double sin = Sin(angle) * radius;

                // Define the offset from the ray origin. This position is 
                // defined relative to the provided origin on the xy plane
                offsets.Add(xAxis * cos + yAxis * sin);
            }

            return offsets;
        }

        /// <summary>
        /// Exact point equality, in either direction, with no tolerance.
        /// </summary>
        public static bool AreLinesEqual( Line lineA, Line lineB)
        {
            if( lineA.From == lineB.From && lineA.To == lineB.To)
            {
                return true;
            }
            if (lineA.To == lineB.From && lineA.From == lineB.To)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Endpoints must be strictly closer than tol, with the lines matched in either direction.
        /// Both endpoint pairs must pass for the same orientation.
        /// </summary>
        public static bool AreLinesEqualDistanceBased( Line lineA, Line lineB, double tol)
        {
            if(lineA.From.DistanceTo(lineB.From) < tol)
            {
                if(lineA.To.DistanceTo(lineB.To) < tol)
                {
                    return true;
                }
            }
            if (lineA.To.DistanceTo(lineB.From) < tol)
            {
                if (lineA.From.DistanceTo(lineB.To) < tol)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the given interpreter with -m pip install. A null package name becomes an empty
        /// quoted argument. A nonzero exit code throws with pip's stderr text. On success, pip's
        /// stdout is echoed to the console.
        /// </summary>
        public static void InstallPythonPackage(string pythonExePath, string packageName)
        {
            // Create the process start info for running pip
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = pythonExePath,
                UseShellExecute = false, // Necessary to read the standard output
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            // The package name is quoted, so a name with spaces stays one argument.
            psi.Arguments = $"-m pip install \"{packageName ?? string.Empty}\"";

            using (Process process = new Process { StartInfo = psi })
            {
                // Start the process
                process.Start();

                // Read the standard output and error streams; stderr is read alongside stdout, so
                // neither pipe can fill up and block the process.
                var errorsRead = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string errors = errorsRead.Result;

                // Wait for the process to exit
                process.WaitForExit();

                // Check for errors
                if (process.ExitCode != 0)
                {
                    throw new Exception($"Failed to install package '{packageName}'. Error: {errors}");
                }

                Console.WriteLine($"Package '{packageName}' installed successfully.");
                Console.WriteLine(output);
            }
        }

        /// <summary>
        /// Samples pointCount+1 points along the directrix, where pointCount is
        /// ceil(length/lengthTol) and at least minPointCount. Example: a 25-unit directrix with
        /// lengthTol 1 gives 25 divisions and 26 points. A lengthTol of 0 makes the division
        /// infinite, and Convert.ToInt32 throws on that.
        /// </summary>
        public static Curve CreateParabola(Line directrix, Point3d focus, int lengthTol = 1, int minPointCount = 10)
        {
            int pointCount = Convert.ToInt32(Math.Ceiling(directrix.Length / lengthTol));
            if (pointCount < minPointCount)
            {
                pointCount = minPointCount;
            }

            directrix.ToNurbsCurve().DivideByCount(pointCount, true, out Point3d[] dirPts);

            List<Point3d> parabolaPoints = new List<Point3d>();

            foreach (var dirPt in dirPts)
            {
                // The circle touches the directrix at dirPt and passes through the focus. Its
                // centre is therefore as far from the directrix as from the focus, which puts it
                // on the parabola.
                Circle cir = new Circle(dirPt, directrix.Direction, focus);
                parabolaPoints.Add(cir.Center);
            }

            // Fits a degree-2 curve through the sampled centres with a fit tolerance of 0.01.
            return new Polyline(parabolaPoints).ToPolylineCurve().Fit(2, 0.01, 0).ToNurbsCurve();



        }


        /// <summary>
        /// Tests whether listB is a rotation of listA, using the default equality of T. Example:
        /// [1,2,3] and [2,3,1] match at offset 1. A reversed order does not match. Two empty lists
        /// are equivalent. The check costs O(n²).
        /// </summary>
        public static bool AreCyclicallyEquivalent<T>(List<T> listA, List<T> listB)
        {
            if (listA.Count != listB.Count)
                return false;

            if (listA.Count == 0)
                return true;

            // Concatenate listA with itself to handle wrap-around
            var extendedListA = listA.Concat(listA).ToList();

            // Check for all possible starting points in the extended listA
            for (int offset = 0; offset < listA.Count; offset++)
            {
                if (extendedListA.GetRange(offset, listA.Count).SequenceEqual(listB))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Builds region adjacency as index pairs (i,j) with i &lt; j, so each pair appears once.
        /// Two regions count as adjacent only when they share a whole segment.
        /// </summary>
        public static  List<(int, int)> CreateMapFromPartition(List<Polyline> regions)
        {
            var mapEdges = new List<(int, int)>();

            for (int i = 0; i < regions.Count; i++)
            {
                var polyA = regions[i];
                for (int j = i + 1; j < regions.Count; j++)
                {
                    var polyB = regions[j];
                    if (IsRegionSegmentShared(polyA, polyB))
                        mapEdges.Add((i, j));
                }
            }

            return mapEdges;

        }

        /// <summary>
        /// Compares segments between consecutive vertices with a fixed tolerance of 0.01, in either
        /// direction. Partly overlapping edges do not count. The closing edge is included only if
        /// the polyline repeats its first point.
        /// </summary>
        public static bool IsRegionSegmentShared(Polyline polyA, Polyline polyB)
        {
            for (int i = 0; i < polyA.Count - 1; i++)
            {
                Line segA = new Line(polyA[i], polyA[i + 1]);

                for (int j = 0; j < polyB.Count - 1; j++)
                {
                    Line segB = new Line(polyB[j], polyB[j + 1]);

                    if (AreLinesEqualDistanceBased(segA, segB, 0.01))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the records of every .csv file in the folder into one output file, parsed as
        /// dynamic rows with invariant culture. Files are taken in the order Directory.GetFiles
        /// returns, which is not guaranteed to be sorted.
        /// </summary>
        private static void MergeCsvFiles(string inputFolder, string outputFile)
        {
            // Get all CSV files in the input folder
            string[] csvFiles = Directory.GetFiles(inputFolder, "*.csv");

            // Configure CsvHelper to be universal
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
            };

            // Open the output file for writing
            using (var writer = new StreamWriter(outputFile))
            using (var csv = new CsvWriter(writer, config))
            {
                foreach (var file in csvFiles)
                {
                    using (var reader = new StreamReader(file))
                    using (var csvReader = new CsvReader(reader, config))
                    {
                        var records = csvReader.GetRecords<dynamic>();
                        csv.WriteRecords(records);
                    }
                }
            }

            Console.WriteLine($"Merged {csvFiles.Length} files successfully.");
        }

        // Cleaning and Filtering

        public static Point3d ScalePoint(Point3d pt, double scale)
        {
            // Snaps each coordinate to a grid of 1/scale. Convert.ToInt64 rounds to nearest with
            // ties to even. Example: scale 100 and x = 1.2345 gives 123.45, then 123, then 1.23.
            // Values whose scaled size exceeds the long range throw OverflowException.
            return new Point3d(Convert.ToInt64(pt.X * scale) / scale, Convert.ToInt64(pt.Y * scale) / scale, Convert.ToInt64(pt.Z * scale) / scale);
        }


        #region Clipper2Lib

        public static Point64 PointToPoint64(Point3d pt, double scale)
        {
            // Rounds to the nearest unit, as ScalePoint does. Z is discarded.
            return new Point64((long)Math.Round(pt.X * scale), (long)Math.Round(pt.Y * scale));
        }

        /// <summary>
        /// A closed polyline drops its repeated last point, because Clipper paths close implicitly.
        /// Coordinates are scaled and rounded as in PointToPoint64.
        /// </summary>
        public static Path64 PolylineToClipperPath(Polyline polyline, double scale)
        {
            
            var path = new Path64();

            int pointCount = polyline.IsClosed ? polyline.Count - 1 : polyline.Count;
            for (int i = 0; i < pointCount; i++)
            {
                Point3d pt = polyline[i];
                path.Add(new Point64((long)Math.Round(pt.X * scale), (long)Math.Round(pt.Y * scale)));
            }

            return path;

        }

        public static Paths64 PolylinesToClipperPaths(List<Polyline> polylines, double scale)
        {
            var paths = new Paths64();

            foreach (var polyline in polylines)
            {
                var path = PolylineToClipperPath(polyline, scale);
                paths.Add(path);
            }

            return paths;

        }

        /// <summary>
        /// Divides by the same scale used on the way in and appends the first point again, so a
        /// closed polyline round-trips to its original point count. An empty path gives an empty
        /// polyline.
        /// </summary>
        public static Polyline ClipperPathToPolyline(Path64 path, double scale)
        {
            Polyline polyline = new Polyline();

            foreach (var point in path)
            {
                polyline.Add(point.X / scale, point.Y / scale, 0); 
            }

            // Ensure polyline closure
            if (polyline.Count > 0 && !polyline.IsClosed)
            {
                polyline.Add(polyline[0]);
            }

            return polyline;
        }

        public static List<Polyline> ClipperPathsToPolylines(Paths64 paths, double scale)
        {
            var polylines = new List<Polyline>();

            foreach (var path in paths)
            {
                var polyline = ClipperPathToPolyline(path, scale);
                polylines.Add(polyline);
            }

            return polylines;
        }

        /// <summary>
        /// Splits paths by orientation sign: paths Clipper reports as positive are shells and the
        /// rest are holes. The split only matches shells and holes when the input orientation
        /// follows that convention.
        /// </summary>
        public static void SeparateShellsAndHoles(Paths64 solution, out Paths64 shells, out Paths64 holes)
        {
            shells = new Paths64();
            holes = new Paths64();

            foreach (var path in solution)
            {
                if (Clipper.IsPositive(path))
                {
                    shells.Add(path);
                }
                else
                {
                    holes.Add(path);
                }
            }
        }

        /// <summary>
        /// Unions all polylines under the NonZero fill rule. Holes come back as separate closed
        /// polylines in the same list as shells, of opposite orientation. They can be split on the
        /// Paths64 side with SeparateShellsAndHoles.
        /// </summary>
        public static List<Polyline> FastBooleanUnion(List<Polyline> polylines, double scale)
        {
            var clipperPaths = PolylinesToClipperPaths(polylines, scale);
            var unionResult = Clipper.Union(clipperPaths, FillRule.NonZero);

            var resultPolys = new List<Polyline>();
            // Convert back to Rhino polylines    
            foreach (var path in unionResult)
            {
                var polyline = new Polyline();

                foreach (var point in path)
                {
                    polyline.Add(point.X / scale, point.Y / scale, 0);
                }

                // Ensure the polyline is closed
                if (polyline.Count > 0 && !polyline.IsClosed)
                {
                    polyline.Add(polyline[0]);
                }

                resultPolys.Add(polyline);
            }

            return resultPolys;
        }

        /// <summary>
        /// Subtracts polysB from polysA under NonZero. Unlike PolylineToClipperPath, every vertex
        /// is converted here, including a repeated closing point. Results are re-closed as in
        /// FastBooleanUnion.
        /// </summary>
        public List<Polyline> FastDifference(List<Polyline> polysA, List<Polyline> polysB, double scale)
        {
            // Convert polylines to Clipper paths
            Paths64 paths1 = new Paths64();
            foreach (var polyline in polysA)
            {
                Path64 path = new Path64();
                foreach (var point in polyline)
                {
                    path.Add(new Point64((long)Math.Round(point.X * scale), (long)Math.Round(point.Y * scale)));
                }
                paths1.Add(path);
            }

            Paths64 paths2 = new Paths64();
            foreach (var polyline in polysB)
            {
                Path64 path = new Path64();
                foreach (var point in polyline)
                {
                    path.Add(new Point64((long)Math.Round(point.X * scale), (long)Math.Round(point.Y * scale)));
                }
                paths2.Add(path);
            }

            // Perform the difference operation
            var differenceResult = Clipper.Difference(paths1, paths2, FillRule.NonZero);

            // Convert back to Rhino polylines
            List<Polyline> polylinesResult = new();
            foreach (var path in differenceResult)
            {
                var polyline = new Polyline();

                foreach (var point in path)
                {
                    polyline.Add(point.X / scale, point.Y / scale, 0);
                }

                // Ensure the polyline is closed
                if (polyline.Count > 0 && !polyline.IsClosed)
                {
                    polyline.Add(polyline[0]);
                }

                polylinesResult.Add(polyline);
            }

            return polylinesResult;
        }

        /// <summary>
        /// returns an integer value: 1 = point is inside, 2 point is on the edge, 0 point is outside.
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static int IsPointInPaths(Point64 pt, Paths64 paths)
        {
            // loop through paths to build to understand the ringholes, and count how many "insides" I have.
            int insideCount = 0;
            
            // An "on edge" result from any path returns 2 immediately, regardless of the path
            // order.
            foreach (Path64 path in paths)
            {
                var result = Clipper.PointInPolygon(pt, path);
                if (result == PointInPolygonResult.IsOn)
                {
                    return 2;
                }
                else if (result == PointInPolygonResult.IsInside) 
                {
                    insideCount++;
                }
                
            }

            // Odd parity across nested rings means inside. Example: a point inside a hole is
            // inside both the shell and the hole, so the count is 2 and the result is 0.
            if(insideCount % 2 != 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Closes gaps by offsetting outward, then inward by the same delta. Shapes closer than
        /// maxGapToClose fuse and the bridge remains. maxGapToClose is in unscaled units, while the
        /// paths are already scaled. Example: a gap of 1 with scale 1000 gives delta 510. Two
        /// shapes 1000 units apart then overlap by 20 and merge. Miter joins keep sharp corners up
        /// to miterLimit times delta.
        /// </summary>
        public static Paths64 MergeClosePolygons(Paths64 inputPolygons, double maxGapToClose, double scale, double miterLimit = 2) 
        {
            if (inputPolygons == null || inputPolygons.Count == 0)
            {
                return new Paths64();
            }

            double maxGapDistance = (maxGapToClose / 2 + 0.01) * scale;
            // First inflate outward to merge close polygons
            var inflatedOutward = Clipper.InflatePaths(inputPolygons, maxGapDistance, JoinType.Miter, EndType.Polygon, miterLimit);

            // Then deflate inward to restore original geometry, bridging small gaps
            return Clipper.InflatePaths(inflatedOutward, -maxGapDistance, JoinType.Miter, EndType.Polygon, miterLimit);
        }

        #endregion
    }
}
