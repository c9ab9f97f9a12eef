using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;

using Rhino.Geometry;

using QuikGraph;

namespace Talmeren
{
    /// <summary>
    /// Edge between two medial-axis parts. It is directed from Source to Target as required by
    /// IEdge.
    /// </summary>
    public class MAEdge : IEdge<MAPart>
    {
        public MAPart Source { get; }
        public MAPart Target { get; }
        public MAEdge(MAPart source, MAPart target) 
        {
            Source = source;
            Target = target;
        }
    }

    /// <summary>
    /// A container for associated MACell (ridge in classic medial axis)
    /// </summary>
    public class MACell
    {
        /// <summary>
        /// Index into enviro.Segments of the wall segment that generated this cell.
        /// </summary>
        public int SiteSegmentIndex { get; }
        /// <summary>
        /// The wall segment that generated this cell.
        /// </summary>
        public Line Site { get; }
        public Polyline Cell { get; }
        public NetTopologySuite.Geometries.Polygon NTSCell { get; }
        public Dictionary<Line, object> SegmentSiteDic { get; } = new();
        public List<Line> MASegments { get; } = new();

        public List<Line> MAConnectors { get; set; } = new();

        /// <summary>
        /// Collects the cell's medial-axis ridges: edges of the cell polyline that touch no convex
        /// corner and do not have concave corners at both ends. Each kept ridge maps to its
        /// projection on the site segment.
        /// </summary>
        public MACell(int siteIndex, Polyline cell, Environment enviro)
        {
            SiteSegmentIndex = siteIndex;
            Cell = cell;
            NTSCell = Util.PolylineToPolygon(cell);

            // Get the site parent of this polyline cell
            var siteSegment = enviro.Segments[siteIndex];
            Site = siteSegment;

            // Runs to Count - 1 so each edge is taken from consecutive vertices; a closed
            // polyline's last vertex repeats its first.
            for (int index = 0; index < cell.Count - 1; index++)
            {
                Point3d ptA = cell[index];
                Point3d ptB = cell[index + 1];

                Line ridge = new Line(ptA, ptB);

                // Find out if either end point is a convex corner
                bool isAConvex = enviro.IsPtConvexCorner(ptA, out Corner cornerA);
                bool isBConvex = enviro.IsPtConvexCorner(ptB, out Corner cornerB);

                // Find out if either end point is a concave corner
                bool isAConcave = enviro.IsPtConcaveCorner(ptA, out Corner concaveCornerA);
                bool isBConcave = enviro.IsPtConcaveCorner(ptB, out Corner concaveCornerB);

                // Skip the segment if any end is convex or both ends are concave
                if (isAConvex || isBConvex) continue;
                // A ridge with concave corners at both ends is dropped. A ridge with one concave
                // end is kept.
                if (isAConcave && isBConcave) continue;

                // Create points on the segment
                Point3d projPtA = siteSegment.ClosestPoint(ptA, true);
                // ClosestPoint with true limits the projection to the finite segment, so both ends
                // land on the wall itself.
                Point3d projPtB = siteSegment.ClosestPoint(ptB, true);

                // Default object
                object obj = new Line(projPtA, projPtB); // Defaulting to a line

                // Check if the points are the same
                if (projPtA == projPtB)
                {
                    // When both ends project to the same point, the ridge maps to a Point3d
                    // instead of a Line. Consumers of SegmentSiteDic must handle both types.
                    obj = projPtA;
                }

                // Add to dictionary
                SegmentSiteDic.Add(ridge, obj);
                // Line is a value type, so an identical ridge appearing twice would make Add
                // throw.
                MASegments.Add(ridge);
            }
        }

        // Copy constructor
        public MACell(MACell toCopy)
        {
            // Line and Point3d are value types, so copying the collections below gives independent
            // keys and items.
            Cell = new Polyline(toCopy.Cell); // Deep copy of the polyline
            SiteSegmentIndex = toCopy.SiteSegmentIndex;
            Site = toCopy.Site;
            NTSCell = ((NetTopologySuite.Geometries.Polygon)(toCopy.NTSCell.Copy()));  // Deep copy of the geometry

            // Deep copy of the dictionary (lines as keys and their corresponding objects as values)
            SegmentSiteDic = new Dictionary<Line, object>(toCopy.SegmentSiteDic);

            // Deep copy of the list of MA segments (lines)
            MASegments = new List<Line>(toCopy.MASegments);

            // Deep copy of the list of MA connectors (lines)
            MAConnectors = new List<Line>(toCopy.MAConnectors);
        }
    }

    /// <summary>
    /// MACell: Convex
    /// </summary>
    public class ConvexCell : MACell
    {
        public Corner Convex { get; }
        public ConvexCell(Corner convex, int siteIndex, Polyline cell, Environment enviro) : base(siteIndex, cell, enviro)
        {
            Convex = convex;
        }
    }

    /// <summary>
    /// MACell: Convex-Convex
    /// </summary>
    public class ConvexConvexCell : MACell
    {
        public Corner ConvexA { get; }
        public Corner ConvexB { get; }
        public ConvexConvexCell(Corner convexA, Corner convexB, int siteIndex, Polyline cell, Environment enviro) : base(siteIndex, cell, enviro)
        {
            ConvexA = convexA;
            ConvexB = convexB;
        }
    }

    /// <summary>
    /// MACell: Convex - Concave
    /// </summary>
    public class ConvexConcaveCell : MACell
    {
        public Corner Convex { get; }
        public Corner Concave { get; }
        public ConvexConcaveCell(Corner convex, Corner concave, int siteIndex, Polyline cell, Environment enviro) : base(siteIndex, cell, enviro)
        {
            Convex = convex;
            Concave = concave;
        }
    }

    /// <summary>
    /// MACell: Concave - Concave
    /// </summary>
    public class ConcaveConcaveCell : MACell
    {
        public Corner ConcaveA { get; }
        public Corner ConcaveB { get; }
        public ConcaveConcaveCell(Corner concaveA, Corner concaveB, int siteIndex, Polyline cell, Environment enviro) : base(siteIndex, cell, enviro)
        {
            ConcaveA = concaveA;
            ConcaveB = concaveB;
        }
    }

    /// <summary>
    /// The base class for different parts of the MA
    /// </summary>
    public abstract class MAPart
    {
        public int ID { get; }
        public Curve Medial { get; set; }
        public MACell CellA { get; }
        public MACell CellB { get; }
        public Curve Region { get; set; }
        public Line ChordA { get; set; }
        public Line ChordB { get; set; }

        /// <summary>
        /// t is normalised to 0..1 and scaled by the curve length, which assumes Medial is
        /// arc-length parameterised. Outside that range the result is Circle.Unset with both lines
        /// set to Line.Unset.
        /// </summary>
        public abstract Circle GetMaxCircle(double t, out Line lineA, out Line lineB);
        /// <summary>
        /// offset must be in 0..1; outside that range both curves are left null.
        /// </summary>
        public abstract void OffsetGeometry(double offset, out Curve maCurveA, out Curve maCurveB, bool normalizeOffset = true);

        public abstract double GetStartRadial();

        public abstract double GetEndRadial();

        // Parameterless Constructor
        public MAPart() { }
        /// <summary>
        /// Subclasses fill in Region and the chords, and some also replace Medial.
        /// </summary>
        public MAPart(int id, MACell cellA, MACell cellB, Curve maCurve)
        {
            CellA = cellA;
            CellB = cellB;
            Medial = maCurve;
            ID = id;
        }

        // Copy Constructor
        public MAPart(MAPart toCopy)
        {
            ID = toCopy.ID;
            CellA = new MACell(toCopy.CellA);
            CellB = new MACell(toCopy.CellB);
            // The curves are duplicated so a copy can be flipped or transformed without changing
            // the source part. Region can be null for parts that never set it.
            Medial = toCopy.Medial.DuplicateCurve();
            Region = toCopy.Region != null ? toCopy.Region.DuplicateCurve() : null;
            ChordA = toCopy.ChordA;
            ChordB = toCopy.ChordB;
        }
        /// <summary>
        /// t is the curve parameter returned by ClosestPoint, stored as the normalised 0..1 value
        /// used by GetMaxCircle.
        /// </summary>
        public MAPosition GetMAPosition(Point3d pt, string name = "NN")
        {
            // Position on the medial curve
            Medial.ClosestPoint(pt, out double t);

            // Left or Right offset?
            var tan = Medial.TangentAt(t);
            // The sign of the cross product's Z component says which side of the curve the point
            // lies on when seen from above. Points on the right get a negative offset.
            var d = Vector3d.CrossProduct(tan, pt - Medial.PointAt(t));

            double offset = pt.DistanceTo(Medial.PointAt(t));

            if ((d * Vector3d.ZAxis) < 0)
            {
                offset = -offset;
            }

            return new MAPosition(name, ID, Medial.Domain.NormalizedParameterAt(t), offset);
        }

        public virtual double GetRadialRatio()
        {
            var rS = GetStartRadial();
            var rE = GetEndRadial();

            // A zero start radius returns 0 to avoid dividing by zero.
            if (rS == 0) return 0;
            return rE / rS;
        }

        public virtual double GetTurnAngle()
        {
            var tanS = Medial.TangentAtStart;
            var tanE = Medial.TangentAtEnd;
            // Returns the unsigned angle in radians, from 0 to π, between the tangents at the two
            // ends.
            return Vector3d.VectorAngle(tanS, tanE);
        }

        public virtual void FlipDirection()
        {
            // Reversing the curve also reverses its domain, so MAPosition parameters taken before
            // the flip no longer match.
            Medial.Reverse();
            // Need to switch up info about the ordering of the chords since the MA as been reversed
            var temp = ChordB;
            // ChordA always belongs to the start of Medial, so the chords are swapped to follow
            // the reversal.
            ChordB = ChordA;
            ChordA = temp;
        }
    }

    /// <summary>
    /// A MAPart Hinge between two convex corners
    /// Medial axis are points circumscribed within two polylines
    /// Diagram: <see href="https://mediatum.ub.tum.de/doc/625439/file.pdf">Page 100, FIG. 6.4</see>
    /// </summary>
    public class ConvexConvexPart : MAPart
    {
        public Corner ConvexA { get; private set; }
        public Corner ConvexB { get; private set; }

        /// <summary>
        /// Constructor for Convex-Convex type of part
        /// </summary>
        /// <param name="cellA"></param>
        /// <param name="cellB"></param>
        /// <param name="maCurve"></param>
        public ConvexConvexPart(int id, ConvexCell cellA, ConvexCell cellB, Curve maCurve) : base(id, cellA, cellB, maCurve)
        {
            //Get line's end corners
            ConvexA = cellA.Convex;
            // Both cells must be ConvexCell; their corners are the two hinges of the part.
            ConvexB = cellB.Convex;

            Polyline polyline = new Polyline();
            // The region runs corner A, MA start, corner B, MA end and back to A, which gives a
            // quadrilateral around the axis.
            polyline.Add(ConvexA.Pos);
            polyline.Add(maCurve.PointAtStart);
            polyline.Add(ConvexB.Pos);
            polyline.Add(maCurve.PointAtEnd);
            polyline.Add(ConvexA.Pos);

            // Get the closed polyline curve
            PolylineCurve polylineCurve = polyline.ToPolylineCurve();

            Region = polylineCurve;

            // Assing chord line A/B info
            ChordA = new Line(ConvexA.Pos, ConvexB.Pos);
            // A convex-convex part has one chord, so both ends share it.
            ChordB = new Line(ConvexA.Pos, ConvexB.Pos);
        }

        /// <summary>
        /// Get the maximum circle and lines at time t
        /// </summary>
        /// <param name="t">Parameter point</param>
        /// <param name="lineA">Line A</param>
        /// <param name="lineB">Line B</param>
        /// <returns>Max circle</returns>
        public override Circle GetMaxCircle(double t, out Line lineA, out Line lineB)
        {
            lineA = Line.Unset;
            lineB = Line.Unset;

            if (t < 0 || t > 1)
            {
                return Circle.Unset;
            }

            var center = Medial.PointAt(Medial.Domain.ParameterAt(t));

            lineA = new Line(center, ConvexA.Pos);
            lineB = new Line(center, ConvexB.Pos);

            // The nearer corner limits the radius; on the true axis both distances are equal.
            double radius = Math.Min(lineA.Length, lineB.Length);

            return new Circle(center, radius);
        }

        /// <summary>
        /// Offsets the MAPart's geometry by a given method (lerp, normalized, step, etc) and returns two curves outMax and outMin that represent the trace of the offset.
        /// </summary>
        /// <param name="offset">The amount of offset to apply along the Medial (0 to 1).</param>
        /// <param name="maCurveA">Output curve A of the traced offset.</param>
        /// <param name="maCurveB">Output curve B of the traced offset.</param>
        public override void OffsetGeometry(double offset, out Curve maCurveA, out Curve maCurveB, bool normalizeOffset = true)
        {
            maCurveA = null;
            maCurveB = null;

            if(offset < 0 || offset > 1)
            {
                return;
            }

            var l0 = new Line(Medial.PointAtStart, ConvexA.Pos);
            // Each offset curve joins points at the same fraction from the axis ends toward one
            // corner. At offset 1 it collapses onto that corner; at offset 0 it is the chord
            // between the axis ends.
            var l1 = new Line(Medial.PointAtEnd, ConvexA.Pos);

            var p0 = l0.PointAt(offset);
            var p1 = l1.PointAt(offset);

            var maLine = new Line(p0, p1);

            maCurveA = maLine.ToNurbsCurve();

            var l2 = new Line(Medial.PointAtStart, ConvexB.Pos);
            var l3 = new Line(Medial.PointAtEnd, ConvexB.Pos);

            var p2 = l2.PointAt(offset);
            var p3 = l3.PointAt(offset);

            var maLine2 = new Line(p2, p3);

            maCurveB = maLine2.ToNurbsCurve();
        }

        public override double GetStartRadial()
        {
            return Medial.PointAtStart.DistanceTo(ConvexA.Pos);
        }

        public override double GetEndRadial()
        {
            // Measured to ConvexA at both ends, so for a straight bisector the ratio compares end
            // and start distances to the same corner.
            return Medial.PointAtEnd.DistanceTo(ConvexA.Pos);
        }

        public override void FlipDirection()
        {
            base.FlipDirection();
            // Need to switch up info about the ordering of the corners since the MA as been reversed
            var temp = ConvexB;
            // Corner A must stay on the ChordA side after the flip.
            ConvexB = ConvexA;
            ConvexA = temp;
        }

    }

    /// <summary>
    /// A MAPart Hinge between a convex corner and a line
    /// </summary>
    public class ConvexLinePart : MAPart
    {
        // Convex Corner
        public Corner Convex { get; }
        public Line Line { get; private set; }

        // Constructor for Convex-Line Part
        public ConvexLinePart(int id, Line line, ConvexCell cellA, MACell cellB, Curve maCurve) : base(id, cellA, cellB, maCurve)
        {
            Convex = cellA.Convex;
            Line = line;

            // Roughly one sample per model unit of wall length, with at least 10, so short walls
            // still get a smooth fitted curve.
            var maCurveCount = (int)Math.Ceiling(Line.Length / 1);

            if (maCurveCount < 10) maCurveCount = 10;

            Line.ToNurbsCurve().DivideByCount(maCurveCount, true, out var pts);

            // for each point, find the center of the circle tangent to the line there and passing through the corner
            List<Point3d> pLines = new ();

            foreach (var pt in pts)
            {
                // The circle through the wall point, with the wall's direction as tangent, that
                // passes through the corner. Its centre is equidistant from the corner and the
                // wall, so the centres trace the parabolic axis.
                var c = new Circle(pt, Line.Direction, Convex.Pos);
                pLines.Add(c.Center);
            }

            // This replaces the maCurve passed to the base constructor; its ends follow the wall's
            // From and To.
            Medial = NurbsCurve.CreateFromFitPoints(pLines, 0.01, false);

            Polyline polyline = new Polyline();
            polyline.Add(Convex.Pos);
            polyline.Add(Medial.PointAtStart);
            polyline.Add(line.From);
            polyline.Add(line.To);
            polyline.Add(Medial.PointAtEnd);
            polyline.Add(Convex.Pos);

            // Get the closed polyline curve
            PolylineCurve polylineCurve = polyline.ToPolylineCurve();
            Region = polylineCurve;

            ChordA = new Line(Convex.Pos, line.From);
            ChordB = new Line(Convex.Pos, line.To);
        }

        public override Circle GetMaxCircle(double t, out Line lineA, out Line lineB)
        {
            lineA = Line.Unset;
            lineB = Line.Unset;

            if (t < 0 || t > 1)
            {
                return Circle.Unset;
            }

            var center = Medial.PointAt(Medial.Domain.ParameterAt(t));

            // The radius is the distance from the centre to the infinite line through the wall.
            lineA = new Line(Line.ClosestPoint(center, true), center);
            lineB = new Line(center, Convex.Pos);

            return new Circle(new Plane(center, Vector3d.ZAxis), lineA.Length);
        }
        
        public override void OffsetGeometry(double offset, out Curve maCurveA, out Curve maCurveB, bool normalizeOffset = true)
        {
            maCurveA = null;
            maCurveB = null;

            if (offset < 0 || offset > 1)
            {
                return;
            }

            // The value is inverted, so offset 0 keeps the full curve and offset 1 shrinks it onto
            // the target.
            offset = 1 - offset;

            maCurveA = Medial.DuplicateCurve();
            // Curve A is the axis scaled about the corner.
            maCurveA.Transform(Transform.Scale(Convex.Pos, offset));

            List<Point3d> pLines = new();

            foreach (var pt in Medial.ControlPolygon())
            {
                // Each control point is scaled toward its own foot on the wall. The points are
                // then refit, so curve B only approximates a true scaled copy.
                var pLine = Line.ClosestPoint(pt, true);

                var scaledPt = pt;
                scaledPt.Transform(Transform.Scale(pLine, offset));

                pLines.Add(scaledPt);
            }

            maCurveB = NurbsCurve.CreateFromFitPoints(pLines, 0.01, false);
        }

        public override double GetStartRadial()
        {
            return Medial.PointAtStart.DistanceTo(Convex.Pos);
        }

        public override double GetEndRadial()
        {
            return Medial.PointAtEnd.DistanceTo(Convex.Pos);
        }

        
        public override void FlipDirection()
        {
            base.FlipDirection();
            Line = new Line(Line.To, Line.From);
        }
    }

    /// <summary>
    /// A MAPart Hinge between a concave corner and a line
    /// Diagram: <see href="https://mediatum.ub.tum.de/doc/625439/file.pdf">Page 100, FIG. 6.4</see>
    /// </summary>
    public class ConcavePart : MAPart
    {
        public Corner Concave { get; }
        public Line LineA { get; private set; }
        public Line LineB { get; private set; }

        // Constructor ConcavePart
        public ConcavePart(int id, Corner concave, Line lineA, Line lineB, MACell cellA, MACell cellB, Curve maCurve) : base(id, cellA, cellB, maCurve) 
        {
            Concave = concave;
            LineA = lineA;
            LineB = lineB;

            Polyline polyline = new Polyline();
            polyline.Add(Concave.Pos);
            polyline.Add(LineA.From);
            // The region is corner, end of wall A, axis end, end of wall B. The axis start is
            // taken to sit at the concave corner.
            polyline.Add(maCurve.PointAtEnd);
            polyline.Add(LineB.From);
            polyline.Add(Concave.Pos);

            // Get the closed polyline curve
            PolylineCurve polylineCurve = polyline.ToPolylineCurve();
            Region = polylineCurve;

            // Only one chord exists, joining the far ends of the two walls.
            ChordA = new Line(LineA.To, LineB.To);
            ChordB = Line.Unset;

        }

        public override Circle GetMaxCircle(double t, out Line lineA, out Line lineB)
        {
            lineA = Line.Unset;
            lineB = Line.Unset;

            if(t < 0 || t > 1)
            {
                return Circle.Unset;
            }

            var center = Medial.PointAt(Medial.Domain.ParameterAt(t));

            lineA = new Line(LineA.ClosestPoint(center, true), center);
            lineB = new Line(LineB.ClosestPoint(center, true), center);

            double radius = Math.Min(lineA.Length, lineB.Length);

            return new Circle(center, radius);
        }

        public override void OffsetGeometry(double offset, out Curve maCurveA, out Curve maCurveB, bool normalizeOffset = true)
        {
            maCurveA = null;
            maCurveB = null;

            if (offset < 0 || offset > 1)
            {
                return;
            }

            var l0 = new Line(Medial.PointAtStart, LineA.From);
            var l1 = new Line(Medial.PointAtEnd, LineA.From);

            var p0 = l0.PointAt(offset);
            var p1 = l1.PointAt(offset);

            var maLine = new Line(p0, p1);

            maCurveA = maLine.ToNurbsCurve();

            var l2 = new Line(Medial.PointAtStart, LineB.From);
            var l3 = new Line(Medial.PointAtEnd, LineB.From);

            var p2 = l2.PointAt(offset);
            var p3 = l3.PointAt(offset);

            var maLine2 = new Line(p2, p3);

            maCurveB = maLine2.ToNurbsCurve();
        }
        public override double GetStartRadial()
        {
            // Measures from the axis end, not the start, giving the distance to wall A's From
            // point.
            var pt = Medial.PointAtEnd;
            return pt.DistanceTo(LineA.From);
        }

        public override double GetEndRadial()
        {
            // The axis meets the concave corner where the radius is zero.
            return 0;
        }

        public override double GetRadialRatio()
        {
            // Ratio is always zero for concave MAs
            return 0;
        }

        public override void FlipDirection()
        {
            base.FlipDirection();
            LineA = new Line(LineA.To, LineA.From);
            LineB = new Line(LineB.To, LineB.From);
        }
    }

    /// <summary>
    /// A MAPart Used for Extremities between two lines
    /// Also called a ribbon part
    /// </summary>
    public class LineLinePart : MAPart
    {
        public Line LineA { get; private set; }

        public Line LineB { get; private set; }

        public LineLinePart(int id, Line lineA, Line lineB, MACell cellA, MACell cellB, Curve maCurve) : base(id, cellA, cellB, maCurve)
        {
            LineA = lineA;
            LineB = lineB;

            Polyline polyline = new Polyline();
            polyline.Add(lineA.From);
            polyline.Add(lineA.To);
            // The region goes around A forward, then the axis end, then B, then the axis start.
            // This means B's From lies near the axis end.
            polyline.Add(maCurve.PointAtEnd);
            polyline.Add(lineB.From);
            polyline.Add(lineB.To);
            polyline.Add(maCurve.PointAtStart);
            polyline.Add(lineA.From);

            // B is stored flipped, so it runs the same way as A and the chords join matching ends.
            lineB.Flip();
            LineB = lineB;

            Region = polyline.ToPolylineCurve();

            ChordA = new Line(lineA.From, LineB.From);
            ChordB = new Line(lineA.To, LineB.To);
        }

        public override Circle GetMaxCircle(double t, out Line lineA, out Line lineB)
        {
            lineA = Line.Unset;
            lineB = Line.Unset;

            if (t < 0 || t > 1)
            {
                // Outside 0..1 the circle and both lines are unset.
                return Circle.Unset;
            }

            var center = Medial.PointAt(Medial.Domain.ParameterAt(t));

            lineA = new Line(LineA.ClosestPoint(center, true), center);
            lineB = new Line(LineB.ClosestPoint(center, true), center);

            double radius = Math.Min(lineA.Length, lineB.Length);

            return new Circle(center, radius);
        }

        public override void OffsetGeometry(double offset, out Curve maCurveA, out Curve maCurveB, bool normalizeOffset = true)
        {
            maCurveA = null;
            maCurveB = null;

            if (offset < 0 || offset > 1)
            {
                return;
            }

            var l0 = new Line(Medial.PointAtStart, LineA.From);
            // Curve A is interpolated between the axis ends and wall A's two endpoints; offset 1
            // makes it wall A.
            var l1 = new Line(Medial.PointAtEnd, LineA.To);

            var p0 = l0.PointAt(offset);
            var p1 = l1.PointAt(offset);

            var maLine = new Line(p0, p1);

            maCurveA = maLine.ToNurbsCurve();

            var l2 = new Line(Medial.PointAtStart, LineB.From);
            var l3 = new Line(Medial.PointAtEnd, LineB.To);

            var p2 = l2.PointAt(offset);
            var p3 = l3.PointAt(offset);

            var maline2 = new Line(p2, p3);

            maCurveB = maline2.ToNurbsCurve();

        }

        public override double GetStartRadial()
        {
            var pt = Medial.PointAtStart;
            return pt.DistanceTo(LineA.From);
        }

        public override double GetEndRadial()
        {
            var pt = Medial.PointAtEnd;
            return pt.DistanceTo(LineA.To);
        }

        public override void FlipDirection()
        {
            base.FlipDirection();
            LineA = new Line(LineA.To, LineA.From);
            LineB = new Line(LineB.To, LineB.From);
        }
    }

    /// <summary>
    /// A struct representing the location on an MAP, based on Syntax
    /// </summary>
    public readonly struct MAPosition
    {
        /// <summary>
        /// The name of the position
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The Part ID (something like a 2B)
        /// </summary>
        public int PartID { get; }

        /// <summary>
        /// Normalized parameter (between 0 and 1)
        /// </summary>
        public double Parameter { get; }

        /// <summary>
        /// Offset
        /// </summary>
        public double Offset { get; }

        /// <summary>
        /// Constructor based on an MA part, parameter, and offset inside the MA part
        /// </summary>
        /// <param name="name"></param>
        /// <param name="partID"></param>
        /// <param name="parameter"></param>
        /// <param name="offset"></param>
        public MAPosition(string name, int partID, double parameter, double offset)
        {
            Name = name;
            PartID = partID;
            Parameter = parameter;
            Offset = offset;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MAPosition()
        {
            Name = "NN";
            // PartID -1 marks a position not bound to any part.
            PartID = -1;
            Parameter = 0;
            Offset = 0;
        }

        /// <summary>
        /// Check if two Part positions in an MA are equivalent
        /// </summary>
        /// <param name="other">the other position</param>
        /// <returns>true if the same, false otherwise</returns>
        public bool Equals(MAPosition other)
        {
            // Parameter and offset are compared exactly, so positions computed in slightly
            // different ways rarely match.
            return Name == other.Name && PartID == other.PartID && Parameter.Equals(other.Parameter) && Offset.Equals(other.Offset);
        }

        /// <summary>
        /// Override for checking for equality
        /// </summary>
        /// <param name="obj">the comparing object</param>
        /// <returns>bool if they are equal </returns>
        public override bool Equals(object? obj)
        {
            return obj is MAPosition && Equals((MAPosition)obj);
        }

        /// <summary>
        /// Create a hash code based on the data of all four variable in the MAPosition struct
        /// </summary>
        /// <returns>an integer hash</returns>
        public override int GetHashCode()
        {
            return HashCode.Combine(Name, PartID, Parameter, Offset);
        }

        // Equality Comparer for MA Positions
        public static bool operator ==(MAPosition left, MAPosition right)
        {
            return left.Equals(right);
        }

        // Inequality Comparer for MA Positions
        public static bool operator !=(MAPosition left, MAPosition right)
        {
            return !left.Equals(right);
        }
    }
}
