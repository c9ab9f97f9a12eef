/*
 * Ends the run once the system's iteration counter reaches a fixed maximum, whatever the agent's
 * state.
 */
using Rhino.Geometry;
using Rhino.Collections;

namespace Talmeren
{
    public class IterationTermination : Termination
    {
        protected int MaxIterations { get; }

        public IterationTermination(int maxSteps)
        {
            this.MaxIterations = maxSteps;
        }

        public override bool IsTerminated(AgentSystem aSystem, Agent agent)
        {
            // The comparison is >=, so with a maximum of 100 the check succeeds once Iterations
            // equals 100. A maximum of 0 or less succeeds on the first check.
            if (aSystem.Iterations >= MaxIterations) return true;
 
            return false;
        }

        public override string ToString()
        {
            return $"IterationTermination(MaxIterations={MaxIterations})";
        }
    }
}
