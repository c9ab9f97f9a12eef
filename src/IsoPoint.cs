/*
 * Describes one vertex of an isovist boundary: its position, source corner, offset from the
 * isovist origin and any edge it occludes. As an ITarget it offers its position as target, a
 * weight from its radius against its occluding edge, and an angle test on its radius.
 */
using Clipper2Lib;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using NetTopologySuite.Geometries;
using NetTopologySuite.GeometriesGraph;
using NetTopologySuite.Precision;

namespace Talmeren
{
    public class IsoPoint : ITarget
    {
        public int Index { get; set; } = -1;
        public Corner OCorner { get;}
        public Point3d Pos { get; private set; }
        public Point64 Point64 { get; }
        public Vector3d FromOrigin { get; }
        public bool OccludesLeft { get; }
        public bool OccludesRight { get; }
        public Line OccludingEdge { get; }
        public Line Radii { get; private set; }

        public IsoPoint(Corner ocorner , Point3d pos, Point64 pt64, Vector3d fromOrigin, int index = -1, 
            bool occludesLeft = false, bool occludesRight = false, Line occludingEdge = default, GeometryPrecisionReducer PR = null)
            
        {
            this.OCorner = ocorner;
            Index = index;

            this.Pos = pos;

            this.Point64 = pt64;
            this.FromOrigin = fromOrigin;
            this.OccludesLeft = occludesLeft;
            this.OccludesRight = occludesRight;
            this.OccludingEdge = occludingEdge;
            // Radii runs from Pos - FromOrigin, the origin Threshold also derives, out to Pos.
            Radii = new Line(pos - fromOrigin, pos);
        }

        public Point3d GetTargetPoint()
        {
            return this.Pos;
        }

        public double GetWeight()
        {
            // For example a radius of 2 with an occluding edge of 8 gives 1 - 0.25 = 0.75.
            return 1 - (Radii.Length / OccludingEdge.Length);
        }

        public bool InAngle(Vector3d currentDir, double angle)
        {
            // VectorAngle gives radians, so angle is in radians; a ray exactly at the limit counts
            // as inside.
            var rayAngle = Vector3d.VectorAngle(Radii.Direction, currentDir);
            if (rayAngle > angle)
            {
                return false;
            }
            return true;
        }
    }
}
