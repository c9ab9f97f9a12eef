/*
 * Picks a target by weight from the candidates produced by another selection. Candidates closer to
 * the agent than a minimum distance are discarded first.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Talmeren
{
    public class AlignmentSelection : Selection
    {
        Selection BaseSelection { get; }
        /// <summary>
        /// The base selection is stored and used only as the source of candidates. The type and
        /// alignment power go to the base Selection.
        /// </summary>
        public AlignmentSelection(SelectionType selType, double alignmentWeightPower, double multiWeight, Selection baseSel) : base(selType, alignmentWeightPower)
        {
            BaseSelection = baseSel;
        }

        /// <summary>
        /// Candidate generation is delegated unchanged, so this class differs from its base
        /// selection only in how Select filters and weighs.
        /// </summary>
        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            return BaseSelection.GetPotentialTargets(systemAgent, agent, tIso);
        }

        public override ITarget Select(AgentSystem systemAgent, Agent agent, TIsovist tIso, double minDist)
        {
            List<ITarget> targets = GetPotentialTargets(systemAgent, agent, tIso);

            // Keep only targets that are at least the minimum distance away
            List<ITarget> targets2 = new List<ITarget>();
            foreach (ITarget tgt in targets)
            {
                // The environment's length tolerance is subtracted before comparing. For example,
                // with minDist 10 and tolerance 0.01, a target 10.005 away scores 9.995 and is
                // dropped.
                if (tgt.GetTargetPoint().DistanceTo(agent.Pos) - systemAgent.Environment.LengthTol >= minDist)
                    targets2.Add(tgt);
            }
            targets = targets2;

            // Call the weight selection
            return TargetWeightSelection(targets, agent, systemAgent.Random, true);
        }

        /* ***********************************************
         * GENERAL FUNCTIONS
         * 
         */
        public override string ToString()
        {
            return $"AlignmentSelection(Type={this.SelectionType}; AlignmentWeight={AlignmentWeightPower}; BaseSelection={this.BaseSelection.ToString()})";
        }
        public override string GetSimpleName()
        {
            return "AlignmentSelection " + this.BaseSelection.GetSimpleName();
        }
    }
}
