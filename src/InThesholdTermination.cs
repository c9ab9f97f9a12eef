/*
 * Termination rule holding a fraction that ToString reports, with a check that returns false for
 * any system and agent it is given.
 */
namespace Talmeren;

public class InThesholdTermination : Termination
{
    protected double Fraction { get; }

    public InThesholdTermination(double fraction)
    {
        Fraction = fraction;
    }

    public override bool IsTerminated(AgentSystem aSystem, Agent agent)
    {
        return false;
    }

    public override string ToString()
    {
        return $"InThesholdTermination(Fraction={Fraction})";
    }
}
