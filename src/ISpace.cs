using NetTopologySuite.Geometries;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Talmeren
{
    /// <summary>
    /// A generalization for an area in an environment or a descriptive object placed in the environment.
    /// </summary>
    public interface ISpace 
    {
        /// <summary>
        /// Settable, so the owner can renumber spaces after creation.
        /// </summary>
        int Index { get; set; }
        /// <summary>
        /// Rhino outline. BoundCrv and NTSPolygon expose the same boundary for RhinoCommon curve
        /// and NetTopologySuite operations.
        /// </summary>
        Polyline Bound { get; }
        PolylineCurve BoundCrv { get; }
        Polygon NTSPolygon { get; } 
        Mesh BoundMesh { get; set;  }
        /// <summary>
        /// Cells and BoundaryCells are separate settable lists.
        /// </summary>
        List<Cell> Cells { get; set; }
        List<Cell> BoundaryCells { get; set;  }
    }
}
