/*
 * Declares selection modes and the contract that targets expose.
 */
using System;

namespace Talmeren
{
    /// <summary>
    /// Components cast integer inputs to this enum, so member order fixes codes 0–3.
    /// </summary>
    public enum SelectionType
    {
        Random,
        TargetWeight,
        AlignmentWeight,
        TargetAlignmentWeight
    }

    public interface ITarget
    {
        Rhino.Geometry.Point3d GetTargetPoint();
        bool InAngle(Rhino.Geometry.Vector3d currentDir, double angle);
        double GetWeight();
    }
}
