using System.Collections.Generic;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// Holds a threshold line plus the isovists and scores gathered for it; the line is fixed at
    /// construction while the lists and scores stay settable.
    /// </summary>
    public class EnviroThreshold
    {
        public Line Line { get; }
        public List<Isovist> Isovists { get; set; } = new List<Isovist>();
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them directly.
        /// </summary>
        public List<int> IsovistDepth { get; set; } = new List<int>();
        public int ValidationCount { get; set; }
        // mean potency measure for boundary crossing points
        public double MeanPotency { get; set; }
        // mean potency measure for an interior mid-point (in both directions) of the threshold 
        public double ValidationPotency { get; set; }




        public EnviroThreshold(Line line)
        {
            this.Line = line;
        }
    }
}
