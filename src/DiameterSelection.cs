/*
 * Builds candidate targets from an isovist in three stages. First it samples points along the wall
 * segments and on each isovist radius. For each sample, it casts a line from the agent directly
 * away from the sample. The farthest crossing with the isovist boundary, paired with the sample,
 * gives a diameter line that runs across the agent. A target point is then placed at a signed
 * fraction along the line from the agent to one end of that diameter. It is weighted either by the
 * diameter's length or by values from GetThresholdXLineIntersections.
 */
using System;
using System.Collections.Generic;
using Clipper2Lib;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Collections;

namespace Talmeren
{
    public class DiameterSelection : Selection
    {
        /// <summary>
        /// WeightingType must be 0 to 3. Any other value throws, but only when GetPotentialTargets
        /// runs, not at construction.
        /// </summary>
        public int WeightingType { get; } // 0 = length, 1 = threshold count, 2 = threshold potency, 3 = threshold depth
        public double Fraction { get; } = 0.5;

        public DiameterSelection(SelectionType selectionType, double alignmentWeightPower, double fraction, int weightType) : base(selectionType, alignmentWeightPower)
        {
            Fraction = fraction;
            WeightingType = weightType; 
        }

        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            List<Point3d> pts = new List<Point3d>();

            // Add a vertices
            double maxPtSpacing = 50; //cm
            foreach (Line wallSeg in tIso.Isovist.WallSegments) //this also covers the special case of FoV isovist edegs, although we should probably dissallow isovist edges on FoV
            {
                // At least 4 divisions are used, so each wall gets at least three interior points.
                // A 120-long wall gives round(2.4)=2, raised to 4, so points land at 30, 60 and
                // 90. A 260-long wall gives round(5.2)=5, so points land every 52.
                int ptCount = Math.Max(4, (int)Math.Round(wallSeg.Length / maxPtSpacing)); //we want at least 3 intermediate points, each 1/4 of the line
                double ptSpacing = wallSeg.Length / ptCount;
                for (int j = 1; j < ptCount; j++) //exclude the start and end point of the wallSeg
                {
                    double param = ptSpacing * j;
                    Point3d pt = wallSeg.PointAtLength(param);
                    pts.Add(pt);
                }
            }

            // Add isovist radii...
            foreach (IsoPoint isoPt in tIso.Isovist.IsoPoints)
            {
                // At exactly 0 or 1 the point is moved one tolerance inward so it does not sit on
                // either end of the radius.
                double param = isoPt.Radii.Length * Fraction;
                if (Fraction == 0) param += systemAgent.Environment.LengthTol * 1;
                else if (Fraction == 1) param -= systemAgent.Environment.LengthTol * 1;

                Point3d pt = isoPt.Radii.PointAtLength(param);
                pts.Add(pt);
            }

            List<ITarget> targets = new List<ITarget>();
            foreach (Point3d pt in pts)
            {
                // Squared distances are compared to avoid a square root. Samples within LengthTol
                // of the agent produce no target.
                double distSqr = agent.Pos.DistanceToSquared(pt);
                // don't involve points that are too close
                if (distSqr <= systemAgent.Environment.LengthTol * systemAgent.Environment.LengthTol) continue;

                // create boundary line
                Vector3d lookDir = agent.Pos - pt; //which direction from radii fraction? The one closer to the agent (-1) or further away (+1)?
                // lookDir points from the sample toward the agent, so the line continues past the
                // agent to the opposite side. A Rhino Line built from a point and a vector has the
                // vector as its span, so this line has unit length. Its parameter therefore equals
                // distance from the agent.
                lookDir.Unitize();
                Line lookLine = new Line(agent.Pos, lookDir);
                // Intersection.CurveLine intersects with the infinite line, so crossings on both
                // sides of the agent can be returned. ParameterB is the position along lookLine.
                var res = Intersection.CurveLine(tIso.Isovist.BoundCurve, lookLine, 0.01, 0.01); //retrieve the isovist boundary from the point forward by our look line
                double maxParam = double.MinValue;
                // Keeping the largest parameter selects the boundary crossing farthest along the
                // direction away from the sample.
                foreach (IntersectionEvent evt in res) //for each intersection event, find the one with the latest parameter values 
                {
                    if (evt.ParameterB > maxParam)
                    {
                        maxParam = evt.ParameterB;
                    }
                }
                Point3d endPt = lookLine.PointAt(maxParam);
                Line diameterLine = new Line(pt, endPt);

                // The two diameter ends are ordered by distance from the agent. closerPt is the
                // nearer end and closerFarPt the farther one.
                Point3d closerPt = endPt;
                Point3d closerFarPt = pt;
                if (distSqr < agent.Pos.DistanceToSquared(endPt))
                {
                    closerPt = pt;
                    closerFarPt = endPt;
                }

                Line targetExtendLine;
                // A negative Fraction is measured along the agent-to-nearer-end line. Any other
                // Fraction is measured along the agent-to-farther-end line. With Fraction 0.5 and
                // the far end 400 away, the target lies 200 from the agent toward it.
                if (Fraction < 0)
                    targetExtendLine = new Line(agent.Pos, closerPt);
                else
                    targetExtendLine = new Line(agent.Pos, closerFarPt);

                double targetParam = targetExtendLine.Length * Fraction;
                // At the exact values 0, 1 and -1, the length is shifted by two tolerances toward
                // the inside of the span. For -1 this means -length + 2·LengthTol, slightly closer
                // to the agent than the full negative length.
                if (Fraction == 0) targetParam += systemAgent.Environment.LengthTol * 2;
                else if (Fraction == 1) targetParam -= systemAgent.Environment.LengthTol * 2;
                else if (Fraction == -1) targetParam += systemAgent.Environment.LengthTol * 2;

                Point3d targetPt = targetExtendLine.PointAtLength(targetParam);

                // Below essentially replicates the Target Weight function from Selection
                if (WeightingType == 0) // Weighted by diameter line length
                {
                    targets.Add(new Target(targetPt, diameterLine.Length));
                }
                else if (WeightingType == 1)
                {
                    int count = tIso.GetThresholdXLineIntersections(diameterLine, out _, out _, out _);
                    targets.Add(new Target(targetPt, count));
                }
                else if (WeightingType == 2)
                {
                    tIso.GetThresholdXLineIntersections(diameterLine, out double minPtlStrength, out _, out _);
                    targets.Add(new Target(targetPt, minPtlStrength));
                }
                else if (WeightingType == 3)
                {
                    tIso.GetThresholdXLineIntersections(diameterLine, out _, out double minArea, out _);
                    targets.Add(new Target(targetPt, minArea));
                }
                else throw new Exception($"WeightingType '{WeightingType}' not recognized in DiameterSelection instance");
            }

            return targets;
        }
        /* ***********************************************
         * GENERAL FUNCTIONS
         * 
         */

        public override string ToString()
        {
            // Any WeightingType other than 1, 2 or 3 is labelled DiameterLength here, including
            // invalid values.
            string weight = "DiameterLength";
            if (WeightingType == 1) weight = "ThresholdsXCount";
            if (WeightingType == 2) weight = "ThresholdsXPotency";
            if (WeightingType == 3) weight = "ThresholdsXDepth";
            return $"DiameterSelection(Type={this.SelectionType}; WeightingType={weight}; AlignmentWeight={AlignmentWeightPower}; Fraction={Fraction})";
        }
        public override string GetSimpleName()
        {
            string str = "";

            // The default TargetWeight type is left out of the short name. Other types are
            // prefixed to it.
            if (SelectionType == SelectionType.TargetWeight)
                str = "Diameter";
            else
                str = $"{SelectionType} Diameter";

            if (WeightingType == 0)
                str += " Length";
            else if (WeightingType == 1)
                str += " ThresholdXCount";
            else if (WeightingType == 2)
                str += " Potency";
            else if (WeightingType == 3)
                str += " Depth";

            return str;
        }
    }
}
