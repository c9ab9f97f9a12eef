using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Core.Routing;
using Microsoft.Msagl.Layout.Layered;
using NetTopologySuite;
using NetTopologySuite.Algorithm;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.Observers;
using QuikGraph.Algorithms.Search;
using Rhino.Geometry;
using Point = Microsoft.Msagl.Core.Geometry.Point;
using Polyline = Rhino.Geometry.Polyline;
using Curve = Microsoft.Msagl.Core.Geometry.Curves.Curve;

namespace Talmeren
{
    public class SeqGraph : BidirectionalGraph<int, Edge<int>>
    {
        /// <summary>The root vertex of this SeqGraph.</summary>
        public int Root { get; } = -1;
        /// <summary>Values of the vertices. It is possible that not all vertices have labels.</summary>
        public Dictionary<int, string> VertexLabels { get; } = new Dictionary<int, string>();
        /// <summary>Ranks, or depths of vertices.</summary>
        public Dictionary<int, int> VertexRanks { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Constructs a new SeqGraph object from given network.
        /// </summary>
        /// <param name="root">The root vertex of the network.</param>
        /// <param name="graph">The network to convert from.</param>
        /// <param name="vertexLabels">The labels of the network.</param>
        public SeqGraph(int root, BidirectionalGraph<int, Edge<int>> graph, Dictionary<int, string> vertexLabels)
        {
            Root = root;

            foreach (var vertex in graph.Vertices)
                AddVertex(vertex);
            foreach (var edge in graph.Edges)
                AddEdge(new Edge<int>(edge.Source, edge.Target));

            // Add labels from the original graph to the new one.
            foreach (var vertex in graph.Vertices)
                VertexLabels.Add(vertex, "NN");
            // Every label key must already be a vertex. Vertices without a given label keep "NN".
            foreach (var pair in vertexLabels)
            {
                if (!Vertices.Contains(pair.Key))
                    throw new Exception($"Vertex label key '{pair.Key}' does not exist in the graph vertices");
                VertexLabels[pair.Key] = pair.Value;
            }

            // Ranks are computed once, here. Edges added later do not update VertexRanks, and the
            // copy constructor leaves VertexRanks empty.
            AssignMaxRanks();
        }

        public SeqGraph(SeqGraph toCopy)
        {
            Root = toCopy.Root;
            foreach (var vertex in toCopy.Vertices)
                AddVertex(vertex);
            foreach (var edge in toCopy.Edges)
                AddEdge(new Edge<int>(edge.Source, edge.Target));
        }

        /// <summary>
        /// Assigns ranks using BFS. In this version, the rank of a vertex is the length of the shortest path to that vertex from the root.
        /// </summary>
        private void AssignSimpleRanks()
        {
            Queue<int> toVisit = new Queue<int>();

            // Set root rank to 0 and add it to be visited next
            VertexRanks[Root] = 0;
            toVisit.Enqueue(Root);

            while (toVisit.Count > 0)
            {
                int current = toVisit.Dequeue();
                int currentRank = VertexRanks[current];

                TryGetOutEdges(current, out var outEdges);
                foreach (var edge in outEdges)
                {
                    int target = edge.Target;
                    if (!VertexRanks.ContainsKey(target))
                    {
                        VertexRanks[target] = currentRank + 1;
                        toVisit.Enqueue(target);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns ranks using BFS. The rank of each vertex reached from the root will be equal to the length of the longest path to that vertex from the root. 
        /// Ranks can be checked via <see cref="VertexRanks"/> property.
        /// </summary>
        private void AssignMaxRanks()
        {
            // Every vertex starts at rank 0. A vertex that is never dequeued, because it cannot be
            // reached from Root or because one of its in-edges is never processed, keeps rank 0.
            foreach (var vertex in Vertices)
                VertexRanks[vertex] = 0;

            // dict: vertex u -> its remaining "incoming edges to see" count
            var inDegree = new Dictionary<int, int>();
            // inDegree counts all in-edges, including those from vertices the walk never reaches.
            // Such a target never drops to zero and so is never expanded.
            foreach (var v in Vertices) inDegree[v] = 0;
            foreach (var e in Edges) inDegree[e.Target]++;

            var q = new Queue<int>();
            // A vertex is enqueued only when its last in-edge has been seen. Its rank is therefore
            // final before its own out-edges are relaxed, and it ends as the longest path length
            // from Root. Example: with 0→1, 0→2 and 1→2, vertex 2 waits for both edges and gets
            // rank 2, not 1.
            q.Enqueue(Root);

            while (q.Count > 0)
            {
                int u = q.Dequeue();
                // foreach out‐edge (u → v): update rank & "kill" u→v
                TryGetOutEdges(u, out var outEdges);
                foreach ( var e in outEdges)
                {
                    int v = e.Target;

                    // (1) v proposes rank parent + 1, keep max
                    VertexRanks[v] = Math.Max(VertexRanks[v], VertexRanks[u] + 1);

                    // (2) we've now processed u→v, so decrement inDegree[v]
                    if (--inDegree[v] == 0)
                        q.Enqueue(v);
                }
            }
        }

        /// <summary>
        /// Builds an undirected copy in which every edge also appears reversed, so a shortest path
        /// can step either way. Each step of that path is then checked against this graph: steps
        /// along an original edge count as outDistance, and the others count as inDistance. Both
        /// are zero when source equals target. It throws when no path links the two vertices in
        /// either direction.
        /// </summary>
        public void SequesterDistance(int source, int target, out int outDistance, out int inDistance)
        {
            outDistance = 0;
            inDistance = 0;

            if (source == target)
                return;

            // Make a new graph that adds reversed forms of all edges, and checking the shortest path between given vertices.
            SeqGraph reversedSeqGraph = new (this);
            // The edges are snapshotted with ToList first because they are added to the same graph
            // while looping.
            var reversedEdges = reversedSeqGraph.Edges.ToList();
            foreach (var edge in reversedEdges)
                reversedSeqGraph.AddEdge(new(edge.Target, edge.Source));
            var algorithm = reversedSeqGraph.ShortestPathsDijkstra(GetStep, source);

            // Example: with 0→1 and 0→2, the path from 1 to 2 runs 1→0 (reversed) and then 0→2
            // (original), giving outDistance 1 and inDistance 1.
            if (algorithm(target, out var path))
            {
                foreach (var edge in path)
                {
                    // Check whether edge exists in the original edge direction (original)
                    if (ContainsEdge(edge.Source, edge.Target))
                        outDistance++;
                    // Check whether edge exists in the reversed edge direction (reverse)
                    else
                        inDistance++;
                }
            }
            else
                throw new Exception($"Could not find a path between vertices '{source}' and '{target}'");
        }

        /// <summary>
        /// Every step costs 1, so Dijkstra returns the path with the fewest edges.
        /// </summary>
        private static double GetStep(Edge<int> edge) => 1;

        /// <summary>
        /// Returns all vertices that are sequestered by the input vertex.<para/>
        /// Only the input vertex should not have parents.
        /// </summary>
        /// <param name="v">The vertex to start from.</param>
        public List<int> GetSequestered(int v)
        {
            var list = new List<int>();

            // discovered keeps vertices reached by several paths from being expanded twice. The
            // input vertex itself is left out of the result.
            var discovered = new HashSet<int>();
            Stack<int> stack = new Stack<int>();
            stack.Push(v);

            while (stack.Count > 0)
            {
                int current = stack.Pop();
                if (discovered.Add(current))
                { 
                    // Push all out-edge targets to the stack
                    var outEdges = OutEdges(current);
                    foreach (var edge in outEdges)
                        stack.Push(edge.Target);
                }
            }

            // Exclude the input vertex and fill the list.
            foreach (var vertex in discovered)
                if (vertex != v)
                    list.Add(vertex);

            return list;
        }

        /// <summary>
        /// Returns all leaf vertices that are sequestered by the input vertex.<para/>
        /// Note that only the input vertex should not have parents.
        /// </summary>
        public List<int> GetLeaves(int v)
        {
            var allSequestered = GetSequestered(v);
            var leaves = new List<int>();

            foreach (int sequestered in allSequestered)
                // If the number of out edges is 0, add it to the leaves
                if (TryGetOutEdges(sequestered, out var outEdges) && !outEdges.Any())
                    leaves.Add(sequestered);

            if (leaves.Count == 0)
                throw new Exception("Cannot calculate average leaf depth: no leaves found in the graph.");

            return leaves;
        }

        /// <summary>
        /// This graph must follow the rule of only containing single root. You can use <c>GetSequestered</c> method to find whether this SeqGraph has a single sequestered collection, and use its root to call this method.
        /// This method calculates the average leaf depth (number of ascent edges).
        /// </summary>
        public double GetAverageLeafDepth()
        {
            double sumOfDepths = 0;

            // The average is taken over leaves reachable from Root, using the longest-path ranks
            // from AssignMaxRanks.
            var leaves = GetLeaves(Root);
            foreach (var leaf in leaves)
                sumOfDepths += VertexRanks[leaf];

            return sumOfDepths / leaves.Count;
        }

        /// <summary>
        /// Returns the largest amount of vertices that share the same rank.
        /// </summary>
        public int GetMaxBreadth()
        {
            // Vertices share a rank group with vertices of equal rank, so vertices left at rank 0
            // are counted together with Root.
            return VertexRanks.GroupBy(x => x.Value).Max(g => g.Count());
        }

        /// <summary>
        /// Returns the amount of maximum paths in parallel.
        /// </summary>
        public int GetMaxParallelism()
        {
            // Assign dense indices 0..n-1 to all vertices
            int n = Vertices.Count();
            var idx = Vertices
                .Select((v, i) => new { v, i })
                .ToDictionary(x => x.v, x => x.i);

            // Build adjacency list of “u → v”
            var adj = new List<int>[n];
            for (int i = 0; i < n; i++) adj[i] = new List<int>();
            foreach (var e in Edges)
            {
                int u = idx[e.Source], v = idx[e.Target];
                adj[u].Add(v);
            }

            int[] matchTo = Enumerable.Repeat(-1, n).ToArray();
            int matching = 0;

            for (int u = 0; u < n; u++)
            {
                // A fresh visited array for each left vertex lets every augmenting search try all
                // right vertices once.
                var visited = new bool[n];
                if (CanMatch(u, adj, visited, matchTo))
                    matching++;
            }

            // By Dilworth’s theorem: minimum path cover = N − maximum matching
            return n - matching;
        }

        /// <summary>
        /// This is an augmenting-path step. It takes a free v, or moves v's current partner to
        /// another v, and then assigns v to u. match is indexed by the right-side vertex.
        /// </summary>
        private static bool CanMatch(int u, List<int>[] adj, bool[] visited, int[] match)
        {
            foreach (var v in adj[u])
            {
                if (visited[v]) continue;
                visited[v] = true;
                // if v not matched or we can re-match its current partner
                if (match[v] < 0 || CanMatch(match[v], adj, visited, match))
                {
                    match[v] = u;
                    return true;
                }
            }

            return false;
        }

        public Dictionary<int, Point3d> LayoutGraph(Point3d origin, double xSpacing, double ySpacing, double nodeRadius, out List<Polyline> edgesPolylines)
        {
            var geometryGraph = new GeometryGraph();

            var nodeMap = new Dictionary<int, Node>();
            // Nodes start as circles at the origin, and the layout moves them. UserData carries
            // the vertex id so that positions can be mapped back afterwards.
            foreach (var vertex in Vertices)
            {
                var node = new Node(CurveFactory.CreateCircle(nodeRadius, new Point(0, 0)))
                {
                    UserData = vertex,
                };
                geometryGraph.Nodes.Add(node);
                nodeMap[vertex] = node;
            }

            foreach (var edge in Edges)
            {
                if (nodeMap.TryGetValue(edge.Source, out var sourceNode) && nodeMap.TryGetValue(edge.Target, out var targetNode))
                {
                    var geometryEdge = new Microsoft.Msagl.Core.Layout.Edge(sourceNode, targetNode);
                    geometryGraph.Edges.Add(geometryEdge);
                }
            }

            var settings = new SugiyamaLayoutSettings()
            {
                RandomSeedForOrdering = 1,
                EdgeRoutingSettings = new EdgeRoutingSettings { EdgeRoutingMode = EdgeRoutingMode.Spline },
                NodeSeparation = xSpacing,
                LayerSeparation = ySpacing,
            };
            var layout = new LayeredLayout(geometryGraph, settings);
            layout.Run();

            var verticesDictionary = new Dictionary<int, Point3d>(VertexCount);
            foreach (var node in geometryGraph.Nodes)
            {
                var boundingBox = node.BoundingBox;
                var center = boundingBox.Center;

                if (node.UserData is int vertexID)
                    verticesDictionary[vertexID] = new(center.X, center.Y, 0);
            }

            // Move the layout to origin
            var diff = origin - verticesDictionary[Root];
            foreach (int key in verticesDictionary.Keys.ToList())
                verticesDictionary[key] = verticesDictionary[key] + diff;

            // Extract the curves
            edgesPolylines = new();
            foreach (var edge in geometryGraph.Edges)
            {
                var polyline = new Polyline();
                if (edge.Curve is LineSegment ls)
                {
                    polyline.Add(new(ls.Start.X, ls.Start.Y, 0));
                    polyline.Add(new(ls.End.X, ls.End.Y, 0));
                }
                else if (edge.Curve is Curve curve)
                {
                    // Spline edges expose their routed points through SmoothedPolyline. When it is
                    // absent, only the endpoints are used.
                    if (edge.EdgeGeometry.SmoothedPolyline != null)
                    {
                        foreach (Point vertex in edge.EdgeGeometry.SmoothedPolyline)
                            polyline.Add(new(vertex.X, vertex.Y, 0));
                    }
                    else
                    {
                        polyline.Add(new(curve.Start.X, curve.Start.Y, 0));
                        polyline.Add(new(curve.End.X, curve.End.Y, 0));
                    }
                }
                else
                    throw new Exception($"Edge had unrecognized type: '{edge.GetType()}'");
                edgesPolylines.Add(polyline);
            }

            // Move the edges to origin
            foreach (var polyline in edgesPolylines)
                for (int i = 0; i < polyline.Count; i++)
                    polyline[i] += diff;

            return verticesDictionary;
        }

        /// <summary>
        /// Note: This variant aids visualization of rank, but it may break the 
        /// pleasant edge routing layout.
        /// </summary>
        public Dictionary<int, Point3d> LayoutGraphGemini(Point3d origin, double xSpacing, double ySpacing, double nodeRadius, out List<Polyline> edgesPolylines)
        {
            // 1) Build MSAGL GeometryGraph
            var geometryGraph = new GeometryGraph();
            var nodeMap = new Dictionary<int, Node>();

            foreach (var vertex in Vertices)
            {
                var node = new Node(CurveFactory.CreateCircle(nodeRadius, new Point(0, 0)))
                {
                    UserData = vertex
                };
                geometryGraph.Nodes.Add(node);
                nodeMap[vertex] = node;
            }

            foreach (var edge in Edges)
            {
                if (nodeMap.TryGetValue(edge.Source, out var sourceNode) &&
                    nodeMap.TryGetValue(edge.Target, out var targetNode))
                {
                    var geometryEdge = new Microsoft.Msagl.Core.Layout.Edge(sourceNode, targetNode);
                    geometryGraph.Edges.Add(geometryEdge);
                }
            }

            // 2) Configure the Sugiyama layout with layer pinning
            var settings = new SugiyamaLayoutSettings()
            {
                RandomSeedForOrdering = 1,
                NodeSeparation = xSpacing,
                LayerSeparation = ySpacing,
                EdgeRoutingSettings = new EdgeRoutingSettings { EdgeRoutingMode = EdgeRoutingMode.Spline }
            };

            // Group nodes by their computed rank (layer)
            foreach ( var byRank in VertexRanks.GroupBy(x => x.Value) )
            {
                // Find all MSAGL nodes that correspond to vertices on this layer
                var nodesOnLayer = byRank.Select(x => nodeMap[x.Key]).ToArray();

                // Pin this set of nodes to the same layer in the layout
                settings.PinNodesToSameLayer(nodesOnLayer);
            }

            // 3) Run the layout
            var layout = new LayeredLayout(geometryGraph, settings);
            layout.Run();

            var verticesDictionary = new Dictionary<int, Point3d>(VertexCount);
            foreach (var node in geometryGraph.Nodes)
            {
                var boundingBox = node.BoundingBox;
                var center = boundingBox.Center;

                if (node.UserData is int vertexID)
                    verticesDictionary[vertexID] = new Point3d(center.X, center.Y, 0);
            }

            // Move the layout to origin
            var diff = origin - verticesDictionary[Root];
            // The keys are copied with ToList because the dictionary is written to while
            // enumerating them.
            foreach (var key in verticesDictionary.Keys.ToList())
                verticesDictionary[key] += diff;

            // Extract the curves
            edgesPolylines = new();
            foreach (var edge in geometryGraph.Edges)
            {
                var polyline = new Polyline();
                if (edge.EdgeGeometry.SmoothedPolyline != null)
                {
                    foreach (var vertex in edge.EdgeGeometry.SmoothedPolyline)
                        polyline.Add(new Point3d(vertex.X, vertex.Y, 0));
                }
                else
                {
                    // Fallback for simple edges
                    polyline.Add(new Point3d(edge.Curve.Start.X, edge.Curve.Start.Y, 0));
                    polyline.Add(new Point3d(edge.Curve.End.X, edge.Curve.End.Y, 0));
                }
                // Move the edges to origin
                for (int i = 0; i < polyline.Count; i++)
                    polyline[i] += diff;
                edgesPolylines.Add(polyline);
            }

            return verticesDictionary;
        }
    }
}
