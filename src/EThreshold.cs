/*
 * Stores one environment threshold, the segment between two corners, with its validation results.
 * GridTIsovist fills every value in one constructor call, and EThresholdMap compares
 * ValidFaceIndices between instances to weight their overlap.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Talmeren
{ 
    public class EThreshold
    {
        public Corner CornerA { get;}
        public Corner CornerB { get; }
        public Line Line { get; }
        public int ValidationCount { get; private set; } = -1;
        public double MeanPotency { get; private set; } = -1;
        /// <summary>
        /// Parallel to Thresholds: entry k is the isovist in which the matching threshold
        /// Thresholds[k] was found.
        /// </summary>
        public List<TIsovist> TIsovists { get; private set; } = new List<TIsovist>();
        public List<Threshold> Thresholds { get; private set; } = new List<Threshold>();
        public Mesh ValidationAreaMesh { get; private set; } = new Mesh();
        /// <summary>
        /// Indices of grid mesh faces whose isovist holds this threshold; ValidationAreaMesh is
        /// built from these same faces.
        /// </summary>
        public List<int> ValidFaceIndices { get; private set; } = new List<int>(); 

        public EThreshold(Corner  cornerA, Corner cornerB, int validCount, double meanPotency,
            List<TIsovist> tIsovists, List<Threshold> threshs,
            Mesh validAreaMesh, List<int> validFaceIndices)
        {
            CornerA = cornerA;
            CornerB = cornerB;
            Line = new Line(cornerA.Pos, cornerB.Pos);
            ValidationCount = validCount;
            MeanPotency = meanPotency;
            TIsovists = tIsovists;
            Thresholds = threshs;
            ValidationAreaMesh = validAreaMesh;
            ValidFaceIndices = validFaceIndices;

        }

    }
}
