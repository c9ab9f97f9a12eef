/*
 * Declares a four-member enum classifying entities by kind.
 */
using NetTopologySuite.Geometries;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

namespace Talmeren
{
    public enum SDEntityType
    {
        Area,
        Feature,
        Opening,
        Separator
    }
}
