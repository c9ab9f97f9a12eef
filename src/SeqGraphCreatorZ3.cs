/*
 * Declares an empty SeqGraphCreatorZ3 class with only a default constructor, and a Locus struct
 * pairing a name with a position.
 */
using Microsoft.Z3;
using Rhino;
using Rhino.Geometry;
using QuikGraph;
using QuikGraph.Algorithms.TopologicalSort;
using Talmeren.MA;


namespace Talmeren
{
    public class SeqGraphCreatorZ3
    {
        public SeqGraphCreatorZ3() { }

    }
  
}
namespace Talmeren.MA
{
    public struct Locus
    {
        public string Name { get; }
        public MAPosition Position { get; }
    }
}
