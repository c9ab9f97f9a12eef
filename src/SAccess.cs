/*
 * Holds an edge from a source space to a target space, with values fixed at construction: a
 * shortest line and its distance, a second in-between line, and a count of spaces in between.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren;

public class SAccess : SEdge<ISpace>
{
    public Line ShortestLine { get; }
    public double Distance { get; }
    public Line ShortestInBetweenLine { get; }
    public int InBetweenCount { get; } // Count for non traversed spaces in between
    public SAccess(ISpace source, ISpace target, Line shortestDistLine, double dist, Line shortestInBetweenLine, int inBetweenCount) : base(source, target)
    {
        ShortestLine = shortestDistLine;
        Distance = dist;
        ShortestInBetweenLine = shortestInBetweenLine;
        InBetweenCount = inBetweenCount;
    }
}
