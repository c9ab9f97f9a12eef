using Grasshopper.Kernel;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Core.Routing;
using Microsoft.Msagl.Drawing;
using Microsoft.Msagl.Layout.Layered;

//Microsoft/GraphLayout
using QuikGraph;
using QuikGraph.Algorithms;
using QuikGraph.Algorithms.ConnectedComponents;
using QuikGraph.Algorithms.Search;

//QuikGraph
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;

//.NET framework
using System.Linq;
using System.Runtime.InteropServices;
using Point = NetTopologySuite.Geometries.Point;

namespace Talmeren
{
    /// <summary>
    /// Directed graph of settings joined by Sequester edges. Each setting's Index must equal its
    /// key in SettingLookup, and AddVertex and RemoveVertex keep the two in step.
    /// </summary>
    public class Arrangement : BidirectionalGraph<Setting, Sequester>
    {
        private Setting root;

        public Setting Root
        {
            get { return GetRoot(); }
        }

        public string Name { get; } = "unnamed";

        public Dictionary<int, Setting> SettingLookup { get; set; } = new Dictionary<int, Setting>();

        public List<string> Logs { get; set; } = new List<string>();

        public Arrangement()
        {
        }

        /// <summary>
        /// Builds the graph from outlines and lines, then merges mutual links into single settings
        /// and validates the result. Each check throws, so a finished instance is connected,
        /// acyclic and reachable from the root.
        /// </summary>
        public Arrangement(string name, Setting root, List<Setting> settings, List<Rhino.Geometry.Curve> sEdgeLines)
        {
            // Two settings with equal boundaries would contain the same line ends, so which one a
            // line attached to would be ambiguous. This pairwise check costs O(n²) comparisons.
            for (int i = 0; i < settings.Count; i++)
            {
                Setting set_i = settings[i];
                for (int j = i + 1; j < settings.Count; j++)
                {
                    Setting set_j = settings[j];
                    if (Util.ArePolylinesEqual(set_i.Bound, set_j.Bound))
                    {
                        throw new ArgumentException(
                            $"Setting {set_i.Index} and Setting {set_j.Index} have the same polyline boundary");
                    }
                }
            }

            Name = name;
            this.root = root;
            // The root's level is 0 only until AssignSettingLevelsAndParents runs; that method
            // then gives it level 1.
            Root.Level = 0;
            AddVertex(root);
            foreach (Setting set in settings)
            {
                AddVertex(set);
            }

            foreach (var sLine in sEdgeLines)
            {
                Point3d start = sLine.PointAtStart;
                Point3d end = sLine.PointAtEnd;
                Setting startSetting = null; // Find Setting that contains the start point
                Setting endSetting = null;   // Find Setting that contains the end point

                // With nested outlines a point lies in every enclosing setting, so the
                // smallest-area one (the innermost) is kept. On equal areas the first one found
                // stays.
                foreach (Setting set in Vertices)
                {
                    // Only X and Y are tested, so the curve's Z is ignored.
                    bool containsStart =
                        set.NTSPolygon.Contains(new Point(start.X, start.Y));
                    bool containsEnd =
                        set.NTSPolygon.Contains(new Point(end.X, end.Y));

                    if (containsStart)
                    {
                        if (startSetting != null)
                        {
                            if (set.NTSPolygon.Area < startSetting.NTSPolygon.Area)
                            {
                                startSetting = set;
                            }
                        }
                        else
                        {
                            startSetting = set;
                        }
                    }

                    if (containsEnd)
                    {
                        if (endSetting != null)
                        {
                            if (set.NTSPolygon.Area < endSetting.NTSPolygon.Area)
                            {
                                endSetting = set;
                            }
                        }
                        else
                        {
                            endSetting = set;
                        }
                    }
                }

                if (startSetting == null)
                {
                    throw new Exception(
                        $"Start point of curve '{sLine.PointAtStart}, {sLine.PointAtEnd}' is not inside any setting");
                }

                if (endSetting == null)
                {
                    throw new Exception(
                        $"End point of curve '{sLine.PointAtStart}, {sLine.PointAtEnd}' is not inside any setting");
                }

                // Both settings are non-null here, because the two checks above throw otherwise.
                if (startSetting != null && endSetting != null)
                {
                    if (startSetting == endSetting)
                    {
                        throw new Exception(
                            $"Curve start and end points are in the same setting '{startSetting.Index}'");
                    }

                    // look for already existing edges in the graph between the mentioned settings
                    this.TryGetEdges(startSetting, endSetting, out IEnumerable<Sequester> existingEdges);
                    // A second line in the same direction between the same pair is rejected, so at
                    // most one edge runs each way.
                    if (existingEdges.Any())
                    {
                        throw new Exception(
                            $"More than one line drawn between setting '{startSetting.Index}' and setting '{endSetting.Index}'");
                    }

                    // A line in the opposite direction is allowed and only logged. The two edges
                    // form a two-setting cycle, which the strongly connected merge below folds
                    // into one setting.
                    this.TryGetEdges(endSetting, startSetting, out IEnumerable<Sequester> oppositeEdges);
                    if (oppositeEdges.Any())
                    {
                        Logs.Add($"Double edge found between {startSetting.Name} and '{endSetting.Name}'");
                    }

                    AddEdge(
                        new Sequester(startSetting, endSetting, false,
                            false));
                }
            }

            // Connectivity ignores direction here; direction is checked later by the acyclic and
            // reachability tests.
            if (IsDisconnected())
            {
                throw new Exception("The arrangement has disconnected settings");
            }


            // Create a hashmap for distinct components
            StronglyConnectedComponentsAlgorithm<Setting, Sequester> strong =
                new StronglyConnectedComponentsAlgorithm<Setting, Sequester>(this);
            strong.Compute(); // actually compute hashmap

            // Usage of HashSet<int> to count distinct values
            HashSet<int> distinctComponents = new HashSet<int>(strong.Components.Values);

            Logs.Add($"Number of strongly connected components: {strong.ComponentCount}");

            // Create grouping: ComponentID -> List<setting>
            Dictionary<int, List<Setting>> groups = new Dictionary<int, List<Setting>>();
            foreach (var pair in strong.Components)
            {
                if (!groups.ContainsKey(pair.Value))
                    groups[pair.Value] = new List<Setting>();

                groups[pair.Value].Add(pair.Key);
            }

            // Every group of two or more settings that reach each other becomes one setting. Its
            // name joins the member names with "_", e.g. "A_B".
            foreach (var strongly_settings in groups)
            {
                if (strongly_settings.Value.Count > 1)
                {
                    // Only collapse components with strongly connected settings
                    List<string> names = new List<string>();
                    bool has_root = false;
                    List<NetTopologySuite.Geometries.Polygon> polys = new List<NetTopologySuite.Geometries.Polygon>();
                    List<Sequester> in_edges = new List<Sequester>();
                    List<Sequester> out_edges = new List<Sequester>();
                    foreach (Setting set in strongly_settings.Value)
                    {
                        names.Add(set.Name);
                        if (set.IsRoot)
                            has_root = true;
                        polys.Add(set.NTSPolygon);
                        TryGetOutEdges(set, out IEnumerable<Sequester> set_edges);
                        out_edges.AddRange(set_edges);
                        TryGetInEdges(set, out IEnumerable<Sequester> edges_to_set);
                        in_edges.AddRange(edges_to_set);

                        // Removing a member reindexes every remaining setting, so indices read
                        // before this point may be stale.
                        RemoveVertex(set);
                    }

                    // create new collapsed setting with previous geom
                    NetTopologySuite.Geometries.Geometry unioned = NetTopologySuite.Operation.Union.UnaryUnionOp.Union(polys);
                    // The union must be one Polygon. Members that do not touch union to a
                    // MultiPolygon and stop the build.
                    if (!(unioned is NetTopologySuite.Geometries.Polygon polygon))
                    {
                        throw new Exception(
                            $"Strongly connected settings could NOT form a single Polygon. Check that the settings are adjacent");
                    }

                    List<Rhino.Geometry.Polyline> outPolylines;
                    Setting new_set = new Setting(string.Join("_", names), Util.PolygonToPolyline(polygon, out outPolylines), has_root);
                    AddVertex(new_set);
                    if (has_root) this.root = new_set;

                    // reconnect lost edges
                    while (out_edges.Count != 0)
                    {
                        Sequester edge = out_edges.First();
                        // If target is in the component being absorbed, just discard this internal edge
                        if (strongly_settings.Value.Contains(edge.Target))
                        {
                            out_edges.Remove(edge);
                            RemoveEdge(edge);
                        }
                        else
                        {
                            RemoveEdge(edge);
                            TryGetEdge(new_set, edge.Target, out Sequester found);
                            if (found == null)
                                AddEdge(new Sequester(new_set, edge.Target, false, false));

                            out_edges.Remove(edge);
                        }
                    }

                    // This is the mirror of the loop above: incoming edges from outside settings
                    // are redirected to end at new_set.
                    while (in_edges.Count != 0)
                    {
                        Sequester edge = in_edges.First();

                        // If source is in the component being absorbed, just discard this internal edge
                        if (strongly_settings.Value.Contains(edge.Source))
                        {
                            in_edges.Remove(edge);
                            RemoveEdge(edge);
                        }
                        else
                        {
                            RemoveEdge(edge);
                            TryGetEdge(edge.Source, new_set, out Sequester found);
                            if (found == null)
                                AddEdge(new Sequester(edge.Source, new_set, false, false));

                            in_edges.Remove(edge);
                        }
                    }
                }
            }

            // Merging removes every cycle of two or more settings, so this check fails only for an
            // edge whose ends both lie in one setting.
            if (!this.IsDirectedAcyclicGraph())
            {
                throw new Exception("The arrangement has cycles");
            }

            HasUndirectedDisconnectedVertex();

            if (!IsRootReachable(out HashSet<int> reached))
            {
                throw new Exception("Not all settings are reachable from the root setting. Reached settings: " +
                                    String.Join(", ", reached));
            }

            // Levels come from the topological order, so they need the acyclic check above to have
            // passed.
            AssignSettingLevelsAndParents();
            AssignSettingMeasures();
        }

        /// <summary>
        /// Settings are re-added in lookup order, so each copy gets the next free index; the copy of
        /// the root stays the root. Edges are then matched by index, which assumes the source's
        /// keys run 0..n-1 in enumeration order.
        /// Copied edges keep Determined but are never marked Inverted.
        /// </summary>
        public Arrangement(Arrangement toCopy, bool copyVerticesOnly = false)
        {
            Name = toCopy.Name;
            foreach (KeyValuePair<int, Setting> pair in toCopy.SettingLookup)
            {
                Setting copy = new Setting(pair.Value);
                AddVertex(copy);
                if (pair.Value == toCopy.root) root = copy;
            }

            if (!copyVerticesOnly)
            {

                foreach (var edge in toCopy.Edges)
                {
                    TryGetVertex(edge.Source.Index, out Setting s1);
                    TryGetVertex(edge.Target.Index, out Setting s2);

                    AddEdge(new Sequester(s1, s2, edge.Determined, false));
                }
            }
        }

        /// <summary>
        /// When no root was given, the first setting with no incoming edges that reaches every
        /// setting becomes the root. The field is set before IsRootReachable is called because that
        /// method reads Root.
        /// </summary>
        private Setting GetRoot()
        {
            if (this.root == null)
            {
                foreach (Setting candidate in Vertices)
                {
                    TryGetInEdges(candidate, out IEnumerable<Sequester> noInEdges);
                    if (!noInEdges.Any())
                    {
                        root = candidate;
                        if (IsRootReachable(out HashSet<int> reachable))
                        {
                            candidate.Level = 0;
                            return root;
                        }
                        else
                        {
                            root = null;
                        }
                    }
                }

                throw new Exception("No root setting found in arrangement");
            }

            return this.root;
        }

        /// <summary>
        /// Adds the vertex ensuring the index of the setting is modified as the vertex count changes
        /// </summary>
        public override bool AddVertex(Setting setting)
        {
            // The index is read before the add because the add raises VertexCount. The first
            // setting gets 0, the next 1, and so on.
            int intendedIndex = VertexCount;
            if (base.AddVertex(setting))
            {
                setting.Index = intendedIndex;
                SettingLookup[setting.Index] = setting;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Indices are compacted after a removal. Removing index 1 from {0,1,2} turns the old 2
        /// into 1.
        /// </summary>
        public override bool RemoveVertex(Setting setting)
        {
            if (base.RemoveVertex(setting))
            {
                SettingLookup.Remove(setting.Index);
                ReIndex();
                return true;
            }

            return false;
        }

        /// <summary>
        /// New indices follow the dictionary's enumeration order, not the old index values.
        /// </summary>
        private void ReIndex()
        {
            Dictionary<int, Setting> newLookup = new Dictionary<int, Setting>();
            int i = 0;
            foreach (KeyValuePair<int, Setting> pair in SettingLookup)
            {
                newLookup.Add(i, pair.Value);
                pair.Value.Index = i;
                i++;
            }

            SettingLookup = newLookup;
        }

        public bool TryGetVertex(int index, out Setting setting)
        {
            return SettingLookup.TryGetValue(index, out setting);
        }

        /// <summary>
        /// Removes IN edges to the root setting and  adds to OUT edges
        /// </summary>
        private void FixRootEdgeDirection()
        {
            List<Sequester> removeRootInEdges = new List<Sequester>();
            List<Sequester> addRootOutEdges = new List<Sequester>();
            TryGetInEdges(Root, out IEnumerable<Sequester> rootInEdges);
            //This is stupid but the root should not have IN edges thus this is hard-fixing graphs that may not have connected all together :(
            foreach (Sequester inedge in rootInEdges)
            {
                addRootOutEdges.Add(new Sequester(Root, inedge.Source, true, false));
                removeRootInEdges.Add(inedge);
            }

            TryGetOutEdges(Root, out IEnumerable<Sequester> rootOutEdges);
            foreach (Sequester outedge in rootOutEdges)
            {
                outedge.Determined = true;
            }

            // Edges are collected first and changed afterwards, because changing the graph while
            // enumerating its edges would invalidate the enumeration.
            foreach (var invalidRootEdge in removeRootInEdges)
            {
                RemoveEdge(invalidRootEdge);
            }

            foreach (var validRootEdge in addRootOutEdges)
            {
                AddEdge(validRootEdge);
            }
        }

        /// <summary>
        /// A non-root setting with exactly one edge is a sink. Its edge is turned to point into it,
        /// and the orientation is then carried back along any chain of two-edge settings.
        /// </summary>
        private void FixSinksEdgeDirection()
        {
            foreach (Setting vertex in Vertices)
            {
                if (!vertex.IsRoot)
                {
                    TryGetInEdges(vertex, out IEnumerable<Sequester> inEdges);
                    TryGetOutEdges(vertex, out IEnumerable<Sequester> outEdges);

                    List<Sequester> edges = new List<Sequester>(inEdges);
                    edges.AddRange(outEdges);

                    // Counting both lists enumerates the lazy sequences again, so they reflect the
                    // graph as it is at this moment.
                    if (inEdges.Count() + outEdges.Count() == 1)
                    {
                        vertex.IsSink = true;
                        // Either edge in or edge out
                        // Fix edge direction
                        Setting neigh;
                        if (inEdges.Any())
                        {
                            inEdges.First().Determined = true;
                            neigh = inEdges.First().Source;
                        }
                        else
                        {
                            neigh = outEdges.First().Target;
                            AddEdge(new Sequester(neigh, vertex, true, false));
                            RemoveEdge(outEdges.First());
                        }

                        AssignDirectionFromSink(neigh, vertex);
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure all edges of a setting can be followed towards a sink.
        /// </summary>
        private void AssignDirectionFromSink(Setting sett, Setting towardsSinkNeigh)
        {
            if (sett.IsRoot)
            {
                return;
            }


            TryGetInEdges(sett, out IEnumerable<Sequester> inEdges);
            TryGetOutEdges(sett, out IEnumerable<Sequester> outEdges);
            int inCount = inEdges.Count();
            int outCount = outEdges.Count();

            // One of the two edges leads to towardsSinkNeigh. The other edge is the one being
            // oriented.
            if (inCount + outCount == 2)
            {
                Setting neigh;
                // exactly one edge is undetermined

                if (outCount == 1)
                {
                    Sequester edge = inEdges.First();
                    edge.Determined = true;
                    neigh = edge.Source;
                }
                else
                {
                    // If both edges are outgoing, the one not leading to towardsSinkNeigh is
                    // reversed so that it points into sett.
                    Sequester edge = outEdges.First();
                    if (edge.Target == towardsSinkNeigh)
                    {
                        edge = outEdges.Last();
                    }

                    AddEdge(new Sequester(edge.Target, edge.Source, true, false));
                    RemoveEdge(edge);
                    neigh = edge.Target;
                }


                AssignDirectionFromSink(neigh, sett);
                return;
            }
        }

        /// <summary>
        /// Level is the length of the longest path from the root, counted in settings, and the
        /// parent is the previous setting on that path. Example: with Root→A→B and Root→B, B gets
        /// the path [Root, A, B], level 3 and parent A.
        /// </summary>
        private void AssignSettingLevelsAndParents()
        {
            // memorize the paths to root
            Dictionary<Setting, List<Setting>> paths =
                Vertices.ToDictionary(v => v, v => new List<Setting>());
            paths[Root] = new List<Setting> { Root };

            foreach (Setting set in this.TopologicalSort().ToList())
            {
                // An empty path means the setting has not been reached from the root yet, so
                // nothing is carried forward from it.
                if (paths[set].Count != 0)
                {
                    foreach (var outEdge in OutEdges(set))
                    {
                        Setting succ = outEdge.Target;
                        if (paths[set].Count + 1 > paths[succ].Count)
                        {
                            paths[succ] = new List<Setting>(paths[set]) { succ };
                        }
                    }
                }
            }

            foreach (KeyValuePair<Setting, List<Setting>> pair in paths)
            {
                pair.Key.Level = pair.Value.Count;
                if (!pair.Key.IsRoot)
                {
                    // The parent is the second-to-last setting on the path; the last one is the
                    // setting itself.
                    pair.Key.ParentIndex = pair.Value[pair.Value.Count() - 2].Index;
                }
            }
        }

        /// <summary>
        /// Recursive walk with no visited set. A setting reached along several paths is added once
        /// per path.
        /// </summary>
        private void GetSequestered(Setting sett, List<Setting> sequestered)
        {
            TryGetOutEdges(sett, out IEnumerable<Sequester> outEdges);
            List<Setting> visitedChildren = new List<Setting>();
            foreach (Sequester edge in outEdges)
            {
                sequestered.Add(edge.Target);
                visitedChildren.Add(edge.Target);
                GetSequestered(edge.Target, sequestered);
            }
        }

        /// <summary>
        /// Leaves are the descendants that have no outgoing edges. The setting itself is never
        /// included.
        /// </summary>
        private List<Setting> GetLeaves(Setting sett)
        {
            List<Setting> sequestered = new List<Setting>();
            GetSequestered(sett, sequestered);
            List<Setting> leaves = new List<Setting>();
            foreach (Setting setting in sequestered)
            {
                if (TryGetOutEdges(setting, out IEnumerable<Sequester> outEdges))
                {
                    if (!outEdges.Any())
                    {
                        leaves.Add(setting);
                    }
                }
            }

            return leaves;
        }


        /// <summary>
        /// Every connected setting at least has one IN edge except for the Root setting
        /// </summary>
        private void HasUndirectedDisconnectedVertex()
        {
            foreach (Setting vertex in Vertices)
            {
                if (!vertex.IsRoot)
                {
                    IEnumerable<Sequester> inEdges = InEdges(vertex);
                    if (!inEdges.Any())
                    {
                        throw new Exception($"Setting '{vertex}' has no IN edges");
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search over outgoing edges from the root. It is true only when the count of
        /// distinct reached indices equals VertexCount.
        /// </summary>
        private bool IsRootReachable(out HashSet<int> reached)
        {
            reached = new HashSet<int>();
            Stack<int> stack = new Stack<int>();
            stack.Push(Root.Index);

            while (stack.Count > 0)
            {
                int currentIndex = stack.Pop();

                // Add the current setting to the reachable settings set
                if (reached.Add(currentIndex))
                {
                    TryGetVertex(currentIndex, out Setting current);

                    // Get all neighbors and add them to the stack for processing
                    foreach (Sequester edge in OutEdges(current))
                    {
                        stack.Push(edge.Target.Index);
                    }
                }
            }

            // Check if all settings are reachable
            return reached.Count == VertexCount;
        }

        /// <summary>
        /// Builds an undirected view of the same vertices and edges. More than one component means
        /// some setting has no line path to the rest.
        /// </summary>
        private bool IsDisconnected()
        {
            UndirectedGraph<Setting, Sequester> undirected = new UndirectedGraph<Setting, Sequester>();
            foreach (var vertex in Vertices)
            {
                undirected.AddVertex(vertex);
            }

            foreach (var edge in Edges)
            {
                undirected.AddEdge(edge);
            }

            ConnectedComponentsAlgorithm<Setting, Sequester> components =
                new ConnectedComponentsAlgorithm<Setting, Sequester>(undirected);
            components.Compute();

            return components.ComponentCount > 1;
        }


        /// <summary>
        /// Only in-degree is tested, so this is a tree test only for graphs already known to be
        /// acyclic and rooted.
        /// </summary>
        public bool IsTree()
        {
            foreach (Setting sett in Vertices)
            {
                if (InDegree(sett) > 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Edges are removed before vertices so that each vertex removal has no edges to clear.
        /// </summary>
        public void Reset()
        {
            while (EdgeCount > 0)
            {
                RemoveEdge(Edges.Last());
            }
            while (VertexCount > 0)
            {
                RemoveVertex(Vertices.Last());
            }
            SettingLookup.Clear();
            root = null;
        }

        /// <summary>
        /// Tries both directions for every edge and keeps each full orientation that has no cycle
        /// and where the root reaches every setting. E edges give at most 2^E results. A maxCount
        /// of -1 means no limit.
        /// </summary>
        public List<Arrangement> FindAcyclicOrientations(int maxCount = -1)
        {
            List<Sequester> edges = Edges.ToList();
            List<Arrangement> orientations = new List<Arrangement>();

            IncrementalOrientation(new Arrangement(this, copyVerticesOnly: true), edges, 0, orientations, maxCount);

            return orientations;
        }

        /// <summary>
        /// Returns every setting reachable from sett, each listed once and excluding sett itself.
        /// </summary>
        public List<Setting> GetSequestered(Setting sett)
        {
            List<Setting> sequestered = new List<Setting>();

            // Use depth-first search to explore all reachable nodes from the given node
            HashSet<int> visited = new HashSet<int>();
            Stack<int> stack = new Stack<int>();

            stack.Push(sett.Index);

            while (stack.Count > 0)
            {
                int currentIndex = stack.Pop();

                if (visited.Add(currentIndex))
                {
                    TryGetVertex(currentIndex, out Setting current);

                    foreach (Sequester edge in OutEdges(current))
                    {
                        stack.Push(edge.Target.Index);
                    }
                }
            }

            // Add all visited nodes except the starting node
            foreach (int idx in visited)
            {
                if (idx != sett.Index)
                {
                    TryGetVertex(idx, out var s);
                    sequestered.Add(s);
                }
            }

            return sequestered;
        }

        /// <summary>
        /// Calculate three measures for every setting
        /// </summary>
        public void AssignSettingMeasures()
        {
            foreach (Setting sett in Vertices)
            {
                TryGetInEdges(sett, out IEnumerable<Sequester> inEdges);
                TryGetOutEdges(sett, out IEnumerable<Sequester> outEdges);

                List<Setting> sequestered = GetSequestered(sett);

                sett.IsSink = outEdges.Count() == 0;
                // An interface setting is one entered from more than one setting.
                sett.IsInterface = inEdges.Count() > 1;
                sett.SequesteredCount = sequestered.Count;
                sett.InEdgeCount = inEdges.Count();
                sett.OutEdgeCount = outEdges.Count();
            }
        }

        public Dictionary<string, string> GetMeasures()
        {
            // General measures
            Dictionary<string, string> table = new Dictionary<string, string>();

            // Levels start at 1 after AssignSettingLevelsAndParents, which is why the per-depth
            // buckets run from 1 to maxDepth.
            int maxDepth = Vertices.Max(v => v.Level);
            double meanDepth = Vertices.Average(v => v.Level);
            double split = 0;
            int sequestering = 0;
            int splitting = 0;
            int leaf_count = 0;

            Dictionary<int, int> settingsPerDepth = new();

            for (int i = 1; i <= maxDepth; i++)
            {
                settingsPerDepth[i] = 0;
            }

            foreach (Setting set in Vertices)
            {
                settingsPerDepth[set.Level] += 1;
                int outDegree = OutDegree(set);
                split += outDegree;
                if (outDegree == 1)
                {
                    sequestering++;
                }

                if (outDegree > 1)
                {
                    splitting++;
                }

                if (outDegree == 0)
                {
                    leaf_count++;
                }
            }

            // This is the mean out-degree. For example, 4 settings with 3 edges give 0.75.
            split /= VertexCount;

            string settingsDepth = "";

            foreach (var item in settingsPerDepth)
                settingsDepth += $"Depth {item.Key}: {item.Value} | ";

            table["setting_count"] = VertexCount.ToString();
            table["settings_per_depth"] = settingsDepth;
            table["max_depth"] = maxDepth.ToString();
            table["mean_depth"] = meanDepth.ToString();
            table["sequestering"] = sequestering.ToString();
            table["splitting"] = splitting.ToString();
            table["leaf_count"] = leaf_count.ToString();
            table["mean_splitting"] = split.ToString();

            return table;
        }

        /// <summary>
        /// Counts the steps of a shortest route from source to target, where steps may run against
        /// the edges. outDistance counts forward steps and inDistance counts backward steps.
        /// Example: the route A→B then C→B seen from B gives outDistance 1 and inDistance 1.
        /// </summary>
        public void SequesterDistance(Setting source, Setting target, out int outDistance, out int inDistance)
        {
            outDistance = 0;
            inDistance = 0;
            if (source == target)
            {
                return;
            }

            Arrangement copy = new Arrangement(this, copyVerticesOnly:false);

            // ToList takes a snapshot of the edges, so the reversed edges added in this loop are
            // not iterated again. Reversed edges carry Inverted = true.
            foreach (Sequester edge in copy.Edges.ToList())
            {
                copy.AddEdge(new Sequester(edge.Target, edge.Source, false, true));
            }

            copy.TryGetVertex(source.Index, out Setting source_copy);
            copy.TryGetVertex(target.Index, out Setting target_copy);
                
            // Every step weighs 1, so Dijkstra finds the route with the fewest steps.
            if (copy.ShortestPathsDijkstra(GetStep, source_copy)(target_copy, out IEnumerable<Sequester> sequenceNeigh))
            {
                foreach (var item in sequenceNeigh)
                {
                    if (item.Inverted)
                    {
                        inDistance++;
                    }
                    else
                    {
                        outDistance++;
                    }
                }
            }
            else
            {
                throw new Exception($"Could not find path between settings '{source.ID()}' and '{target.ID()}'");
            }
        }

        private static double GetStep(Sequester edge) => 1;

        /// <summary>
        /// Backtracking search that mutates orientation in place. Each edge is added, recursed on
        /// and removed again, so orientation is unchanged when a call returns.
        /// </summary>
        private static void IncrementalOrientation(
            Arrangement orientation, 
            List<Sequester> totalEdges, 
            int currentEdgeIndex,
            List<Arrangement> results, 
            int maxCount)
        {
            // always check if we've hit our result limit before doing more work
            if (results.Count >= maxCount && maxCount != -1)
                return;

            // Base case: If we've processed all edges
            if (currentEdgeIndex == totalEdges.Count)
            {
                // Check if all settings are reachable from the root
                if (orientation.IsRootReachable(out HashSet<int> reached))
                {
                    // A copy is stored because orientation keeps changing as the search continues.
                    // It gets its own levels, parents and measures, as a built arrangement does.
                    Arrangement copy = new Arrangement(orientation, false);
                    copy.AssignSettingLevelsAndParents();
                    copy.AssignSettingMeasures();
                    results.Add(copy);
                }
                return;
            }


            Sequester edgeToProcess = totalEdges[currentEdgeIndex];

            // Try to set edge in "forward" (source -> target) direction            
            orientation.TryGetVertex(edgeToProcess.Source.Index, out Setting source);
            orientation.TryGetVertex(edgeToProcess.Target.Index, out Setting target);

            Sequester seq = new Sequester(source, target, false, false);
            orientation.AddEdge(seq);
            // The edge is added before the test, and it closes a cycle exactly when its target can
            // already reach its source.
            if (!IntroducesCycle(orientation, seq))
            {
                IncrementalOrientation(orientation, totalEdges, currentEdgeIndex + 1, results, maxCount);
            }
            orientation.RemoveEdge(seq);

            // Try to set edge in "reverse" direction (target -> source)
            Sequester inv_seq = new Sequester(target, source, false, false);
            orientation.AddEdge(inv_seq);
            // Check if this new edge creates a cycle
            if (!IntroducesCycle(orientation, inv_seq))
            {
                IncrementalOrientation(orientation, totalEdges, currentEdgeIndex + 1, results, maxCount);
            }
            orientation.RemoveEdge(inv_seq);
        }

        /// <summary>
        /// Depth-first search from the new edge's target. It returns true if that search reaches
        /// the edge's source.
        /// </summary>
        private static bool IntroducesCycle(Arrangement arr, Sequester addedEdge)
        {
            HashSet<int> visited = new HashSet<int>();
            Stack<int> stack = new Stack<int>();
            stack.Push(addedEdge.Target.Index);

            while (stack.Count > 0)
            {
                int currentIndex = stack.Pop();
                if (visited.Add(currentIndex))
                {
                    if (currentIndex.Equals(addedEdge.Source.Index))
                        return true;
                    
                    arr.TryGetVertex(currentIndex, out Setting current);

                    foreach (Sequester edge in arr.OutEdges(current))
                    {
                        stack.Push(edge.Target.Index);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps one incoming edge per setting. It keeps the one from the deepest source by
        /// default, or from the shallowest source when maxOrder is false; on equal levels the first
        /// edge wins. The returned removed edges belong to the copy, not to arr.
        /// </summary>
        public static Arrangement GetTreeArrangement(Arrangement arr, out List<Sequester> removed, bool maxOrder = true)
        {
            Arrangement treeFied = new Arrangement(arr, false);
            removed = new List<Sequester>();

            foreach (Setting sett in treeFied.Vertices)
            {
                IEnumerable<Sequester> inEdges = treeFied.InEdges(sett);
                if (inEdges.Count() > 1)
                {
                    // Keep only one edge for settings with more than 1
                    int selectedLevel = inEdges.Min(x => x.Source.Level);
                    if (maxOrder)
                    {
                        selectedLevel = inEdges.Max(x => x.Source.Level);
                    }

                    Sequester keptEdge = inEdges.First(x => x.Source.Level == selectedLevel);
                    List<Sequester> edgesToRemove = inEdges
                        .Where(x => x != keptEdge)
                        .ToList<Sequester>();
                    removed.AddRange(edgesToRemove);
                }
            }

            // Removal waits until after the loop so that the vertex and edge sequences being
            // enumerated stay unchanged.
            foreach (Sequester edge in removed)
            {
                treeFied.RemoveEdge(edge);
            }

            return treeFied;
        }

        /// <summary>
        /// Runs a layered layout and returns node centres moved so that the root sits at origin.
        /// Edge polylines are shifted by the same vector, so nodes and edges line up.
        /// </summary>
        public Dictionary<Setting, Point3d> LayoutGraph(
            Point3d origin,
            double xSpacing, 
            double ySpacing, 
            double nodeRadius,
            out List<Rhino.Geometry.Polyline> edgesPolylines,
            LayerDirection layerDirection = LayerDirection.TB)
        {
            Microsoft.Msagl.Core.Layout.GeometryGraph geomGraph = new Microsoft.Msagl.Core.Layout.GeometryGraph();
            // 1) Create real Node objects:
            var msaglNodeMap = new Dictionary<Setting, Microsoft.Msagl.Core.Layout.Node>();

            foreach (Setting setting in this.Vertices)
            {
                // Create a node
                var msaglNode = new Microsoft.Msagl.Core.Layout.Node(CurveFactory.CreateCircle(nodeRadius, new Microsoft.Msagl.Core.Geometry.Point(0, 0)))
                {
                    UserData = setting
                    // Let Sugiyama handle positions
                };

                geomGraph.Nodes.Add(msaglNode);
                msaglNodeMap[setting] = msaglNode;
            }

            // 2) Create real Edge objects:
            foreach (Sequester seq in this.Edges)
            {
                // seq.Source, seq.Target are your Setting or Node references
                if (msaglNodeMap.TryGetValue(seq.Source, out Microsoft.Msagl.Core.Layout.Node sourceNode) &&
                    msaglNodeMap.TryGetValue(seq.Target, out Microsoft.Msagl.Core.Layout.Node targetNode))
                {
                    var edge = new Microsoft.Msagl.Core.Layout.Edge(sourceNode, targetNode);
                    geomGraph.Edges.Add(edge);
                }
            }

            // 3) Configure Sugiyama layout
            var settings = new SugiyamaLayoutSettings
            {
                EdgeRoutingSettings = new EdgeRoutingSettings { EdgeRoutingMode = EdgeRoutingMode.Spline },

                // Layout spacing
                NodeSeparation = xSpacing,
                LayerSeparation = ySpacing,

                // optional
                RandomSeedForOrdering = 1
            };

            // 4) Run the layout
            var sugiyama = new LayeredLayout(geomGraph, settings);
            sugiyama.Run();

            // 5) Convert back to Rhino 3D space
            var result = new Dictionary<Setting, Point3d>(VertexCount);
            foreach (var msaglNode in geomGraph.Nodes)
            {
                double x = msaglNode.BoundingBox.Center.X;
                double y = msaglNode.BoundingBox.Center.Y;

                if (msaglNode.UserData is Setting setting)
                {
                    result[setting] = new Point3d((float)x, (float)y, 0);
                }
            }

            // Shift to origin
            Vector3d moveVec = origin - result[this.Root];
            foreach (var pair in result.ToList())
            {
                result[pair.Key] = pair.Value + moveVec;
            }

            // 1) Create polylines for each edge
            edgesPolylines = new List<Rhino.Geometry.Polyline>();
            foreach (Microsoft.Msagl.Core.Layout.Edge msaglEdge in geomGraph.Edges)
            {
                Rhino.Geometry.Polyline polyline = new Rhino.Geometry.Polyline();

                ICurve iCurve = msaglEdge.Curve;

                //If performed straight-line routing, some edges are encoded as LineSegments
                if (iCurve is LineSegment lineSeg)
                {
                    polyline.Add(new Point3d(lineSeg.Start.X, lineSeg.Start.Y, 0));
                    polyline.Add(new Point3d(lineSeg.End.X, lineSeg.End.Y, 0));
                }
                else if (iCurve is Microsoft.Msagl.Core.Geometry.Curves.Curve curve)
                {
                    // Without a smoothed polyline, only the curve's two end points are used.
                    if (msaglEdge.EdgeGeometry.SmoothedPolyline == null)
                    {
                        polyline.Add(new Point3d(curve.Start.X, curve.Start.Y, 0));
                        polyline.Add(new Point3d(curve.End.X, curve.End.Y, 0));
                    }
                    else
                    {
                        foreach (var point in msaglEdge.EdgeGeometry.SmoothedPolyline)
                        {
                            polyline.Add(new Point3d(point.X, point.Y, 0));
                        }
                    }

                }
                
                else
                {
                    throw new Exception($"Edge had unrecognized type: '{msaglEdge.GetType()}'");
                }

                edgesPolylines.Add(polyline);
            }

            // adjust edgesPolylines to align coordinates system
            foreach (var polyline in edgesPolylines)
            {
                for (int i = 0; i < polyline.Count; i++)
                {
                    polyline[i] += moveVec;
                }
            }


            return result;
        }
    }

}
