using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// Picks one sub-selection per call at random, in proportion to its weight, then delegates the
    /// whole selection to it.
    /// </summary>
    public class MultiSelection : Selection
    {
        public List<Selection> Selections { get; }
        public List<double> Weights { get; } //given a probability of how often the subsection is used

        public MultiSelection(List<Selection> selections, List<double> weights) : base(SelectionType.Random, 1)
        {
            // Checks the conditions of the selection, throwing and error if this not met
            if (selections == null)
                throw new Exception("Selections list given for MultiSelection instance cannot be null");
            // Weights are checked for null here, so the null fallbacks further down never trigger
            // for objects built through this constructor.
            if (weights == null)
                throw new Exception("Probabilities list given for MultiSelection instance cannot be null");
            if (selections.Count == 0)
                throw new Exception("Need at least one selection strategy in the list given for MultiSelection instance");
            if(weights.Count != selections.Count)
                throw new Exception($"Need the same number of probabilities as selection strategies. Number of selections given: {selections.Count}. Number of probabilities given: {weights.Count}");
            
            Selections = selections;
            Weights = weights;
        }

        public override ITarget Select(AgentSystem systemAgent, Agent agent, TIsovist tIso, double minDist)
        {
            List<double> cumWeights = new List<double>();
            double weightSum = 0;
            for (int i = 0; i < Selections.Count; i++)
            {
                double prob = 1; //default to 1 in case it is null
                if (Weights != null) prob = Weights[i];
                weightSum += prob;
                // A running sum is kept. Weights 1, 3 and 1 give cumWeights 1, 4 and 5, so a draw
                // in the range [1,4) selects index 1.
                cumWeights.Add(weightSum);
            }

            // Get random index
            double ranWeight = systemAgent.Random.NextDouble() * weightSum;
            int index = cumWeights.BinarySearch(ranWeight);
            // A miss returns the complement of the next larger element, and that element is the
            // bucket the draw falls in.
            if (index < 0) index = ~index; //https://learn.microsoft.com/en-us/dotnet/api/system.collections.generic.list-1.binarysearch

            // Call the target selection method of the selected selected
            return Selections[index].Select(systemAgent, agent, tIso, minDist);
        }

        /// <summary>
        /// Never call this on a MultiSelection, so MultiSelections cannot be nested as a child
        /// selection.
        /// </summary>
        public override List<ITarget> GetPotentialTargets(AgentSystem systemAgent, Agent agent, TIsovist tIso)
        {
            // It does not make sense to call this for MultiSelections
            // since the MultiSelection will just call GetPotentialTargets
            // of the selection it selects, we would only need this if
            // we want to create a MultiSelection of MultiSelections
            // As this is not necessary for our thesis, throwing an exception
            // will tell us if we have unintentionally made this mistake
            throw new NotImplementedException();
        }

        /* ***********************************************
         * GENERAL FUNCTIONS
         * 
         */
        public override string ToString()
        {
            string str = "";
            for (int i = 0; i < Selections.Count; i++)
            {
                str += "(" + Selections[i].ToString();
                if (Weights != null) str += $" - P: {Weights[i]}";

                if (i != Selections.Count - 1) str += ") | ";
                else str += ")";
            }

            return "MultiSelection: " + str;
        }

        public override string GetSimpleName()
        {
            List<string> names = new List<string>();

            for (int i = 0; i < Selections.Count; i++)
            {
                double w = Weights != null ? Weights[i] : 1.0;

                // Weights print with up to 2 decimals. For example, 0.333 prints as "0.33".
                string entry = $"{Selections[i].GetSimpleName()}[{w:0.##}]";
                names.Add(entry);
            }
            return string.Join(" + ", names);
        }
    }
}
