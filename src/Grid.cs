/*
 * Holds a grid's space mesh, cell size and row and column counts, with a private environment.
 */
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;

namespace Talmeren
{
    public class Grid
    {
        private Environment Environment { get; }
        public Mesh SpaceMesh { get; }
        public double CellSize { get; }
        public int Rows { get; }
        public int Columns { get; }

    }
}
