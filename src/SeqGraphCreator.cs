using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Z3;
using Rhino.Geometry;
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.ConnectedComponents;
using QuikGraph.Algorithms.Search;
using QuikGraph.Algorithms.Observers;


namespace Talmeren
{
    /// <summary>
    /// Builds a directed graph over the centre-line network with one extra vertex, Root, linked to
    /// every entrance. Edge directions are then searched so that every vertex is reachable from
    /// Root, there are no loops, and the required label-to-label orders hold.
    /// </summary>
    public class SeqGraphCreator
    {
        public MedialAxis BaseMedialAxis { get; private set; }
        BidirectionalGraph<int, Edge<int>> BaseGraph { get; set; } = new BidirectionalGraph<int, Edge<int>>();
        public Dictionary<int, string> VertexLabelDic { get; } = new Dictionary<int, string>();
        public List<(int, int)> ReachableVertexPairs { get; } = new List<(int, int)>();
        public HashSet<Edge<int>> DeterminedEdges { get; private set; } = new HashSet<Edge<int>>();
        /// <summary>
        /// Root is -1, so no vertex id from the network may be -1. If one were, it would merge with
        /// Root.
        /// </summary>
        public int Root { get; } = -1;


        
        /// <summary>
        /// Throws if the entrance list is null or empty, or if any network vertex ends up with no
        /// edges at all.
        /// </summary>
        public SeqGraphCreator(MedialAxis MA, List<Point3d> entrances, List<Point3d> settingPositions, List<string> settingLabels)
        {

            // Add the Root node
            BaseGraph.AddVertex(Root);

            // Copy vertices and edges from MedialAxis graph
            foreach (var v in MA.Graph.Vertices)
            {
                BaseGraph.AddVertex(v);
            }

            foreach (var e in MA.Graph.Edges)
            {
                // Network edges keep the direction they had in the source graph. Only the edges
                // from Root are fixed at this point.
                BaseGraph.AddEdge(e);
            }


            if (entrances == null)
            {
                throw new ArgumentNullException(nameof(entrances));
            }

            // Ensure at least one entrance is provided.
            if (entrances.Count == 0)
            {
                throw new ArgumentException($"The list of entrances cannot be empty.", nameof(entrances));
            }

            // Create MAPositions for the Entrances
            string label = "entrance";
            var entranceMaPoses = new List<MAPosition>();
            foreach (var ep in entrances)
            {
                // Several entrances may resolve to the same PartID. In that case Root gets
                // parallel edges to that vertex.
                var newPos = MA.CreateMAPosition(ep, label);
                entranceMaPoses.Add(newPos);
                // Add an edge between root and the entrance
                Edge<int> rootToPos = new Edge<int>(Root, newPos.PartID);
                BaseGraph.AddEdge(rootToPos);
                // Root-to-entrance edges are recorded as determined, so the propagation helpers
                // throw rather than reverse them.
                DeterminedEdges.Add(rootToPos);
            }



            foreach (var vertex in BaseGraph.Vertices)
            {
                // Skip the root vertex
                if (vertex == Root) continue;

                // Check for both in-edges and out-edges
                bool hasInEdges = BaseGraph.TryGetInEdges(vertex, out IEnumerable<Edge<int>> inEdges);
                bool hasOutEdges = BaseGraph.TryGetOutEdges(vertex, out IEnumerable<Edge<int>> outEdges);

                // Only a fully isolated vertex is rejected. Degree 1 and higher pass, and
                // connectivity between separate components is not checked here.
                if (!inEdges.Any() && !outEdges.Any())
                {
                    // The vertex is disconnected and not Root
                    throw new Exception($"Vertex '{vertex}' is disconnected from the graph.");
                }
            }
        }

        /// <summary>
        /// As the four-argument constructor, then turns the source/target label pairs into
        /// ReachableVertexPairs and the setting labels into VertexLabelDic.
        /// </summary>
        public SeqGraphCreator(MedialAxis MA, List<Point3d> entrances, List<Point3d> settingPositions, List<string> settingLabels, List<string> sourceLabels, List<string> targetLabels)
            : this(MA, entrances, settingPositions, settingLabels)
        {
            var (pairs, labels) = ProcessReachRules(MA, settingPositions, settingLabels, sourceLabels, targetLabels);
            ReachableVertexPairs.AddRange(pairs);
            foreach (var pair in labels) VertexLabelDic.Add(pair.Key, pair.Value);
        }




        /// <summary>
        /// Determine the directions of the edges in the base graph
        /// Two major tasks:
        /// 1. Assign directions to the edges connected to the root node
        /// 2. Assign directions to the other type one or two edges
        /// </summary>
        private void InitialEdgeDetermination(List<MAPosition> entranceMaPoses)
        {
            // 1. Set up the directions of the edges connected to the root
            foreach (var pos in entranceMaPoses)
            {
                Edge<int> rootToPos = new Edge<int>(Root, pos.PartID);
                DeterminedEdges.Add(rootToPos);
                AssignDirectionFromVertex(pos.PartID, false);
            }
            // 2. Set up the other type 1 or 2 edges directions
            foreach (var v in BaseGraph.Vertices)
            {
                // A vertex with total degree 1 is a dead end. Its chain is oriented towards it, so
                // a walk can end there.
                if (v != Root && BaseGraph.InDegree(v) + BaseGraph.OutDegree(v) == 1)
                {
                    AssignDirectionFromVertex(v, true);
                }
            }
        }


        /// <summary>
        /// Walks outwards from a vertex along chains of degree-2 vertices and fixes each edge it
        /// meets. With assignInwards false, edges point away from the start vertex. With true, they
        /// point towards it. The walk stops at leaves (degree 1) and at branch points (degree 3 or
        /// more), which stay free.
        /// </summary>
        private void AssignDirectionFromVertex(int vertex, bool assignInwards)
        {
            var visited = new HashSet<int>();
            var stack = new Stack<int>();
            stack.Push(vertex);

            while (stack.Count > 0)
            {
                int current = stack.Pop();

                // A vertex can be pushed more than once before it is popped. The set makes each
                // vertex be handled only once.
                if (!visited.Add(current))
                {
                    continue;
                }

                var outEdges = BaseGraph.OutEdges(current).ToList();
                var inEdges = BaseGraph.InEdges(current).ToList();

                if (!assignInwards)
                {
                    // Start from the radiating vertex and move towards the root
                    foreach (var edge in outEdges)
                    {
                        // Mark the edge as determined and it should not be changed in the future
                        DeterminedEdges.Add(edge);

                        if (!visited.Contains(edge.Target))
                        {
                            int degreeTarget = BaseGraph.InDegree(edge.Target) + BaseGraph.OutDegree(edge.Target);
                            // Degree 0 cannot occur for a neighbour, so in effect this continues
                            // only through degree-2 vertices.
                            if (degreeTarget <= 2 && degreeTarget != 1)
                            {
                                stack.Push(edge.Target);
                            }
                        }

                    }
                    foreach (var edge in inEdges)
                    {
                        // The edge from Root is fixed already and runs the right way.
                        if (!visited.Contains(edge.Source) && edge.Source != Root)
                        {
                            // The edge points the wrong way and has already been fixed. Flipping
                            // it would contradict an earlier assignment, so this throws instead.
                            if (DeterminedEdges.Contains(edge))
                            {
                                throw new Exception($"Conflict in edge direction assignment for edge '{edge.Source} -> {edge.Target}'");
                            }

                            // Change the direction of the inward edge
                            BaseGraph.RemoveEdge(edge);
                            var newOutEdge = new Edge<int>(edge.Target, edge.Source);
                            BaseGraph.AddEdge(newOutEdge);

                            // Mark the edge as determined and it should not be changed in the future
                            DeterminedEdges.Add(newOutEdge);

                            int degree2 = BaseGraph.InDegree(edge.Source) + BaseGraph.OutDegree(edge.Source);
                            if (degree2 <= 2 && degree2 != 1)
                            {
                                stack.Push(newOutEdge.Target);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var edge in inEdges)
                    {
                        // Mark the edge as determined and it should not be changed in the future
                        DeterminedEdges.Add(edge);
                        if (!visited.Contains(edge.Source))
                        {
                            int degreeSource = BaseGraph.InDegree(edge.Source) + BaseGraph.OutDegree(edge.Source);
                            if (degreeSource <= 2 && degreeSource != 1)
                            {
                                stack.Push(edge.Source);
                            }
                        }
                    }

                    foreach (var edge in outEdges)
                    {
                        if (!visited.Contains(edge.Target))
                        {
                            if (DeterminedEdges.Contains(edge))
                            {
                                throw new Exception($"Conflict in edge direction assignment for edge '{edge.Source} -> {edge.Target}'");
                            }

                            // Change the direction of the outward edge
                            BaseGraph.RemoveEdge(edge);
                            var newInEdge = new Edge<int>(edge.Target, edge.Source);
                            BaseGraph.AddEdge(newInEdge);

                            // Mark the edge as determined and it should not be changed in the future
                            DeterminedEdges.Add(newInEdge);
                            int degree2 = BaseGraph.InDegree(edge.Target) + BaseGraph.OutDegree(edge.Target);
                            if (degree2 <= 2 && degree2 != 1)
                            {
                                stack.Push(newInEdge.Source);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same idea as AssignDirectionFromVertex, done breadth-first. Each queued item remembers
        /// the vertex it came from, so a degree-2 vertex only looks at its one other neighbour.
        /// </summary>
        private void AssignDirectionFromVertexGemini(int startVertex, bool assignInwards)
        {
            // Helper function to get the degree of any vertex
            int GetTotalDegree(int u) => BaseGraph.InDegree(u) + BaseGraph.OutDegree(u);

            var visited = new HashSet<int>();
            visited.Add(startVertex);

            // Queue will store (VertexToProcess, ComeFromVertex)
            var queue = new Queue<(int toProcess, int fromProcess)>();

            // 1. Initial step: handle the direct neighbors of the startVertex
            var outEdges = BaseGraph.OutEdges(startVertex).ToList();
            var inEdges = BaseGraph.InEdges(startVertex).ToList();

            // We need to keep track of the original direction to refer to later
            var neighborInfo = new List<(int Other, Edge<int> OriginalEdge, bool IsOutEdge)>();
            foreach (var edge in outEdges)
            {
                neighborInfo.Add((edge.Target, edge, true));
            }
            foreach (var edge in inEdges)
            {
                neighborInfo.Add((edge.Source, edge, false));
            }

            foreach (var (other, originalEdge, isOutEdge) in neighborInfo)
            {
                // Outward mode needs every edge as an out-edge of the nearer vertex. Inward mode
                // needs every edge as an in-edge. Any edge that does not match is reversed.
                bool reversalNeeded = (assignInwards) ? isOutEdge : !isOutEdge;

                Edge<int> targetEdge = originalEdge;
                if (reversalNeeded)
                {
                    if (DeterminedEdges.Contains(originalEdge))
                        throw new Exception($"Conflict in edge direction assignment for edge '{originalEdge.Source} -> {originalEdge.Target}'");

                    BaseGraph.RemoveEdge(originalEdge);
                    targetEdge = new Edge<int>(originalEdge.Target, originalEdge.Source);
                    BaseGraph.AddEdge(targetEdge);
                }

                DeterminedEdges.Add(targetEdge);

                if (visited.Add(other))
                {
                    // Only propagate if the neighbor is degree 2
                    if (GetTotalDegree(other) == 2)
                    {
                        // The start vertex itself may have any degree. Only its degree-2
                        // neighbours carry the chain on.
                        queue.Enqueue((other, startVertex));
                    }
                }
            }

            // 2. Propagation loop (BFS-style)
            while (queue.Count > 0)
            {
                var (current, cameFrom) = queue.Dequeue();

                // Since current is deg 2, it has exactly one other neighbor
                var outEdgesCurr = BaseGraph.OutEdges(current).ToList();
                var inEdgesCurr = BaseGraph.InEdges(current).ToList();

                Edge<int> connectingEdge = null;
                int nextVertex = -1;
                bool isOutEdge = false;

                // Find the edge connecting current to its OTHER neighbor (the one it didn't come from)
                foreach (var edge in outEdgesCurr)
                {
                    // Out-edges are searched first. If current also has a parallel edge back to
                    // cameFrom, that edge is skipped, and the other neighbour is found among the
                    // in-edges.
                    if (edge.Target != cameFrom) { connectingEdge = edge; nextVertex = edge.Target; isOutEdge = true; break; }
                }
                if (connectingEdge == null)
                {
                    foreach (var edge in inEdgesCurr)
                    {
                        if (edge.Source != cameFrom) { connectingEdge = edge; nextVertex = edge.Source; isOutEdge = false; break; }
                    }
                }

                // If every edge of current leads back to cameFrom, nothing is found and this
                // branch ends quietly.
                if (connectingEdge != null)
                {
                    // This connecting edge MUST match the direction of the edge that brought us to 'current'
                    bool reversalNeeded = (assignInwards) ? isOutEdge : !isOutEdge;

                    Edge<int> targetEdge = connectingEdge;
                    if (reversalNeeded)
                    {
                        if (DeterminedEdges.Contains(connectingEdge))
                            throw new Exception($"Conflict in edge direction assignment for edge '{connectingEdge.Source} -> {connectingEdge.Target}'");

                        BaseGraph.RemoveEdge(connectingEdge);
                        targetEdge = new Edge<int>(connectingEdge.Target, connectingEdge.Source);
                        BaseGraph.AddEdge(targetEdge);
                    }

                    DeterminedEdges.Add(targetEdge);

                    if (visited.Add(nextVertex))
                    {
                        // If nextVertex is deg 2, keep going. If not, this branch stops here.
                        if (GetTotalDegree(nextVertex) == 2)
                        {
                            queue.Enqueue((nextVertex, current));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a reduced copy of the graph. Vertices used in reach rules, and Root, are kept.
        /// Every other vertex of degree below 3 is removed, and each removed degree-2 vertex is
        /// bridged by one direct edge. BaseGraph itself is left unchanged.
        /// </summary>
        public BidirectionalGraph<int, Edge<int>> CondensePaths()
        {
            // Create a copy of the BaseGraph to work with
            var graphCopy = new BidirectionalGraph<int, Edge<int>>();

            // Add all vertices and edges to the copy
            foreach (var vertex in BaseGraph.Vertices)
            {
                graphCopy.AddVertex(vertex);
            }
            foreach (var edge in BaseGraph.Edges)
            {
                // New edge objects are made so that changing the copy never touches edges shared
                // with BaseGraph.
                graphCopy.AddEdge(new Edge<int>(edge.Source, edge.Target));
            }

            // Create a set for all the vertices that should not be removed
            var vertexUnremovable = new HashSet<int>();
            foreach (var pair in ReachableVertexPairs)
            {
                vertexUnremovable.Add(pair.Item1);
                vertexUnremovable.Add(pair.Item2);
            }

            // Create a list of all the vertices that can be removed
            var verticesTryRemove = new HashSet<int>();
            foreach (var vertex in graphCopy.Vertices)
            {
                if (vertex == Root || vertexUnremovable.Contains(vertex))
                {
                    continue;
                }
                verticesTryRemove.Add(vertex);
            }

            // If a vertex has a degree of 2, checks if its neighbors can be connected with a direct edge, removes the vertex from the graph
            // Repeat — removing a node might reduce other nodes to degree 2
            bool removed = true;
            int i = 0;
            // The 99999 cap bounds the loop even if removals kept going. Each pass removes at most
            // one vertex.
            while (removed && i < 99999)
            {
                i++;
                removed = false;
                // Candidates are found again on every pass, because a removal can lower a
                // neighbour's degree below 3. For example, a leaf hanging off a degree-3 vertex
                // leaves that vertex at degree 2.
                var candidates = verticesTryRemove.Where(v => graphCopy.Degree(v) < 3).Take(1).ToList();
                if (candidates.Count > 0)
                {
                    var nextVerticeToRemove = candidates[0];
                    // Degree 0 and degree 1 vertices are dropped with no bridge. This prunes
                    // dead-end branches that do not contain a protected vertex.
                    if (graphCopy.Degree(nextVerticeToRemove) == 2)
                    {
                        // Get in and out edges
                        graphCopy.TryGetInEdges(nextVerticeToRemove, out IEnumerable<Edge<int>> inEdges);
                        graphCopy.TryGetOutEdges(nextVerticeToRemove, out IEnumerable<Edge<int>> outEdges);

                        // Get a list of all the neighbors of the nextVerticeToRemove
                        var neighbors = new List<int>();
                        foreach (var edge in inEdges)
                        {
                            neighbors.Add(edge.Source);
                        }
                        foreach (var edge in outEdges)
                        {
                            neighbors.Add(edge.Target);
                        }

                        // Add edges between the neighbors if there is no edge already between them
                        // Only if there are two unique neighbors that are not connected to each other (e.g. each neighbor has only one edge)
                        if (neighbors.Count == 2
                            && neighbors[0] != neighbors[1]
                            && !graphCopy.ContainsEdge(neighbors[0], neighbors[1])
                            && !graphCopy.ContainsEdge(neighbors[1], neighbors[0]))
                        {
                            // The neighbours are listed with in-edge sources first. So for a chain
                            // a→x→b the bridge is a→b, and the direction is kept. If both edges
                            // point the same way, the bridge direction just follows list order.
                            graphCopy.AddEdge(new Edge<int>(neighbors[0], neighbors[1]));
                        }
                    }
                    // Remove the vertex
                    graphCopy.RemoveVertex(nextVerticeToRemove);
                    verticesTryRemove.Remove(nextVerticeToRemove);
                    removed = true;
                }
            }

            return graphCopy;
        }

        /// <summary>
        /// Check if graph is disconnected
        /// </summary>
        public static bool IsDisconnected(BidirectionalGraph<int, Edge<int>> graph)
        {
            // Make the graph undirectional and then check if it's disconnected
            var undirectedGraph = new UndirectedGraph<int, Edge<int>>();
            foreach (var vertex in graph.Vertices)
            {
                undirectedGraph.AddVertex(vertex);
            }
            foreach (var edge in graph.Edges)
            {
                undirectedGraph.AddEdge(edge);
            }

            var connectedComponents = new ConnectedComponentsAlgorithm<int, Edge<int>>(undirectedGraph);
            connectedComponents.Compute();
            return connectedComponents.ComponentCount > 1;
        }

        /// <summary>
        /// Check if nodes with more than 1 indegree, if so, returns false
        /// </summary>
        public static bool IsTree(BidirectionalGraph<int, Edge<int>> graph)
        {
            foreach (var vertex in graph.Vertices)
            {
                if (graph.InDegree(vertex) > 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keys are destinations, and each value lists origins. The result is false as soon as any
        /// origin has a directed path to its destination, so every listed pair must be unreachable.
        /// </summary>
        public static bool CompliesWithDirections(BidirectionalGraph<int, Edge<int>> graph, Dictionary<int, List<int>> vertexDirections)
        {
            foreach (var destinationVertex in vertexDirections.Keys)
            {
                foreach (var originVertex in vertexDirections[destinationVertex])
                {
                    if (DirectedPathExists(graph, originVertex, destinationVertex))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check if there's a directed path from source to target
        /// </summary>
        public static bool DirectedPathExists(BidirectionalGraph<int, Edge<int>> graph, int source, int target)
        {
            // A vertex counts as reaching itself, so a rule pairing a vertex with itself always
            // counts as a path.
            if (source == target)
            {
                return true;
            }

            var visited = new HashSet<int>();
            var queue = new Queue<int>();

            // Start from the source node
            queue.Enqueue(source);
            visited.Add(source);

            while (queue.Count > 0)
            {
                int cur = queue.Dequeue();

                // Assumes both vertices are in the graph. For a missing source, TryGetOutEdges
                // gives no usable sequence.
                graph.TryGetOutEdges(cur, out IEnumerable<Edge<int>> outEdges);
                if (outEdges.Any())
                {
                    // Look at all outgoing edges of the current vertex
                    foreach (var edge in outEdges)
                    {

                        // If we've found the target, return true
                        if (edge.Target == target)
                        {
                            return true;
                        }

                        // If the target hasn't been visited, add it to the queue
                        if (visited.Add(edge.Target))
                        {
                            queue.Enqueue(edge.Target);
                        }
                    }
                }
            }
            // If we've exhausted all paths without finding the target, return false
            return false;
        }

        // Check if the root node can reach all other nodes
        public static bool IsRootReachable(BidirectionalGraph<int, Edge<int>> graph, int root, out HashSet<int> reached)
        {
            // reached is filled even when the result is false, so callers can see which vertices
            // Root got to.
            reached = new HashSet<int>();
            var stack = new Stack<int>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                int node = stack.Pop();
                if (reached.Add(node))
                {
                    foreach (var edge in graph.OutEdges(node))
                    {
                        stack.Push(edge.Target);
                    }
                }
            }

            // Reached vertices are counted against all vertices. So true means Root reaches every
            // vertex, including any vertex with no edges.
            return reached.Count == graph.VertexCount;
        }

        /// <summary>
        /// Check if an added edge introduces a cycle
        /// Search all paths from the target to the source of the edge, if there's a path, return true
        /// </summary>
        public static bool IntroducesCycle(BidirectionalGraph<int, Edge<int>> graph, Edge<int> addedEdge)
        {
            var visited = new HashSet<int>();
            var stack = new Stack<int>();

            // Start from the target node of the newly added edge
            stack.Push(addedEdge.Target);


            while (stack.Count > 0)
            {
                int cur = stack.Pop();

                // If we've reached the source node of the added edge, a cycle is introduced
                if (visited.Add(cur))
                {
                    if (cur.Equals(addedEdge.Source))
                    {
                        return true;
                    }

                    foreach (var edge in graph.OutEdges(cur))
                    {
                        stack.Push(edge.Target);
                    }
                }
            }

            // If we've exhausted all paths without discovering a cycle, return false
            return false;
        }

        /// <summary>
        /// Matches setting points to network positions and turns each (sourceLabels[i],
        /// targetLabels[i]) pair into a pair of vertex ids. The two label lists are read in
        /// parallel by index, and a label may not occur twice. Pairs whose labels land on the same
        /// vertex are dropped, because such a pair needs no order.
        /// </summary>
        private static (List<(int, int)>, Dictionary<int, string>) ProcessReachRules(MedialAxis MA, List<Point3d> settPoses, List<string> settLabels, List<string> sourceLabels, List<string> targetLabels)
        {
            // Check if setting labels have the same length as setting positions
            if (settLabels.Count != settPoses.Count)
            {
                throw new Exception("The number of setting labels should be the same as the number of setting positions.");
            }

            // Check if all source and target labels exist in setting labels
            foreach (var label in sourceLabels)
            {
                if (!settLabels.Contains(label))
                {
                    throw new Exception("Source label " + label + " does not exist in setting labels.");
                }
            }
            foreach (var label in targetLabels)
            {
                if (!settLabels.Contains(label))
                {
                    throw new Exception("Target label " + label + " does not exist in setting labels.");
                }
            }

            // Create a dictionary of settings (label -> MAPosition)
            var settingMaPosition = new Dictionary<string, MAPosition>();
            for (int i = 0; i < settPoses.Count; i++)
            {
                var sp = settPoses[i];
                var spLabel = settLabels[i];
                if (!settingMaPosition.ContainsKey(spLabel))
                {
                    var spMA = MA.CreateMAPosition(settPoses[i], settLabels[i]);
                    settingMaPosition.Add(spLabel, spMA);
                }
                else
                {
                    throw new Exception("Label is duplicated");
                }
            }

            // Create a dictionary of vertices (vertexID -> label) used for later adding labels to the graph
            var vertexLabelDic = new Dictionary<int, string>();
            foreach (var settingPair in settingMaPosition)
            {
                var label = settingPair.Key;
                var maPosition = settingPair.Value;
                // Of two labels that land on the same PartID, the later one names the vertex.
                vertexLabelDic[maPosition.PartID] = label;
            }

            // Create a list of vertexID pairs that have to be reachable (based on rules)
            var ReachableVertexPairs = new List<(int, int)>();
            for (int i = 0; i < sourceLabels.Count; i++)
            {
                // Lookups by index into targetLabels assume it has at least as many items as
                // sourceLabels.
                var sourceVertex = settingMaPosition[sourceLabels[i]].PartID;
                var targetVertex = settingMaPosition[targetLabels[i]].PartID;
                if (sourceVertex != targetVertex)
                    ReachableVertexPairs.Add((sourceVertex, targetVertex));
            }

            return (ReachableVertexPairs, vertexLabelDic);
        }

        /// <summary>
        /// Encodes reachability as one boolean per ordered vertex pair, so the number of variables
        /// and constraints grows with the square of the vertex count.
        /// </summary>
        private void SetupLabelToLabelRules(Solver solver, Context ctx, Dictionary<(int, int), BoolExpr> edgeVars) {
            // Create an adjacency list for a lookup later
            var adjacency = new Dictionary<int, List<int>>();
            foreach (var v in BaseGraph.Vertices)
            {
                adjacency[v] = new List<int>();
            }
            foreach (var e in BaseGraph.Edges)
            {
                // Since not-directed at start, add both directions
                adjacency[e.Source].Add(e.Target);
                adjacency[e.Target].Add(e.Source);
            }


            var pathVars = new Dictionary<(int, int), BoolExpr>();
            foreach (var u in BaseGraph.Vertices)
            {
                foreach (var v in BaseGraph.Vertices)
                {
                    pathVars[(u, v)] = ctx.MkBoolConst($"path_{u}_{v}");
                }
            }

            // 2. Add Recursive Path Constraints
            foreach (var u in BaseGraph.Vertices)
            {
                foreach (var v in BaseGraph.Vertices)
                {
                    BoolExpr p_uv = pathVars[(u, v)];

                    // Base Case: A node is always reachable from itself
                    if (u == v)
                    {
                        solver.Add(p_uv);
                        continue;
                    }

                    // Recursive Case: Path(u, v) is true iff (Path to a neighbor is true AND edge to that neighbor is correct)
                    var neighborConditions = new List<BoolExpr>();
                    foreach (var mid in adjacency[u])
                    {
                        // Determine effective direction of edge (u, mid) based on Solver's assignment
                        BoolExpr edgeUtoMid;
                        // Directions are stored once per unordered pair, keyed (smaller, larger),
                        // so the key is chosen the same way here.
                        if (u < mid)
                        {
                            // edgeVars true means rank[u] > rank[mid]. So this step goes from u to
                            // a lower-ranked neighbour, which is the reverse of the edge direction
                            // FindOrientation extracts. path_u_v therefore holds when the
                            // extracted graph has a directed path from v to u.
                            edgeUtoMid = edgeVars[(u, mid)];
                        }
                        else
                        {
                            edgeUtoMid = ctx.MkNot(edgeVars[(mid, u)]);
                        }

                        // Logic: (Edge u->mid is correct) AND (Path mid->v exists)
                        var condition = ctx.MkAnd(edgeUtoMid, pathVars[(mid, v)]);
                        neighborConditions.Add(condition);
                    }

                    if (neighborConditions.Count > 0)
                    {
                        // Using Equality (Iff) allows the solver to derive existence from the SAT results
                        solver.Add(ctx.MkEq(p_uv, ctx.MkOr(neighborConditions.ToArray())));
                    }
                    else
                    {
                        // No neighbors means path is impossible
                        solver.Add(ctx.MkNot(p_uv));
                    }
                }
            }

            // 3. Assert Label-to-Label constraints
            foreach (var (sourceVertexID, targetVertexID) in ReachableVertexPairs)
            {
                // Forces directed path from targetVertexID to sourceVertexID
                solver.Add(pathVars[(targetVertexID, sourceVertexID)]);
            }

        }

        /// <summary>
        /// Returns up to maxSolutions different orientations. Each solution is one direction per
        /// edge, so parallel edges between the same two vertices share one variable.
        /// </summary>
        public List<SeqGraph> FindOrientation(int maxSolutions)
        {
            var solutions = new List<SeqGraph>();

            // Use the 'using' block so Z3 handles the memory cleanup
            using (var ctx = new Context())
            {
                var solver = ctx.MkSolver();
                var ranks = new Dictionary<int, ArithExpr>();

                // 1. Setup Ranks (Acyclicity)
                foreach (var vertex in BaseGraph.Vertices)
                {
                    ranks[vertex] = ctx.MkIntConst($"rank_{vertex}");
                    if (vertex == Root)
                    {
                        // Root has rank 0 and every other vertex has a positive rank. Together
                        // with the edge rule, a vertex with rank above zero always has a
                        // lower-ranked neighbour linked to it.
                        solver.Add(ctx.MkEq(ranks[vertex], ctx.MkInt(0)));
                    }
                    else
                    {
                        solver.Add(ctx.MkGt(ranks[vertex], ctx.MkInt(0)));
                    }

                }


                // 2. Link Edges to Ranks and Track Parents
                var parentVars = new Dictionary<int, List<BoolExpr>>();
                foreach (var v in BaseGraph.Vertices) parentVars[v] = new List<BoolExpr>();

                var edgeVars = new Dictionary<(int, int), BoolExpr>();

                foreach (var edge in BaseGraph.Edges)
                {
                    // Normalize: small ID is always u to keep track of each undirected pair
                    int u = edge.Source;
                    int v = edge.Target;
                    int U = Math.Min(u, v);
                    int V = Math.Max(u, v);

                    BoolExpr isUtoV = ctx.MkBoolConst($"dir_{U}_{V}");
                    edgeVars[(U, V)] = isUtoV;

                    // Logic: If dir is true, Rank[U] > Rank[V]. Else Rank[V] > Rank[U]
                    solver.Add((BoolExpr)ctx.MkITE(isUtoV, ctx.MkGt(ranks[U], ranks[V]), ctx.MkGt(ranks[V], ranks[U])));

                    // Logic: U is a parent of V if we chose U->V
                    parentVars[U].Add(isUtoV);
                    parentVars[V].Add(ctx.MkNot(isUtoV));
                }

                // 3. Force Connectivity: Every node (except root) must have a parent
                foreach (var vertex in BaseGraph.Vertices)
                {
                    if (vertex != Root)
                    {
                        // Each non-root vertex must take an incoming edge from a lower-ranked
                        // neighbour. Following those edges backwards strictly lowers rank until it
                        // reaches rank 0, which is Root. So Root reaches everything.
                        solver.Add(ctx.MkOr(parentVars[vertex].ToArray()));
                    }
                }

                // Set up the label to label rules
                SetupLabelToLabelRules(solver, ctx, edgeVars);

                //Solve and Extract
                int count = 0;
                // maxSolutions of -1 means no limit; 0 or less otherwise returns an empty list. The
                // loop also stops early once no further orientation exists.
                while (solver.Check() == Status.SATISFIABLE && (maxSolutions == -1 || count < maxSolutions))
                {
                    count++;
                    var blockingClauses = new List<BoolExpr>();
                    var newGraph = new BidirectionalGraph<int, Edge<int>>();

                    // Add nodes to the new graph
                    foreach (var vertex in BaseGraph.Vertices)
                    {
                        newGraph.AddVertex(vertex);
                    }

                    var model = solver.Model;

                    // RE-BUILD the edges based on the SAT results
                    // This creates the actual orientation the Solver found
                    foreach (var kvp in edgeVars)
                    {
                        int u = kvp.Key.Item1, v = kvp.Key.Item2;
                        BoolExpr isUtoV = kvp.Value; // This is the BoolExpr variable

                        // Evaluate returns the value of the expression in the current model

                        // Get the evaluate result for this variable
                        if (model.Evaluate(edgeVars[(kvp.Key.Item1, kvp.Key.Item2)]).IsTrue)
                        {
                            // edge v -> u
                            newGraph.AddEdge(new Edge<int>(v, u));
                            blockingClauses.Add(isUtoV);
                        }
                        else
                        {
                            // Otherwise u -> v
                            newGraph.AddEdge(new Edge<int>(u, v));
                            blockingClauses.Add(ctx.MkNot(isUtoV));
                        }
                    }

                    // Block this specific edge combination so Z3 gives a NEW solution next time
                    solver.Add(ctx.MkNot(ctx.MkAnd(blockingClauses.ToArray())));

                    // SeqGraph is built inside the Z3 context, but it holds only QuikGraph data.
                    // So it stays valid after the context is disposed.
                    SeqGraph graph = new SeqGraph(this.Root, newGraph, VertexLabelDic);
                    solutions.Add(graph);

                }
            }
            return solutions;

        }

        /// <summary>
        /// Assert that there should be a directed path from source to target
        /// </summary>
        private void ReachableRule(Solver solver, Dictionary<(int, int), BoolExpr> pathVars, int sourceVertex, int targetVertex)
        {
            solver.Add(pathVars[(sourceVertex, targetVertex)]);
        }

        private void NotReachableRule(Solver solver, Context ctx, Dictionary<(int, int), BoolExpr> pathVars, int sourceVertex, int targetVertex) 
        {
            solver.Add(ctx.MkNot(pathVars[(sourceVertex, targetVertex)]));
        }
        private void NotMutualReachableRule(Solver solver, Context ctx, Dictionary<(int, int), BoolExpr> pathVars, int sourceVertex, int targetVertex)
        {
            solver.Add(ctx.MkNot(pathVars[(sourceVertex, targetVertex)]));
            solver.Add(ctx.MkNot(pathVars[(targetVertex, sourceVertex)]));
        }
        #region Old
        /// <summary>
        /// Main method to find sequence graph based on adding edges one by one, but in a certain order
        /// </summary>
        public List<SeqGraph> FindSeqOrientations(int maxCount = -1)
        {
            // Exhaustive search: each edge is tried in both directions, with up to 2^E branches.
            // maxCount of -1 means no limit.
            var totalEdges = BaseGraph.Edges.ToList();
            var results = new List<SeqGraph>();
            var workingGraph = new BidirectionalGraph<int, Edge<int>>();

            // Add all nodes to the working graph
            foreach (var vertex in BaseGraph.Vertices) { workingGraph.AddVertex(vertex); }

            IncrementalOrientation(Root, workingGraph, totalEdges, 0, results, maxCount);
            return results;
        }
        /// <summary>
        /// A main helper method to find sequence graph based on adding edges one by one, but in a certain order
        /// </summary>
        private static void IncrementalOrientation(int root, BidirectionalGraph<int, Edge<int>> currentGraph, List<Edge<int>> totalEdges, int currentEdgeIndex, List<SeqGraph> results, int maxCount)
        {
            if (results.Count >= maxCount && maxCount != -1)
            {
                return;
            }

            // Base case: all edges have been routed
            if (currentEdgeIndex == totalEdges.Count)
            {
                // Check final validity: Is Root still connected to everything?
                if (IsRootReachable(currentGraph, root, out _))
                {
                    SeqGraph currentSeqGraph = new SeqGraph(root, currentGraph, null);
                    results.Add(currentSeqGraph);
                }
                return;
            }

            Edge<int> edge = totalEdges[currentEdgeIndex];

            // 1. ATTEMPT: Source -> Target
            Edge<int> sourceToTargetEdge = edge;
            currentGraph.AddEdge(sourceToTargetEdge);

            // PRUNING: Only continue if this addition didn't create a cycle
            if (!IntroducesCycle(currentGraph, sourceToTargetEdge))
            {
                IncrementalOrientation(root, currentGraph, totalEdges, currentEdgeIndex + 1, results, maxCount);
            }
            currentGraph.RemoveEdge(sourceToTargetEdge);
            // Checked again after the first branch, so that filling results there skips the
            // reversed attempt.
            if (results.Count >= maxCount && maxCount != -1)
            {
                return;
            }

            // 2. ATTEMPT: Target -> Source
            Edge<int> targetToSourceEdge = new Edge<int>(edge.Target, edge.Source);
            currentGraph.AddEdge(targetToSourceEdge);
            if (!IntroducesCycle(currentGraph, targetToSourceEdge))
            {
                IncrementalOrientation(root, currentGraph, totalEdges, currentEdgeIndex + 1, results, maxCount);
            }
            currentGraph.RemoveEdge(targetToSourceEdge);
        }

        #endregion
    }



}
