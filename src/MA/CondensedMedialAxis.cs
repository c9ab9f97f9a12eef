using QuikGraph;

namespace Talmeren.MA
{
    /// <summary>
    ///     This class represents the medial axis of a Boundary as a Graph of MAParts.
    ///     Converts a Medial Axis graph into a simpler, Condensed representative graph
    /// </summary>
    public class CondensedMedialAxis : MedialAxis
    {

        /// <summary>
        /// Cluster ids are handed out upward from this value, so a supervertex id is only distinct
        /// from the medial-axis vertex ids while those stay below it.
        /// </summary>
        private int _nextClusterId = 10000;
        /// <summary>
        /// Union-find parent links: a key is a vertex or cluster id, and its value is the cluster
        /// that absorbed it. An id with no entry is its own root.
        /// </summary>
        public Dictionary<int, int> ParentMap { get; private set; } = new Dictionary<int, int>();
        /// <summary>
        /// For each cluster id, the roots it absorbed when it was created, one level down.
        /// </summary>
        public Dictionary<int, List<int>> ChildrenMap { get; private set; } = new Dictionary<int, List<int>>();


        /// <summary>
        ///     Constructor that takes a MedialAxis object and converts into a CondensedMedialAxis
        /// </summary>
        /// <param name="condConcave"> Boolean; condense concave parts into single vertices </param>
        /// <param name="condConvexConvex"> Boolean; condense convex convex parts into single vertices </param>
        /// <param name="condConvexLine"> Boolean; condense convex line parts into single vertices </param>
        public CondensedMedialAxis(MedialAxis medialAxis, bool condConcave, bool condConvexConvex, bool condConvexLine) : base(medialAxis)
        {
            // Concave parts are condensed first. Each pass rebuilds Graph, so later passes run on
            // the already condensed graph.
            if (condConcave) CondenseByPartType<ConcavePart>();
            if (condConvexConvex) CondenseByPartType<ConvexConvexPart>();
            if (condConvexLine) CondenseByPartType<ConvexLinePart>();
        }

        // UF Methods

        public int Find(int i)
        {
            // An id that was never merged is its own root. This also ends the recursion.
            if (!ParentMap.ContainsKey(i)) return i;
            // Path compression: every id on the walk is relinked straight to its root, so later
            // lookups on the same chain take one step.
            return ParentMap[i] = Find(ParentMap[i]);
        }

        /// <summary>
        /// Returns a fresh empty list for an id with no children, so callers never get null.
        /// </summary>
        public List<int> GetChildren(int parentId)
        {
            return ChildrenMap.TryGetValue(parentId, out var kids) ? kids : new List<int>();
        }



        private int CreateCluster(List<int> children)
        {
            // Post-increment: the first cluster gets 10000, the next 10001, and so on.
            int parentId = _nextClusterId++;

            if (!ChildrenMap.ContainsKey(_nextClusterId))
            {
                ChildrenMap[parentId] = new List<int>();
            }

            foreach (var child in children)
            {
                // The child's current root is linked rather than the child itself, so a vertex
                // already inside a cluster moves its whole cluster under the new parent.
                int childRoot = Find(child);
                ParentMap[childRoot] = parentId;
                ChildrenMap[parentId].Add(childRoot);
            }
            // The cluster stands for parts of one type, so later passes and callers find it as
            // its first member's part.
            VertexPartDic[parentId] = VertexPartDic[children[0]];

            return parentId;
        }

        /// <summary>
        ///     Condenses vertices of a target type into superest vertices.
        /// </summary>
        /// <typeparam name="T">
        ///     Type of MAPart to condense into super-Nodes.
        ///     Adjacent vertices of the target type will be condensed into a single vertex.
        ///     All edges incident to any vertex in the cluster will become incident to the supervertex.
        /// </typeparam>
        private void CondenseByPartType<T>() where T : MAPart
        {
            var visited = new HashSet<int>();
            var clusters = new List<List<int>>();

            foreach (var v in Graph.Vertices)
            {
                // The check is made against the part map, so a vertex id that is already a cluster
                // id must still have an entry there.
                if (VertexPartDic[v] is T && !visited.Contains(v))
                {
                    var cluster = new List<int>();
                    // Gathers the connected run of vertices whose part is exactly T, moving from
                    // each vertex along its out- and in-edges.
                    TraverseCluster(v, typeof(T), visited, cluster);
                    clusters.Add(cluster);
                    // One cluster is created per connected run. A run of one vertex still gets its
                    // own cluster id.
                    CreateCluster(cluster);
                }
            }

            // Build new graph
            var condensedGraph = new BidirectionalGraph<int, Edge<int>>();

            // Add super vertices
            foreach (var v in Graph.Vertices)
            {
                // Vertices of one cluster all resolve to the same root, so each cluster is added
                // once.
                int root = Find(v);
                if (!condensedGraph.ContainsVertex(root))
                    condensedGraph.AddVertex(root);
            }

            // Add edges between clusters
            foreach (var edge in Graph.Edges)
            {
                int fromRoot = Find(edge.Source);
                int toRoot = Find(edge.Target);

                // Edges inside a cluster are dropped. Parallel edges between the same two roots
                // are collapsed to one. Direction is kept, so edges A→B and B→A both survive.
                if (fromRoot != toRoot && !condensedGraph.ContainsEdge(fromRoot, toRoot))
                {
                    condensedGraph.AddEdge(new Edge<int>(fromRoot, toRoot));
                }
            }

            // The condensed graph replaces the original, and later passes and callers only see
            // supervertex ids.
            Graph = condensedGraph;
        }


        /// <summary>
        /// Recursive function to navigate through a medial axis graph
        /// </summary>
        /// <param name="v"> Vertex to start search from </param>
        /// <param name="targetType"> Type of MAPart for cluster creation </param>
        /// <param name="visited"> HashSet of visited vertices to avoid duplication </param>
        /// <param name="cluster"> Vertices within the super vertex cluster </param>
        private void TraverseCluster(int v, Type targetType, HashSet<int> visited, List<int> cluster)
        {
            visited.Add(v);
            cluster.Add(v);

            foreach (int neighbor in Graph.OutEdges(v).Select(e => e.Target).Concat(Graph.InEdges(v).Select(e => e.Source)))
            {
                // The type must match exactly, so subclasses of the target type do not join the
                // run. This differs from the `is T` test used to pick seeds.
                if (!visited.Contains(neighbor) && VertexPartDic[neighbor].GetType() == targetType)
                {
                    TraverseCluster(neighbor, targetType, visited, cluster);
                }
            }
        }

        /// <summary>
        ///     Condenses single degree vertices into super vertices.
        /// </summary>
        private void CondenseNonJunctions()
        {

        }
    }
}
