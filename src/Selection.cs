/*
 * Turns a topological isovist into candidate targets and picks one of them for an agent.
 * Subclasses only produce candidates: radial ones along the isovist's walls and iso points, or
 * threshold ones at its thresholds. The base Select drops candidates too close to the agent, then
 * picks uniformly, by target weight, by heading alignment, or by target weight times alignment.
 * Every random choice uses the system's shared Random, and the weighted picks share one
 * cumulative-sum and binary-search scheme.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Talmeren
{
    // Abstract base class representing a general selection mechanism
    public abstract class Selection
    {
        // Abstract method to get potential targets for selection
        // To be implemented by derived classes
        public abstract List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso);
        /// <summary>
        /// Chooses which branch of Select picks the target.
        /// </summary>
        public SelectionType SelectionType { get; }
        /// <summary>
        /// Exponent applied to the alignment weights; higher values favour well-aligned targets
        /// more sharply.
        /// </summary>
        public double AlignmentWeightPower { get; } = 1.0;
        public Selection(SelectionType selectionType, double alignmentWeightPower)
        {
            this.SelectionType = selectionType;
            this.AlignmentWeightPower = alignmentWeightPower;
        }

        // Method to select the best target among the potential targets
        public virtual ITarget Select(AgentSystem systemAgent, Agent agent, TIsovist tIso, double minDistance)
        {
            // remove any potential targets that are closer than the minimum distance
            List<ITarget> potentialTargets = GetPotentialTargets(systemAgent, agent, tIso);
            List<ITarget> culledPotentialTargets = new List<ITarget>();
            foreach (ITarget pTarget in potentialTargets)
            {
                // The LengthTol slack drops borderline cases: with minDistance 1 and LengthTol
                // 0.01, a target 1.005 away yields 0.995 and is dropped, while one 1.02 away is
                // kept.
                if (pTarget.GetTargetPoint().DistanceTo(agent.Pos) - systemAgent.Environment.LengthTol < minDistance)
                {
                    continue;
                }
                culledPotentialTargets.Add(pTarget);
            }
            potentialTargets = culledPotentialTargets;

            // Empty lists behave differently by type: Random and AlignmentWeight throw, while the
            // two target-weight types return null so Agent.Update can fall back.
            if (this.SelectionType == SelectionType.Random)
            {
                if (potentialTargets.Count == 0)
                {
                    throw new Exception("No targets found to select by '" + this.ToString() + "'");
                }
                int randomIndex = systemAgent.Random.Next(potentialTargets.Count);
                return potentialTargets[randomIndex];
            }
            else if (this.SelectionType == SelectionType.TargetWeight)
            {
                return TargetWeightSelection(potentialTargets, agent, systemAgent.Random, false);
            }
            else if (this.SelectionType == SelectionType.AlignmentWeight)
            {
                return AlignmentWeightSelection(potentialTargets, agent, systemAgent.Random);
            }
            else if (this.SelectionType == SelectionType.TargetAlignmentWeight)
            {
                return TargetWeightSelection(potentialTargets, agent, systemAgent.Random, true);
            }
            else
            {
                throw new Exception($"Selection type '{this.SelectionType}' not recognized");
            }
        }

        public List<double> GetAlignmentMultiplicativeWeights(List<ITarget> targets, Agent agent)
        {
            List<double> weights = new List<double>();
            foreach (ITarget target in targets)
            {

                double alignmentWeight = 1;

                // An unset heading leaves every weight at 1, so the product reduces to plain
                // target weights.
                if (agent.Direction != Vector3d.Unset)
                {
                    Vector3d toTarget = target.GetTargetPoint() - agent.Pos;
                    // The angle is normalised to [0,1] by dividing by π; a target at π/2 gives 0.5
                    // and, with power 1, a weight of 2, while one straight behind gives 1 and a
                    // weight of 1.
                    double signedAngle = Vector3d.VectorAngle(agent.Direction, toTarget) / (System.Math.PI);
                    if (signedAngle != 0)
                    {
                        alignmentWeight = 1 / (signedAngle);
                        alignmentWeight = Math.Pow(alignmentWeight, AlignmentWeightPower);
                    }

                }
                weights.Add(alignmentWeight);

            }
            return weights;
        }

        public ITarget AlignmentWeightSelection(List<ITarget> targets, Agent agent, Random rnd)
        {
            if (targets.Count == 0)
            {
                throw new Exception("'AlignmentWeightSelection' method failed. No potential targets were found");
            }
            List<double> cumulativeWeights = new List<double>();
            double totalWeight = 0;

            foreach (ITarget target in targets)
            {
                // Weights default to 0, so a zero angle or an unset heading gives that target no
                // share.
                double alignmentWeight = 0;
                if (agent.Direction != Vector3d.Unset)
                {
                    Vector3d toTarget = target.GetTargetPoint() - agent.Pos;
                    double signedAngle = Vector3d.VectorAngle(agent.Direction, toTarget);
                    if (signedAngle != 0)
                    {
                        // π divided by the angle: a target at π/4 scores 4, or 16 with power 2.
                        alignmentWeight = Math.PI / (signedAngle);
                        alignmentWeight = Math.Pow(alignmentWeight, AlignmentWeightPower);
                    }

                }
                totalWeight += alignmentWeight;
                cumulativeWeights.Add(totalWeight);
            }

            // Perform binary search
            double randomValue = rnd.NextDouble() * totalWeight;
            // Cumulative sums form an ascending list, and a random value in [0, total) is located
            // in it. With weights 2, 1 and 3 the sums are 2, 3 and 6, so 2.5 misses and its
            // complement gives index 1, the first sum above it. An exact hit on 2 picks index 0.
            int selectedIndex = cumulativeWeights.BinarySearch(randomValue);
            if (selectedIndex < 0)
            {
                selectedIndex = ~selectedIndex; // Get the index where the random value should be inserted
            }
            return targets[selectedIndex];
        }

        public ITarget TargetWeightSelection(List<ITarget> targets, Agent agent, Random rnd, bool useAlignmentMultiplicativeWeights = false)
        {
            if (targets.Count == 0)
            {
                // Returning null here, instead of throwing, is what lets the secondary selection
                // take over.
                return null;
            }
            List<double> aWeights = new List<double>();
            if (useAlignmentMultiplicativeWeights)
            {
                aWeights = GetAlignmentMultiplicativeWeights(targets, agent);
            }
            else
            {
                foreach (ITarget t in targets)
                {
                    aWeights.Add(1);
                }
            }

            List<double> cumulativeWeights = new List<double>();
            double totalWeight = 0;

            for(int i = 0; i < targets.Count; i++)
            {
                ITarget t = targets[i];
                double aWeight = aWeights[i];
                // Each target's own weight is scaled by its alignment weight, or by 1 when
                // alignment is off.
                totalWeight += t.GetWeight() * aWeight;
                cumulativeWeights.Add(totalWeight);
            }
            
            // Perform binary search
            double randomValue = rnd.NextDouble() * totalWeight;
            int selectedIndex = cumulativeWeights.BinarySearch(randomValue);
            if (selectedIndex < 0)
            {
                selectedIndex = ~selectedIndex; // Get the index where the random value should be inserted
            }
            return targets[selectedIndex];

        }

        public virtual string GetSimpleName()
        {
            return this.GetType().ToString();
        }
    }

    /// <summary>
    /// Produces targets part way along rays from the agent to sampled wall points and iso points,
    /// weighted by the full ray length.
    /// </summary>
    public class RadialSelection : Selection
    {
        public double Fraction { get; } = 0.5;

        // Constructor taking parameters
        public RadialSelection(SelectionType selectionType, double alignmentWeightPower, double fraction) : base(selectionType, alignmentWeightPower)
        {
            this.Fraction = fraction;
        }
        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            List<ITarget> ret = new List<ITarget>();
            double pointDistance = 50;
            // for every line
            foreach (Line l in tIso.Isovist.WallSegments)
            {
                // Spacing is about 50 units with at least 4 parts, and only interior points are
                // used. A 300-long wall gives 6 parts and 5 points, 50 apart. A 100-long wall
                // rounds to 2 and is raised to 4, giving 3 points 25 apart.
                double length = l.Length;
                // Determine the number of points based on the distance parameter
                int numPoints = Math.Max(4, (int)Math.Round(length / pointDistance));

                // Calculate the step size for evenly spaced points
                double stepSize = length / numPoints;

                // Generate evenly spaced points along the line
                for (int i = 1; i < numPoints; i++)
                {
                    double pointLength = stepSize * i;
                    Point3d pt = l.PointAtLength(pointLength);
                    Line radii = new Line(agent.Pos, pt);
                    double targetDist = radii.Length * Fraction;
                    // At Fraction 0 or 1 the target is nudged 2·LengthTol inward so it does not
                    // sit on the agent or on the wall.
                    if (Fraction == 0)
                    {
                        targetDist += systemAgent.Environment.LengthTol * 2;
                    }
                    else if (Fraction == 1) 
                    {
                        targetDist -= (systemAgent.Environment.LengthTol * 2);
                    }
                    // The weight is the full ray length, so candidates toward distant walls weigh
                    // more in target-weight selection.
                    Target t = new Target(
                        radii.PointAtLength(targetDist),
                        radii.Length
                        );
                    ret.Add(t);
                }
            }

            // Iso points add one candidate each along their own radius, with the same Fraction and
            // end nudges.
            foreach (IsoPoint iP in tIso.Isovist.IsoPoints)
            {
                double targetDist = Fraction * iP.Radii.Length;
                if (Fraction == 0)
                {
                    targetDist += systemAgent.Environment.LengthTol * 2;
                }
                else if (Fraction == 1)
                {
                    targetDist -= (systemAgent.Environment.LengthTol * 2);
                }
                Target t = new Target(
                    iP.Radii.PointAtLength(targetDist),
                    iP.Radii.Length
                    );
                ret.Add(t);
            }

            return ret;
        }
        public override string ToString()
        {
            return $"RadialSelection-(Type={this.SelectionType};AlignmentWeight={AlignmentWeightPower};Fraction={Fraction})";
        }

        /// <summary>
        /// The TargetWeight type gets the bare name; other types are prefixed with the type.
        /// </summary>
        public override string GetSimpleName()
        {
            string retString = "";
            if (this.SelectionType == SelectionType.TargetWeight)
            {
                retString = "Radial";
            }
            else
            {
                retString = $"{this.SelectionType} Radial";
            }
            return retString;
        }
    }

    /// <summary>
    /// Produces one target per threshold of the isovist, placed and weighted according to two
    /// integer codes.
    /// </summary>
    public class ThresholdSelection : Selection
    {
        // Constructor taking parameters
        public int WeightingType { get; } = 0;
        public int TargetType { get; } = 0;
        public ThresholdSelection(SelectionType selectionType, double alignmentWeightPower, int weightType, int targetType) : base(selectionType, alignmentWeightPower)
        {
            WeightingType = weightType;
            TargetType = targetType;
        }
        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            // Unrecognised codes throw only inside the loop, so an isovist with no thresholds
            // returns an empty list whatever the codes.
            List<ITarget> ret = new List<ITarget>();
            // for every line
            foreach (Threshold l in tIso.Thresholds)
            {
                Point3d importantPt;
                // TargetType 0 places the target at the threshold's bisector point and 1 at its
                // local boundary centre.
                if (TargetType == 0)
                {
                    importantPt = l.BisectorPoint;
                }
                else if (TargetType == 1)
                {
                    importantPt = l.LocalBoundaryCenter;
                }
                else
                {
                    throw new Exception($"TargetType '{TargetType}' not recognized in ThresholdSelection instance");
                }
                // figure out weight for target
                if (WeightingType == 0)
                {
                    // WeightingType 0 uses the threshold's Potency as the weight and 1 its Depth.
                    ret.Add(new Target(
                        importantPt,
                        l.Potency
                        ));
                }
                else if (WeightingType == 1)
                {
                    ret.Add(new Target(
                        importantPt,
                        l.Depth
                        ));
                }
                else
                {
                    throw new Exception($"WeightingType '{WeightingType}' not recognized in ThresholdSelection instance");
                }
            }
            return ret;
        }
        public override string ToString()
        {
            // Any weighting code other than 1 is labelled Potency, and any target code other than
            // 1 Bisector.
            string w = "Potency";
            if (WeightingType == 1) { w = "Depth"; }
            string t = "Bisector";
            if (TargetType == 1) { t = "BoundaryCenter"; }
            return $"ThresholdSelection(Type={this.SelectionType}; WeightingType={w}; TargetType={t}; AlignmentWeightPower={AlignmentWeightPower})";
        }

        public override string GetSimpleName()
        {
            string retString = "";
            if (this.SelectionType == SelectionType.TargetWeight)
            {
                retString = "Threshold";
            }
            else
            {
                retString = $"{this.SelectionType} Threshold";
            }
            // The weighting suffix is added only for codes 0 and 1.
            if (WeightingType == 0)
            {
                retString += " Potency";
            }
            else if (WeightingType == 1)
            {
                retString += " Depth";
            }

            return retString;
        }
    }
}
