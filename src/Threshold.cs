/*
 * Models a threshold between two occluding isovist points and scores it. The constructor derives
 * the isovist origin from the left point, bisects the angle the two points span from it, and
 * measures the gap between the two occluding edges at two depths along that bisector; Potency is
 * one minus their ratio. As an ITarget it offers the bisector crossing point, Potency as weight
 * and a bisector angle test.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Talmeren
{
    public class Threshold : ITarget
    {
        public IsoPoint LeftOccludingPt { get; }
        public IsoPoint RightOccludingPt { get; }
        public Threshold Container { get; set; }
        public List<Threshold> Contained { get; set; } = new List<Threshold>();
        public int Depth { get; set;}
        public Polyline LocalBoundary { get; set; } = new Polyline();
        public Point3d LocalBoundaryCenter { get; set; } = Point3d.Unset;
        public double LocalBoundaryArea { get; set; }
        public Line Line { get; }
        public Vector3d Bisector { get; }
        public Point3d BisectorPoint { get; }
        public double Potency { get; }
        public double AdjustedDepth { get; set; }

        public Threshold(IsoPoint leftOccludingPt, IsoPoint rightOccludingPt)
        {
            LeftOccludingPt = leftOccludingPt;
            RightOccludingPt = rightOccludingPt;
            Line = new Line(LeftOccludingPt.Pos, rightOccludingPt.Pos);
            // FromOrigin runs from the origin to the point, so subtracting it gives the origin;
            // the right point is measured from this same origin.
            var origin = leftOccludingPt.Pos - leftOccludingPt.FromOrigin;
            var leftVec = leftOccludingPt.Pos - origin;
            var normLVec = leftVec;
            normLVec.Unitize();
            var rightVec = rightOccludingPt.Pos - origin;
            var normRVec = rightVec;
            normRVec.Unitize();
            // Averaging the two unit vectors and unitizing gives the direction halfway between the
            // two sight lines.
            var bisector = (normLVec + normRVec) / 2;
            bisector.Unitize();
            Bisector = bisector;
            // Vector3d times Vector3d is the dot product, so these are each point's depth along
            // the bisector; the inner cut sits at their mean.
            var leftProj = bisector * leftVec;
            var rightProj = bisector * rightVec;
            var avg = (leftProj + rightProj) / 2;
            var midPt = bisector * avg + origin;
            var result = midPt - origin;
            result.Unitize();
            // (x, y) to (y, -x) turns the bisector a quarter turn in the XY plane, giving a cross
            // line through midPt.
            var perp = new Vector3d(bisector.Y, -bisector.X, 0);
            var perpLine = new Line(midPt, perp);
            // LineLine yields the parameter on each occluding edge where it meets the cross line;
            // s, the cross-line parameter, is not used.
            Intersection.LineLine(leftOccludingPt.OccludingEdge, perpLine, out var leftEdge,out var s);
            Intersection.LineLine(rightOccludingPt.OccludingEdge, perpLine, out var rightEdge, out s);
            var leftClosePoint = leftOccludingPt.OccludingEdge.PointAt(leftEdge);
            var rightClosePoint = rightOccludingPt.OccludingEdge.PointAt(rightEdge);
            var innerLine = new Line(leftClosePoint, rightClosePoint);
            // The outer cut uses the far ends (To) of the two occluding edges, projected on the
            // bisector and averaged in the same way.
            var leftToEdge = leftOccludingPt.OccludingEdge.To - origin;
            var normLDir = leftVec;
            normLDir.Unitize();
            var rightDir = rightOccludingPt.OccludingEdge.To - origin;
            var normRDir = normRVec;
            normRDir.Unitize();
            var inBisector = (normLDir + normRDir) / 2;
            inBisector.Unitize();
            var innerLeftProj = bisector * leftToEdge;
            var innerRightProj = bisector * rightDir;
            var innerAvg = (innerLeftProj + innerRightProj) / 2;
            var inMidPt = bisector * innerAvg + origin;
            var inResult = inMidPt - origin;
            inResult.Unitize();
            var outPerp = new Vector3d(inBisector.Y, -inBisector.X, 0);
            var outPerpLine = new Line(inMidPt, outPerp);
            Intersection.LineLine(leftOccludingPt.OccludingEdge, outPerpLine, out var inLeftEdge, out s);
            Intersection.LineLine(rightOccludingPt.OccludingEdge, outPerpLine, out var inRightEdge, out s);
            var leftInClosePoint = leftOccludingPt.OccludingEdge.PointAt(inLeftEdge);
            var rightInClosePoint = rightOccludingPt.OccludingEdge.PointAt(inRightEdge);
            var outerLine = new Line(leftInClosePoint, rightInClosePoint);
            // For example an inner gap of 2 and an outer gap of 5 give a potency of 1 - 2/5 = 0.6.
            this.Potency = 1 - (innerLine.Length / outerLine.Length);
            // BisectorPoint is where the bisector from the origin meets the threshold line; it is
            // the point offered as target.
            Intersection.LineLine(Line, new Line(origin, Bisector), out var a, out s);
            BisectorPoint = Line.PointAt(a);
        }

        public bool IsEqual(Threshold other)
        {
            // Endpoints are compared with exact Point3d equality, in either order, with no
            // tolerance.
            if (this.LeftOccludingPt.Pos == other.LeftOccludingPt.Pos &&
                this.RightOccludingPt.Pos == other.RightOccludingPt.Pos)
            {
                return true;
            }
            if (this.LeftOccludingPt.Pos == other.RightOccludingPt.Pos &&
                this.RightOccludingPt.Pos == other.LeftOccludingPt.Pos)
            {
                return true;
            }
            return false;
            
        }

        public Point3d GetTargetPoint()
        {
            return this.BisectorPoint;
        }

        public double GetWeight()
        {
            return this.Potency;
        }

        public bool InAngle(Vector3d currentDir, double angle)
        {
            // True when the bisector lies within angle radians of currentDir, the limit included.
            var rayAngle = Vector3d.VectorAngle(Bisector, currentDir);
            if (rayAngle > angle)
            {
                return false;
            }
            return true;
        }
    }
}
