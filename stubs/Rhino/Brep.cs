// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// Brep (only planar breps from a closed curve), Surface and the Brep surface list.
// Written from the plug-in's callers.

namespace Rhino.Geometry
{
    using Rhino.Geometry.Collections;

    /// <summary>A boundary representation; here only a holder of surfaces.</summary>
    public class Brep : GeometryBase
    {
        internal Brep(IEnumerable<Surface> surfaces)
        {
            Surfaces = new BrepSurfaceList(surfaces);
        }

        /// <summary>The brep's surfaces.</summary>
        public BrepSurfaceList Surfaces { get; }

        /// <summary>Planar breps bounded by the given closed planar curve.</summary>
        /// <remarks>
        /// One brep with one plane surface for a closed curve (the stand-in never trims, so a single loop
        /// always gives one brep). The surface is the untrimmed plane over the curve's world-XY bounding
        /// rectangle: Domain(0) = [minX, maxX], Domain(1) = [minY, maxY], PointAt(u, v) = (u, v, z0) with
        /// z0 the curve's start point Z. Null when the curve is null, open, or has no area in XY.
        /// </remarks>
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
        {
            if (inputLoop == null || !inputLoop.IsClosed) return null;
            if (!CurveGeometry.TryGetVertices(inputLoop, out var pts, out _) || pts.Count < 4) return null;
            double minX = double.PositiveInfinity, minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
            foreach (var p in pts)
            {
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }
            if (!(maxX > minX) || !(maxY > minY)) return null;
            var surface = new PlaneSurface(new Interval(minX, maxX), new Interval(minY, maxY), pts[0].Z);
            return new[] { new Brep(new Surface[] { surface }) };
        }
    }

    /// <summary>An untrimmed world-XY-aligned plane patch at height Z0; u and v are the X and Y coordinates.</summary>
    internal sealed class PlaneSurface : Surface
    {
        private readonly Interval _u, _v;
        private readonly double _z0;

        internal PlaneSurface(Interval u, Interval v, double z0)
        {
            _u = u;
            _v = v;
            _z0 = z0;
        }

        public override Interval Domain(int direction) => direction == 0 ? _u : _v;

        public override Point3d PointAt(double u, double v) => new Point3d(u, v, _z0);
    }

    /// <summary>A parametric surface.</summary>
    public class Surface : GeometryBase
    {
        internal Surface() { }

        /// <summary>Parameter interval in direction 0 (u) or 1 (v).</summary>
        public virtual Interval Domain(int direction)
        {
            throw new NotImplementedException();
        }

        /// <summary>Point at parameters (u, v).</summary>
        public virtual Point3d PointAt(double u, double v)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Rhino.Geometry.Collections
{
    using System.Collections;
    using Rhino.Geometry;

    /// <summary>The surfaces of a brep.</summary>
    public class BrepSurfaceList : IEnumerable<Surface>
    {
        private readonly List<Surface> _items;

        internal BrepSurfaceList(IEnumerable<Surface> surfaces)
        {
            _items = surfaces == null ? new List<Surface>() : new List<Surface>(surfaces);
        }

        public int Count => _items.Count;

        public IEnumerator<Surface> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
