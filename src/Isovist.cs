/*
 * Builds an isovist polygon from a center and its ordered boundary points and derives its shape
 * measures. The constructor closes the points into a polyline, converts it to a Clipper path,
 * computes area, perimeter, occlusivity and compactness, and collects occluding edges, with the
 * remaining boundary segments as walls. GetMaximumDiameter later sets MaxDiameter.
 */
using System.Linq;
using System.Collections.Generic;
using Clipper2Lib;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Talmeren
{
    public class Isovist
    {
        public int Index { get;} = -1;
        public Point3d Origin { get; }
        public List<IsoPoint> IsoPoints { get; }
        public Polyline Bound { get; } = new Polyline();
        public PolylineCurve BoundCurve { get; }
        public Path64 BoundaryPath { get; }
        public List<Line> OccludingSegments { get; } = new List<Line>();
        public List<Line> WallSegments { get; } = new List<Line>();
        public Line MaxDiameter { get; set; } = Line.Unset;
        public double Area { get; set; } = -1;
        public double Perimeter { get; } = -1;
        public double Occlusivity { get; } = -1;
        public double Compactness { get; } = -1;

        public Isovist(Point3d center, List<IsoPoint> isoPts, double precisionScaling, int index = -1)
        {
            this.Origin = center;
            this.IsoPoints = isoPts;
            this.Index = index;
            foreach (var item in isoPts)
            {
                this.Bound.Add(item.Pos);
            }
            // Repeating the first point closes the polyline; isoPts needs at least one point.
            this.Bound.Add(isoPts[0].Pos);
            this.BoundCurve = Bound.ToPolylineCurve();
            this.BoundaryPath = Util.PolylineToClipperPath(Bound, precisionScaling);
            var areaProps = AreaMassProperties.Compute(BoundCurve);
            this.Area = areaProps.Area;
            this.Perimeter = Bound.Length;
            this.Occlusivity = 0;
            foreach (var iso in isoPts)
            {
                if (iso.OccludingEdge != Line.Unset)
                {
                    // Occlusivity is the share of the perimeter on occluding edges: edges
                    // totalling 3 on a perimeter of 12 give 0.25.
                    this.Occlusivity += iso.OccludingEdge.Length;
                }
            }
            this.Occlusivity /= this.Perimeter;
            // Compactness 4πA/P² is 1 for a circle; a unit square gives 4π/16 ≈ 0.785.
            this.Compactness = (4) * System.Math.PI * this.Area / (this.Perimeter * Perimeter);
            AssignSegmentTypes();

        }

        /// <summary>
        /// A boundary segment is a wall unless it matches, by Util.AreLinesEqual, the occluding
        /// edge of a point that occludes left or right.
        /// </summary>
        private void AssignSegmentTypes()
        {
            foreach (var iso in IsoPoints)
            {
                if (iso.OccludesLeft || iso.OccludesRight)
                {
                    OccludingSegments.Add(iso.OccludingEdge);
                }
            }
            var boundLines = Bound.GetSegments();
            foreach (var bound in boundLines)
            {
                bool isWall = false;
                foreach (var occ in OccludingSegments)
                {
                    if (Util.AreLinesEqual(bound,occ))
                    {
                        isWall = true;
                        break;
                    }
                }
                if (!isWall)
                {
                    WallSegments.Add(bound);
                }
            }
        }

        public List<Line> GetMaximumDiameter(out List<Line> diameterLines,double tol)
        {
            diameterLines = new List<Line>();
            var topCount = new List<Line>();
            List<double> distances = new List<double>();
            double maxDis = double.MinValue;
            int maxIndex = -1;
            for (int i = 0; i < IsoPoints.Count; i++)
            {
                var pt = IsoPoints[i].Pos;
                // The ray points from the boundary point back through the origin, so its farthest
                // crossing lies on the opposite side.
                var dir = Origin - IsoPoints[i].Pos;
                dir.Unitize();
                // The span is a unit vector, so a parameter on this line equals its distance from
                // Origin along dir.
                var ray = new Line(Origin, dir);
                var rayResult = Rhino.Geometry.Intersect.Intersection.CurveLine(BoundCurve, ray, 0.01, 0.01);
                double maxParam = double.MinValue;
                foreach (var item in rayResult)
                {
                    // Keeping the largest ParameterB picks the crossing farthest from the origin
                    // in the ray direction.
                    if (item.ParameterB > maxParam) maxParam = item.ParameterB;
                }
                var diameterPt = ray.PointAt(maxParam);
                // The chord is measured as the two origin distances added together.
                var totalDis = Origin.DistanceTo(diameterPt) + Origin.DistanceTo(pt);
                distances.Add(totalDis);
                if (totalDis > maxDis)
                {
                    maxIndex = i;
                    maxDis = totalDis;
                }
                diameterLines.Add(new Line(pt, diameterPt));
            }          
            // The longest chord comes first, then in point order every other chord within tol of
            // it; with a maximum of 10 and tol 0.5, a 9.7 chord is kept and a 9.4 one dropped.
            topCount.Add(diameterLines[maxIndex]);
            for (int i = 0; i < distances.Count; i++)
            {
                var dis = distances[i];
                var line = diameterLines[i];
                if (i != maxIndex && maxDis - dis < tol)
                {
                    topCount.Add(line);
                }
            }
            this.MaxDiameter = topCount.FirstOrDefault();
            return topCount;            
        }

    }
}
