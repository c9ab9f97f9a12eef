/*
 * Builds a medial-axis graph from a set of polyline cells. Cells with a point inside the
 * environment's polygon are sorted by how many convex and concave corners their vertices touch.
 * Every segment shared by two such cells becomes an MAPart vertex, and parts whose curves meet end
 * to end are joined by edges. Only the largest weakly connected component is kept, and concave
 * parts can then be dropped. VertexPartDic maps each vertex ID to its part and is filled together
 * with Graph through AddVertex. Two further constructors build a graph over the same parts, and
 * CreateMAPosition locates a point on the nearest part.
 */
using Clipper2Lib;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.ConnectedComponents;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren
{
    /// <summary>
    /// Axes built from one another share the same MAPart objects, because the copy constructors
    /// store the existing references.
    /// </summary>
    public class MedialAxis
    {
        /// <summary>
        /// Vertices are part IDs. Only weak connectivity is read in this class.
        /// </summary>
        public BidirectionalGraph<int, Edge<int>> Graph { get; protected set; }
        private Environment Environment { get; }
        /// <summary>
        /// Can hold IDs that are no longer in Graph. Removing the smaller components deletes
        /// vertices from Graph only, while CondenseConcaveParts removes them from both.
        /// </summary>
        public Dictionary<int, MAPart> VertexPartDic { get; } = new();
        public MedialAxis(Environment enviro, List<Polyline> cells, List<int> siteIndices, bool condenseConcave)
        {
            this.Environment = enviro;
            Graph = new BidirectionalGraph<int, Edge<int>>();
            // Order matters: parts are made from the cells, and edges are searched only once every
            // part exists as a vertex.
            List<MACell> maCells = CreateMACells(cells, siteIndices);
            CreateMAParts(maCells);
            CreateMAEdges();

            // Keeps only the largest weakly connected component. With component sizes 5, 8 and 8,
            // the strict greater-than test picks the first 8-vertex component (index 1), and the
            // other two are removed.
            WeaklyConnectedComponentsAlgorithm<int, Edge<int>> weaklyConnectedAlgorithm = new WeaklyConnectedComponentsAlgorithm<int, Edge<int>>(Graph);
            weaklyConnectedAlgorithm.Compute();
            if (weaklyConnectedAlgorithm.ComponentCount > 1)
            {
                int maxCount = int.MinValue;
                int maxGraphIndex = -1;
                for (int i = 0; i < weaklyConnectedAlgorithm.Graphs.Length; i++)
                {
                    BidirectionalGraph<int, Edge<int>> graph = weaklyConnectedAlgorithm.Graphs[i];
                    if (graph.VertexCount > maxCount)
                    {
                        maxCount = graph.VertexCount;
                        maxGraphIndex = i;
                    }
                }
                for (int i = 0; i < weaklyConnectedAlgorithm.Graphs.Length; i++)
                {
                    BidirectionalGraph<int, Edge<int>> graph = weaklyConnectedAlgorithm.Graphs[i];
                    if (i != maxGraphIndex)
                    {
                        foreach (int vertex in graph.Vertices)
                        {
                            // RemoveVertex also drops the vertex's edges, but its entry in
                            // VertexPartDic stays.
                            Graph.RemoveVertex(vertex);
                        }
                    }
                }

            }
            // Runs after the component filter, so its removals can leave the graph in more than
            // one component.
            if (condenseConcave)
            {
                CondenseConcaveParts();
            }
        }

        /// <summary>
        /// Copies only the vertices now in toCopy.Graph, so dictionary entries left by component
        /// removal are not carried over. The parts themselves are shared, not cloned.
        /// </summary>
        public MedialAxis(MedialAxis toCopy)
        {
            this.Environment = toCopy.Environment;
            Graph = new BidirectionalGraph<int, Edge<int>>();
            foreach (int vertex in toCopy.Graph.Vertices)
            {
                MAPart maPart = toCopy.VertexPartDic[vertex];
                this.AddVertex(vertex, maPart);
            }
            Graph.AddVertexRange(Graph.Vertices);
            foreach (Edge<int> edge in toCopy.Graph.Edges)
            {
                // Edges are rebuilt as new Edge objects with the same ends, so edge objects are
                // not shared with the source graph.
                Graph.AddEdge(new Edge<int>(edge.Source, edge.Target));
            }
        }

        /// <summary>
        /// Keeps only sequence-graph vertices that have a part here. An edge is kept when both
        /// its ends are known.
        /// </summary>
        public MedialAxis(MedialAxis MA, SeqGraph seqGraph)
        {
            this.Environment = MA.Environment;
            Graph = new BidirectionalGraph<int, Edge<int>>();
            foreach (int vertex in seqGraph.Vertices)
            {
                if (MA.VertexPartDic.ContainsKey(vertex))
                {
                    MAPart maPart = MA.VertexPartDic[vertex];
                    this.AddVertex(vertex, maPart);
                }
            }
            Graph.AddVertexRange(Graph.Vertices);
            // Membership is tested against MA.VertexPartDic rather than MA.Graph. The same test
            // guarded vertex insertion above, so both ends are present when AddEdge runs.
            foreach (Edge<int> edge in seqGraph.Edges)
            {
                if (MA.VertexPartDic.ContainsKey(edge.Source) && MA.VertexPartDic.ContainsKey(edge.Target))
                {
                   Graph.AddEdge(new Edge<int>(edge.Source, edge.Target));
                }
            }
        }

        /// <summary>
        /// Keeps Graph and VertexPartDic in step. An existing key has its part replaced.
        /// </summary>
        public void AddVertex(int v, MAPart part)
        {
            Graph.AddVertex(v);
            VertexPartDic[v] = part;
        }

        /// <summary>
        /// Returns one MACell per qualifying cell. Index i ties each cell to siteIndices[i], so
        /// both lists must be aligned, and siteIndices must be at least as long as cells.
        /// </summary>
        private List<MACell> CreateMACells(List<Polyline> cells, List<int> siteIndices)
        {
            List<MACell> maCells = new List<MACell>();
            for (int i = 0; i < cells.Count; i++)
            {
                Polyline cell = cells[i];
                Util.PolylineToPolygon(cell);
                bool include = false;
                // A cell is used when any of its points gets result 1 from IsPointInPaths.
                // Checking stops at the first such point.
                foreach (Point3d pt in cell)
                {
                    if (Util.IsPointInPaths(Util.PointToPoint64(pt, this.Environment.PrecisionScaling), this.Environment.PolygonPaths) == 1)
                    {
                        include = true;
                        break;
                    }
                }
                if (include)
                {
                    List<bool> cellPtsInsidePolygon = new List<bool>();
                    List<Corner> convexCorners = new List<Corner>();
                    List<Corner> concaveCorners= new List<Corner>();
                    // The last point is skipped and treated as the repeat of the first in a closed
                    // cell. Appending the first flag afterwards closes the flag list the same way.
                    for (int j = 0; j < cell.Count - 1; j++)
                    {
                        var cellPt = cell[j];
                        int insidePolyResult = Util.IsPointInPaths(Util.PointToPoint64(cellPt, this.Environment.PrecisionScaling), this.Environment.PolygonPaths);
                        cellPtsInsidePolygon.Add(insidePolyResult == 1);
                        // Each vertex that sits on a polygon corner counts towards either the
                        // convex or the concave tally.
                        if (this.Environment.GetCornerFromPt(cellPt, out Corner corner))
                        {
                            if (!corner.IsConcave)
                            {
                                convexCorners.Add(corner);
                            }
                            else
                            {
                                concaveCorners.Add(corner);
                            }
                        }
                    }
                    cellPtsInsidePolygon.Add(cellPtsInsidePolygon.First());
                    MACell cellType = null;
                    // Only four corner mixes make a cell: two convex, two concave, one of each, or
                    // one convex alone. Any other mix, such as no corners or three, drops the cell
                    // through continue.
                    if (convexCorners.Count == 2 && concaveCorners.Count == 0)
                    {
                        cellType = new ConvexConvexCell(convexCorners.First(), convexCorners.Last(), siteIndices[i], cell, this.Environment);
                    }
                    else if (concaveCorners.Count == 2 && convexCorners.Count == 0)
                    {
                        cellType = new ConcaveConcaveCell(concaveCorners.First(), concaveCorners.Last(), siteIndices[i], cell, this.Environment);
                    }
                    else if (concaveCorners.Count == 1 && convexCorners.Count == 1)
                    {
                        cellType = new ConvexConcaveCell(convexCorners.First(), concaveCorners.Last(), siteIndices[i], cell, this.Environment);
                    }
                    else if (convexCorners.Count == 1 && concaveCorners.Count == 0)
                    {
                        cellType = new ConvexCell(convexCorners.First(), siteIndices[i], cell, this.Environment);
                    }
                    else
                    {
                        continue;
                    }
                    maCells.Add(cellType);
                }

            }
            return maCells;

        }

        /// <summary>
        /// Compares every unordered pair of cells once (j starts after i) and every segment pair
        /// between them, so the cost grows with the square of both counts. Each equal segment
        /// becomes one part whose ID is the current vertex count, so IDs run 0, 1, 2 in creation
        /// order.
        /// </summary>
        private void CreateMAParts(List<MACell> maCells)
        {
            for (int i = 0; i < maCells.Count; i++)
            {
                MACell maCell1 = maCells[i];
                for (int j = i + 1; j < maCells.Count; j++)
                {
                    MACell maCell2 = maCells[j];
                    for (int k = 0; k < maCell1.MASegments.Count; k++)
                    {
                        Line segment1 = maCell1.MASegments[k];
                        // The site object for a segment is cast to Line in every branch that uses
                        // it, so it must be a boxed Line there.
                        object object1 = maCell1.SegmentSiteDic[segment1];

                        for (int m = 0; m < maCell2.MASegments.Count; m++)
                        {
                            Line segment2 = maCell2.MASegments[m];
                            object object2 = maCell2.SegmentSiteDic[segment2];
                            if (Util.AreLinesEqual(segment1, segment2))
                            {
                                MAPart maPart;
                                // Create a new MAPart with the segment and the two MACells
                                bool type1IsConvex = maCell1 is ConvexCell;
                                bool type2IsConvex = maCell2 is ConvexCell;
                                bool isPtConcave1 = this.Environment.IsPtConcaveCorner(segment1.From, out Corner conCorner1);
                                bool isPtConcave2 = this.Environment.IsPtConcaveCorner(segment1.To, out Corner conCorner2);
                                // A concave corner at either end of the segment takes priority
                                // over the cell types tested below.
                                if (isPtConcave1 || isPtConcave2)
                                {
                                    // Unboxing gives a local copy of the Line struct, so Flip
                                    // changes only the value passed to ConcavePart, not the
                                    // dictionary entry. Each site is turned so that its To end is
                                    // a concave corner.
                                    Line site1 = (Line)object1;
                                    if (!this.Environment.IsPtConcaveCorner(site1.To, out Corner _))
                                    {
                                        site1.Flip();
                                        
                                    }
                                    Line site2 = (Line)object2;
                                    if (!this.Environment.IsPtConcaveCorner(site2.To, out Corner _))
                                    {
                                        site2.Flip();
                                       
                                    }
                                    // The medial segment is also a copy and is flipped when needed
                                    // so it starts at the concave corner. If only From is concave,
                                    // it already does.
                                    Line medialSegment = segment1;
                                    if (isPtConcave2) medialSegment.Flip();
                                    // If both ends are concave corners, the corner at the To end
                                    // is used, where the flipped segment starts.
                                    Corner concaveCorner = conCorner2 ?? conCorner1;
                                    maPart = new ConcavePart(this.Graph.VertexCount, concaveCorner, site1, site2, maCell1, maCell2, new LineCurve(medialSegment));
                                }
                                else if (type1IsConvex && type2IsConvex)
                                {
                                    ConvexCell convexCell1 = (ConvexCell)maCell1;
                                    ConvexCell convexCell2 = (ConvexCell)maCell2;
                                    maPart = new ConvexConvexPart(this.Graph.VertexCount, convexCell1, convexCell2, new LineCurve(segment1));

                                }
                                else if (type1IsConvex || type2IsConvex)
                                {
                                    // The convex cell supplies the corner side, and the site line
                                    // comes from the other cell.
                                    ConvexCell convexCell = type1IsConvex ? (ConvexCell)maCell1 : (ConvexCell)maCell2;
                                    MACell lineCell = type1IsConvex ? maCell2 : maCell1;
                                    object line = type1IsConvex ? object2 : object1;
                                    maPart = new ConvexLinePart(this.Graph.VertexCount, (Line)line, convexCell, lineCell, new LineCurve(segment1));
                                }
                                else
                                {
                                    maPart = new LineLinePart(this.Graph.VertexCount, (Line)object1, (Line)object2, maCell1, maCell2, new LineCurve(segment1));
                                }
                                this.AddVertex(maPart.ID, maPart);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Joins every pair of parts whose medial curves share an endpoint within 1e-3, testing all
        /// four start/end combinations. For example, an end at (1,0,0) and a start at (1,0.0005,0)
        /// are 0.0005 apart and get an edge. Each pair is tested once, so an edge runs from the
        /// earlier to the later vertex in this list.
        /// </summary>
        private void CreateMAEdges()
        {
            List<int> vertices = this.Graph.Vertices.ToList();
            for (int i = 0; i < vertices.Count; i++)
            {
                MAPart part1 = this.VertexPartDic[vertices[i]];
                for (int j = i + 1; j < vertices.Count; j++)
                {
                    MAPart part2 = this.VertexPartDic[vertices[j]];
                    // A part without a curve stops construction with an exception rather than
                    // being skipped.
                    if (part1.Medial == null || part2.Medial == null)
                        throw new Exception("Medial axis part has null medial axis curve");
                    Point3d part1_start = part1.Medial.PointAtStart;
                    Point3d part1_end = part1.Medial.PointAtEnd;

                    Point3d part2_start = part2.Medial.PointAtStart;
                    Point3d part2_end = part2.Medial.PointAtEnd;

                    if (part1_start.DistanceTo(part2_start) < 1e-3 || part1_start.DistanceTo(part2_end) < 1e-3 ||
                        part1_end.DistanceTo(part2_start) < 1e-3 || part1_end.DistanceTo(part2_end) < 1e-3)
                    {
                        Graph.AddEdge(new Edge<int>(part1.ID, part2.ID));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the position on the part whose medial curve lies closest to pt. On a tie the
        /// first part wins. An empty graph leaves nearest null, so the final call fails.
        /// </summary>
        public MAPosition CreateMAPosition(Point3d pt, string name = "NN")
        {
            MAPart nearest = null;
            double shortestDistance = double.MaxValue;
            foreach(int v in Graph.Vertices)
            {
                MAPart part = VertexPartDic[v];

                // The curve parameter of the closest point is turned back into a point to measure
                // the distance to pt.
                part.Medial.ClosestPoint(pt, out double pos);
                Point3d ptOnCrv = part.Medial.PointAt(pos);
                double distance = ptOnCrv.DistanceTo(pt);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    nearest = part;
                }
            }
            return nearest.GetMAPosition(pt, name);
        }

        /// <summary>
        /// Removes every ConcavePart vertex from both Graph and VertexPartDic, together with its
        /// edges. The neighbouring parts are not linked to each other in its place.
        /// </summary>
        public void CondenseConcaveParts()
        {
            var concaveParts = from v in this.Graph.Vertices
                               where this.VertexPartDic[v] is ConcavePart
                               select v;
            // The IDs are materialized first, because removing vertices while enumerating
            // Graph.Vertices would change the collection being read.
            var concaveList = concaveParts.ToList();
            foreach (int concaveVertex in concaveList)
            {
                var outEdges = this.Graph.OutEdges(concaveVertex).ToList();
                var inEdges = this.Graph.InEdges(concaveVertex).ToList();
                this.Graph.RemoveVertex(concaveVertex);
                this.VertexPartDic.Remove(concaveVertex);

            }
        }
    }
}
