// Stand-in for part of RhinoCommon (the Rhino host program's API, which is not served here):
// the root classes CommonObject and GeometryBase. Written from the plug-in's callers.

namespace Rhino.Geometry
{
    /// <summary>Base of all geometry objects.</summary>
    public abstract class CommonObject
    {
        /// <summary>Whether the object is valid. The base answer is true; derived types refine it.</summary>
        public virtual bool IsValid => true;
    }

    /// <summary>Base of curves, surfaces, breps and meshes.</summary>
    public abstract class GeometryBase : CommonObject
    {
        /// <summary>World-axis bounding box.</summary>
        public virtual BoundingBox GetBoundingBox(bool accurate)
        {
            throw new NotImplementedException();
        }

        /// <summary>Applies the transform in place. Returns true on success.</summary>
        public virtual bool Transform(Transform xform)
        {
            throw new NotImplementedException();
        }
    }
}
