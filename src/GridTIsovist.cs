/*
 * Checks every environment threshold against the thresholds seen from each grid face and sorts
 * them into valid and invalid sets. It first wraps each grid isovist in a TIsovist, then, for each
 * environment threshold, finds the TIsovists holding an equal threshold line, averages their
 * potencies and extracts the matching faces as a mesh. EThresholdMap later reads ValidEThresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;


namespace Talmeren
{
    public class GridTIsovist
    {
        public Environment Environment { get; }
        public List<TIsovist> TIsovists { get; } = new List<TIsovist>();
        public List<EThreshold> ValidEThresholds { get; } = new List<EThreshold>();
        public List<EThreshold> InvalidEThresholds { get; } = new List<EThreshold>();

        public GridTIsovist(Environment environment, GridIsovist gridIsovist, double sizeTol)
        {
            this.Environment = environment;

            // Get environment thresholds
            var environmentThreshs = environment.GetEnvironmentThresholds(
                out var leftCorners, out var rightCorners);

            // Create TIsovists from Isovists
            foreach (var isovist in gridIsovist.Isovists)
            {
                // TIsovists keeps the isovist order, so position j is also grid mesh face j.
                var tiso = new TIsovist(isovist, this.Environment, sizeTol);
                TIsovists.Add(tiso);
            }

            // Process each environment threshold
            for (int i = 0; i < environmentThreshs.Count; i++)
            {
                var eThresh = environmentThreshs[i];
                int validCount = 0;
                double meanPotency = 0;
                var threshs = new List<Threshold>();
                var tisovists = new List<TIsovist>();
                var validFaceIndices = new List<int>();

                for (int j = 0; j < this.TIsovists.Count; j++)
                {
                    var tiso = this.TIsovists[j];
                    bool isValid = false;
                    // At most one threshold per TIsovist is counted: the loop stops at the first
                    // line equal to the environment threshold.
                    foreach (var thresh in tiso.Thresholds)
                    {
                        if (Util.AreLinesEqual(eThresh, thresh.Line))
                        {
                            validCount += 1;
                            meanPotency += thresh.Potency;
                            threshs.Add(thresh);
                            tisovists.Add(tiso);
                            isValid = true;
                            break;
                        }
                    }
                    if (isValid)
                    {
                        validFaceIndices.Add(j);
                    }
                }

                // Calculate mean potency
                if (validCount == 0)
                {
                    meanPotency = 0;
                }
                else
                {
                    // For example, matches with potencies 0.2, 0.4 and 0.9 give validCount 3 and a
                    // mean of 0.5; with no match the mean stays 0.
                    meanPotency /= validCount;
                }

                // Extract valid mesh
                var validMesh = new Mesh();
                if (validFaceIndices.Count > 0)
                {
                    // ExtractFaces removes the listed faces from the mesh it is called on, so it
                    // works on a copy to leave the grid mesh whole.
                    validMesh = gridIsovist.GridMesh.DuplicateMesh().Faces.ExtractFaces(validFaceIndices.ToArray());
                }

                // Create EThreshold
                var ethresh = new EThreshold(
                    leftCorners[i], rightCorners[i], validCount, meanPotency,
                    tisovists, threshs, validMesh, validFaceIndices);

                // A threshold with no matching isovist still becomes an EThreshold, with an empty
                // mesh; both sets keep the environment threshold order.
                if (validCount == 0)
                {
                    InvalidEThresholds.Add(ethresh);
                }
                else
                {
                    ValidEThresholds.Add(ethresh);
                }
            }
        }
    }
}
