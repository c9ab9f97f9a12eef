/*
 * Picks one movement target for an agent from the axial lines of its threshold isovist.
 * GetPotentialTargets first extends a line from each isovist point through the agent to the far
 * side of the boundary curve and scores it by the thresholds it crosses. It then keeps only the
 * axials with the highest crossing count and returns the far end of the second-longest of those as
 * a single target.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Talmeren
{
    public class AxialSelection : Selection
    {
        public bool ThresholdXWeight { get; } = true;

        public AxialSelection(SelectionType selectionType, bool threshXweight) : base(selectionType, 1.0)
        {
            ThresholdXWeight = threshXweight;
        }
        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            List<Line> axials = new List<Line>();
            List<double> weights = new List<double>();
            List<int> weightedCount = new List<int>();

            int maxweightCount = 0;
            // Each axial starts at an isovist point, passes through the agent and ends on the
            // boundary curve on the agent's far side.
            for (int j = 0; j < tIso.Isovist.IsoPoints.Count; j++)
            {
                Point3d pt = tIso.Isovist.IsoPoints[j].Pos;
                Vector3d vec = agent.Pos - pt;
                vec.Unitize();
                Line axial = new Line(agent.Pos, vec);
                // The unit-length line only supplies direction: its parameter equals distance from
                // the agent along vec, so the largest parameter among the hits is the farthest
                // boundary crossing in that direction.
                CurveIntersections ci = Intersection.CurveLine(tIso.Isovist.BoundCurve, axial, 0.01, 0.01);
                var interval = double.MinValue;
                foreach (IntersectionEvent inter in ci)
                {
                    if (inter.ParameterB > interval)
                        interval = inter.ParameterB;
                }
                var endPt = axial.PointAt(interval);
                var longAxial = new Line(pt, endPt);
                axials.Add(longAxial);

                int weightc = 0;
                var weight = 0.0;
                foreach (Threshold t in tIso.Thresholds)
                {
                    // Only crossings within both finite segments count, each adding one to the
                    // count and the threshold's potency to the weight.
                    if (Intersection.LineLine(longAxial, t.Line, out var a, out var b, 0.001, true))
                    {
                        weightc++;
                        weight += t.Potency;
                    }
                }
                weights.Add(weight);
                weightedCount.Add(weightc);

                if (weightc > maxweightCount)
                    maxweightCount = weightc;

            }

            var lines = new List<Line>();
            var onCount = new List<int>();
            var wei = new List<double>();
            var lens = new List<double>();
            var maxLen = double.MinValue;
            var maxLenIdx = -1;
            var countTemp = 0;
            // Keeps only axials whose crossing count equals the maximum, and maxLenIdx indexes
            // these filtered lists, not axials. For example, with counts [2, 1, 2] and lengths 8
            // and 5 for the two kept axials, maxLenIdx is 0 and the loop below picks the length-5
            // line.
            for (int k = 0; k < weightedCount.Count; k++)
            {
                if (weightedCount[k] == maxweightCount)
                {
                    lines.Add(axials[k]);
                    onCount.Add(weightedCount[k]);
                    wei.Add(weights[k]);
                    var len = axials[k].Length;
                    lens.Add(len);
                    if (len > maxLen)
                    {
                        maxLenIdx = countTemp;
                        maxLen = len;
                    }
                    countTemp++;

                }
            }

            var cLines = new List<Line>();
            cLines.Add(lines[maxLenIdx]);
            var lRet = lines[maxLenIdx];
            maxLen = double.MinValue;
            for (int l = 0; l < lines.Count; l++)
            {
                var len = lens[l];
                var lin = lines[l];
                // Skips the longest line so the second-longest is chosen; with only one candidate,
                // lRet stays the longest line.
                if (l != maxLenIdx)
                {
                    if (len > maxLen)
                    {
                        maxLen = len;
                        lRet = lin;
                    }
                }
            }

            // The target is the boundary end of the chosen axial, beyond the agent.
            var target = new Target(lRet.To, 1.0);
            return new List<ITarget> { target };
        }
    }
}
