using System;
using System.Collections.Concurrent;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Geometry;

using QuikGraph;


namespace Talmeren
{
    /// <summary>
    /// Undirected graph over grid cells: vertex i is the centre of mesh face i, and an edge joins
    /// two cells whose centres are within the search radius and whose connecting segment misses the
    /// barrier mesh.
    /// </summary>
    public class VGA : UndirectedGraph<int, Edge<int>>
    {
        public List<Point3d> Points { get; } = new List<Point3d>();

        // Grid mesh whose face centers are the nodes of the analysis
        private Mesh GridMesh { get; }

        // Environment for the analysis (could be itself, not null to make it easier to handle casting)
        private Environment Environment { get; }

        /// <summary>
        /// Constructor for Visibility Graph Analysis of a grid mesh
        /// </summary>
        /// <param name="enviro">Enclosing Space</param>
        /// <param name="gridMesh">Grid of cells to analyse</param>
        /// <param name="maxRadius">Maximum visibility distance</param>
        public VGA(Environment enviro, Mesh gridMesh, double maxRadius) : base(false)
        {
            // Environment.BarrierMesh is read for every candidate pair inside the parallel loop,
            // so it must be set before any edges are tested.
            Environment = enviro;

            // Add the face centers to the list of points
            GridMesh = gridMesh;

            // Vertex ids are face indices, so Points[i] and the mean depth at index i both refer
            // to face i of the grid mesh.
            for (int i = 0; i < GridMesh.Faces.Count; i++)
            {
                Points.Add(gridMesh.Faces.GetFaceCenter(i));
            }

            // Add each node to the graph
            AddVertexRange(Enumerable.Range(0, Points.Count));

            // Create rtree
            using var rtree = new RTree();

            for (int i = 0; i < Points.Count; i++)
            {
                // The rtree id is the point's index in Points, so a search hit maps straight back
                // to a vertex.
                rtree.Insert(Points[i], i);
            }

            // Collect all the valid edges
            ConcurrentBag<Edge<int>> validEdges = new();

            // Parallel Loop, Check each cell for neighbors
            Parallel.For(0, Points.Count, i =>
            {
                // Get the point
                Point3d sourcePt = Points[i];

                // Create a sphere
                var checkSphere = new Sphere(sourcePt, maxRadius);

                // Run a query
                rtree.Search(checkSphere, (sender, args) =>
                {
                    // Get the id of the point
                    int j = args.Id;

                    // Check to make sure the edge doesn't exist already
                    if (j <= i) return;

                    // Get the target point
                    Point3d targetPt = Points[j];

                    // Construct a line between the two points
                    var line = new Line(sourcePt, targetPt);

                    // Line-mesh intersection
                    int[] faceIds;
                    // Any hit on the barrier mesh, even one at an endpoint, blocks visibility. A
                    // pair is tested only once, with the lower index as source, because pairs
                    // where j <= i were skipped just above.
                    var intersectionPts = Intersection.MeshLine(Environment.BarrierMesh, line, out faceIds);

                    // If no intersection then move on
                    if (intersectionPts.Length == 0)
                    {
                        // Edges are gathered in a concurrent bag because the QuikGraph graph is
                        // not written from several threads. Each unordered pair appears at most
                        // once, so no duplicate edges are added.
                        validEdges.Add(new Edge<int>(i, j));
                    }
                });
            });

            // Edges are added serially after the parallel loop; their order in the bag is not
            // deterministic, but the resulting edge set is.
            foreach (var edge in validEdges)
            {
                AddEdge(edge);
            }
        }

        /// <summary>
        /// Returns one value per vertex, indexed by face. For example, a source with neighbours at
        /// depths 1, 1 and 2 gives (0+1+1+2)/(4-1) = 4/3. A cell that reaches nothing gets 0.
        /// </summary>
        public List<double> ComputeMeanDepth()
        {
            // Only cells reachable from the source count toward n, so in a disconnected grid the
            // mean is taken over the source's own component.
            int totalNodes = VertexCount;

            // For each node, run a BFS to calculate mean depth = (Σ depths) / (n - 1)

            IEnumerable<int> meanDepthParts = Enumerable.Range(0, Points.Count);

            // ConcurrentDictionary for storing node id with mean depth value
            ConcurrentDictionary<int, double> meanDepths = new ConcurrentDictionary<int, double>();

            // Each BFS keeps its own depth map and queue and only reads the graph, which is not
            // modified during this loop.
            Parallel.ForEach(meanDepthParts, sourceNode =>
            {
                // Initialize a Dictionary to store depths (ensures proper key uniqueness)
                Dictionary<int, int> depths = new Dictionary<int, int>(totalNodes);
                Queue<int> queue = new Queue<int>();

                // Start BFS from the sourceNode
                queue.Enqueue(sourceNode);
                depths[sourceNode] = 0; // Set the depth of the source node to 0

                // Variables for calculating mean depth
                long totalDepthSum = 0; // Sum of all depths (use long for scalability)
                // Counts every dequeued node including the source, so it ends at reachable count +
                // 1 and the divisor below is the number of other reachable nodes.
                int totalPathCount = 0; // Total number of valid paths (n - 1)

                while (queue.Count > 0)
                {
                    int currentNode = queue.Dequeue();
                    // Depths are final when assigned, because BFS sets each node's depth once, the
                    // first time it is reached.
                    int currentDepth = depths[currentNode];

                    // Accumulate the current depth
                    totalDepthSum += currentDepth;
                    totalPathCount++; // Increment the path count

                    // Visit all adjacent nodes of the current node
                    foreach (var edge in AdjacentEdges(currentNode))
                    {
                        // Identify the neighbor based on the direction of the edge
                        int neighbor = edge.Source == currentNode ? edge.Target : edge.Source;

                        // If the neighbor has not been visited, assign it a depth and enqueue it
                        if (!depths.ContainsKey(neighbor))
                        {
                            depths[neighbor] = currentDepth + 1; // Assign depth to the neighbor
                            queue.Enqueue(neighbor); // Enqueue the neighbor for processing
                        }
                    }
                }

                // Calculate the mean depth for the source node
                if (totalPathCount > 1) // Require at least one valid path
                {
                    // The source contributes depth 0 to the sum, and subtracting 1 from the count
                    // removes it from the divisor.
                    double meanDepth = (double)totalDepthSum / (totalPathCount - 1); // Mean depth
                    meanDepths[sourceNode] = meanDepth; // Store the mean depth in the concurrent dictionary
                }
                else
                {
                    // An isolated cell gets 0 rather than a division by zero.
                    meanDepths[sourceNode] = 0; // No valid paths
                }
            });

            // Initialize a results array with the same length as the node count
            double[] meanDepthValues = new double[VertexCount];

            // Go through each node in reverse order to gather the mean depth values by node index
            for (int i = VertexCount - 1; i >= 0; --i)
            {
                // Every source index writes a value in the parallel loop, so the -1 fallback is
                // reached only if a key is missing.
                if (meanDepths.TryGetValue(i, out double meanDepth))
                {
                    meanDepthValues[i] = meanDepth; // Assign if found in the dictionary
                }
                else
                {
                    meanDepthValues[i] = -1; // Assign -1 if the node is not present in the dictionary
                }
            }

            // A list is returned so callers can index it by face id.
            return meanDepthValues.ToList(); // Return the mean depth values as a list
        }
    }
}
