/*
 * Directed edges between spaces for QuikGraph graphs: a generic base storing source and target, a
 * sequestering edge between settings carrying two flags, and a vision edge carrying a count.
 */
using MathNet.Numerics.LinearAlgebra.Solvers;
using Rhino.Geometry;
using QuikGraph;

namespace Talmeren
{
    public class SEdge<TSpace> : IEdge<TSpace> where TSpace : ISpace
    {
        public TSpace Source { get; }

        public TSpace Target { get; }

        public SEdge(TSpace source, TSpace target)
        {
            this.Source = source;
            this.Target = target;
        }
    }

    public class Sequester : SEdge<Setting>
    {
        public bool Inverted { get; }

        public bool Determined { get; set; }

        public Sequester(Setting source, Setting target, bool determined = false, bool inverted = false) : base(source, target)
        {
            this.Determined = determined;
            this.Inverted = inverted;
        }
    }



    public class SVision : SEdge<ISpace>
    {
        /// <summary>
        /// In Perception this is how many of the target's cells are seen from at least one of the
        /// source's cells.
        /// </summary>
        public int RelationshipCount { get; }

        public SVision(ISpace source, ISpace target, int relCount) : base(source, target)
        {
            this.RelationshipCount= relCount;
        }
    }
}
