using System;
using System.Collections.Generic;
using Clipper2Lib;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Talmeren
{
    /// <summary>
    /// Targets points along occluding edges, one per iso point that occludes on either side.
    /// </summary>
    public class OccludingEdgeSelection : Selection
    {
        public double Fraction { get; } = 0.5;

        public OccludingEdgeSelection(SelectionType selectionType, double alignmentWeightPower, double fraction) : base(selectionType, alignmentWeightPower)
        {
            Fraction = fraction;
        }

        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            List<ITarget> targets = new List<ITarget>();
            
            foreach(IsoPoint isoPt in tIso.Isovist.IsoPoints)
            {
                if (isoPt.OccludesLeft || isoPt.OccludesRight)
                {
                    // With Fraction 0 the point is nudged two tolerances into the edge.
                    double param = isoPt.OccludingEdge.Length * Fraction;
                    if (Fraction == 0) param += systemAgent.Environment.LengthTol * 2;
                    else if (Fraction == 1 || Fraction == -1) param -= systemAgent.Environment.LengthTol * 2;

                    Point3d pointOnCurve = isoPt.OccludingEdge.PointAtLength(param);
                    //here there is a difference if we use pt partial, since the length of this line extends along the full projection line, but our target point only is a fraction
                    double weight = (isoPt.OccludingEdge.Length + isoPt.Radii.Length) / isoPt.OccludingEdge.Length;
                    targets.Add(new Target(pointOnCurve, weight));
                }
            }
            return targets;
        }

        /* ***********************************************
         * GENERAL FUNCTIONS
         * 
         */
        public override string ToString()
        {
            return $"OccludingEdgeSelection(Type={this.SelectionType}; AlignmentWeight={AlignmentWeightPower}; Fraction={Fraction})";
        }

        public override string GetSimpleName()
        {
            string str = "";

            if (SelectionType == SelectionType.TargetWeight)
                str = "OccludingEdge";
            else
                str = $"{SelectionType} OccludingEdge";

            return str;
        }
    }
}
