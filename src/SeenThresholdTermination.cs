/*
 * A termination rule that stores a fraction but never ends a run. IsTerminated always returns
 * false, and the fraction appears only in ToString.
 */
using Rhino.Geometry;
using Rhino.Collections;

namespace Talmeren
{
    public class SeenThresholdTermination : Termination
    {
        protected double Fraction { get; }

        public SeenThresholdTermination(double fraction)
        {
            this.Fraction = fraction;
        }

        public override bool IsTerminated(AgentSystem aSystem, Agent agent)
        {
            return false;
        }

        public override string ToString()
        {
            return $"SeenThesholdTermination(Fraction={Fraction})";
        }
    }
}
