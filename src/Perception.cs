/*
 * Builds a cell-based perception model of a plan: each face of the input mesh becomes a cell,
 * cells are handed to the arrangement's settings by point-in-polygon tests, and each setting then
 * gets its own mesh and its boundary cells. From these, two directed graphs between settings are
 * derived: access edges from unobstructed lines between boundary cells, and vision edges counting
 * cells seen past the barrier mesh. The constructor runs these steps in a fixed order, because
 * each step reads state the previous one wrote on the settings: Cells, BoundMesh, each cell's
 * MeshFace and BoundaryCells. The public Get methods only read the two finished graphs to give
 * exposure, outlook, vision and distance figures for a setting or a cluster.
 */
using NetTopologySuite.Geometries;
using QuikGraph;
using QuikGraph.Algorithms.ShortestPath;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Talmeren
{
    public class Perception
    {
        #region PROPERTIES

        public Arrangement Arrangement { get; }
        public Environment Environment { get; }
        public Mesh SpaceMesh { get; }

        // EDITABLES
        public AdjacencyGraph<Cell, SCEdge> CellGraph { get; } = new();

        /// <summary>
        /// Vertices are the settings other than the root; each access edge is added in both
        /// directions with the same distance and counts.
        /// </summary>
        public BidirectionalGraph<ISpace, SAccess> SettingAccess { get; } = new();
        /// <summary>
        /// Holds a directed edge A to B when at least one cell of B is seen from a cell of A; its
        /// count is how many of B's cells are seen.
        /// </summary>
        public BidirectionalGraph<ISpace, SVision> SettingVision { get; } = new();

        // STATICS
        public double CellArea { get; } = 1;

        /// <summary>
        /// Total floor area covered by the cell mesh, set once in the constructor.
        /// </summary>
        public double TotalArea { get; } = -1;

        /// <summary>
        /// Timing messages for the constructor's two phases.
        /// </summary>
        public List<string> Logs { get; } = new();

        #endregion


        #region CONSTRUCTORS

        /// <summary>
        /// Runs the whole pipeline eagerly, so a constructed instance is complete. spaceMesh needs
        /// at least one face, since First() on its faces throws otherwise, and construction throws
        /// when any non-root setting gets no cells.
        /// </summary>
        public Perception(Arrangement arr, Environment enviro, Mesh spaceMesh)
        {
            Logs.Clear();

            Arrangement = arr;
            Environment = enviro;

            SpaceMesh = spaceMesh;
            // Cell size comes from the first face only, as the product of its A to B and B to C
            // edge lengths, which is the area of a rectangular quad; e.g. sides 0.5 and 0.5 give
            // 0.25. Every face is then treated as having this size.
            var pointA = SpaceMesh.Vertices[SpaceMesh.Faces.First().A];
            var pointB = SpaceMesh.Vertices[SpaceMesh.Faces.First().B];
            var pointC = SpaceMesh.Vertices[SpaceMesh.Faces.First().C];
            CellArea = pointA.DistanceTo(pointB) * pointB.DistanceTo(pointC);

            #region ADD CELLS TO GRAPH
            // Cell index follows face order, so cell k wraps face k.
            var index = 0;
            for (int i = 0; i < SpaceMesh.Faces.Count; i++)
            {
                var face = SpaceMesh.Faces[i];
                Cell c = new(SpaceMesh.Faces.GetFaceCenter(i), index, face);
                index++;

                this.CellGraph.AddVertex(c);
            }

            // e.g. 400 faces of 0.25 each give a total of 100.
            TotalArea = SpaceMesh.Faces.Count * CellArea;

            #endregion

            #region ADD SPACES TO GRAPH

            // Higher levels come first, and this order decides which setting claims a cell when
            // polygons overlap, because AssignCellsToSpaces removes claimed cells. The root is
            // left out of both setting graphs.
            var sortedSettings = this.Arrangement.Vertices.OrderByDescending(x => x.Level).ToList();
            sortedSettings.Remove(this.Arrangement.Root);

            foreach (var sett in sortedSettings)
            {
                SettingAccess.AddVertex(sett);
                SettingVision.AddVertex(sett);
            }

            #endregion

            // Order matters: meshes need assigned cells, boundary detection needs the meshes and
            // the remapped cell faces, and the access step needs boundary cells.
            Stopwatch stopwatch = Stopwatch.StartNew();
            AssignCellsToSpaces(sortedSettings);
            CreateSpaceMeshes();
            AssignBoundaryCells();
            stopwatch.Stop();
            Logs.Add($"Assigning cells to spaces took: {stopwatch.Elapsed.TotalSeconds} seconds");

            stopwatch.Restart();
            ComputeSettingAccess();
            ComputeSettingVisionParallel();
            stopwatch.Stop();
            Logs.Add($"ComputeVision took: {stopwatch.Elapsed.TotalSeconds} seconds");
        }

        #endregion


        #region METHODS

        // Assign cells into each setting.
        private void AssignCellsToSpaces(List<Setting> sortedSettings)
        {
            // Working copy of the unclaimed cells; the graph itself is not changed.
            var remainingCells = new List<Cell>(this.CellGraph.Vertices);
            // Add cells to spaces based on position inside.
            foreach (var item in sortedSettings)
            {
                foreach (var cell in remainingCells)
                {
                    // Only the face centre's X and Y are tested. Under NTS Contains, a centre
                    // lying exactly on the polygon's boundary is not contained.
                    if (item.NTSPolygon.Contains(new NetTopologySuite.Geometries.Point(cell.Position.X, cell.Position.Y)))
                    {
                        item.Cells.Add(cell);
                    }
                }

                if (item.Cells.Count == 0)
                {
                    // Stops construction entirely: a setting whose polygon holds no
                    // still-unclaimed cell centre cannot be modeled.
                    throw new Exception($"Setting {item.Name} has no assigned cells.");
                }

                // Removal happens after the scan because a List cannot be changed while it is
                // being enumerated.
                foreach (var cellToBRemoved in item.Cells)
                {
                    remainingCells.Remove(cellToBRemoved);
                }
            }
        }

        // Create the mesh for each setting so they perceive the space.
        private void CreateSpaceMeshes()
        {
            // SettingVision holds the same settings as SettingAccess, so this covers every
            // non-root setting.
            foreach (var space in SettingVision.Vertices)
            {
                if (space.Cells.Count == 0)
                {
                    continue;
                }

                Mesh mesh = new();

                // Collects the distinct global vertex indices used by the setting's faces; a
                // triangle repeats C as D, and corners shared by neighbouring cells are kept once
                // by the set.
                var ids = new HashSet<int>();
                foreach (var cell in space.Cells)
                {
                    ids.Add(cell.MeshFace.A);
                    ids.Add(cell.MeshFace.B);
                    ids.Add(cell.MeshFace.C);
                    ids.Add(cell.MeshFace.D);
                }

                var faceIds = ids.ToList();
                // Maps each global vertex index to its index in the new mesh; e.g. global 57 might
                // become local 3.
                var currVertexMap = new Dictionary<int, int>();
                foreach (var faceId in faceIds)
                {
                    var point = (Point3d)this.SpaceMesh.Vertices[faceId];
                    var meshVertexId = mesh.Vertices.Add(point);
                    currVertexMap[faceId] = meshVertexId;
                }

                // Faces are rebuilt from local indices, so corners shared in SpaceMesh stay shared
                // in the setting's mesh.
                foreach (var cell in space.Cells)
                {
                    // Update the mesh face for the new space mesh
                    var f = cell.MeshFace;
                    var newFace = new MeshFace(currVertexMap[f.A], currVertexMap[f.B], currVertexMap[f.C], currVertexMap[f.D]);
                    mesh.Faces.AddFace(newFace);
                    // Overwrites the cell's face with the local one. AssignBoundaryCells relies on
                    // this to match cells against BoundMesh faces, and the cell no longer refers
                    // to SpaceMesh vertex indices.
                    cell.MeshFace = newFace;
                }

                mesh.Normals.ComputeNormals();
                mesh.Compact();
                space.BoundMesh = mesh;

                // Create boundary
                var crvs = new List<PolylineCurve>();
                // Naked edges lie on the setting mesh's outer rim or around its holes.
                foreach (var item in mesh.GetNakedEdges())
                {
                    crvs.Add(item.ToPolylineCurve());
                }

                // The joined naked edges can form several loops; only the first joined curve is
                // taken.
                var boundCrv = Curve.JoinCurves(crvs).First();
                if (boundCrv.TryGetPolyline(out var polyline))
                {
                    var outerPoly = new Polygon(Util.PolylineToLinearRing(polyline));
                }
            }
        }

        // Assign cells that are in the boundaries of the space.
        private void AssignBoundaryCells()
        {
            foreach (var space in SettingVision.Vertices)
            {
                // Topology edges merge coincident vertices, so an edge shared by two cells appears
                // once with two connected faces.
                var edges = space.BoundMesh.TopologyEdges;

                var boundaryFaceIndices = new HashSet<int>();

                for (int i = 0; i < edges.Count; i++)
                {
                    var connectedFaces = edges.GetConnectedFaces(i);
                    if (connectedFaces.Length == 1) // Boundary edge has only one connected face
                    {
                        boundaryFaceIndices.Add(connectedFaces[0]);
                    }
                }

                // A cell whose face touches the rim only at a corner has no single-face edge, so
                // it is not a boundary cell.
                foreach (var boundFaceIndex in boundaryFaceIndices)
                {
                    var boundFace = space.BoundMesh.Faces[boundFaceIndex];
                    foreach (var cell in space.Cells)
                    {
                        // MeshFace compares by its four indices, and this matches because
                        // CreateSpaceMeshes stored the local face on each cell.
                        if (boundFace == cell.MeshFace)
                        {
                            space.BoundaryCells.Add(cell);
                        }
                    }
                }
            }
        }

        // Compute the access between spaces.
        private void ComputeSettingAccess()
        {
            // The token is never cancelled; the options object also serves as the lock for the
            // shared minima below.
            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = System.Environment.ProcessorCount,
                CancellationToken = new CancellationTokenSource().Token
            };

            // Bounding box of the whole cell mesh, which bounds the outline extrusions below.
            var bbox = new BoundingBox(SpaceMesh.Vertices.ToPoint3dArray());

            // One mesh holding an extruded wall for every setting's outline, the root included,
            // used to count how many outline walls a line crosses.
            var settMesh = new Mesh();
            foreach (var currSett in this.Arrangement.Vertices)
            {
                // We need to create another mesh for this. NTS creates really small gaps between some polygons..
                var settPoly = Mesh.CreateFromCurveExtrusion(currSett.Bound.ToPolylineCurve(), Vector3d.ZAxis, MeshingParameters.DefaultAnalysisMesh, bbox);
                settPoly.Transform(Transform.Translation(0, 0, -0.25));

                settMesh.Append(settPoly);
            }

            foreach (var settPairA in SettingAccess.Vertices)
            {
                foreach (var settPairB in SettingAccess.Vertices)
                {
                    // This is break, not continue: the inner loop stops on reaching A, so B only
                    // ranges over vertices enumerated before A. Each unordered pair is therefore
                    // visited once, and both edge directions are added below.
                    if (settPairA == settPairB)
                    {
                        break;
                    }

                    // cellEdgeCount counts unobstructed lines between boundary cells; only whether
                    // it is non-zero is used.
                    int cellEdgeCount = 0;
                    double minSqDistance = double.MaxValue;
                    int minInBetween = int.MaxValue;
                    double minInBetweenSqDist = double.MaxValue;
                    Line shortestLine = Line.Unset;
                    Line shortestInBetween = Line.Unset;
                    // The counters and minima are shared across parallel iterations, so they are
                    // updated under a lock.
                    Parallel.ForEach(settPairA.BoundaryCells, options, cellA =>
                    {
                        foreach (var cellB in settPairB.BoundaryCells)
                        {
                            var currLine = new Line(cellA.Position, cellB.Position);
                            // A line counts only if it meets no barrier face at all.
                            if (Intersection.MeshLine(this.Environment.BarrierMesh, currLine).Length == 0)
                            {
                                // Number of hits against the outline walls along the line; the
                                // outlines of A and B are part of settMesh as well.
                                int visionBetween = Intersection.MeshLine(settMesh, currLine).Length;
                                var currSqDistance = cellA.Position.DistanceToSquared(cellB.Position);
                                lock (options)
                                {
                                    cellEdgeCount++;

                                    // Keeps the shortest unobstructed line.
                                    if (currSqDistance < minSqDistance)
                                    {
                                        minSqDistance = currSqDistance;
                                        shortestLine = new Line(cellA.Position, cellB.Position);
                                    }

                                    // Keeps the line with the fewest outline crossings, with ties
                                    // going to the shorter line. E.g. two lines with 2 crossings
                                    // and squared lengths 9 and 4 leave the second, in whatever
                                    // order the tasks run, unless both values tie.
                                    if (visionBetween < minInBetween)
                                    {
                                        minInBetween = visionBetween;
                                        minInBetweenSqDist = currSqDistance;
                                        shortestInBetween = new Line(cellA.Position, cellB.Position);
                                    }
                                    else if (visionBetween == minInBetween && currSqDistance < minInBetweenSqDist)
                                    {
                                        minInBetweenSqDist = currSqDistance;
                                        shortestInBetween = new Line(cellA.Position, cellB.Position);
                                    }
                                }
                            }
                        }
                    });

                    // No edge is added when every line between the two sets of boundary cells is
                    // blocked by the barrier.
                    if (cellEdgeCount > 0)
                    {
                        var currDist = Math.Sqrt(minSqDistance);
                        var accessPair = new SAccess(settPairA, settPairB, shortestLine, currDist, shortestInBetween, minInBetween);
                        SettingAccess.AddEdge(accessPair);

                        // Line is a struct, so the edge built above keeps its own copies; the
                        // flipped lines run from B to A for the reverse edge.
                        shortestLine.Flip();
                        shortestInBetween.Flip();
                        var accessPair2 = new SAccess(settPairB, settPairA, shortestLine, currDist, shortestInBetween, minInBetween);
                        SettingAccess.AddEdge(accessPair2);
                    }
                }
            }
        }
        /// <summary>
        /// Access test over all arrangement settings, the root included: a pair of unit-weight
        /// edges is added once an unobstructed line between boundary cells meets the boundary curve
        /// of some third setting.
        /// </summary>
        private void ComputeSettingAccessNew()
        {
            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = System.Environment.ProcessorCount,
                CancellationToken = new CancellationTokenSource().Token
            };

            var bbox = new BoundingBox(SpaceMesh.Vertices.ToPoint3dArray());

            var settMesh = new Mesh();
            foreach (var currSett in this.Arrangement.Vertices)
            {
                // We need to create another mesh for this. NTS creates really small gaps between some polygons..
                var settPoly = Mesh.CreateFromCurveExtrusion(currSett.Bound.ToPolylineCurve(), Vector3d.ZAxis, MeshingParameters.DefaultAnalysisMesh, bbox);
                settPoly.Transform(Transform.Translation(0, 0, -0.25));

                settMesh.Append(settPoly);
            }

            foreach (var settA in this.Arrangement.Vertices)
            {
                foreach (var settB in this.Arrangement.Vertices)
                {
                    // As in ComputeSettingAccess, break limits B to the vertices enumerated before
                    // A.
                    if (settA == settB) 
                        break;

                    // Flag shared by every parallel task; once a task sets it, the others return
                    // at their next check.
                    bool foundAccessEdge = false;
                    Parallel.ForEach(settA.BoundaryCells, options, cellA =>
                    {
                        foreach (var cellB in settB.BoundaryCells)
                        {
                            if (foundAccessEdge) 
                                return;

                            var access = new Line(cellA.Position, cellB.Position);
                            if (Intersection.MeshLine(this.Environment.BarrierMesh, access).Length == 0)
                            {
                                foreach (var currSett in this.Arrangement.Vertices)
                                {
                                    if (currSett == settA || currSett == settB) 
                                        continue;

                                    // Uses 0.001 as both the intersection and the overlap
                                    // tolerance.
                                    var curvIntersection = Intersection.CurveCurve(currSett.BoundCrv, access.ToNurbsCurve(), 0.001, 0.001);
                                    if (curvIntersection.Count > 0)
                                    {
                                        foundAccessEdge = true;
                                        break;
                                    }

                                    if (foundAccessEdge)
                                        break;
                                }

                                if (foundAccessEdge)
                                {
                                    // Edges built here carry unit distance and count and no
                                    // in-between line, so the InBetweenDistance weight would read
                                    // the length of Line.Unset.
                                    // The graph is shared by the parallel tasks, so one task at a
                                    // time adds the pair, once.
                                    lock (options)
                                    {
                                        if (!SettingAccess.ContainsEdge(settA, settB))
                                        {
                                            var accessPair = new SAccess(settA, settB, access, 1, Line.Unset, 1);
                                            SettingAccess.AddEdge(accessPair);
                                            var accessPair2 = new SAccess(settB, settA, access, 1, Line.Unset, 1);
                                            SettingAccess.AddEdge(accessPair2);
                                        }
                                    }
                                    foundAccessEdge = true;
                                    return;
                                }
                            }
                        }
                    });
                }
            }
        }

        // Compute the vision between spaces.
        private void ComputeSettingVisionParallel()
        {
            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = System.Environment.ProcessorCount,
                CancellationToken = new CancellationTokenSource().Token
            };

            // Concurrent dictionary to store results
            var visionEdges = new ConcurrentDictionary<(int, int), SVision>();

            // Prepare a reusable mesh object to avoid repeated duplication
            Mesh tempObsMesh = new Mesh();
            // The barrier mesh is copied, given normals and compacted once here, so each task only
            // has to duplicate a prepared mesh.
            tempObsMesh.Append(Environment.BarrierMesh);
            tempObsMesh.Normals.ComputeNormals();
            tempObsMesh.Compact();

            // Process each source space in parallel
            Parallel.ForEach(SettingVision.Vertices, options, settA =>
            {
                // Duplicate the obstacle mesh for each source space
                Mesh localEnv = tempObsMesh.DuplicateMesh();

                // Each task covers one source setting. Keys are (source Index, target Index), and
                // TryAdd keeps the first edge stored under a key.
                foreach (var settB in SettingVision.Vertices)
                {
                    if (settA == settB) continue;

                    int relationshipCount = 0;

                    // relationshipCount becomes the number of B's cells seen from at least one of
                    // A's cells, since the inner loop stops at the first clear ray; e.g. if 7 of
                    // B's 20 cells have a clear line to some cell of A, the count is 7.
                    foreach (var cellB in settB.Cells)
                    {
                        foreach (var cellA in settA.Cells)
                        {
                            if (cellA == cellB)
                                break;

                            var p0 = cellA.Position;
                            // The direction spans the whole segment, so the ray parameter is 0 at
                            // cellA and 1 at cellB.
                            var v = cellB.Position - p0;

                            double distance = Intersection.MeshRay(
                                localEnv,
                                new Ray3d(p0, v)
                            );

                            // A negative result means the ray hit nothing, and a result above 1
                            // means the first hit lies past cellB; either way the segment is
                            // clear. A hit exactly at 1 counts as blocked.
                            if (distance < 0.0 || distance > 1.0)
                            {
                                relationshipCount++;
                                break;
                            }
                        }
                    }

                    if (relationshipCount > 0)
                    {
                        var key = (settA.Index, settB.Index);
                        var edge = new SVision(settA, settB, relationshipCount);
                        visionEdges.TryAdd(key, edge);
                    }
                }
            });

            // Merge into the graph sequentially
            foreach (var visionEdge in visionEdges.Values)
            {
                // Edges enter the graph on one thread after all tasks have finished, in the
                // dictionary's enumeration order.
                SettingVision.AddEdge(visionEdge);
            }
        }
        /// <summary>
        /// Sequential form of the vision computation, casting rays directly against the barrier
        /// mesh with the same counting rule.
        /// </summary>
        private void ComputeSettingVision()
        {
            foreach (var space in this.SettingVision.Vertices)
            {
                foreach (var item in this.SettingVision.Vertices)
                {
                    if (space == item) continue;

                    var visionLinesCount = 0;
                    foreach (var cellB in item.Cells)
                    {
                        foreach (var cellA in space.Cells)
                        {
                            if (cellA == cellB)
                            {
                                break;
                            }

                            var p1 = cellA.Position;
                            var ray = cellB.Position - p1;

                            var distance = Intersection.MeshRay(this.Environment.BarrierMesh, new Ray3d(p1, ray));
                            if (distance < 0.0 || distance > 1.0)
                            {
                                visionLinesCount++;
                                break;
                            }
                        }
                    }

                    if (visionLinesCount > 0)
                    {
                        this.SettingVision.AddEdge(new SVision(space, item, visionLinesCount));
                    }
                }
            }
        }

        /// <summary>
        /// Computes the exposure and outlook metrics between a pair of spaces.
        /// </summary>
        public void GetPairVision(Setting source, Setting target, bool asCluster,
                                     out double exposure, out double outlook,
                                     out double relExposure, out double relOutlook)
        {
            // initialize outputs
            exposure    = -1;
            relExposure = -1;
            outlook     = -1;
            relOutlook  = -1;

            // if source and target are the same, no exposure/outlook
            if (target == source)
                return;

            // build lists of source-cluster and target-cluster
            var sourceNodes = new List<Setting>();
            var targetNodes = new List<Setting>();

            // In cluster mode each side becomes the setting plus its sequestered settings; if the
            // clusters overlap, all four outputs stay at -1.
            if (asCluster)
            {
                // include source and its sequestered children
                sourceNodes.Add(source);
                foreach (var seq in Arrangement.GetSequestered(source))
                    sourceNodes.Add(seq);

                // if target is already in source cluster, skip
                if (sourceNodes.Contains(target))
                    return;

                // same for target
                targetNodes.Add(target);
                foreach (var seq in Arrangement.GetSequestered(target))
                    targetNodes.Add(seq);

                // if source is in target cluster, skip
                if (targetNodes.Contains(source))
                    return;
            }
            else
            {
                sourceNodes.Add(source);
                targetNodes.Add(target);
            }

            // initialize accumulators
            exposure    = 0;
            relExposure = 0;
            outlook     = 0;
            relOutlook  = 0;

            // accumulate vision counts
            foreach (var s in sourceNodes)
            {
                foreach (var t in targetNodes)
                {
                    // exposure: target → source
                    if (SettingVision.TryGetEdge(t, s, out var visEdgeOut) && visEdgeOut != null)
                    {
                        // Relative exposure divides the seen-cell count by the source's BoundMesh
                        // vertex count, not by its cell count. E.g. 12 seen cells over 30 vertices
                        // add 0.4, and with CellArea 0.25 they add 3 to exposure.
                        relExposure += visEdgeOut.RelationshipCount * 1.0 / s.BoundMesh.Vertices.Count * 1.0;
                        exposure    += visEdgeOut.RelationshipCount * CellArea;
                    }

                    // outlook: source → target
                    if (SettingVision.TryGetEdge(s, t, out var visEdgeIn) && visEdgeIn != null)
                    {
                        // Mirror of the exposure step using the edge from source to target,
                        // normalized by the target's vertex count.
                        relOutlook += visEdgeIn.RelationshipCount * 1.0 / t.BoundMesh.Vertices.Count * 1.0;
                        outlook    += visEdgeIn.RelationshipCount * CellArea;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an n-by-n vision matrix and distance matrix as nested lists, with a row for the
        /// viewing or starting setting and a column for the other setting.
        /// </summary>
        public void GetFunctionalMatrix(out List<List<double>> visionMatrixList, out List<List<double>> distanceMatrixList)
        {
            // The matrices are sized by the arrangement's vertex count, while rows and columns
            // walk SettingVision's vertices in their own order; entries never visited stay 0.
            var n = this.Arrangement.VertexCount;
            double[,] visionMatrix = new double[n, n];
            double[,] distanceMatrix = new double[n, n];

            var row = 0;
            foreach (var settA in this.SettingVision.Vertices)
            {
                var column = 0;
                foreach (var settB in this.SettingVision.Vertices)
                {
                    if (this.SettingVision.TryGetEdge(settA, settB, out var vEdge))
                    {
                        // Fraction of B's cells seen from A; e.g. 5 of 20 gives 0.25. Diagonal
                        // entries are 0 because no self-edges exist.
                        visionMatrix[row, column] = vEdge.RelationshipCount * 1.0 / settB.Cells.Count * 1.0;
                    }
                    else
                    {
                        visionMatrix[row, column] = 0;
                    }

                    if (this.SettingAccess.TryGetEdge(settA, settB, out var aEdge))
                    {
                        // Length of the shortest unobstructed line between the two settings'
                        // boundary cells, not of a path through other settings; it is 0 when no
                        // direct access edge exists.
                        distanceMatrix[row, column] = aEdge.ShortestLine.Length;
                    }
                    else
                    {
                        distanceMatrix[row, column] = 0;
                    }

                    column++;
                }

                row++;
            }

            // Copied out row by row so callers receive plain lists.
            visionMatrixList = new List<List<double>>();
            distanceMatrixList = new List<List<double>>();
            for (int k = 0; k < n; k++)
            {
                var currVRow = new List<double>();
                var currDRow = new List<double>();
                for (int j = 0; j < n; j++)
                {
                    currVRow.Add(visionMatrix[k, j]);
                    currDRow.Add(distanceMatrix[k, j]);
                }

                visionMatrixList.Add(currVRow);
                distanceMatrixList.Add(currDRow);
            }
        }

        /// <summary>
        /// Sums vision among a setting and its sequestered settings, and returns -1 when nothing is
        /// sequestered.
        /// </summary>
        public double GetInnerVision(Setting sett)
        {
            var seq = Arrangement.GetSequestered(sett);
            // sett is added to the list returned by GetSequestered so that it takes part in the
            // pairs.
            seq.Add(sett);
            if (seq.Count == 1)
            {
                return -1;
            }

            double innerVision = 0;
            foreach(var a in seq)
            {
                foreach(var b in seq)
                {
                    if (a == b)
                        continue;

                    // Edge b to a counts a's cells seen from b and is scaled by a's BoundMesh
                    // vertex count. Every ordered pair contributes, so the result is a sum, not a
                    // mean.
                    if (this.SettingVision.TryGetEdge(b, a, out var edge))
                    {
                        innerVision += edge.RelationshipCount * 1.0 / a.BoundMesh.Vertices.Count * 1.0;
                    }
                }
            }

            return innerVision;
        }

        /// <summary>
        /// Sum of shortest-path distances from sett over SettingAccess, divided by the number of
        /// sequestered settings; -1 when none is sequestered.
        /// </summary>
        public double GetInnerDistance(Setting sett, DistanceType type)
        {
            var seq = Arrangement.GetSequestered(sett);
            // The setting itself is not added here, unlike in GetInnerVision, so -1 is returned
            // when no member is sequestered.
            if (seq.Count == 0)
            {
                return -1;
            }

            // The weight stays at one step per edge when type matches none of the three cases.
            var weights = GetStep;
            if (type == DistanceType.DiscreteSteps) weights = GetStep;
            else if (type == DistanceType.PhysicalDistance) weights = GetPhysicalDistance;
            else if (type == DistanceType.InBetweenDistance) weights = GetPhysicalDistanceOfMinimumInBetweenCount;
            DijkstraShortestPathAlgorithm<ISpace, SAccess> dijkstra = new DijkstraShortestPathAlgorithm<ISpace, SAccess>(this.SettingAccess, weights);
            
            double innerDistance = 0;
            // Distances run from sett to every vertex of the access graph, not only to its
            // sequestered settings.
            dijkstra.Compute(sett);
            var distances = dijkstra.GetDistances();
            foreach (var item in distances)
            {
                if (item.Key == sett)
                    continue;

                // Leaves out vertices Dijkstra did not reach, whose distance keeps its very large
                // initial value.
                if (item.Value > 999999)
                    continue;

                innerDistance += item.Value;
            }
            // e.g. reached distances 2, 3 and 5 with two sequestered settings give 10 / 2 = 5.
            innerDistance /= seq.Count;

            return innerDistance;
        }

        /// <summary>
        /// Sums how much of the source side is seen from the target settings, normalized per source
        /// by its BoundMesh vertex count; returns -1 when there is no target.
        /// </summary>
        public double GetSystemExposure(Setting sett, bool asCluster)
        {
            List<ISpace> sourceNodes = new List<ISpace>();
            List<ISpace> targetNodes = new List<ISpace>();
            double sumExposure;
            int i;

            if (asCluster)
            {
                sourceNodes.Add(sett);
                foreach (var seq in Arrangement.GetSequestered(sett))
                {
                    sourceNodes.Add(seq);
                }

                // In cluster mode the targets are the sequestered settings of each vision vertex
                // that lie outside the source cluster; a vertex enters only as another vertex's
                // sequestered setting.
                foreach (var vert in SettingVision.Vertices)
                {
                    // The cast holds because the constructor adds only Setting instances as vision
                    // vertices.
                    var settSeq = Arrangement.GetSequestered((Setting)vert);
                    foreach (var item in settSeq)
                    {
                        if (!sourceNodes.Contains(item))
                        {
                            targetNodes.Add(item);
                        }
                    }
                }
            }
            else
            {
                sourceNodes.Add(sett);
                foreach (var item in SettingVision.Vertices)
                {
                    if (item != sett)
                        targetNodes.Add(item);
                }
            }

            if (targetNodes.Count == 0)
            {
                return -1;
            }

            sumExposure = 0;
            i = 0;
            foreach (var source in sourceNodes)
            {
                foreach (var target in targetNodes)
                {
                    // The edge from target to source counts the source cells seen from the target.
                    if (SettingVision.TryGetEdge(target, source, out var vEdge))
                    {
                        sumExposure += vEdge.RelationshipCount * 1.0 / source.BoundMesh.Vertices.Count * 1.0;
                        i++;
                    }
                }
            }

            return sumExposure;
        }

        /// <summary>
        /// Mirror of GetSystemExposure using edges from source to target, normalized by each
        /// target's BoundMesh vertex count.
        /// </summary>
        public double GetSystemOutlook(Setting sett, bool asCluster)
        {
            List<ISpace> sourceNodes = new List<ISpace>();
            List<ISpace> targetNodes = new List<ISpace>();
            if (asCluster)
            {
                sourceNodes.Add(sett);
                foreach (var seq in Arrangement.GetSequestered(sett))
                {
                    sourceNodes.Add(seq);
                }

                foreach (var vert in SettingVision.Vertices)
                {
                    var settSeq = Arrangement.GetSequestered((Setting)vert);
                    foreach (var item in settSeq)
                    {
                        if (!sourceNodes.Contains(item))
                        {
                            targetNodes.Add(item);
                        }
                    }
                }
            }
            else
            {
                sourceNodes.Add(sett);
                foreach (var item in SettingVision.Vertices)
                {
                    if (item != sett)
                        targetNodes.Add(item);
                }
            }

            if (targetNodes.Count == 0)
            {
                return -1;
            }

            var sumOutlook = 0d;
            var i = 0;
            foreach (var source in sourceNodes)
            {
                foreach (var target in targetNodes)
                {
                    if (SettingVision.TryGetEdge(source, target, out var vEdge))
                    {
                        sumOutlook += vEdge.RelationshipCount * 1.0 / target.BoundMesh.Vertices.Count * 1.0;
                        i++;
                    }
                }
            }

            return sumOutlook;
        }

        /// <summary>
        /// Mean, over the target groups, of the shortest access-graph distance from any source
        /// setting to any member of the group.
        /// </summary>
        public double GetSystemDistance(Setting sett, DistanceType distanceType, bool asCluster)
        {
            List<ISpace> sourceNodes = new List<ISpace>();
            List<List<ISpace>> targetGroups = new List<List<ISpace>>();

            if (asCluster)
            {
                sourceNodes.Add(sett);
                foreach (var seq in Arrangement.GetSequestered(sett))
                {
                    sourceNodes.Add(seq);
                }

                // Returns -1 when the source cluster already has at least as many settings as the
                // access graph holds.
                if (sourceNodes.Count >= this.SettingAccess.VertexCount)
                {
                    return -1;
                }

                // Each access vertex yields one group made of its sequestered settings outside the
                // source cluster; empty groups are dropped.
                foreach (var vert in this.SettingAccess.Vertices)
                {
                    var currGroup = new List<ISpace>();
                    var settSeq = Arrangement.GetSequestered((Setting)vert);
                    foreach (var item in settSeq)
                    {
                        if (!sourceNodes.Contains(item))
                        {
                            currGroup.Add(item);
                        }
                    }

                    if (currGroup.Count != 0)
                        targetGroups.Add(currGroup);
                }
            }
            else
            {
                sourceNodes.Add(sett);
                // Without clustering, every other setting forms its own one-member group.
                foreach (var item in this.SettingAccess.Vertices)
                {
                    if (item != sett)
                        targetGroups.Add(new List<ISpace>() { item });
                }
            }

            if (targetGroups.Count == 0)
            {
                return -1;
            }

            var weights = GetStep;
            if (distanceType == DistanceType.DiscreteSteps)
                weights = GetStep;
            else if (distanceType == DistanceType.PhysicalDistance)
                weights = GetPhysicalDistance;
            else if (distanceType == DistanceType.InBetweenDistance)
                weights = GetPhysicalDistanceOfMinimumInBetweenCount;

            var sumDist = 0d;
            // One algorithm instance is reused, and each Compute call replaces the distances of
            // the previous run.
            var dijkstra = new DijkstraShortestPathAlgorithm<ISpace, SAccess>(this.SettingAccess, weights);
            foreach (var targetGroup in targetGroups)
            {
                double minDist = double.MaxValue;
                foreach (var src in sourceNodes)
                {
                    // Dijkstra is rerun for every source within every group, so the cost grows
                    // with the number of groups times the number of sources.
                    dijkstra.Compute(src);
                    foreach (var trg in targetGroup)
                    {
                        var dist = dijkstra.GetDistance(trg);
                        if (dist < minDist)
                        {
                            minDist = dist;
                        }
                    }
                }

                sumDist += minDist;
            }

            // e.g. group minima of 2 and 4 give 3.
            return sumDist /= targetGroups.Count;
        }

        private static double GetSequesteringStep(Sequester edge) => 1.0;
        /// <summary>
        /// Dijkstra weights: one step per edge, the edge's stored Distance, or the length of its
        /// fewest-crossings line.
        /// </summary>
        private static double GetStep(SAccess edge) => 1.0;
        private static double GetPhysicalDistance(SAccess edge) => edge.Distance;
        private static double GetPhysicalDistanceOfMinimumInBetweenCount(SAccess edge) => edge.ShortestInBetweenLine.Length;
        #endregion
    }
}
