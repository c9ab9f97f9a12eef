/*
 * Enumerates part kinds as integer codes, with -1 marking an unset kind.
 */
namespace Talmeren
{
    public enum MAPartType
    {
        Undefined = -1,
        ConvexConvex = 0,
        Concave = 1,
        ConvexLine = 2,
        LineLine = 3
    }
}
