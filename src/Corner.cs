/*
 * Describes a polygon corner by its position and two edge directions, and derives a local plane, a
 * unit bisector and a unit corner vector from those directions. Angle and IsConcave are stored
 * exactly as the caller supplies them.
 */
using Rhino.Geometry;

namespace Talmeren
{

    public class Corner
    {
        public Point3d Pos { get; }
        public Vector3d DirectionA { get; }
        public Vector3d DirectionB { get; }
        public Plane Plane { get; }
        public Vector3d Bisector { get; }
        public double Angle { get; }
        public bool IsConcave { get; }

        public Corner(Point3d pos, Vector3d directionA, Vector3d directionB, bool isConcave, double angle)
        {
            Pos = pos;
            IsConcave = isConcave;
            DirectionA = directionA;
            DirectionB = directionB;
            // The y axis (Y, -X, 0) always has zero dot product with DirectionA. For DirectionA
            // (1,0,0), the y axis is (0,-1,0).
            Plane = new Plane(pos, DirectionA, new Vector3d(DirectionA.Y, -DirectionA.X, 0));
            Angle = angle;

            Vector3d dirA = DirectionA;
            Vector3d dirB = DirectionB;

            dirA.Unitize();
            dirB.Unitize();

            // Unitizing both directions first keeps the longer edge from pulling the bisector. For
            // (1,0,0) and (0,1,0) the bisector is (0.707,0.707,0).
            Vector3d bisector = (dirA + dirB) / 2;
            bisector.Unitize();
            Bisector = bisector;
        }

        public Corner(Corner toCopy)
        {
            Pos = toCopy.Pos;
            DirectionA = toCopy.DirectionA;
            DirectionB = toCopy.DirectionB;
            Plane = toCopy.Plane;
            Bisector = toCopy.Bisector;
            Angle = toCopy.Angle;
            IsConcave = toCopy.IsConcave;
        }

        public Vector3d GetCornerVector()
        {
            Vector3d a = DirectionA;
            a.Unitize();

            Vector3d b = DirectionB;
            b.Unitize();

            // The difference of two unit vectors is perpendicular to their bisector. For (1,0,0)
            // and (0,1,0) this gives (0.707,-0.707,0).
            Vector3d cornerVec = a - b;
            cornerVec.Unitize();
            return cornerVec;
        }
    }
}
