// Stand-in for the Comuna community-detection library (not served here), written from the
// plug-in's callers (EThresholdMap.LouvianMethod, CommunityCMP); own code. It runs the Louvain
// method for real: local moving, then aggregation of communities into nodes, level after level.
using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;

namespace Comuna
{
    /// <summary>An undirected, weighted link between two vertices.</summary>
    public class Connection : IEdge<uint>
    {
        public Connection(uint source, uint target, double weight = 1)
        {
            Source = source;
            Target = target;
            Weight = weight;
        }

        public uint Source { get; }
        public uint Target { get; }
        internal double Weight { get; }
    }

    /// <summary>An undirected graph of uint vertices and weighted connections (parallel edges allowed).</summary>
    public class Network : UndirectedGraph<uint, Connection>
    {
    }

    /// <summary>Louvain community detection over a <see cref="Network"/>.</summary>
    public class CommunityAlgorithm
    {
        private readonly uint[] _ids;               // dense index -> original vertex id
        private readonly List<(int a, int b, double w)> _edges = new List<(int, int, double)>();
        private readonly int _numPasses;
        private readonly double _minModularity;
        private int[] _membership;                  // dense index -> community 0..k-1

        /// <param name="numPasses">Most levels (local moving + aggregation) to run; -1 (any negative) = no limit.</param>
        /// <param name="minModularity">Least modularity gain of a level that lets the algorithm go on.</param>
        public CommunityAlgorithm(Network network, int numPasses = -1, double minModularity = 1e-6)
        {
            _numPasses = numPasses;
            _minModularity = minModularity;
            _ids = network.Vertices.OrderBy(v => v).ToArray();
            var index = new Dictionary<uint, int>();
            for (int i = 0; i < _ids.Length; i++) index[_ids[i]] = i;
            foreach (var e in network.Edges) _edges.Add((index[e.Source], index[e.Target], e.Weight));
            _membership = Enumerable.Range(0, _ids.Length).ToArray();
            Communities = BuildCommunities();
        }

        /// <summary>The original vertex ids of each community, community i at index i.</summary>
        public List<HashSet<uint>> Communities { get; private set; }

        /// <summary>Runs the algorithm; true if any vertex changed community. Communities are always
        /// numbered 0..k-1, so renumberCommunities has no further effect.</summary>
        public bool Update(bool renumberCommunities = true)
        {
            // The current level's graph: neighbour weights without self-loops, self-loop weights, degrees.
            // Starts from the current partition (singletons on the first call). numPasses 0 runs one level.
            var graph = Level.FromEdges(Communities.Count, _edges.Select(e => (_membership[e.a], _membership[e.b], e.w)));
            bool changed = false;
            double q = GetModularity();
            for (int pass = 0; _numPasses < 0 || pass < Math.Max(_numPasses, 1); pass++)
            {
                int[] local = graph.MoveNodes(out int count);
                if (count == graph.Size) break;     // all still singletons: no move improved
                changed = true;
                for (int i = 0; i < _membership.Length; i++) _membership[i] = local[_membership[i]];
                double qNew = GetModularity();
                bool more = qNew - q >= _minModularity;
                q = qNew;
                if (!more) break;
                graph = graph.Aggregate(local, count);
            }
            Communities = BuildCommunities();
            return changed;
        }

        /// <summary>Newman modularity of the current partition of the original network.</summary>
        public double GetModularity()
        {
            int k = _membership.Length == 0 ? 0 : _membership.Max() + 1;
            var inside = new double[k];
            var total = new double[k];
            double m2 = 0;
            foreach (var (a, b, w) in _edges)
            {
                int ca = _membership[a], cb = _membership[b];
                total[ca] += w; total[cb] += w; m2 += 2 * w;
                if (ca == cb) inside[ca] += 2 * w;
            }
            if (m2 <= 0) return 0;
            double q = 0;
            for (int c = 0; c < k; c++) q += inside[c] / m2 - (total[c] / m2) * (total[c] / m2);
            return q;
        }

        /// <summary>
        /// A network with one vertex per community (0..k-1) and one connection per pair of linked
        /// communities, weights summed; the weight inside a community becomes a self-loop.
        /// </summary>
        public Network GetCommunityNetwork()
        {
            var network = new Network();
            for (uint c = 0; c < Communities.Count; c++) network.AddVertex(c);
            var weights = new SortedDictionary<(int, int), double>();
            foreach (var (a, b, w) in _edges)
            {
                int ca = _membership[a], cb = _membership[b];
                var key = (Math.Min(ca, cb), Math.Max(ca, cb));
                weights.TryGetValue(key, out double sum);
                weights[key] = sum + w;
            }
            foreach (var kv in weights) network.AddEdge(new Connection((uint)kv.Key.Item1, (uint)kv.Key.Item2, kv.Value));
            return network;
        }

        private List<HashSet<uint>> BuildCommunities()
        {
            // Renumber by first appearance in id order, so community 0 holds the lowest vertex id.
            var renumber = new Dictionary<int, int>();
            var result = new List<HashSet<uint>>();
            for (int i = 0; i < _membership.Length; i++)
            {
                if (!renumber.TryGetValue(_membership[i], out int c))
                {
                    renumber[_membership[i]] = c = result.Count;
                    result.Add(new HashSet<uint>());
                }
                _membership[i] = c;
                result[c].Add(_ids[i]);
            }
            return result;
        }

        /// <summary>One level of the Louvain hierarchy.</summary>
        private sealed class Level
        {
            private Dictionary<int, double>[] _adj;
            private double[] _self, _degree;
            private double _m2;

            public int Size => _adj.Length;

            public static Level FromEdges(int size, IEnumerable<(int a, int b, double w)> edges)
            {
                var level = new Level { _adj = new Dictionary<int, double>[size], _self = new double[size], _degree = new double[size] };
                for (int i = 0; i < size; i++) level._adj[i] = new Dictionary<int, double>();
                foreach (var (a, b, w) in edges)
                {
                    level._degree[a] += w; level._degree[b] += w; level._m2 += 2 * w;
                    if (a == b) { level._self[a] += w; continue; }
                    level._adj[a].TryGetValue(b, out double ab); level._adj[a][b] = ab + w;
                    level._adj[b].TryGetValue(a, out double ba); level._adj[b][a] = ba + w;
                }
                return level;
            }

            /// <summary>Phase 1: moves nodes, in id order, to the neighbouring community of greatest
            /// gain until no move improves. Returns each node's community, renumbered 0..count-1.</summary>
            public int[] MoveNodes(out int count)
            {
                int n = Size;
                var comm = Enumerable.Range(0, n).ToArray();
                var tot = (double[])_degree.Clone();
                bool moved = _m2 > 0;
                while (moved)
                {
                    moved = false;
                    for (int i = 0; i < n; i++)
                    {
                        // Weights from i to each neighbouring community, its own first.
                        var links = new Dictionary<int, double> { [comm[i]] = 0 };
                        foreach (var kv in _adj[i].OrderBy(kv => kv.Key))
                        {
                            links.TryGetValue(comm[kv.Key], out double w);
                            links[comm[kv.Key]] = w + kv.Value;
                        }
                        int own = comm[i];
                        tot[own] -= _degree[i];
                        // Gain of joining c (up to a constant factor): w_ic - tot_c * k_i / 2m.
                        int best = own;
                        double bestGain = links[own] - tot[own] * _degree[i] / _m2;
                        foreach (var kv in links)
                        {
                            double gain = kv.Value - tot[kv.Key] * _degree[i] / _m2;
                            if (gain > bestGain + 1e-12 * Math.Max(1, _degree[i])) { best = kv.Key; bestGain = gain; }
                        }
                        tot[best] += _degree[i];
                        if (best != own) { comm[i] = best; moved = true; }
                    }
                }
                var renumber = new Dictionary<int, int>();
                for (int i = 0; i < n; i++)
                {
                    if (!renumber.TryGetValue(comm[i], out int c)) renumber[comm[i]] = c = renumber.Count;
                    comm[i] = c;
                }
                count = renumber.Count;
                return comm;
            }

            /// <summary>Phase 2: one node per community; links summed, inner weight as self-loops.</summary>
            public Level Aggregate(int[] comm, int count)
            {
                var edges = new List<(int, int, double)>();
                for (int i = 0; i < Size; i++)
                {
                    if (_self[i] != 0) edges.Add((comm[i], comm[i], _self[i]));
                    foreach (var kv in _adj[i])
                        if (i < kv.Key) edges.Add((comm[i], comm[kv.Key], kv.Value));
                }
                return FromEdges(count, edges);
            }
        }
    }
}
