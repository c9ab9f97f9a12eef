/*
 * Plain data holder tying a position to an integer index and a mesh face, all settable after
 * construction.
 */
using Rhino.Geometry;

namespace Talmeren
{
    public class Cell
    {
        public int Index { get; set; }
        public Point3d Position { get; set; }
        public MeshFace MeshFace { get; set; }

        public Cell(Point3d pos, int index, MeshFace meshFace)
        {
            Position = pos;
            Index = index;
            MeshFace = meshFace;
        }
    }
}
