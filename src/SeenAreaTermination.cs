/*
 * Ends an agent's run once its seen area reaches a set fraction of the environment's total area.
 */
using System;
using Rhino.Geometry;
using Rhino.Collections;

namespace Talmeren
{
    public class SeenAreaTermination : Termination
    {
        protected double Fraction { get; }

        public SeenAreaTermination(double fraction)
        {
            this.Fraction = fraction;
        }

        public override bool IsTerminated(AgentSystem aSystem, Agent agent)
        {
            // With TotalArea 1000 and Fraction 0.95, the check succeeds once SeenArea is at least
            // 950. A Fraction above 1 can never be reached by an area no larger than the total.
            if (agent.SeenArea >= aSystem.Environment.TotalArea * Fraction)
                return true;
            return false;
        }

        public override string ToString()
        {
            return $"SeenAreaTermination(Fraction={Fraction})";
        }
    }
}
