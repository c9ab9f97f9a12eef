/*
 * Directed edge between two cells for a QuikGraph graph, holding the segment between their
 * centres, a distance and a count.
 */
using MathNet.Numerics.LinearAlgebra.Solvers;
using Rhino.Geometry;

namespace Talmeren
{
    public class SCEdge : QuikGraph.IEdge<Cell>
    {
        public Cell Source { get; }

        public Cell Target { get; }

        public double VisionDistance { get; set; }

        public int VisionBetweenCount { get; set;}

        public Line Line { get; }

        /// <summary>
        /// The distance is the centre-to-centre length, and the count is stored as given.
        /// </summary>
        public SCEdge(Cell source, Cell target, int visionBetween)
        {
            this.Source = source;
            this.Target = target;
            this.VisionBetweenCount = visionBetween;
            this.Line = new Line(this.Source.Position, this.Target.Position);
            this.VisionDistance = source.Position.DistanceTo(target.Position);
        }

        /// <summary>
        /// Takes the distance as given and leaves VisionBetweenCount at its default of 0.
        /// </summary>
        public SCEdge(Cell source, Cell target, double dist)
        {
            this.Source = source;
            this.Target = target;
            this.Line = new Line(this.Source.Position, this.Target.Position);
            this.VisionDistance = dist;
        }
    }
}
