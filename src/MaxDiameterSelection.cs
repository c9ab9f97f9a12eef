using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Talmeren
{
    /// <summary>
    /// Selection class that selects (a point collinear with) the isovist's maximum diameter
    /// </summary>
    public class MaxDiameterSelection : Selection
    {
        /// <summary>
        /// See enum WeightingType
        /// </summary>
        public int WeightingType { get; }

        /// <summary>
        /// Value between -1 and 1 giving the fraction of the diameter to choose; 0.5 is the middle of the diamater; -1 and 1 are the path end points
        /// </summary>
        public double Fraction { get; } = 0.5;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="selectionType">The list of possible selection types. currently supported: Random, TargetWeight, AlignmentWeight, and TargetAlignmentWeight</param>
        /// <param name="alignmentWeightPower">If Selection type is AlignmentWeight or TargetAlignmentWeight, the (positive) power to put the alignment weight to (e.g. to make a stronger weighting towards better alignment)</param>
        /// <param name="fraction">Number between -1 and 1, including -1 and 1. Which fraction or diameter to select the target from. If -1, then the fraction closest to the agent will be selected, 1 the fraction furthest from the agent, 0.5 the median of the diameter</param>
        /// <param name="weightType">See enum WeightType. 0: The diameter path length; 1: The number of thresholds crossed</param>
        public MaxDiameterSelection(SelectionType selectionType, double alignmentWeightPower, double fraction, int weightType) : base(selectionType, alignmentWeightPower)
        {
            // Both ends are inclusive, so -1 and 1 are accepted and only values strictly outside
            // that range are rejected.
            if (fraction < -1 || fraction > 1)
                throw new Exception($"Fraction value given for MaxDiameterSelection instance must be between -1 and 1; including -1 and 1. Value given: '{fraction}'");

            this.Fraction = fraction;
            // The weight type is stored as a plain int and is not checked here; an unknown value
            // passes construction and only throws when targets are requested.
            WeightingType = weightType;

        }

        /// <summary>
        /// Get a list of all potential targets for this selection type.
        /// </summary>
        /// <param name="systemAgent">The agent system</param>
        /// <param name="agent">The agent concerned</param>
        /// <param name="tIso">The turning isovist of the agent</param>
        /// <returns>A list of ITarget instances</returns>
        /// <exception cref="Exception"></exception>
        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            // setup up a list
            var points = new List<Point3d>();


            // With 50 units between scan points, a wall 500 long gives 10 divisions; walls shorter
            // than 200 still get the minimum of 4.
            double scanPointSpacing = 50; // spacing between scan points on the wall segments
            #region 0. split wall segments for scanning on
            foreach (var line in tIso.Isovist.WallSegments)
            {
                // The count is at least 4, so even a very short wall gets at least two interior
                // scan points.
                int count = Math.Max(4, (int)Math.Round(line.Length / scanPointSpacing));
                var length = line.Length / count;
                // Both ends are skipped. With count 4 it adds the points at 1/4, 2/4 and 3/4 of
                // the length.
                for (int i = 1; i < count; i++)
                {
                    var pos = length * i;
                    var newPoint = line.PointAtLength(pos);
                    points.Add(newPoint);
                }
            }
            #endregion

            #region 1.a add points along each isovist radius at the chosen fraction
            foreach (var isoPoint in tIso.Isovist.IsoPoints)
            {
                // PointAtLength takes the size of Fraction times the radius length, so the point
                // stays on the radius.
                points.Add(isoPoint.Radii.PointAtLength(Math.Abs(Fraction) * isoPoint.Radii.Length));
            }
            #endregion

            // now process each point into a target
            #region 2. From each scanned point, get a target
            List<ITarget> pTargets = new List<ITarget>();
            foreach (var point in points)
            {
                #region 2.a get the line of sight vector from each point back to the agent
                // The vector points from the scan point toward the agent, so the line through the
                // agent runs on past it to the far side of the boundary.
                var vector = agent.Pos - point;
                vector.Unitize();
                var tLine = new Line(agent.Pos, vector);
                // Both tolerances are 0.01 in model units.
                var ixs = Rhino.Geometry.Intersect.Intersection.CurveLine(tIso.Isovist.BoundCurve, tLine, 0.01, 0.01);

                // The largest parameter along the line is kept as the far crossing of the
                // boundary. If there are no intersections it stays at double.MinValue, and PointAt
                // then gives a point far off the isovist.
                var maxParam = double.MinValue;
                foreach (var ix in ixs)
                    if (ix.ParameterB > maxParam)
                        maxParam = ix.ParameterB;

                var end = tLine.PointAt(maxParam);
                var diameter = new Line(point, end);
                Point3d startPoint = end;
                Point3d finishPoint = point;
                // The diameter's end that is nearer the agent becomes startPoint. A negative
                // Fraction measures toward that end, and a positive one toward the far end.
                if (agent.Pos.DistanceTo(point) < agent.Pos.DistanceTo(end))
                {
                    startPoint = point;
                    finishPoint = end;
                }
                Line fLine;
                if (Fraction < 0)
                    fLine = new Line(agent.Pos, startPoint);
                else
                    fLine = new Line(agent.Pos, finishPoint);
                // The target lies on the segment from the agent to the chosen end, not on the
                // diameter itself. For example, with Fraction -0.5 and a near end 4 away, the
                // target is 2 from the agent.
                var tPoint = fLine.PointAtLength(fLine.Length * Math.Abs(Fraction));
                #endregion

                #region 2.b create the new target, and save the results
                Target target;
                // if this is a basic diameter length style scanning, let there be a new target with the diameter length as the weight
                if (WeightingType == (int)WeightType.DiameterLength)
                {
                    // The weight is the full end-to-end diameter length, whichever fraction is
                    // used to place the target.
                    target = new Target(tPoint, diameter.Length);
                }
                else if (WeightingType == (int)WeightType.NumberThresholds)
                {
                    // get the weight as the number of threshold crossings
                    var weight = tIso.GetThresholdXLineIntersections(diameter, out _, out _);
                    target = new Target(tPoint, weight);
                }
                else
                {
                    // Only DiameterLength and NumberThresholds are handled; any other weight type
                    // throws for each call that has at least one scan point.
                    throw new Exception($"WeightingType '{WeightingType}' not recognized in MaxDiameterSelection instance");
                }
                pTargets.Add(target);
                #endregion
            }
            #endregion

            // One target is returned per scan point, with no de-duplication. An isovist with no
            // walls and no iso points yields an empty list.
            return pTargets;
        }
    }
}
