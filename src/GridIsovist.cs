/*
 * Computes an isovist at the center of every face of a grid mesh and records its area, perimeter,
 * occlusivity and compactness. All five lists are filled in face order, so index i in each refers
 * to face i of GridMesh, an order GridTIsovist relies on.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace Talmeren
{
    public class GridIsovist
    {
        public Mesh GridMesh { get; }
        public List<Isovist> Isovists { get; } = new List<Isovist>();
        public List<double> Areas { get; } = new List<double>();
        public List<double> Perimeter { get; } = new List<double>();
        public List<double> Occlusivity { get; } = new List<double>();
        public List<double> Compactness { get; } = new List<double>();

        public GridIsovist(Environment environment, Mesh gridMesh)
        {
            this.GridMesh = gridMesh;
            var faceList = gridMesh.Faces;
            for (int i = 0; i < faceList.Count; i++)
            {
                var cenP = gridMesh.Faces.GetFaceCenter(i);
                // Only the isovist is kept; the point and corner outputs are discarded.
                var iso = environment.IsovistFromRayCastOptimized(cenP, 100000,out var isoPts,out var corners);
                Isovists.Add(iso);
                Areas.Add(iso.Area);
                Perimeter.Add(iso.Perimeter);
                Occlusivity.Add(iso.Occlusivity);
                Compactness.Add(iso.Compactness);
            }


        }



    }
}
