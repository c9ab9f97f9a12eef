// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// the geometric value types (points, vectors, lines, planes, transforms, boxes, rays, spheres, circles).
// Written from the plug-in's callers. Equality is exact component equality.

namespace Rhino.Geometry
{
    /// <summary>A point in 3D with double coordinates.</summary>
    public struct Point3d : IEquatable<Point3d>
    {
        private double _x, _y, _z;

        public Point3d(double x, double y, double z) { _x = x; _y = y; _z = z; }

        public Point3d(Point3d point) { _x = point._x; _y = point._y; _z = point._z; }

        public double X { get => _x; }
        public double Y { get => _y; }
        public double Z { get => _z; }

        /// <summary>All three coordinates equal to RhinoMath.UnsetValue.</summary>
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double DistanceTo(Point3d other)
        {
            double dx = other._x - _x, dy = other._y - _y, dz = other._z - _z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public double DistanceToSquared(Point3d other)
        {
            double dx = other._x - _x, dy = other._y - _y, dz = other._z - _z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>Applies the transform to this point (homogeneous, divides by w when w is not 1).</summary>
        public void Transform(Transform xform)
        {
            double x = _x, y = _y, z = _z;
            double w = xform.M30 * x + xform.M31 * y + xform.M32 * z + xform.M33;
            double nx = xform.M00 * x + xform.M01 * y + xform.M02 * z + xform.M03;
            double ny = xform.M10 * x + xform.M11 * y + xform.M12 * z + xform.M13;
            double nz = xform.M20 * x + xform.M21 * y + xform.M22 * z + xform.M23;
            if (w != 1.0 && w != 0.0)
            {
                nx /= w; ny /= w; nz /= w;
            }
            _x = nx; _y = ny; _z = nz;
        }

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a._x + b._x, a._y + b._y, a._z + b._z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p._x + v.X, p._y + v.Y, p._z + v.Z);
        public static Point3d operator +(Vector3d v, Point3d p) => new Point3d(v.X + p._x, v.Y + p._y, v.Z + p._z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p._x - v.X, p._y - v.Y, p._z - v.Z);
        public static Point3d operator /(Point3d p, double d) => new Point3d(p._x / d, p._y / d, p._z / d);

        public static bool operator ==(Point3d a, Point3d b) => a._x == b._x && a._y == b._y && a._z == b._z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => HashCodes.Combine(_x.GetHashCode(), _y.GetHashCode(), _z.GetHashCode());
        public override string ToString() => FormattableString.Invariant($"{_x},{_y},{_z}");
    }

    /// <summary>A point in 3D with float coordinates (mesh vertices).</summary>
    public struct Point3f
    {
        private float _x, _y, _z;

        internal Point3f(float x, float y, float z) { _x = x; _y = y; _z = z; }

        internal float X { get => _x; }
        internal float Y { get => _y; }
        internal float Z { get => _z; }

        /// <summary>Distance computed in double precision from the float coordinates.</summary>
        public double DistanceTo(Point3f other)
        {
            double dx = (double)other._x - _x, dy = (double)other._y - _y, dz = (double)other._z - _z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString() => FormattableString.Invariant($"{_x},{_y},{_z}");
    }

    /// <summary>A vector in 3D with double components.</summary>
    public struct Vector3d : IEquatable<Vector3d>
    {
        private double _x, _y, _z;

        public Vector3d(double x, double y, double z) { _x = x; _y = y; _z = z; }

        public Vector3d(Vector3d vector) { _x = vector._x; _y = vector._y; _z = vector._z; }

        public double X { get => _x; }
        public double Y { get => _y; }
        public double Z { get => _z; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Length => Math.Sqrt(_x * _x + _y * _y + _z * _z);

        /// <summary>Scales the vector to length 1. Returns false (and leaves it unchanged) for a zero or non-finite length.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (!(len > 0.0) || double.IsInfinity(len) || double.IsNaN(len)) return false;
            _x /= len; _y /= len; _z /= len;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a._y * b._z - a._z * b._y, a._z * b._x - a._x * b._z, a._x * b._y - a._y * b._x);

        /// <summary>Angle in [0, π] between the vectors; RhinoMath.UnsetValue if either is zero.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            double d = a * b;
            if (d > 1.0) d = 1.0;
            else if (d < -1.0) d = -1.0;
            return Math.Acos(d);
        }

        /// <summary>
        /// Angle from a to b measured counter-clockwise about plane.ZAxis, in [0, 2π), after projecting
        /// both vectors onto the plane. RhinoMath.UnsetValue if either projection is zero.
        /// </summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            Vector3d n = plane.ZAxis;
            Vector3d pa = a - n * (a * n);
            Vector3d pb = b - n * (b * n);
            double angle = VectorAngle(pa, pb);
            if (angle == RhinoMath.UnsetValue) return angle;
            if (CrossProduct(pa, pb) * n < 0.0)
            {
                angle = 2.0 * Math.PI - angle;
                if (angle >= 2.0 * Math.PI) angle = 0.0;
            }
            return angle;
        }

        /// <summary>Same as the plane overload with a plane through the origin with the given normal.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Vector3d vNormal) =>
            VectorAngle(a, b, new Plane(new Point3d(0, 0, 0), vNormal));

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a._x + b._x, a._y + b._y, a._z + b._z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v._x, -v._y, -v._z);
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v._x * t, v._y * t, v._z * t);
        public static Vector3d operator *(double t, Vector3d v) => new Vector3d(t * v._x, t * v._y, t * v._z);
        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a._x * b._x + a._y * b._y + a._z * b._z;
        public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v._x / t, v._y / t, v._z / t);

        public static bool operator ==(Vector3d a, Vector3d b) => a._x == b._x && a._y == b._y && a._z == b._z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => HashCodes.Combine(_x.GetHashCode(), _y.GetHashCode(), _z.GetHashCode());
        public override string ToString() => FormattableString.Invariant($"{_x},{_y},{_z}");
    }

    /// <summary>A numeric interval [T0, T1].</summary>
    public struct Interval
    {
        internal double T0, T1;

        internal Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Min => T0 <= T1 ? T0 : T1;
        public double Max => T0 <= T1 ? T1 : T0;

        /// <summary>The parameter at a normalised value: 0 gives T0, 1 gives T1.</summary>
        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);

        /// <summary>The normalised value of a parameter: T0 gives 0, T1 gives 1.</summary>
        public double NormalizedParameterAt(double intervalParameter) => (intervalParameter - T0) / (T1 - T0);

        public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
    }

    /// <summary>Axis-aligned bounding box.</summary>
    public struct BoundingBox
    {
        private Point3d _min, _max;

        /// <summary>The box of the given points. With no points, Min and Max are Point3d.Unset.</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            bool any = false;
            double x0 = 0, y0 = 0, z0 = 0, x1 = 0, y1 = 0, z1 = 0;
            if (points != null)
            {
                foreach (var p in points)
                {
                    if (!any)
                    {
                        x0 = x1 = p.X; y0 = y1 = p.Y; z0 = z1 = p.Z;
                        any = true;
                        continue;
                    }
                    if (p.X < x0) x0 = p.X; if (p.X > x1) x1 = p.X;
                    if (p.Y < y0) y0 = p.Y; if (p.Y > y1) y1 = p.Y;
                    if (p.Z < z0) z0 = p.Z; if (p.Z > z1) z1 = p.Z;
                }
            }
            if (any)
            {
                _min = new Point3d(x0, y0, z0);
                _max = new Point3d(x1, y1, z1);
            }
            else
            {
                _min = Point3d.Unset;
                _max = Point3d.Unset;
            }
        }

        internal Point3d Min { get => _min; }
        internal Point3d Max { get => _max; }

        /// <summary>Max − Min.</summary>
        public Vector3d Diagonal => _max - _min;
    }

    /// <summary>A ray: start position and direction vector (not normalised).</summary>
    public struct Ray3d
    {
        private Point3d _position;
        private Vector3d _direction;

        public Ray3d(Point3d position, Vector3d direction) { _position = position; _direction = direction; }

        internal Point3d Position => _position;
        internal Vector3d Direction => _direction;

        /// <summary>Position + t·Direction.</summary>
        public Point3d PointAt(double t) => _position + _direction * t;
    }

    /// <summary>A sphere given by centre and radius.</summary>
    public struct Sphere
    {
        private Point3d _center;
        private double _radius;

        public Sphere(Point3d center, double radius) { _center = center; _radius = radius; }

        internal Point3d Center => _center;
        internal double Radius => _radius;
    }

    /// <summary>A plane with an orthonormal frame.</summary>
    public struct Plane
    {
        private Point3d _origin;
        private Vector3d _x, _y, _z;

        /// <summary>x = unit xDirection; y = yDirection made perpendicular to x and unitised; z = x × y.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            _origin = origin;
            Vector3d x = xDirection;
            x.Unitize();
            Vector3d y = yDirection - x * (yDirection * x);
            y.Unitize();
            _x = x;
            _y = y;
            _z = Vector3d.CrossProduct(x, y);
        }

        /// <summary>z = unit normal; x = the world axis least aligned with the normal, made perpendicular to it; y = z × x.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            _origin = origin;
            Vector3d z = normal;
            z.Unitize();
            double ax = Math.Abs(z.X), ay = Math.Abs(z.Y), az = Math.Abs(z.Z);
            Vector3d e = ax <= ay && ax <= az ? Vector3d.XAxis : (ay <= az ? Vector3d.YAxis : Vector3d.ZAxis);
            Vector3d x = e - z * (e * z);
            x.Unitize();
            _x = x;
            _z = z;
            _y = Vector3d.CrossProduct(z, x);
        }

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis);

        internal static Plane Unset
        {
            get
            {
                var p = new Plane();
                p._origin = Point3d.Unset;
                p._x = Vector3d.Unset;
                p._y = Vector3d.Unset;
                p._z = Vector3d.Unset;
                return p;
            }
        }

        internal Point3d Origin { get => _origin; set => _origin = value; }
        public Vector3d XAxis => _x;
        public Vector3d YAxis => _y;
        internal Vector3d ZAxis => _z;
    }

    /// <summary>A 4x4 homogeneous transformation matrix (row-major, points are column vectors).</summary>
    public struct Transform
    {
        internal double M00, M01, M02, M03;
        internal double M10, M11, M12, M13;
        internal double M20, M21, M22, M23;
        internal double M30, M31, M32, M33;

        internal static Transform Identity
        {
            get
            {
                var t = new Transform();
                t.M00 = t.M11 = t.M22 = t.M33 = 1.0;
                return t;
            }
        }

        /// <summary>Uniform scale by s about the anchor point.</summary>
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var t = Identity;
            t.M00 = t.M11 = t.M22 = scaleFactor;
            t.M03 = (1.0 - scaleFactor) * anchor.X;
            t.M13 = (1.0 - scaleFactor) * anchor.Y;
            t.M23 = (1.0 - scaleFactor) * anchor.Z;
            return t;
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.M03 = dx;
            t.M13 = dy;
            t.M23 = dz;
            return t;
        }
    }

    /// <summary>A finite line segment From → To.</summary>
    public struct Line : IEquatable<Line>
    {
        private Point3d _from, _to;

        public Line(Point3d from, Point3d to) { _from = from; _to = to; }

        /// <summary>From = start, To = start + span.</summary>
        public Line(Point3d start, Vector3d span) { _from = start; _to = start + span; }

        public Line(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            _from = new Point3d(x0, y0, z0);
            _to = new Point3d(x1, y1, z1);
        }

        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        public Point3d From { get => _from; }
        public Point3d To { get => _to; }

        public double FromX => _from.X;
        public double FromY => _from.Y;
        public double ToX => _to.X;
        public double ToY => _to.Y;

        /// <summary>To − From.</summary>
        public Vector3d Direction => _to - _from;

        public double Length => _from.DistanceTo(_to);

        /// <summary>(1−t)·From + t·To per coordinate; a coordinate on which From and To agree is returned exactly.</summary>
        public Point3d PointAt(double t)
        {
            double s = 1.0 - t;
            return new Point3d(
                _from.X == _to.X ? _from.X : s * _from.X + t * _to.X,
                _from.Y == _to.Y ? _from.Y : s * _from.Y + t * _to.Y,
                _from.Z == _to.Z ? _from.Z : s * _from.Z + t * _to.Z);
        }

        /// <summary>The point at the given distance from From towards To (From if the line has zero length).</summary>
        public Point3d PointAtLength(double distance)
        {
            Vector3d dir = Direction;
            if (!dir.Unitize()) return _from;
            return _from + dir * distance;
        }

        /// <summary>Closest point on the line (parameter clamped to [0, 1] when limitToFiniteSegment).</summary>
        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            Vector3d d = Direction;
            double dd = d * d;
            if (!(dd > 0.0)) return _from;
            double t = ((testPoint - _from) * d) / dd;
            if (limitToFiniteSegment)
            {
                if (t < 0.0) t = 0.0;
                else if (t > 1.0) t = 1.0;
            }
            if (t == 0.0) return _from;
            if (t == 1.0) return _to;
            return PointAt(t);
        }

        /// <summary>Swaps From and To.</summary>
        public void Flip()
        {
            var tmp = _from;
            _from = _to;
            _to = tmp;
        }

        /// <summary>Degree-1 NURBS curve with domain [0, Length].</summary>
        public NurbsCurve ToNurbsCurve() => NurbsCurve.CreateLine(this);

        public static bool operator ==(Line a, Line b) => a._from == b._from && a._to == b._to;
        public static bool operator !=(Line a, Line b) => !(a == b);

        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => HashCodes.Combine(_from.GetHashCode(), _to.GetHashCode());
        public override string ToString() => $"{_from},{_to}";
    }

    /// <summary>A circle: a plane (centre at its origin) and a radius.</summary>
    public struct Circle
    {
        private Plane _plane;
        private double _radius;

        public Circle(Plane plane, double radius) { _plane = plane; _radius = radius; }

        /// <summary>Circle in a world-XY-parallel plane at the centre.</summary>
        public Circle(Point3d center, double radius)
        {
            _plane = Plane.WorldXY;
            _plane.Origin = center;
            _radius = radius;
        }

        /// <summary>
        /// Circle through startPoint, tangent there to tangentAtP, and passing through pointOnCircle.
        /// The centre lies on the in-plane normal n to the tangent at startPoint, at distance
        /// r = |d|² / (2·(d·n)) with d = pointOnCircle − startPoint. Unset if d is parallel to the tangent.
        /// </summary>
        public Circle(Point3d startPoint, Vector3d tangentAtP, Point3d pointOnCircle)
        {
            Vector3d t = tangentAtP;
            Vector3d d = pointOnCircle - startPoint;
            if (!t.Unitize())
            {
                this = Unset;
                return;
            }
            Vector3d n = d - t * (d * t);
            if (!n.Unitize())
            {
                this = Unset;
                return;
            }
            double dn = d * n;
            if (!(dn > 0.0))
            {
                this = Unset;
                return;
            }
            double r = (d * d) / (2.0 * dn);
            Point3d center = startPoint + n * r;
            Vector3d xAxis = startPoint - center;
            _plane = new Plane(center, xAxis, t);
            _radius = r;
        }

        /// <summary>Plane and radius all set to RhinoMath.UnsetValue.</summary>
        public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);

        public double Radius => _radius;

        public Point3d Center
        {
            get => _plane.Origin;
        }
    }

    /// <summary>Hash combining helper for the value types (net48 has no System.HashCode).</summary>
    internal static class HashCodes
    {
        internal static int Combine(int a, int b)
        {
            unchecked { return (a * 397) ^ b; }
        }

        internal static int Combine(int a, int b, int c)
        {
            unchecked { return ((a * 397) ^ b) * 397 ^ c; }
        }

        internal static int Combine(int a, int b, int c, int d)
        {
            unchecked { return (((a * 397) ^ b) * 397 ^ c) * 397 ^ d; }
        }
    }
}
