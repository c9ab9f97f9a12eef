// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// the intersection result types of Rhino.Geometry.Intersect and the declaration of the static
// Intersection class, whose methods live in Intersect.Curves.cs and Intersect.Mesh.cs.
// Written from the plug-in's callers.

namespace Rhino.Geometry.Intersect
{
    using System.Collections;

    /// <summary>Intersection functions (curves and lines in Intersect.Curves.cs, meshes in Intersect.Mesh.cs).</summary>
    public static partial class Intersection
    {
    }

    /// <summary>One curve intersection: a point, or an overlap interval.</summary>
    public class IntersectionEvent
    {
        internal IntersectionEvent() { }

        /// <summary>True for an overlap, false for a point intersection.</summary>
        public bool IsOverlap { get; internal set; }

        public bool IsPoint => !IsOverlap;

        /// <summary>Parameter on the second curve or line (start of the overlap for overlaps).</summary>
        public double ParameterB { get; internal set; }
    }

    /// <summary>Ordered collection of intersection events (possibly empty, never null when returned).</summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> _events;

        internal CurveIntersections(IEnumerable<IntersectionEvent> events)
        {
            _events = events == null ? new List<IntersectionEvent>() : new List<IntersectionEvent>(events);
        }

        public int Count => _events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
