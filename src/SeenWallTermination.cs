using System;

namespace Talmeren
{
    /// <summary>
    /// Termination class that terminates an agent when a fraction of the total perimeter is scanned by an agent.
    /// Please note that all perimeters include holes!
    /// </summary>
    public class SeenWallTermination : Termination
    {
        /// <summary>
        /// The fraction of total perimeter that, when reached, terminates the system.
        /// </summary>
        protected double Fraction { get; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="fraction">Fraction of total inner perimeter to be reached for termination</param>
        public SeenWallTermination(double fraction)
        {
            // Fraction is not range-checked. Values of 0 or below terminate immediately, and
            // values above 1 need more wall than the perimeter holds.
            Fraction = fraction;
        }

        /// <summary>
        /// Checks for termination of the given agent or (agent) system
        /// </summary>
        /// <param name="aSystem">The agent system</param>
        /// <param name="agent">The agent concerned</param>
        /// <returns>True if the criteria are met; false otherwise</returns>
        public override bool IsTerminated(AgentSystem aSystem, Agent agent)
        {
            // if the amount of the wall length visited by the agent is greater than or equal to
            // the fraction of the wall length in the environment
            if (agent.SeenWallLength >= aSystem.Environment.TotalPerimeter * Fraction)
            {
                // The comparison is inclusive, so reaching the threshold exactly terminates the
                // agent. This check is made for each agent separately, not for the seen wall
                // length summed across agents.
                return true;
            }

            return false;
        }
    }
}
