/*
 * Represents a space as a closed outline kept in three forms: a Rhino polyline, a PolylineCurve
 * and a NetTopologySuite polygon, all built from the same points. Index, level, parent and the
 * flags are set from outside. GetMeasures reads this space's edges from an Arrangement and reports
 * their counts as strings.
 */
using CsvHelper.Configuration.Attributes;
using Grasshopper.Kernel;
using NetTopologySuite.Geometries;

using Rhino;
using Rhino.Collections;

using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Talmeren;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Talmeren;

public class Setting : ISpace
{
    public int Index { get; set; } = -1;

    public string Name { get; } = "NoName";
    public int Level { get; set; } = -1;
    public int ParentIndex { get; set; } = -1;
    public bool IsRoot { get; }
    public bool IsSink { get; set; } = false;
    public bool IsInterface { get; set; } = false;
    public Polyline Bound { get; }
    public PolylineCurve BoundCrv { get; }
    public Polygon NTSPolygon { get; } // NetTopologySuite Polygon
    public Mesh BoundMesh { get; set; } = new();

    public int SequesteredCount { get; set; } = -1;

    public int InEdgeCount { get; set; } = -1;
    public int OutEdgeCount { get; set; } = -1;

    public List<Cell> Cells { get; set; } = [];

    public List<Cell> BoundaryCells { get; set; } = [];

    public Setting(string name, Polyline bound, bool isRoot)
    {
        // An open polyline can't form a polygon ring, so it is rejected before any derived form is
        // built.
        if (!bound.IsClosed) { throw new System.ArgumentException("Argument 'bound' to create Setting instance is not a closed polyline"); }
        Bound = bound;
        BoundCrv = Bound.ToPolylineCurve();
        NTSPolygon = new Polygon(Util.PolylineToLinearRing(bound));
        Name = name;
        IsRoot = isRoot;
    }
    /// <summary>
    /// Copies the outline and rebuilds its curve and polygon. IsInterface, the counts, BoundMesh,
    /// Cells and BoundaryCells are not copied and take their initial values.
    /// </summary>
    public Setting(Setting toCopy)
    {
        Index = toCopy.Index;
        Name = toCopy.Name;
        Bound = new Polyline(toCopy.Bound);
        BoundCrv = Bound.ToPolylineCurve();
        NTSPolygon = new Polygon(Util.PolylineToLinearRing(toCopy.Bound));
        IsRoot = toCopy.IsRoot;
        IsSink = toCopy.IsSink;
        Level = toCopy.Level;
        ParentIndex = toCopy.ParentIndex;
    }
    public override string ToString()
    {
        return $"Setting: Index: '{Index}', Name: '{Name}'";
    }

    public string ID()
    {
        return $"Setting I:{Index}  N:{Name}";
    }

    public Dictionary<string, string> GetMeasures(Arrangement arr)
    {
        Dictionary<string, string> measuresDictionary = [];

        // The TryGet return values are discarded; only the out values feed the counts.
        _ = arr.TryGetInEdges(this, out var inEdges);
        _ = arr.TryGetOutEdges(this, out var outEdges);
        var sequestered = arr.GetSequestered(this);
        // A setting counts as an interface when it has more than one incoming edge. The value is
        // only reported here, and IsInterface is not set.
        measuresDictionary["is_interface"] = (inEdges.Count() > 1).ToString();
        measuresDictionary["sequestered_count"] = sequestered.Count.ToString();
        measuresDictionary["in_edges"] = inEdges.Count().ToString();
        measuresDictionary["out_edges"] = outEdges.Count().ToString();
        return measuresDictionary;
    }
}
