/*
 * Models a planar walkable space as a clockwise outer boundary with counter-clockwise obstacle
 * holes, and derives the data the geometry queries need. The main constructor normalises and snaps
 * the input polylines, then fills PolygonPaths, the wall meshes, Corners, Segments and the area
 * and perimeter totals. The other methods read this state without changing it. Thresholds,
 * S-partition lines and both isovist builders cast rays or lines against BarrierMesh and use the
 * convex or concave flag on each Corner. The space-grid, boolean-region and corner-lookup helpers
 * reuse the same boundary and obstacle polylines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Talmeren
{
    public class Environment
    {
        public string Name { get; } = "";
        /// <summary>
        /// Boundary after orientation, merging, reduction and a round trip through integer Clipper
        /// coordinates, so it is clockwise and matches PolygonPaths[0].
        /// </summary>
        public Polyline Bound { get; }
        /// <summary>
        /// Obstacles in input order, each normalised to counter-clockwise and snapped through
        /// Clipper the same way as the boundary.
        /// </summary>
        public List<Polyline> Obstacles { get; } = new List<Polyline>();

        /// <summary>
        /// Integer paths scaled by PrecisionScaling, with the boundary at index 0 followed by the
        /// obstacles in input order.
        /// </summary>
        public Paths64 PolygonPaths { get; } = new Paths64();
        /// <summary>
        /// One corner per segment end vertex, boundary corners first and then each obstacle's in
        /// turn, so Corners[k].Pos equals Segments[k].To.
        /// </summary>
        public List<Corner> Corners { get; } = new List<Corner>();
        /// <summary>
        /// Union of the boundary wall and every obstacle wall; all ray and line visibility tests in
        /// this class hit against it.
        /// </summary>
        public Mesh BarrierMesh { get; } = new Mesh();
        public Mesh BoundaryMesh { get; } = new Mesh();
        public Mesh ObstaclesMesh { get; } = new Mesh();
        /// <summary>
        /// Boundary segments first, then each obstacle's, in the same order as Corners.
        /// </summary>
        public List<Line> Segments { get; } = new List<Line>();
        public double TotalArea { get; } = -1;
        public double PrecisionScaling { get; } = -1;
        public double TotalPerimeter { get; }
        public double LengthTol { get; } = -1;
        public double AngleTol { get; } = -1;


        /**
         * <summary>
         * The generation of envrionment requires a closed polyline for the boundary,
         * and closed polyilnes for the internal obstacles.
         * This just makes sure that it works out.
         * Doing things and adding a buffer to a boundary doesn't always result in a closed polyline,
         * so that's why this function is helpful.
         * </summary>
         */
        public Environment(string name, Polyline bound, List<Polyline> obstacles, int precisionScaling, double angleTol)
        {
            Name = name;
            AngleTol = angleTol;
            PrecisionScaling = precisionScaling;
            // PrecisionScaling is a double, so this is real division; for example a
            // precisionScaling of 1000 gives a LengthTol of 0.001.
            LengthTol = 1 / PrecisionScaling;

            // Rejects an open boundary before any state is built.
            if (!bound.IsClosed)
            {
                throw new ArgumentException("Boundary is not a closed polyline");
            }

            // The boundary is forced clockwise and obstacles are forced counter-clockwise, so
            // holes carry the opposite signed area. Reverse and the two cleanup calls mutate the
            // caller's polyline in place.
            if (!Util.IsClockWise(bound)) bound.Reverse();
            bound.MergeColinearSegments(AngleTol, true); // These are the cause of annoying bugs.
            bound.ReduceSegments(LengthTol);

            // Path64 holds integer coordinates, so converting and converting back snaps every
            // vertex to the 1/PrecisionScaling grid. The stored Bound therefore agrees exactly
            // with its Clipper path.
            var boundPath = Util.PolylineToClipperPath(bound, PrecisionScaling);
            PolygonPaths.Add(boundPath);
            Bound = Util.ClipperPathToPolyline(boundPath, PrecisionScaling);

            var obstaclesPaths = new List<Path64>();
            for (var i = 0; i < obstacles.Count; i++)
            {
                var obstacle = obstacles[i];
                if (!obstacle.IsClosed)
                {
                    throw new ArgumentException($"Obstacle with index {i} is not a closed polyline");
                }

                // Same cleanup as the boundary, but with the opposite orientation.
                if (Util.IsClockWise(obstacle)) obstacle.Reverse();
                obstacle.MergeColinearSegments(angleTol, true); // These are the cause of annoying bugs.
                obstacle.ReduceSegments(LengthTol);
                // ReSharper disable once InconsistentNaming
                var clipperObstacle = Util.PolylineToClipperPath(obstacle, PrecisionScaling);
                obstaclesPaths.Add(clipperObstacle);
                Obstacles.Add(Util.ClipperPathToPolyline(clipperObstacle, PrecisionScaling));
            }

            PolygonPaths.AddRange(obstaclesPaths);
            // Because the holes are oriented opposite to the boundary, the signed areas subtract.
            // Dividing by the scale squared undoes scaling in both axes. For example, a 10×10
            // clockwise boundary with a 2×2 hole sums to -96 in unscaled terms, and the negation
            // yields 96.
            TotalArea = -Clipper.Area(PolygonPaths) / (PrecisionScaling * PrecisionScaling);

            List<Mesh> walls = new List<Mesh>();
            for (var i = 0; i < Obstacles.Count; i++)
            {
                var m = Util.MeshWallFromPolyline(Obstacles[i], PrecisionScaling);
                walls.Add(m);
            }

            // Obstacle walls go into both meshes, so ObstaclesMesh excludes the boundary while
            // BarrierMesh includes everything.
            BarrierMesh.Append(walls);
            ObstaclesMesh.Append(walls);
            // BoundaryMesh is replaced by the generated wall and then appended after the obstacle
            // walls. Compact drops unused vertices from the merged mesh.
            BoundaryMesh = Util.MeshWallFromPolyline(Bound, PrecisionScaling);
            BarrierMesh.Append(BoundaryMesh);
            BarrierMesh.Compact();

            // Boundary first and obstacles after, in the same order used for Segments below.
            Corners.AddRange(CreateCornersFromPolyline(Bound));
            foreach (var obstacle in Obstacles)
            {
                Corners.AddRange(CreateCornersFromPolyline(obstacle));
            }

            Segments.AddRange(Bound.GetSegments());
            foreach (var polyline in Obstacles)
            {
                Segments.AddRange(polyline.GetSegments());
            }

            // Every unordered pair of segments is compared once, which is quadratic in the segment
            // count. The first match throws with both indices into Segments; for example, with a
            // 4-segment boundary, index 4 is the first obstacle segment.
            for (var i = 0; i < Segments.Count; i++)
            {
                var a = Segments[i];
                for (var j = i + 1; j < Segments.Count; j++)
                {
                    var b = Segments[j];
                    if (Util.AreLinesEqual(a, b))

                        throw new Exception(
                            $"Duplicated segments found in environment between segment {i} and segment {j}");
                }
            }


            // Sums every wall length, counting both the boundary and the obstacle edges.
            foreach (var segment in Segments)
            {
                TotalPerimeter += segment.Length;
            }
        }


        /**
         * It is way more efficient to create a new object than to do a deep clone of a environment
         */
        public Environment(Environment toCopy)
        {
            // Deep copy: polylines, paths and corners are rebuilt, and meshes are copied with
            // CopyFrom. The source and the copy share no mutable geometry.
            Bound = new Polyline(toCopy.Bound);
            foreach (var obstacle in toCopy.Obstacles)
            {
                Obstacles.Add(new Polyline(obstacle));
            }

            foreach (var path in toCopy.PolygonPaths)
            {
                PolygonPaths.Add(new Path64(path));
            }

            foreach (var corner in toCopy.Corners)
            {
                Corners.Add(new Corner(corner));
            }

            BarrierMesh.CopyFrom(toCopy.BarrierMesh);
            BoundaryMesh.CopyFrom(toCopy.BoundaryMesh);
            ObstaclesMesh.CopyFrom(toCopy.ObstaclesMesh);
            Segments = new List<Line>();
            // Line is a struct, so adding it copies the value.
            foreach (var segment in toCopy.Segments)
            {
                Segments.Add(segment);
            }

            Name = toCopy.Name;
            PrecisionScaling = toCopy.PrecisionScaling;
            LengthTol = toCopy.LengthTol;
            AngleTol = toCopy.AngleTol;
            TotalPerimeter = toCopy.TotalPerimeter;
            TotalArea = toCopy.TotalArea;
        }

        /// <summary>
        /// This function is our best friend. This will define convex and concave angles.
        /// </summary>
        public List<Corner> CreateCornersFromPolyline(Polyline poly)
        {
            // Builds one corner at each segment's end point. The corner is classified by the turn
            // angle between the arriving segment and the leaving segment.
            List<Corner> localCorners = new List<Corner>();
            var segments = poly.GetSegments();
            for (var i = 0; i < segments.Length; i++)
            {
                var currentSegment = segments[i];
                Line nextSegment;
                // The last segment pairs with the first, closing the ring so that the start vertex
                // also gets a corner.
                if (i == segments.Count() - 1)
                {
                    nextSegment = segments[0];
                }
                else
                {
                    nextSegment = segments[i + 1];
                }

                // The first vector points along the arriving segment into the corner. The negated
                // next direction points back along the leaving segment toward the corner.
                var previousSegmentDirection = currentSegment.Direction;
                previousSegmentDirection.Unitize();
                var nextSegmentDirection = -nextSegment.Direction;
                nextSegmentDirection.Unitize();

                // The local plane takes the segment direction crossed with world Z as its X axis,
                // so VectorAngle returns a signed sweep in 0..2π rather than an unsigned 0..π
                // angle.
                var crossVec = Vector3d.CrossProduct(previousSegmentDirection, Vector3d.ZAxis);
                var localPlane = new Plane(currentSegment.To, crossVec, previousSegmentDirection);
                var unsignedAngle = Vector3d.VectorAngle(nextSegmentDirection, previousSegmentDirection, localPlane);
                // This is an exact floating-point comparison, so only perfectly collinear
                // neighbours throw; nearly straight corners pass through.
                if (unsignedAngle == Math.PI)
                {
                    throw new Exception(
                        $"Straight angle found when creating corner with position: {currentSegment.To}");
                }

                bool concave;
                // Angles above π are flagged concave. With the boundary and obstacles oriented
                // oppositely, one test classifies corners on both kinds of ring.
                if (unsignedAngle > Math.PI)
                {
                    concave = true;
                }
                else
                {
                    concave = false;
                }

                var c = new Corner(currentSegment.To, previousSegmentDirection, nextSegmentDirection, concave,
                    unsignedAngle);
                localCorners.Add(c);
            }

            return localCorners;
        }

        /// <summary>
        /// This function will calculate all the thresholds between the polygon corners
        /// </summary>
        /// <returns></returns>
        public List<Line> GetEnvironmentThresholds(out List<Corner> cornersA, out List<Corner> cornersB)
        {
            // Returns lines joining pairs of convex corners that see each other through free
            // space. cornersA[k] and cornersB[k] are the end corners of thresholds[k].
            cornersA = new List<Corner>();
            cornersB = new List<Corner>();
            var boundCurve = Bound.ToPolylineCurve();
            var obstaclesCurve = Obstacles.Select(o => o.ToPolylineCurve());
            List<Line> thresholds = new List<Line>();
            for (int i = 0; i < Corners.Count; i++)
            {
                var cornerA = Corners[i];
                // Only convex corners take part, and j starting at i + 1 visits each unordered
                // pair once.
                if (cornerA.IsConcave) continue;
                for (int j = i + 1; j < Corners.Count; j++)
                {
                    var cornerB = Corners[j];
                    if (cornerB.IsConcave) continue;
                    var directionToBEnv = cornerB.Pos - cornerA.Pos;
                    directionToBEnv.Unitize();
                    // Moves each end inward by LengthTol so that the test line does not touch the
                    // walls meeting at its own corners, which would count as a hit.
                    directionToBEnv *= LengthTol;
                    var visionRayPointA = cornerA.Pos + directionToBEnv;
                    var visionRayPointB = cornerB.Pos - directionToBEnv;

                    var t = new Line(visionRayPointA, visionRayPointB);
                    var possibleThreshold = new Line(cornerA.Pos, cornerB.Pos);
                    bool lineExists = false;
                    // Pairs already joined by a wall segment are skipped, because an edge is not a
                    // threshold.
                    foreach (var seg in Segments)
                    {
                        if (Util.AreLinesEqual(possibleThreshold, seg))
                        {
                            lineExists = true;
                            break;
                        }
                    }

                    if (lineExists) continue;

                    // The midpoint tests reject chords that run through an obstacle or outside the
                    // boundary. A midpoint exactly on an edge (Coincident) passes both tests.
                    var midPt = (possibleThreshold.From + possibleThreshold.To) / 2;

                    bool isInObstacle = false;
                    foreach (var obstacleCrv in obstaclesCurve)
                    {
                        if (obstacleCrv.Contains(midPt, Plane.WorldXY, 0.0001) == PointContainment.Inside)
                        {
                            isInObstacle = true;
                            break;
                        }
                    }

                    if (isInObstacle) continue;
                    
                    // If the midpoint of the threshold after collapsing is outside the boundary, then ignore the line
                    if (boundCurve.Contains(midPt, Plane.WorldXY, 0.0001) == PointContainment.Outside) continue;

                    // If after shortening the line, there's no intersection with the mesh from the start
                    if (Intersection.MeshLine(BarrierMesh, t, out var faceIds).Length == 0)
                    {
                        var thresholdLine = new Line(cornerA.Pos, cornerB.Pos);
                        thresholds.Add(thresholdLine); //Saves line from corner to corner without shortening
                        // The corners are added in step with thresholds, keeping the three lists
                        // index-aligned.
                        cornersA.Add(cornerA);
                        cornersB.Add(cornerB);
                    }
                }
            }

            return thresholds;
        }

        public List<Line> GetOPartition(List<EThreshold> eThresholds)
        {
            var thresholds = new List<Line>();
            foreach (var threshold in eThresholds)
            {
                var dir = threshold.Line.Direction;
                var sPt = threshold.CornerA.Pos + dir;
                var ePt = threshold.CornerB.Pos - dir;
                var crv = new Line(sPt, ePt);
            }

            return thresholds;
        }


        /// <summary>
        /// For each convex corner, casts two rays along the corner's directions and returns a line
        /// from the corner to each hit, or to maxRadius when nothing is hit.
        /// </summary>
        public List<Line> GetSPartition(double maxRadius)
        {
            var visibilityThresholds = new List<Line>();
            for (var i = 0; i < Corners.Count; i++)
            {
                var c = Corners[i];
                if (c.IsConcave) continue;

                var unitDirA = new Vector3d(c.DirectionA);
                unitDirA.Unitize();
                // The compound assignment rescales unitDirA itself to length LengthTol, so the ray
                // direction, the hit parameter and the fallback below are all in units of
                // LengthTol.
                var lengthToEnvA = unitDirA *= LengthTol;
                var visionRayPointA = c.Pos + lengthToEnvA;
                var hitDistA = Intersection.MeshRay(BarrierMesh, new Ray3d(visionRayPointA, unitDirA), out _);
                // A returned parameter of zero or less (a miss) is treated as no hit, and the
                // line is then capped at maxRadius.
                if (hitDistA <= 0) hitDistA = maxRadius / unitDirA.Length;
                // For example, with LengthTol 0.001 and maxRadius 50, a miss gives a parameter of
                // 50000, and the end point lies 50 units from the offset start.
                var cornerALine = visionRayPointA + unitDirA * hitDistA;

                var unitDirB = new Vector3d(c.DirectionB);
                unitDirB.Unitize();
                var lengthToBCorner = unitDirB *= LengthTol;
                var visionRayPointB = c.Pos + lengthToBCorner;
                var hitDistB = Intersection.MeshRay(BarrierMesh, new Ray3d(visionRayPointB, unitDirB),
                    out _);
                if (hitDistB <= 0) hitDistB = maxRadius / unitDirB.Length;
                var cornerBLine = visionRayPointB + unitDirB * hitDistB;

                // Both lines start at the corner itself, not at the offset ray origins.
                visibilityThresholds.Add(new Line(c.Pos, cornerALine));
                visibilityThresholds.Add(new Line(c.Pos, cornerBLine));
            }

            return visibilityThresholds;
        }

        
        /**
         * <summary>
         * Ray-casting approach for calculating the isovist. More elegant, but likely to be more error-prone
         * due to numeric issues.
         * </summary>
         */
        public Isovist IsovistFromRayCast(Point3d origin, double maxRadius, out List<Point3d> xPoints,
            out List<Corner> SortedCorners, int index = -1)
        {
            // Sweeps the corners in angular order around origin, casts a ray to each one, and
            // emits isovist points for the corners that are visible. A convex corner that a ray
            // only grazes yields both the corner and the shadow point behind it.
            List<IsoPoint> isoPointsLocal =
                new List<IsoPoint>();
            xPoints = new List<Point3d>();
            // Sorts by the planar angle between the corner direction and world X. The sweep order
            // set here decides the order in which isovist points are added.
            var sortedList =
                
                Corners.OrderBy(corner =>
                        Vector3d.VectorAngle(corner.Pos - origin, Vector3d.XAxis, Plane.WorldXY))
                    .ToList();

            SortedCorners = sortedList;
            for (var i = 0;
                 i < sortedList.Count;
                 i++)
            {
                var corner = sortedList[i];
                var directionToPt = corner.Pos - origin;
                var angleToX = Vector3d.VectorAngle(directionToPt, Vector3d.XAxis, Plane.WorldXY);

                var isMeshInt =
                    Util.MeshRay(directionToPt, origin, BarrierMesh, maxRadius, LengthTol, out var ptRayhit);

                // A miss, or a hit no nearer than the corner minus LengthTol, is taken to be the
                // corner itself. Only a clearly nearer hit remains as an occluder.
                if (ptRayhit == Point3d.Unset)
                {
                    ptRayhit = corner.Pos;
                }
                else
                {
                    var distToC = origin.DistanceTo(corner.Pos);
                    if (origin.DistanceTo(ptRayhit) > (distToC - LengthTol))
                    {
                        //FailSafe for when the rayhit is basically the point itself
                        //The failsafe is only activated if the rayhit was longer than the corner
                        //otherwise it means there was actually an obstacle just in front of it.
                        ptRayhit = corner.Pos;
                    }
                }

                // Every corner contributes a ray point here, including occluded corners, before
                // the visibility test below.
                xPoints.Add(ptRayhit);
                var isInRayHit = origin.DistanceTo(ptRayhit) <
                                 (origin.DistanceTo(corner.Pos) - LengthTol);

                // The corner is occluded because a wall lies more than LengthTol in front of it.
                if (isInRayHit) continue;

                if (!corner.IsConcave)
                {
                    // Both angles are measured from the direction back toward the origin. If
                    // either reaches the corner's opening angle, the sight line passes outside the
                    // wedge and continues beyond the corner.
                    var angleFromRayCastToDirectionA =
                        Vector3d.VectorAngle(-directionToPt, corner.DirectionA);
                    var angleFromRayCastToDirectionB =
                        Vector3d.VectorAngle(-directionToPt, corner.DirectionB);

                    if (angleFromRayCastToDirectionA >= corner.Angle ||
                        angleFromRayCastToDirectionB >= corner.Angle) // computaionally cheaper comparison
                    {
                        // Needs two points for visibilities
                        var crossset =
                            Vector3d.CrossProduct(directionToPt, corner.Bisector);

                        // The sign of the cross product tells which side of the bisector the sight
                        // line passes. That side determines whether the shadow point comes before
                        // or after the corner in the sweep.
                        var clockwiseCheck = true;
                        if (crossset.Z < 0)
                        {
                            clockwiseCheck = false;
                        }


                        // Casts a second ray from the corner onward along the same sight direction
                        // to find where the view lands behind it.
                        bool isObsCorner =
                            Util.MeshRay(directionToPt, corner.Pos, BarrierMesh, maxRadius, LengthTol,
                                out var rayHitAtCorner);

                        // isoOne is the shadow point behind the corner, and isoTwo is the corner
                        // itself. Both take the current count as their index, and whichever is
                        // added second is incremented by one.
                        IsoPoint isoOne = new IsoPoint(corner, rayHitAtCorner,
                            Util.PointToPoint64(rayHitAtCorner, PrecisionScaling), directionToPt,
                            isoPointsLocal.Count, false, false, new Line(),
                            null);
                        if (isObsCorner)
                        {
                            xPoints.Add(rayHitAtCorner);
                        }

                        IsoPoint isoTwo = new IsoPoint(corner, corner.Pos,
                            Util.PointToPoint64(corner.Pos,
                                PrecisionScaling),
                            directionToPt, isoPointsLocal.Count, !clockwiseCheck,
                            clockwiseCheck, new Line(corner.Pos, rayHitAtCorner));

                        if (clockwiseCheck) //list needs to be filled first with the rayhit one
                        {
                            if (isObsCorner) //only if isObs due to logic of point visibilty
                            {
                                isoPointsLocal.Add(isoOne);

                                // Keeps the indices consecutive: the shadow point gets n and the
                                // corner gets n+1.
                                isoTwo.Index += 1;

                                isoPointsLocal.Add(isoTwo);
                            }
                            else
                            {
                                isoPointsLocal.Add(isoTwo);
                            }
                        }
                        else //list needs to prepare the corner one first 
                        {
                            if (isObsCorner)
                            {
                                isoPointsLocal.Add(isoTwo);
                                isoOne.Index += 1;
                                isoPointsLocal.Add(isoOne);
                            }
                            else
                            {
                                isoPointsLocal.Add(isoTwo);
                            }
                        }
                    }
                    else // hitcorner, not visible
                    {
                        // The sight line falls inside the corner's wedge, so only the corner point
                        // is kept.
                        IsoPoint isoTwo = new IsoPoint(corner, corner.Pos,
                            Util.PointToPoint64(corner.Pos,
                                PrecisionScaling),
                            directionToPt, isoPointsLocal.Count, false,
                            false, new Line());
                        isoPointsLocal.Add(isoTwo);
                    }
                }
                else
                {
                    // A visible concave corner contributes only its own position.
                    IsoPoint isoOne = new IsoPoint(corner, corner.Pos,
                        Util.PointToPoint64(corner.Pos,
                            PrecisionScaling),
                        directionToPt, isoPointsLocal.Count, false,
                        false, new Line());
                    isoPointsLocal.Add(isoOne);
                }
            }

            return new Isovist(origin, isoPointsLocal, PrecisionScaling, index);
        }

        /// <summary>
        /// Tests whether a line crosses any wall, ignoring contact at its ends. Both ends are
        /// pulled in by four times the active document's model relative tolerance, which requires
        /// an open active document.
        /// </summary>
        public bool IsLineIntersecting(Line line)
        {
            var tol = RhinoDoc.ActiveDoc.ModelRelativeTolerance * 4;

            Vector3d segmentDir = line.Direction;
            segmentDir.Unitize();
            Vector3d offsetVec = segmentDir * tol;

            Point3d shortenedStart = line.From + offsetVec;
            Point3d shortenedEnd = line.To - offsetVec;

            Line shortenedLine = new Line(shortenedStart, shortenedEnd);
            var faceIds = Intersection.MeshLine(BarrierMesh, shortenedLine, out _);
            if (faceIds.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A point on the boundary or on an obstacle edge counts as inside the space. Only strictly
        /// outside the boundary or strictly inside an obstacle returns false.
        /// </summary>
        public bool IsPointInSpace(Point3d point)
        {
            if (Bound.ToPolylineCurve().Contains(point, Plane.WorldXY, 0.0001) == PointContainment.Outside)
                return false;
            foreach (var obstacle in Obstacles.Select(o => o.ToPolylineCurve()))
            {
                if (obstacle.Contains(point, Plane.WorldXY, 0.0001) == PointContainment.Inside) return false;
            }

            return true;
        }

        /// <summary>
        /// Splits the space with the given curves plus the boundary and obstacle outlines, then
        /// returns each region's polyline tagged with its region index. Regions that trace an
        /// obstacle outline are dropped.
        /// </summary>
        public List<(int, Polyline)> GetBooleanRegions(List<Curve> splitters)
        {
            List<(int, Polyline)> innerRegions = new List<(int, Polyline)>();
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<Curve> boundaryCrvs = new List<Curve>(splitters);
            boundaryCrvs.Add(new PolylineCurve(Bound));

            foreach (var obs in Obstacles)
            {
                boundaryCrvs.Add(new PolylineCurve(obs));
            }

            // combineRegions is false and no sample points are given, so every enclosed region is
            // returned separately. This uses the active document's absolute tolerance.
            var boolRegions = Curve.CreateBooleanRegions(boundaryCrvs, Plane.WorldXY, new List<Point3d>(), false,
                tol);

            if (boolRegions != null && boolRegions.RegionCount > 0)
            {
                for (int i = 0; i < boolRegions.RegionCount; i++)
                {
                    // One region can yield several curves, such as an outer loop and its holes.
                    // Each curve is kept with the same index i, and curves that are not polylines
                    // are dropped.
                    foreach (var region in boolRegions.RegionCurves(i))
                    {
                        if (region.TryGetPolyline(out var poly))
                        {
                            innerRegions.Add((i, poly));
                        }
                    }
                }
            }

            var iRegionsUnifiedCornersAndNoObstacles = new List<(int, Polyline)>();

            for (int i = 0; i < innerRegions.Count; i++)
            {
                var pointsRegion = innerRegions[i].Item2.ToList();
                bool flagBreak = false;
                foreach (var obstacle in Obstacles)
                {
                    // Comparison happens only when the vertex counts match. An exact
                    // vertex-by-vertex match is tried first, then a cyclic comparison catches the
                    // same ring starting at a different vertex.
                    if (pointsRegion.Count == obstacle.Count)
                    {
                        //Check if the obstacle AND the boundary are the same thing when they're not just shifted.
                        bool isEqual = true;
                        for (int j = 0; j < pointsRegion.Count; j++)
                        {
                            if (pointsRegion[j] != obstacle[j])
                            {
                                isEqual = false;
                                break;
                            }
                        }

                        if (isEqual)
                        {
                            flagBreak = true;
                            break;
                        } 
                        
                        if (Util.AreCyclicallyEquivalent(pointsRegion, obstacle.ToList()))
                        {
                            flagBreak = true;
                            break;
                        }
                    }
                }

                if (!flagBreak)
                {
                    iRegionsUnifiedCornersAndNoObstacles.Add(innerRegions[i]);
                }
            }

            return iRegionsUnifiedCornersAndNoObstacles;
        }


        /// <summary>
        /// Builds a quad grid spanning the boundary's bounding box on the boundary's planar
        /// surface. It removes faces crossed by walls when asked, and always removes faces whose
        /// centre lies outside the boundary or inside an obstacle.
        /// </summary>
        public static Mesh CreateSpaceGridMesh(Environment enviro, double cellSize, bool removeIntersecting)
        {
            var meshSpaceGrid = new Mesh();
            var obsCurves = new List<PolylineCurve>();

            foreach (var obs in enviro.Obstacles)
            {
                obsCurves.Add(obs.ToPolylineCurve());
            }

            var crvBound = enviro.Bound.ToPolylineCurve();
            //Creating the surface to sample points on it.
            var planarBreps = Brep.CreatePlanarBreps(crvBound, 0.01);

            // Exactly one planar brep with exactly one surface is required; otherwise an exception
            // is thrown.
            if (planarBreps.Length > 1)
            {
                throw new Exception("Creation of surface from input boundary failed");
            }

            if (planarBreps.First().Surfaces.Count > 1)
            {
                throw new Exception("Creation of surface from input boundary failed");
            }

            // The surface is sampled without regard to its trims. Points therefore cover its full
            // parameter domain and are culled later.
            var boundBrepFace = planarBreps.First().Surfaces.First();

            var boundBox = crvBound.GetBoundingBox(true);
            // For example, a bounding box of 10.2 × 4.9 with a cellSize of 1 gives 10 × 5 cells
            // and 11 × 6 vertices. A count that rounds to zero leaves no faces in that direction.
            var numberOfCellsX = Convert.ToInt32(Math.Round(boundBox.Diagonal.X / cellSize));
            var numberofCellsY = Convert.ToInt32(Math.Round(boundBox.Diagonal.Y / cellSize));
            var pts = new List<Point3d>();

            // Vertices are added row by row over i, so vertex (i, j) has index i*(ny+1)+j.
            for (int i = 0; i <= numberOfCellsX; i++)
            {
                for (int j = 0; j <= numberofCellsY; j++)
                {
                    // Find the normalized parameters:
                    double u = boundBrepFace.Domain(0).Min +
                               (boundBrepFace.Domain(0).Max - boundBrepFace.Domain(0).Min) * i /
                               numberOfCellsX;
                    double v = boundBrepFace.Domain(1).Min +
                               (boundBrepFace.Domain(1).Max - boundBrepFace.Domain(1).Min) * j /
                               numberofCellsY;

                    // Get the point on the surface at those parameters:
                    Point3d site = boundBrepFace.PointAt(u, v);
                    pts.Add(site);
                }
            }

            foreach (var pt in pts)
            {
                meshSpaceGrid.Vertices.Add(pt);
            }


            for (int i = 0; i < numberOfCellsX; i++)
            {
                for (int j = 0; j < numberofCellsY; j++)
                {
                    // For example, with ny = 5 the cell at i = 1, j = 2 uses A = 8, B = 9, C = 14
                    // and D = 15. The face order A, B, D, C walks the quad's perimeter.
                    var A = i * (numberofCellsY + 1) + j;
                    var B = i * (numberofCellsY + 1) + j + 1;
                    var C = (i + 1) * (numberofCellsY + 1) + j;
                    var D = (i + 1) * (numberofCellsY + 1) + j + 1;

                    meshSpaceGrid.Faces.AddFace(A, B, D, C);
                }
            }

            // Collects the faces hit by the boundary or any obstacle polyline into a set, so
            // shared faces are deleted once.
            if (removeIntersecting)
            {
                var curvesToCut = new List<Polyline>() { enviro.Bound };
                curvesToCut.AddRange(enviro.Obstacles);

                HashSet<int> facesToRemove = new HashSet<int>();
                foreach (var curve in curvesToCut)
                {
                    Intersection.MeshPolyline(meshSpaceGrid, curve.ToPolylineCurve(), out int[] indicesPolyline);
                    if (indicesPolyline is not null)
                    {
                        foreach (var index in indicesPolyline)
                        {
                            facesToRemove.Add(index);
                        }
                    }
                }

                meshSpaceGrid.Faces.DeleteFaces(facesToRemove);
            }

            //Also removing any remaining faces that are too close to the obstacles or the boundary
            //We're bound to the limit of the cell size currently, meaning that we cannot have
            //a very high precision grid without generating way more faces.
            List<int> facesToRemoveAfterwards = new List<int>();

            // faceCount follows the face index in the mesh as it stands after the optional
            // deletion above, because the loop walks the current face list.
            var faceCount = 0;
            int removedFaceCountB = 0;
            int removedFaceCountObs = 0;
            // The advantage of doing this is that it won't be needed to do so at the isovist gen levels or path finding
            // Which speeds up the process quite substantially
            foreach (var face in meshSpaceGrid.Faces)
            {
                var facesIndices = new[] { face.A, face.B, face.C, face.D };
                List<Point3d> facePts = new List<Point3d>();
                foreach (var index in facesIndices)
                {
                    facePts.Add(meshSpaceGrid.Vertices[index]);
                }

                Point3d avgPoint = new Point3d(0, 0, 0);
                foreach (var pt in facePts)
                {
                    avgPoint += pt;
                }

                // Every face is a quad, so this is the average of its four corners.
                avgPoint /= facePts.Count;
                if (crvBound.Contains(avgPoint, Plane.WorldXY, 0.0001) == PointContainment.Outside)
                {
                    facesToRemoveAfterwards.Add(faceCount);
                    removedFaceCountB++;
                }

                // A centre inside any obstacle marks the face, and the loop stops at the first
                // obstacle found.
                foreach (var obsCurve in obsCurves)
                {
                    if (obsCurve.Contains(avgPoint, Plane.WorldXY, 0.0001) == PointContainment.Inside)
                    {
                        facesToRemoveAfterwards.Add(faceCount);
                        removedFaceCountObs++;
                        break;
                    }
                }

                faceCount++;
            }

            meshSpaceGrid.Faces.DeleteFaces(facesToRemoveAfterwards);
            return meshSpaceGrid;
        }

        //Util Test Zone
        public List<Corner> GetConcaveCorners()
        {
            // Filters Corners in their stored order.
            List<Corner> concaveCorners = new List<Corner>();
            foreach (var corner in Corners)
            {
                if (corner.IsConcave)
                {
                    concaveCorners.Add(corner);
                }
            }

            return concaveCorners;
        }

        public List<Corner> GetConvexCorners()
        {
            List<Corner> convexCorners = new List<Corner>();
            foreach (var corner in Corners)
            {
                if (!corner.IsConcave)
                {
                    convexCorners.Add(corner);
                }
            }

            return convexCorners;
        }

        /// <summary>
        /// Returns the first corner in Corners order that lies within tolerance, not necessarily
        /// the nearest one.
        /// </summary>
        public bool IsPtCorner(Point3d pt, double tolerance, out Corner corner)
        {
            corner = null;
            foreach (var cpt in Corners)
            {
                if (cpt.Pos.DistanceTo(pt) < tolerance)
                {
                    corner = cpt;
                    return true;
                }
            }

            return false;
        }


        public bool IsPtConcaveCorner(Point3d pt, out Corner corner)
        {
            corner = null;
            foreach (var cpt in Corners)
            {
                // Uses exact point equality, so pt must carry the same coordinates as a stored
                // corner position, for example one taken from Corners.
                if (cpt.IsConcave && cpt.Pos == pt)
                {
                    corner = cpt;
                    return true;
                }
            }

            return false;
        }

        public bool IsPtConvexCorner(Point3d pt, out Corner corner)
        {
            corner = null;
            foreach (var cpt in Corners)
            {
                if (!cpt.IsConcave && cpt.Pos == pt)
                {
                    corner = cpt;
                    return true;
                }
            }

            return false;
        }

        public bool GetCornerFromPt(Point3d pt, out Corner foundCorner)
        {
            foundCorner = null;
            foreach (var cpt in Corners)
            {
                if (cpt.Pos == pt)
                {
                    foundCorner = cpt;
                    return true;
                }
            }

            return false;
        }

        public bool PtInBarrierProximity(Point3d pt, out Point3d fixedPt)
        {
            fixedPt = Point3d.Unset;
            // Looks for a barrier point within 2×LengthTol. If found, the result is pushed off the
            // wall along the mesh normal there, scaled by 4×LengthTol.
            var meshPt = BarrierMesh.ClosestMeshPoint(pt, LengthTol * 2);
            if (meshPt is not null)
            {
                var normalVec = BarrierMesh.NormalAt(meshPt);
                fixedPt = meshPt.Point + normalVec * LengthTol * 4;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the same isovist as IsovistFromRayCast, but only for corners within maxRadius,
        /// with per-corner work run in parallel. Occluded corners contribute nothing, not even a
        /// ray point.
        /// </summary>
        public Isovist IsovistFromRayCastOptimized(Point3d origin, double maxRadius, out List<Point3d> xPoints,
             out List<Corner> SortedCorners, int index = -1, bool usePrecisionReducer = false)
        {
             xPoints = new List<Point3d>();
            var finalIsoPoints = new List<IsoPoint>();
            var maxRadiusSq = maxRadius * maxRadius;

            // Filtrar os candidatos, usando o list e buffer para evitar "enumerationmodified" exceptions. 
            var candidates = new List<(Corner corner, Vector3d directionToPt, double distSq)>(Corners.Count);
            foreach (var corner in Corners)
            {
                // Squared distances avoid a square root for each corner.
                double dSq = origin.DistanceToSquared(corner.Pos);
                if (dSq <= maxRadiusSq)
                {
                    candidates.Add((corner, corner.Pos - origin, dSq));
                }
            }

            // Ordenar
            candidates.Sort((a, b) =>
            {
                // Atan2 returns angles in -π..π, so the sweep runs counter-clockwise from just
                // below the negative X direction.
                double angleA = Math.Atan2(a.directionToPt.Y, a.directionToPt.X);
                double angleB = Math.Atan2(b.directionToPt.Y, b.directionToPt.X);
                return angleA.CompareTo(angleB);
            });

            SortedCorners = candidates.Select(x => x.corner).ToList();
            // Each iteration writes only its own slot of results, so the sorted order is preserved
            // without locking.
            var results = new IsovistResult[candidates.Count];

            // Parallel.For faz um loop para calcular os fazes do isovist, partindo do pressuposto que não tem relação entre pontos ainda. 
            System.Threading.Tasks.Parallel.For(0, candidates.Count, i =>
            { 

                var candidate = candidates[i];
                
                results[i] = CalculateCornerVisibility(origin, candidate.corner, candidate.directionToPt, 
                    candidate.distSq, BarrierMesh, maxRadius, LengthTol);
            });

            //Agregar Resultado. 
            foreach (var res in results)
            {
                // Slots for occluded corners stay invalid and are skipped.
                if (res.IsValid)
                {
                    xPoints.Add(res.RayHitPt);
                    
                    foreach (var iso in res.GeneratedIsoPoints)
                    {
                        // The placeholder index of -1 is replaced with consecutive positions in
                        // the final list.
                        iso.Index = finalIsoPoints.Count;
                        finalIsoPoints.Add(iso);
                    }
                }
            }

            return new Isovist(origin, finalIsoPoints, PrecisionScaling, index);
        }

        //Helper Local do IsovistFromRayCastOptimized();
        private IsovistResult CalculateCornerVisibility(Point3d origin, Corner corner, Vector3d toCorner, 
            double distSq, Mesh barrierMesh, double maxRadius, double lengthTol)
        {
            var result = new IsovistResult
            {
                GeneratedIsoPoints = new List<IsoPoint>(),
                RayHitPt = Point3d.Unset,
                IsValid = false
            };

            // Repeats the per-corner logic of IsovistFromRayCast for one corner and returns its
            // points, which are indexed later by the caller.
            double distToCorner = Math.Sqrt(distSq);

            // Raycast
            bool isMeshInt = Util.MeshRay(toCorner, origin, barrierMesh, maxRadius, lengthTol, out var ptRayhit);

            // A miss, or a hit no nearer than the corner minus LengthTol, snaps to the corner.
            if (!isMeshInt || ptRayhit == Point3d.Unset) ptRayhit = corner.Pos;
            else  if (origin.DistanceTo(ptRayhit) > (distToCorner - lengthTol)) ptRayhit = corner.Pos;
            

            // A clearly nearer hit means the corner is hidden, so the invalid default result is
            // returned.
            if (origin.DistanceTo(ptRayhit) < (distToCorner - lengthTol))
            {
                return result; 
            }

            result.RayHitPt = ptRayhit;
            result.IsValid = true;

            // Cálculo de Visibilidade
            if (corner.IsConcave)
            {
                // A visible concave corner yields only its own point.
                result.GeneratedIsoPoints.Add(new IsoPoint(corner, corner.Pos, 
                    Util.PointToPoint64(corner.Pos, PrecisionScaling), toCorner, -1, false, false, new Line(), null));
                return result;
            }

            // Convex
            double angleToDirA = Vector3d.VectorAngle(-toCorner, corner.DirectionA);
            double angleToDirB = Vector3d.VectorAngle(-toCorner, corner.DirectionB);

            // The sight line passes outside the corner's wedge, so a shadow point behind the
            // corner may be added.
            if (angleToDirA >= corner.Angle || angleToDirB >= corner.Angle)
            {
                var cross = Vector3d.CrossProduct(toCorner, corner.Bisector);
                // Gives the same side test as IsovistFromRayCast, where clockwiseCheck is also
                // true for Z >= 0.
                bool clockwiseCheck = cross.Z >= 0; 

                // Pre-cálculo do ponto da sombra (Straight Shadow)
                bool isObsCorner = Util.MeshRay(toCorner, corner.Pos, barrierMesh, maxRadius, lengthTol, out var rayHitAtCorner);
                
                // Construção dos Pontos
                var isoOne = new IsoPoint(corner, rayHitAtCorner,
                    Util.PointToPoint64(rayHitAtCorner, PrecisionScaling), toCorner,
                    -1, false, false, new Line(), null);

                var isoTwo = new IsoPoint(corner, corner.Pos,
                    Util.PointToPoint64(corner.Pos, PrecisionScaling),
                    toCorner, -1, !clockwiseCheck, clockwiseCheck, 
                    new Line(corner.Pos, rayHitAtCorner));

                //Adição em ordem correta (ao contrário de antes)
                if (!clockwiseCheck)
                {
                    // The pair order is flipped relative to IsovistFromRayCast, consistent with
                    // this method's Atan2 sweep direction.
                    if (isObsCorner)
                    {
                        result.GeneratedIsoPoints.Add(isoOne);
                        result.GeneratedIsoPoints.Add(isoTwo);
                    }
                    else
                    {
                        result.GeneratedIsoPoints.Add(isoTwo);
                    }
                }
                else
                {
                    if (isObsCorner)
                    {
                        result.GeneratedIsoPoints.Add(isoTwo);
                        result.GeneratedIsoPoints.Add(isoOne);
                    }
                    else
                    {
                        result.GeneratedIsoPoints.Add(isoTwo);
                    }
                }
            }
            else
            {
                result.GeneratedIsoPoints.Add(new IsoPoint(corner, corner.Pos,
                    Util.PointToPoint64(corner.Pos, PrecisionScaling),
                    toCorner, -1, false, false, new Line()));
            }

            return result;
        }

        /// <summary>
        /// A per-corner result. IsValid is false when the corner is occluded, and
        /// GeneratedIsoPoints holds zero, one or two points in sweep order.
        /// </summary>
        private struct IsovistResult
        {
            public bool IsValid;
            public Point3d RayHitPt;
            public List<IsoPoint> GeneratedIsoPoints;
        }
    }
}
