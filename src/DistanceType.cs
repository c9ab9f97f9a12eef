namespace Talmeren
{
    /// <summary>
    /// Defines the type of distance calculations for access calculation.
    /// </summary>
    public enum DistanceType {DiscreteSteps,PhysicalDistance,InBetweenDistance}
}
