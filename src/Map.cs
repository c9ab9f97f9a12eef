/*
 * Directed QuikGraph adjacency graph whose vertices are ISpace objects joined by plain edges.
 */
using System.Collections.Concurrent;

using QuikGraph;

using Rhino.Geometry;


namespace Talmeren
{
    public class Map : AdjacencyGraph<ISpace, Edge<ISpace>>
    {

        /// <summary>
        /// Starts empty, with no vertices or edges.
        /// </summary>
        public Map() : base()
        {
        }
    }
}
