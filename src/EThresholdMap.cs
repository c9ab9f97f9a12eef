/*
 * Builds an overlap network over the valid environment thresholds of a GridTIsovist and groups
 * them into communities. The constructor adds one vertex per valid threshold and weights each pair
 * by the number of grid faces that both thresholds are valid on. GetEdgeLines draws those pairs
 * for display, and LouvianMethod passes the same vertices and weights to the Comuna community
 * algorithm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;
using Rhino.Geometry;
using Comuna;

namespace Talmeren
{
    public class EThresholdMap
    {
        private GridTIsovist GridTIsovist { get; }
        public List<EThreshold> EThresholds
        {
            // Vertex numbers and edge ends index this list, which is read from the GridTIsovist on
            // each access.
            get { return this.GridTIsovist.ValidEThresholds; }
        }
        public BidirectionalGraph<int, Edge<int>> EThreshGraph { get; } = new BidirectionalGraph<int, Edge<int>>();
        /// <summary>
        /// Keys are pairs (i, j) with i &lt; j, each pair stored once; the value is the shared face
        /// count, always above zero.
        /// </summary>
        public Dictionary<Edge<int>, int> OverlapEdgeWeights { get; } = new Dictionary<Edge<int>, int>();

        public EThresholdMap(GridTIsovist gridTIsovist)
        {
            this.GridTIsovist = gridTIsovist;
            for (int i = 0; i < gridTIsovist.ValidEThresholds.Count; i++)
            {
                var iValidEThresh = gridTIsovist.ValidEThresholds[i];
                EThreshGraph.AddVertex(i);
                for (int j = i + 1; j < gridTIsovist.ValidEThresholds.Count; j++)
                {
                    var jValidEThresh = gridTIsovist.ValidEThresholds[j];
                    // Intersect counts distinct shared face indices: faces {1, 2, 5} and {2, 5, 9}
                    // give a weight of 2, and pairs with no shared face get no entry.
                    int overlapCount = iValidEThresh.ValidFaceIndices.Intersect(jValidEThresh.ValidFaceIndices).Count();
                    if (overlapCount > 0)
                    {
                        var edge = new Edge<int>(i, j);
                        OverlapEdgeWeights.Add(edge, overlapCount);
                    }
                }
            }
        }

        public List<Line> GetEdgeLines(out List<int> validationOverlap)
        {
            validationOverlap = new List<int>();
            var lines = new List<Line>();
            // Lines and weights are appended in the same order, so validationOverlap[k] belongs to
            // returned line k.
            foreach (var edge in OverlapEdgeWeights.Keys)
            {
                var sourceLine = EThresholds[edge.Source].Line;
                var targetLine = EThresholds[edge.Target].Line;
                var sourceMid = (sourceLine.From + sourceLine.To) / 2;
                var targetMid = (targetLine.From + targetLine.To) / 2;
                var line = new Line(sourceMid, targetMid);
                lines.Add(line);
                validationOverlap.Add(OverlapEdgeWeights[edge]);
            }
            return lines;
        }

        /// <summary>
        /// The returned communities are lists of vertex numbers, which index EThresholds.
        /// </summary>
        public Network LouvianMethod(out double modularity,out List<List<int>> communities, int numPasses = -1, double minModularity = 0.000001)
        {
            var comunaNetwork = new Network();
            foreach (var vertex in EThreshGraph.Vertices)
            {
                comunaNetwork.AddVertex((uint)vertex);
            }
            foreach (var edge in OverlapEdgeWeights.Keys)
            {
                var weight = OverlapEdgeWeights[edge];
                comunaNetwork.AddEdge(new Connection((uint)edge.Source, (uint)edge.Target, weight));
            }
            var algo = new CommunityAlgorithm(comunaNetwork, numPasses, minModularity);
            algo.Update(true);
            modularity = algo.GetModularity();
            communities = algo.Communities
                .Select(c => c.Select(v => (int)v).ToList())
                .ToList();
            return algo.GetCommunityNetwork();
        }

    }
}
