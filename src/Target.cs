/*
 * An immutable pair of a point and a weight, implementing ITarget for the selection strategies.
 */
using Rhino.Geometry;

namespace Talmeren
{
    public class Target : ITarget
    {
        public Point3d Point { get; }
        public double Weight { get; }

        public Target(Point3d point, double weight)
        {
            Point = point;
            Weight = weight;
        }

        public Point3d GetTargetPoint()
        {
            return Point;
        }

        public double GetWeight()
        {
            return Weight;
        }

        public bool InAngle(Vector3d currentDir, double angle)
        {
            throw new System.NotImplementedException();
        }
    }
}
