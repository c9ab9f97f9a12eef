/*
 * Builds threshold analysis on a finished isovist. It pairs left- and right-occluding iso points
 * into thresholds, then derives each threshold's depth, container, local visible region and area,
 * the inner polygon in front of the depth-1 thresholds, an area-weighted adjusted mean depth and a
 * distributedness score. The constructor runs these steps in a fixed sequence, and each step reads
 * what the previous one wrote on this instance or on the Threshold objects. Public query methods
 * then cast radial, axial and cross lines and report the thresholds each line crosses, with summed
 * potency and depth. Further pairing methods fill the same Thresholds and IsolatedIsoPoints lists
 * by other rules.
 */
using MathNet.Numerics.Statistics;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Environment = Talmeren.Environment;

namespace Talmeren
{

    public class TIsovist
    {
        //access isovist
        public Isovist Isovist { get; }
        //thresholds
        public List<Threshold> Thresholds { get; set; } = new List<Threshold>();
        /// <summary>
        /// Candidate iso points that the pairing step left without a threshold: points that occlude
        /// and have an occluding edge longer than the length tolerance.
        /// </summary>
        public List<IsoPoint> IsolatedIsoPoints { get; set; } = new List<IsoPoint>();
        //inner isovist
        public double InnerArea { get; set; }
        /// <summary>
        /// Polygon of the space in front of every depth-1 threshold, or the whole isovist bound
        /// when there is no depth-1 threshold; InnerArea holds its enclosed area.
        /// </summary>
        public Polyline Inner { get; set; } = new Polyline();


        //mean depth
        public double MeanDepth { get; set; }
        //max depth of thresholds
        public int MaxThresholdDepth { get; set; } = -1;
        //adjusted mean depth
        public double AdjustedMeanDepth { get; set; }

        //distributedness
        public double Distributedness { get; set; }

        /// <summary>
        /// Text log that the pairing methods append to, one entry per decision, so an unexpected
        /// pairing can be traced afterwards; nothing here clears it.
        /// </summary>
        public List<string> debug = new List<string>();

        /// <summary>
        /// The environment's length tolerance is reused as the size tolerance, so both filters
        /// share one value.
        /// </summary>
        public TIsovist(Isovist isovist, Environment enviro) : this(isovist, enviro, enviro.LengthTol) { }

        /// <param name="sizeTol">Threshold ends closer than this to the other side's radius are not thresholds.</param>
        public TIsovist(Isovist isovist, Environment enviro, double sizeTol)
        {
            this.Isovist = isovist;
            // The order matters. Depth needs the thresholds; the inner area and local boundaries
            // need depth; the power needs the local boundary areas; distributedness uses only
            // depth-1 thresholds.
            AssignThresholds(enviro, enviro.LengthTol, sizeTol, enviro.AngleTol);
            AssignThresholdDepth();
            AssignInnerArea();
            AssignThresholdLocalBoundaries();
            AssignThresholdPower();
            AssignDistributedness(false);
        }

        /// <summary>
        /// Assigns thresholds to the isovist based on the isopoints that have occluding edges longer than the given length tolerance.
        /// Apart from creating the line, the method also checks for several things:
        /// - if the line length is smaller than the size tolerance
        /// - if the line is angled within a threshold of the angle tolerance
        /// - if the line intersects the isovist boundary twice
        /// - if the line intersects the containing environments geometry
        /// </summary>
        /// <param name="enviro"></param>
        /// <param name="lenTol"></param>
        /// <param name="sizeTol"></param>
        /// <param name="angleTol"></param>
        private void AssignThresholds(Environment enviro, double lenTol, double sizeTol, double angleTol)
        {
            // The 99999-iteration cap only guards the loop; the normal exit is when at most one
            // candidate is left in the pool.
            int iterCount = 0;
            this.Thresholds = new List<Threshold>();
            this.IsolatedIsoPoints = new List<IsoPoint>();

            // A candidate occludes on at least one side and has an occluding edge longer than
            // lenTol. A point that occludes on both sides is handled as a left point below,
            // because that branch is tested first.
            List<IsoPoint> iPts = this.Isovist.IsoPoints.Where(p => (p.OccludesLeft || p.OccludesRight) && p.OccludingEdge.Length > lenTol).ToList();
            if (iPts.Count == 0) return;

            // Counts how often each candidate has been reached since the last threshold was found;
            // every count goes back to zero after each success.
            Dictionary<IsoPoint, int> visited = new Dictionary<IsoPoint, int>();
            for (int i = 0; i < iPts.Count; i++)
                visited.Add(iPts[i], 0);

            List<IsoPoint> loop = new List<IsoPoint>(iPts);
            IsoPoint curL = null;
            int it = iPts.Count;
            while (loop.Count > 1 && iterCount < 99999)
            {
                iterCount++;
                // Starting at Count and decrementing modulo the current pool size walks the pool
                // backwards and cyclically, starting from its last element, and keeps the index in
                // range after removals. Example: pool [A (right), B (left)] with it = 2 gives
                // index 1 (B becomes curL) and then index 0 (A); if the pair is valid, both are
                // removed and the loop ends.
                it = (--it + loop.Count) % loop.Count;
                IsoPoint crnt = loop[it];

                // A point reached a third time with no threshold found since then is dropped from
                // the pool. This is what ends the loop when no valid pairs remain. Dropped points
                // end up in neither Thresholds nor IsolatedIsoPoints.
                if (visited[crnt] > 1)
                {
                    debug.Add($"Already visited point '{crnt.Index}'; removing from pool");
                    loop.Remove(crnt);
                    continue;
                }

                // The visit is counted before the branch. Right points met with no pending left
                // point, and points in a failed pair, therefore also use up visits.
                visited[crnt]++;
                if (crnt.OccludesLeft)
                {
                    // The most recent left point met in the backward walk is the one paired with
                    // the next right point; a newer left point replaces it.
                    curL = crnt;
                    debug.Add($"Starting to look for threshold from left '{curL.Index}'");
                }
                else if (crnt.OccludesRight)
                {
                    // A right point met while no left point is pending is passed over.
                    if (curL == null) continue;
                    debug.Add($"Found potential threshold between '{curL.Index}' and '{crnt.Index}'");
                    //filters potential thresholds
                    if (IsValidThreshold(curL, crnt, enviro, sizeTol, angleTol))
                    {
                        debug.Add($"Threshold found between '{curL.Index}' and '{crnt.Index}'");
                        this.Thresholds.Add(new Threshold(curL, crnt));
                        // Removing both points shrinks the pool, and the reset below gives every
                        // remaining point three fresh visits.
                        loop.Remove(curL);
                        loop.Remove(crnt);
                        curL = null;
                        foreach (var p in visited.ToList())
                            visited[p.Key] = 0;
                    }
                    else
                    {
                        debug.Add($"Threshold was not valid between left '{curL.Index}' and right '{crnt.Index}'");
                        // After a failed pair the left point is no longer pending, so the next
                        // right point cannot pair with it until the walk reaches it again.
                        curL = null;
                        continue;
                    }
                }
                else continue;
            }
            debug.Add($"Iteration count: {iterCount}");
            // Whatever remains in the pool is recorded as isolated: at most one point on a normal
            // exit.
            this.IsolatedIsoPoints.AddRange(loop);
        }

        /// <summary>
        /// Pairs candidates in their original order. A left point that keeps failing is moved onto
        /// a bench instead of being dropped, and the bench returns to the pool after each threshold
        /// found. The loop is capped at 9999 steps.
        /// </summary>
        private void AssignThresholdsOld(Environment enviro, double lenTol, double sizeTol, double angleTol)
        {
            int iterCount = 0;
            this.Thresholds = new List<Threshold>();
            this.IsolatedIsoPoints = new List<IsoPoint>();

            List<IsoPoint> iPts = this.Isovist.IsoPoints.Where(p => (p.OccludesLeft || p.OccludesRight) && p.OccludingEdge.Length > lenTol).ToList();
            if (iPts.Count == 0) return;
            // Reversing the list and then walking it backwards from the end visits the candidates
            // in their original order, starting with the first.
            iPts.Reverse();
            Dictionary<IsoPoint, int> visited = new Dictionary<IsoPoint, int>();
            for (int i = 0; i < iPts.Count; i++)
                visited.Add(iPts[i], 0);

            List<IsoPoint> loop = new List<IsoPoint>(iPts);
            // Holds points taken out of the walk for now. They are added back to the pool whenever
            // a new threshold is found, so a point that failed earlier is tried again once the
            // pool has changed.
            Stack<IsoPoint> bench = new Stack<IsoPoint>();
            IsoPoint curL = null;
            int it = iPts.Count;
            while (loop.Count > 1 && iterCount < 9999)
            {
                iterCount++;
                it = (--it + loop.Count) % loop.Count;
                IsoPoint crnt = loop[it];

                // Only left points gain visits here, one per failed pair. A left point that has
                // failed twice is benched the next time it is reached, and all counts reset so the
                // remaining points start fresh.
                if (visited[crnt] > 1)
                {
                    this.debug.Add($"Point [{crnt.Index}] has been visited already and no threshold was found since; sending to the bench");
                    bench.Push(crnt);
                    loop.Remove(crnt);
                    foreach (var p in visited.ToList())
                        visited[p.Key] = 0;
                    continue;
                }

                if (crnt.OccludesLeft)
                {
                    curL = crnt;
                    debug.Add($"Starting to look for threshold from left '{curL.Index}'");
                }
                else if (crnt.OccludesRight)
                {
                    if (curL == null) continue;
                    debug.Add($"Found potential threshold between '{curL.Index}' and '{crnt.Index}'");
                    //filters potential thresholds
                    if (IsValidThreshold(curL, crnt, enviro, sizeTol, angleTol))
                    {
                        debug.Add($"Threshold found between '{curL.Index}' and '{crnt.Index}'");
                        this.Thresholds.Add(new Threshold(curL, crnt));
                        loop.Remove(curL);
                        loop.Remove(crnt);
                        curL = null;
                        foreach (var p in visited.ToList())
                            visited[p.Key] = 0;
                        loop.AddRange(bench);
                        bench.Clear();
                    }
                    else
                    {
                        // The left point stays pending after a failed pair. It is tried against
                        // the next right point as well, and each failure counts against it.
                        visited[curL]++;
                        debug.Add($"Threshold was not valid between left '{curL.Index}' and right '{crnt.Index}'");
                        continue;
                    }

                }



            }
            debug.Add($"Iteration count: {iterCount}");
            // Only the points still in the pool are recorded as isolated; points still on the
            // bench are not.
            this.IsolatedIsoPoints.AddRange(loop);
        }

        /// <summary>
        /// The filters run in a fixed sequence and the first failure returns false, so the mesh and
        /// boundary intersections are computed only for pairs that pass the angle and size tests.
        /// </summary>
        private bool IsValidThreshold(IsoPoint left, IsoPoint right, Environment enviro, double sizeTol, double angleTol)
        {
            //angle filter
            if (!PassesAngleFilter(left, right, angleTol))
                return false;
            if (!PassesSizeFilter(left, right, sizeTol))
                return false;
            if (IntersectsEnvironment(left, right, enviro))
                return false;
            if (!PassesIsovistIntersectionFilter(left, right))
                return false;
            return true;
        }

        /// <summary>
        /// Checks if the angle between the lines from the isovist to the left and right is larger than the angle tolerance and smaller than 180 - angle tolerance.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="angleTol"></param>
        /// <returns></returns>
        private bool PassesAngleFilter(IsoPoint left, IsoPoint right, double angleTol)
            {
            //angle filter
            var angle = Vector3d.VectorAngle(left.FromOrigin, right.FromOrigin, -Vector3d.ZAxis);
            // The angle is measured in radians from the left direction to the right direction,
            // with −Z as the normal. Only angles strictly between angleTol and π − angleTol pass.
            // With angleTol = 0.1 that means 0.1 < angle < about 3.04, so near-collinear pairs and
            // pairs spanning half a turn or more in that sense are rejected.
            if (angle <= angleTol || angle >= Math.PI - angleTol)
                return false;
            return true;
        }

        /// <summary>
        /// Checks if the line between the left and right occlusion points is shorter than the size tolerance.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="sizeTol"></param>
        /// <returns></returns>
        private bool PassesSizeFilter(IsoPoint left, IsoPoint right, double sizeTol)
        {
            // Each point is projected onto the other point's Radii segment, limited to the
            // segment's ends. The distance to that projection measures how far the pair sits off
            // each other's line. Example: if right.Pos lies on left.Radii, distLeft is 0 and the
            // pair fails for any non-negative sizeTol.
            Point3d closestLeft = left.Radii.ClosestPoint(right.Pos, true);
            Point3d closestRight = right.Radii.ClosestPoint(left.Pos, true);

            double distLeft = closestLeft.DistanceTo(right.Pos);
            double distRight = closestRight.DistanceTo(left.Pos);
            // Both distances must be strictly greater than sizeTol; a distance equal to sizeTol
            // fails.
            return distLeft > sizeTol && distRight > sizeTol;
        }

        /// <summary>
        /// Checks if the isovist line cuts the environment's geometry.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private bool IntersectsEnvironment(IsoPoint left, IsoPoint right, Environment enviro)
        {
            // Both ends are pulled inward by LengthTol along the segment, so hits at or right next
            // to the end points are not counted.
            Vector3d shortener = right.Pos - left.Pos;
            shortener.Unitize();
            shortener *= enviro.LengthTol;
            Point3d iLeft = left.Pos + shortener;
            Point3d iRight = right.Pos - shortener;
            Line trim = new Line(iLeft, iRight);
            int[] f;
            Point3d[] p = Rhino.Geometry.Intersect.Intersection.MeshLine(enviro.BarrierMesh, trim, out f);
            // Any hit that remains means the shortened segment passes through the barrier mesh,
            // and the pair is rejected.
            if (p.Length != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Checks if the line intersects the isovist boundary more than twice.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private bool PassesIsovistIntersectionFilter(IsoPoint left, IsoPoint right)
        {
            NurbsCurve leftRight = new Line(left.Pos, right.Pos).ToNurbsCurve();
            CurveIntersections ccx = Rhino.Geometry.Intersect.Intersection.CurveCurve(this.Isovist.BoundCurve, leftRight, 0.01, 0.01);
            int ptCount = 0;
            //check for overlaps
            foreach (var ep in ccx)
            {
                // Any overlap, where the segment runs along the boundary, rejects the pair at
                // once. Up to two point hits are accepted, which allows the segment to touch the
                // boundary at its own ends; a third hit means it crosses the boundary somewhere
                // else.
                if (ep.IsOverlap) return false;
                if (ep.IsPoint) ptCount++;
            }
            if (ptCount > 2) return false;
            return true;
        }

        /// <summary>
        /// A threshold's depth counts it and every other threshold lying between the origin and its
        /// midpoint.
        /// </summary>
        private void AssignThresholdDepth()
        {
            // Ends as the largest depth found, or 0 when there are no thresholds.
            this.MaxThresholdDepth = 0;
            for (int thr = 0; thr < this.Thresholds.Count; thr++)
            {
                Threshold crntT = this.Thresholds[thr];
                // The cast runs from the isovist origin to the threshold's midpoint. Each other
                // threshold crossed by this finite segment, within tolerance 0.001, adds one to a
                // depth that starts at 1.
                Point3d mid = (crntT.Line.From + crntT.Line.To) / 2.0;
                Line cast = new Line(this.Isovist.Origin, mid);
                int count = 1;
                Threshold container = null;
                double minDist = 0;

                for (int i = 0; i < this.Thresholds.Count; i++)
                {
                    //skip self
                    if (thr == i) continue;
                    Threshold t = this.Thresholds[i];
                    double x;
                    double _;
                    if (Rhino.Geometry.Intersect.Intersection.LineLine(cast, t.Line, out x, out _, 0.001, true))
                    {
                        count++;

                        // x is the parameter along the cast: 0 at the origin, 1 at the midpoint.
                        // The crossed threshold with the largest x, the one nearest this
                        // threshold, becomes its Container. Example: crossings at x = 0.3 and x =
                        // 0.7 give depth 3, with the threshold at 0.7 as container. A threshold
                        // that crosses nothing keeps depth 1 and a null container.
                        if (x > minDist)
                        {
                            minDist = x;
                            container = t;

                        }
                    }
                }
                crntT.Container = container;
                crntT.Depth = count;
                if (count > this.MaxThresholdDepth)
                    this.MaxThresholdDepth = count;
            }
        }

        private void AssignInnerArea()
        {
            Dictionary<IsoPoint, Threshold> thresholdFirstOccIx = new Dictionary<IsoPoint, Threshold>();
            foreach (Threshold t in this.Thresholds)
            {
                if (t.Depth == 1)
                {
                    // Keyed by right point. Add throws if two depth-1 thresholds share the same
                    // right occluding point.
                    thresholdFirstOccIx.Add(t.RightOccludingPt, t);
                }
            }
            //if circle isovist (no thresholds)

            if (thresholdFirstOccIx.Count == 0)
            {
                // With no depth-1 threshold the inner polygon is the whole isovist boundary.
                this.Inner = this.Isovist.Bound;
            }
            else
            {
                // The walk starts at whichever depth-1 threshold the dictionary enumerates first.
                Threshold startThreshold = thresholdFirstOccIx.FirstOrDefault().Value;
                Polyline crnt = new Polyline() { startThreshold.RightOccludingPt.Pos, startThreshold.LeftOccludingPt.Pos };
                // Indices here rely on each IsoPoint's Index matching its position in
                // Isovist.IsoPoints.
                int it = startThreshold.LeftOccludingPt.Index + 1;
                int cntr = 0;
                bool success = false;
                // Iso points run counter-clockwise, so a threshold's left point comes after its
                // right point. Walks around the boundary from the first threshold's left point. At
                // every depth-1 threshold it jumps across from right point to left point, so the
                // polygon excludes the space behind each opening. It ends on returning to the
                // start's right point; after 9999 steps it throws.
                while (cntr < 9999)
                {
                    // Example with ten points and one depth-1 threshold with right point 3 and
                    // left point 6. The polyline starts as [P3, P6], then P7, P8, P9, P0, P1 and
                    // P2 are added, and index 3 ends the walk. P4 and P5, behind the threshold,
                    // are left out.
                    cntr++;
                    it = it % this.Isovist.IsoPoints.Count;
                    if (it == startThreshold.RightOccludingPt.Index)
                    {
                        success = true;
                        break;
                    }
                    IsoPoint ptIso = this.Isovist.IsoPoints[it];
                    if (thresholdFirstOccIx.TryGetValue(ptIso, out Threshold thr))
                    {
                        crnt.Add(thr.RightOccludingPt.Pos);
                        crnt.Add(thr.LeftOccludingPt.Pos);
                        it = thr.LeftOccludingPt.Index + 1;
                    }
                    else
                    {
                        crnt.Add(ptIso.Pos);
                        it++;
                    }
                }
                if (!success) throw new Exception("Local boundary could not be computed in 'AssignThresholdLocalBoundaries' method");
                // Repeating the first point closes the polyline, so it encloses a region.
                crnt.Add(crnt.First());

                this.Inner = crnt;
            }

            // InnerArea is the enclosed area of the closed inner polyline, as computed by
            // AreaMassProperties.
            AreaMassProperties p = AreaMassProperties.Compute(this.Inner.ToPolylineCurve());
            this.InnerArea = p.Area;
        }


        /// <summary>
        /// This function assigns for each threshold the isovist points 
        /// it occludes on the left and right side a local boundary 
        /// polyline and computes the area of that boundary. The area 
        /// is computed by using the <see cref="AreaMassProperties"> 
        /// class.
        /// </summary>
        private void AssignThresholdLocalBoundaries()
        {
            // Keys every threshold by its left point and by its right point. Add throws if two
            // thresholds share a left point or share a right point.
            Dictionary<IsoPoint, Threshold> occLeft = new Dictionary<IsoPoint, Threshold>();
            Dictionary<IsoPoint, Threshold> occRight = new Dictionary<IsoPoint, Threshold>();
            foreach (Threshold t in this.Thresholds)
            {
                occLeft.Add(t.LeftOccludingPt, t);
                occRight.Add(t.RightOccludingPt, t);

            }
            List<IsoPoint> isoPts = this.Isovist.IsoPoints;
            for (int i = 0; i < this.Thresholds.Count; i++)
            {
                Threshold crntT = this.Thresholds[i];
                Polyline crnt = new Polyline() { crntT.RightOccludingPt.Pos };
                // Iso points run counter-clockwise, so the walk goes from this threshold's right
                // point until its left point. The region enclosed with the threshold line is the
                // space visible through it.
                int it = crntT.RightOccludingPt.Index + 1;
                int cntr = 0;
                bool success = false;
                while (cntr < 9999)
                {
                    cntr++;
                    it = it % this.Isovist.IsoPoints.Count;
                    IsoPoint ptIso = isoPts[it];

                    // if current iso point is also the left occluding point
                    if (ptIso.Index == crntT.LeftOccludingPt.Index)
                    {
                        // Reaching this threshold's own left point closes the walk successfully.
                        crnt.Add(ptIso.Pos);
                        success = true;
                        break;
                    }
                    //if current iso point is a left occluding iso point
                    //check if line of current threshold intersects with the line of the threshold
                    //that has this isovist point as its left occluding point
                    else if (occLeft.TryGetValue(ptIso, out Threshold thrL))
                    {
                        // Suppose the walk reaches another threshold's left point and that
                        // threshold's line does not cross the current one (tolerance 0.01). Then
                        // the walk adds the point and the other threshold's right point and
                        // resumes after it, so the region follows the other threshold's line
                        // instead of the iso points behind it. If the lines do cross, the point is
                        // treated as an ordinary boundary point.
                        if (Rhino.Geometry.Intersect.Intersection.LineLine(crntT.Line, thrL.Line, out double a, out double b, 0.01, true))
                        {
                            crnt.Add(ptIso.Pos);
                            it++;
                        }
                        else
                        {
                            crnt.Add(ptIso.Pos);
                            crnt.Add(thrL.RightOccludingPt.Pos);
                            it = thrL.RightOccludingPt.Index + 1;
                            continue;
                        }
                    }
                    else if (occRight.TryGetValue(ptIso, out Threshold thrR))
                    {
                        // The same rule applies to another threshold's right point, with the jump
                        // going to that threshold's left point. A point that is both is handled by
                        // the left branch, which is tested first. Example: current right 2 and
                        // left 9, another threshold with right 4 and left 7, no crossing: the
                        // polyline is P2, P3, P4, P7, P8, P9, so the space behind the inner
                        // threshold is excluded.
                        if (Rhino.Geometry.Intersect.Intersection.LineLine(crntT.Line, thrR.Line, out double a, out double b, 0.01, true))
                        {
                            crnt.Add(ptIso.Pos);
                            it++;
                        }
                        else
                        {
                            crnt.Add(ptIso.Pos);
                            crnt.Add(thrR.LeftOccludingPt.Pos);
                            it = thrR.LeftOccludingPt.Index + 1;
                            continue;
                        }
                    }
                    else
                    {
                        crnt.Add(ptIso.Pos);
                        it++;
                    }
                }
                // The walk is capped at 9999 steps; reaching the cap without meeting the left
                // point throws.
                if (!success) throw new Exception("Local boundary could not be computed in 'AssignThresholdLocalBoundaries' method");

                crnt.Add(crnt.First());

                crntT.LocalBoundary = crnt;
                AreaMassProperties p = AreaMassProperties.Compute(crnt.ToPolylineCurve());
                crntT.LocalBoundaryArea = p.Area;
                // AssignThresholdPower later weights this area by each threshold's power.
                crntT.LocalBoundaryCenter = p.Centroid;
            }
        }

        /// <summary>
        /// this function assigns the distributedness of the thresholds
        /// it is computed by taking the angle between two neighboring planes (more than 2 isovist occluding points),
        ///  calculate the mean and standard deviation of these angles and the differences of these angles with a perfect
        /// equal distribution of the planes. The distributedness is then computed by taking the difference between the mean and 
        /// standard deviation of the angles between the planes and the perfect equal distribution of the planes and
        /// dividing it by the standard deviation of the angles.
        /// </summary>
        private void AssignDistributedness(bool useIsolatedOccEdges)
        {

            // Each depth-1 threshold contributes the mean of the unit directions from the origin
            // to its two ends. This vector points into the middle of the opening, and its length
            // is below 1 unless both ends lie in the same direction.
            List<Vector3d> planes = new List<Vector3d>();
            foreach (Threshold t in this.Thresholds)
            {
                if (t.Depth == 1)
                {
                    Vector3d v0 = t.Line.From - this.Isovist.Origin;
                    v0.Unitize();
                    Vector3d v1 = t.Line.To - this.Isovist.Origin;
                    v1.Unitize();

                    Vector3d sum = (v0 + v1) / 2.0;
                    planes.Add(sum);
                }
            }
            if (useIsolatedOccEdges)
            {
                // When useIsolatedOccEdges is set, every occluding iso point adds its own unit
                // direction as well; the constructor passes false.
                foreach (IsoPoint p in this.Isovist.IsoPoints)
                {
                    if (p.OccludesLeft || p.OccludesRight)
                    {
                        Vector3d v = p.Pos - this.Isovist.Origin;
                        v.Unitize();
                        planes.Add(v);
                    }
                }
            }
            // Each direction's angle to the X axis, measured in the world XY plane, is the key
            // that orders the directions around the origin.
            var angles = planes.Select(v => Vector3d.VectorAngle(v, Vector3d.XAxis, Plane.WorldXY));
            var sortedPlanes = planes
           .Zip(angles, (vec, val) => new { vec, val })
           .OrderBy(pair => pair.val)
           .Select(pair => pair.vec)
           .ToList();

            // One direction scores 1 and none scores −1. Both cases return before the ratio below,
            // which needs at least two values.
            if (sortedPlanes.Count == 1)
            {
                this.Distributedness = 1f;
                return;
            }

            if (sortedPlanes.Count == 0)
            {
                this.Distributedness = -1f;
                return;
            }

            // For n directions the ideal spacing is 360/n, so perfectAngleDiff holds the ideal
            // cumulative angles 360/n, 2·360/n, up to 360.
            double angleSize = 360.0 / sortedPlanes.Count;

            List<double> perfectAngleDiff = new List<double>();
            for (int i = 1; i <= sortedPlanes.Count; i++)
                perfectAngleDiff.Add(angleSize * i);

            List<double> planeAngleDiff = new List<double>();
            for (int i = 1; i < sortedPlanes.Count; i++)
            {
                Vector3d v0 = sortedPlanes[i - 1];
                Vector3d v1 = sortedPlanes[i];
                // The cumulative angles of the sorted directions are compared with the ideal
                // targets. The final 360 closes the circle. Zip stops at the shorter list.
                // The angle is taken in the direction of the sort, so a gap over 180 counts whole.
                double a = Vector3d.VectorAngle(v1, v0, Plane.WorldXY) * 180 / Math.PI;
                if (i == 1)
                    planeAngleDiff.Add(a);
                else
                    planeAngleDiff.Add(a + planeAngleDiff.Last());
            }
            planeAngleDiff.Add(360);
            // MathNet's StandardDeviation is the sample standard deviation. Evenly spread
            // directions match the ideal cumulative angles exactly, giving a deviation of 0 and a
            // final score of n.
            double stdDevDifferencePlaneAngle = planeAngleDiff.Zip(perfectAngleDiff, (a, b) => a - b).ToList().StandardDeviation();

            List<double> shiftedPerfectAngleDiff = new List<double>();
            for (int i = 0; i < perfectAngleDiff.Count; i++)
                shiftedPerfectAngleDiff.Add(360 - perfectAngleDiff[i]);

            // This reference spread has the same standard deviation as the ideal cumulative angles
            // themselves, so the ratio scales the error to the number of directions.
            double stdDevShiftedPerfectAngle = shiftedPerfectAngleDiff.StandardDeviation();

            double distributiveness = stdDevDifferencePlaneAngle / stdDevShiftedPerfectAngle;

            // Example with two directions 90° apart. The cumulative angles [90, 360] against the
            // ideal [180, 360] give differences [−90, 0], with deviation about 63.64. The
            // reference [180, 0] has deviation about 127.28, so the ratio is 0.5 and the score is
            // 2 − 1 × 0.5 = 1.5. Directions 180° apart score 2.
            this.Distributedness = sortedPlanes.Count - (sortedPlanes.Count - 1) * distributiveness;
        }

        private void AssignThresholdPower()
        {
            // Without thresholds the adjusted mean depth is 1.
            if (Thresholds.Count == 0)
            {
                AdjustedMeanDepth = 1.0f;
                return;
            }

            double meanDepthTop = 0.0f;
            double meanDepthBot = 0.0f;
            // The inner area enters the weighted sum with weight 1.
            meanDepthTop += InnerArea;
            double count = InnerArea;
            for (int i = 0; i < Thresholds.Count; i++)
            {
                Threshold t = Thresholds[i];
                // A threshold's power is its own Potency plus 1, plus the Potency of every
                // container up the chain. The 999-step cap bounds the walk if containers ever form
                // a cycle.
                double power = t.Potency + 1;
                int range = 0;
                for (Threshold crnt = t.Container; crnt != null && range < 999; crnt = crnt.Container, range++)
                {
                    power += crnt.Potency;
                }
                meanDepthTop += power * t.LocalBoundaryArea;
                count += t.LocalBoundaryArea;

            }
            // The area-weighted power is divided by the isovist area. Example: inner area 50, one
            // threshold with Potency 2 and local area 30, isovist area 80 gives (50 + 3 × 30) / 80
            // = 1.75.
            this.AdjustedMeanDepth = meanDepthTop / this.Isovist.Area;
        }

        /// <summary>
        /// Returns one radial line per group of nested thresholds, deepest first, followed by one
        /// line per supplied occluded iso point.
        /// </summary>
        public List<Line> GetPrimaryRadii(List<Threshold> thresholds, int maxDepth, Mesh obstacleMesh, List<IsoPoint> isoOccPts)
        {
            List<Line> lines = new List<Line>();
            List<bool> visited = new List<bool>();
            for (int i = 0; i < thresholds.Count; i++)
                visited.Add(false);

            // Depths run from maxDepth down to 1, so a deep threshold claims its radial line
            // before the shallower thresholds in front of it.
            for (int d = maxDepth; d > 0; d--)
            {
                for (int i = 0; i < thresholds.Count; i++)
                {
                    if (visited[i]) continue;
                    Threshold crnt = thresholds[i];
                    if (crnt.Depth != d) continue;
                    Vector3d leftRay = crnt.Line.From - this.Isovist.Origin;
                    leftRay.Unitize();
                    Vector3d rightRay = crnt.Line.To - this.Isovist.Origin;
                    rightRay.Unitize();

                    // The ray follows the mean of the threshold's two end directions. MeshRay
                    // returns the hit parameter along that same vector, which the end point also
                    // uses, so the vector's length does not matter.
                    Vector3d sum = (leftRay + rightRay) / 2.0;

                    double t = Rhino.Geometry.Intersect.Intersection.MeshRay(obstacleMesh, new Ray3d(this.Isovist.Origin, sum), out _);
                    Point3d endPt = this.Isovist.Origin + (sum * t);
                    Line radialLine = new Line(this.Isovist.Origin, endPt);
                    lines.Add(radialLine);
                    // Every unvisited threshold crossed by the radial line (tolerance 0.0001) is
                    // marked visited and gets no line of its own; this includes shallower
                    // thresholds in front of the current one.
                    for (int k = 0; k < thresholds.Count; k++)
                    {
                        if (visited[k]) continue;
                        Threshold o = thresholds[k];

                        if (Rhino.Geometry.Intersect.Intersection.LineLine(radialLine, o.Line, out _, out _, 0.0001, true))
                            visited[k] = true;
                    }
                }
            }

            //all isovist points that are occluded
            var dt = Rhino.RhinoDoc.ActiveDoc.ModelRelativeTolerance;
            // Each point is nudged outward along FromOrigin by the document's model relative
            // tolerance, so the mesh hit found lies beyond the point; the line still starts at the
            // isovist origin. This reads RhinoDoc.ActiveDoc, so a document must be open.
            foreach (IsoPoint p in isoOccPts)
            {
                Point3d nudgedPos = p.Pos + (p.FromOrigin * dt);
                double t = Rhino.Geometry.Intersect.Intersection.MeshRay(obstacleMesh, new Ray3d(nudgedPos, p.FromOrigin), out _);

                Point3d endPt = nudgedPos + (p.FromOrigin * t);
                lines.Add(new Line(this.Isovist.Origin, endPt));
            }


            return lines;
        }

        /// <summary>
        /// Each iso point yields an axial line from the point through the origin to the far
        /// boundary. The method returns the axials that cross the most thresholds: the longest of
        /// them plus any within tol of it.
        /// </summary>
        public List<Line> GetMaximumAxial(out List<Line> maxAxials, out List<int> axialXs, out List<double> potencies, double tol)
        {
            List<Line> lines = new List<Line>();
            List<double> potencyList = new List<double>();
            List<int> doorXList = new List<int>();
            int maxDoorXings = 0;
            for (int i = 0; i < this.Isovist.IsoPoints.Count; i++)
            {
                Point3d pt = this.Isovist.IsoPoints[i].Pos;
                // dir points from the iso point back toward the origin, and the Line starts at the
                // origin and spans dir. CurveLine treats that line as infinite, so the hit with
                // the largest line parameter is the boundary point farthest along dir, beyond the
                // origin.
                Vector3d dir = this.Isovist.Origin - pt;
                dir.Unitize();
                Line l = new Line(this.Isovist.Origin, dir);
                Rhino.Geometry.Intersect.CurveIntersections ssx = Rhino.Geometry.Intersect.Intersection.CurveLine(this.Isovist.BoundCurve, l, 0.01, 0.01);
                double isoMaxT = double.MinValue;
                foreach (var c in ssx)
                {
                    if (c.ParameterB > isoMaxT)
                        isoMaxT = c.ParameterB;
                }
                Point3d ssxPt = l.PointAt(isoMaxT);
                Line axial = new Line(pt, ssxPt);
                lines.Add(axial);
                int doorXings = 0;
                double potency = 0.0;
                foreach (Threshold door in this.Thresholds)
                {
                    // Each threshold the axial crosses as a finite segment (tolerance 0.001) is
                    // counted, and its Potency is added.
                    if (Rhino.Geometry.Intersect.Intersection.LineLine(axial, door.Line, out _, out _, 0.001, true))
                    {
                        doorXings++;
                        potency += door.Potency;
                    }
                }
                potencyList.Add(potency);
                doorXList.Add(doorXings);

                // maxDoorXings holds the largest crossing count seen. Only axials with that count
                // are kept.
                if (doorXings > maxDoorXings)
                {
                    maxDoorXings = doorXings;
                }
            }

            // maxAxials receives every axial with the top crossing count. maxIndex tracks the
            // longest of them within that list, keeping the first one on ties.
            maxAxials = new List<Line>();
            List<int> maxDoorXList = new List<int>();
            List<double> maxPotencyList = new List<double>();
            List<double> maxLengths = new List<double>();
            double maxLength = double.MinValue;
            int maxIndex = -1;
            int index = 0;
            for (int i = 0; i < doorXList.Count; i++)
            {
                if (doorXList[i] == maxDoorXings)
                {
                    maxAxials.Add(lines[i]);
                    maxDoorXList.Add(doorXList[i]);
                    maxPotencyList.Add(potencyList[i]);
                    double l = lines[i].Length;
                    maxLengths.Add(l);
                    if (l > maxLength)
                    {
                        maxIndex = index;
                        maxLength = l;
                    }
                    index++;
                }
            }

            List<Line> longestLines = new List<Line>() { maxAxials[maxIndex] };
            axialXs = new List<int>() { maxDoorXList[maxIndex] };
            potencies = new List<double>() { maxPotencyList[maxIndex] };
            for (int i = 0; i < maxAxials.Count; i++)
            {
                double d = maxLengths[i];
                Line crnt = maxAxials[i];
                if (i == maxIndex)
                    continue;
                // Axials shorter than the longest by less than tol are kept too, with their counts
                // and potencies, after the longest and in their original order. Example: lengths
                // 10, 9.95 and 8 with tol 0.1 keep 10 and 9.95.
                if ((maxLength - d) < tol)
                {
                    longestLines.Add(crnt);
                    axialXs.Add(maxDoorXList[i]);
                    potencies.Add(maxPotencyList[i]);
                }
            }
            return longestLines;
        }

        //method to assign the number of threshold intersections for each axial line
        public int GetThresholdXLineIntersections(Line line, out double totalXPotency, out double totalXDepth, out List<Threshold> xThresholds)
        {
            // Each threshold crossed by the finite line (tolerance 0.001) is counted and
            // collected, and its Potency and Depth are added to the totals. With no crossings
            // every output is zero or empty.
            totalXPotency = 0.0;
            totalXDepth = 0.0;
            int doorXings = 0;
            xThresholds = new List<Threshold>();
            foreach (Threshold door in this.Thresholds)
            {
                if (Rhino.Geometry.Intersect.Intersection.LineLine(line, door.Line, out _, out _, 0.001, true))
                {
                    doorXings++;
                    totalXPotency += door.Potency;
                    totalXDepth += door.Depth;
                    xThresholds.Add(door);
                }
            }
            return doorXings;
        }

        //method to assign thresholds to the isovist
        private void AssignThresholdsOld2(Environment enviro, double lenTol, double sizeTol, double angleTol)
        {
            // A fresh list replaces Thresholds at the end, while isolated points are appended to
            // the existing IsolatedIsoPoints.
            List<Threshold> thresholds = new List<Threshold>();
            List<IsoPoint> isoPts = new List<IsoPoint>(this.Isovist.IsoPoints);

            List<IsoPoint> pool = new List<IsoPoint>();
            foreach (IsoPoint p in isoPts)
            {
                if (p.OccludesLeft || p.OccludesRight)
                {
                    Line occ = p.OccludingEdge;
                    if (occ.Length > lenTol)
                        pool.Add(p);
                }
            }
            List<bool> visited = new List<bool>();
            for (int i = 0; i < pool.Count; i++)
                visited.Add(false);

            List<int> visitCount = new List<int>();
            for (int i = 0; i < pool.Count; i++)
                visitCount.Add(0);

            // The forward scan starts at the first left-occluding candidate; if there is none,
            // nothing changes.
            int startIx = -1;
            IsoPoint left = null;
            for (int i = 0; i < pool.Count; i++)
            {
                if (pool[i].OccludesLeft)
                {
                    left = pool[i];
                    startIx = i;
                    break;
                }
            }
            if (startIx == -1) return;

            int it = startIx;
            int crnt = startIx;
            visitCount[crnt]++;
            List<int> stack = new List<int>();
            bool end = false;
            int iterCount = 0;
            while (!end && iterCount < 2000)
            {
                iterCount++;
                it++;
                it %= pool.Count;
                // Visited candidates are skipped. The scan ends when a tested pair leaves no
                // candidate unvisited, or after 2000 steps.
                if (visited[it]) continue;
                visitCount[it]++;
                IsoPoint test = pool[it];
                if (!test.OccludesLeft && !test.OccludesRight)
                {
                    left = null;
                    continue;
                }
                if (left == null)
                {
                    if (test.OccludesLeft)
                    {
                        left = test;
                        crnt = it;
                    }
                    continue;
                }
                // A later left point replaces the pending one and clears the stack, so only the
                // last left point before a right point is paired.
                if ((test.OccludesLeft))
                {
                    left = test;
                    crnt = it;
                    stack.Clear();
                    continue;
                }
                if (test.OccludesRight)
                {
                    Vector3d fromOrigin = left.FromOrigin;
                    Vector3d origTestFromOrigin = test.FromOrigin;
                    Plane isovistPlane = new Plane(test.Pos - test.FromOrigin, Vector3d.XAxis, Vector3d.YAxis);
                    // The angle from the left direction to the right direction, measured in a
                    // plane parallel to world XY, must exceed 180 degrees for the pair to go
                    // through the filters. Otherwise both points are marked visited and recorded
                    // as isolated. In the filters, angleTol is compared with an unsigned angle in
                    // degrees.
                    if (Vector3d.VectorAngle(fromOrigin, origTestFromOrigin, isovistPlane) * 180 / Math.PI > 180)
                    {
                        //angle
                        bool angled = (Vector3d.VectorAngle(fromOrigin, origTestFromOrigin) * 180 / Math.PI) > angleTol;

                        Line leftRay = left.Radii;
                        Line rightRay = test.Radii;
                        Point3d closeLeft = leftRay.ClosestPoint(test.Pos, true);
                        Point3d closeRight = rightRay.ClosestPoint(left.Pos, true);
                        double distLeft = closeLeft.DistanceTo(test.Pos);
                        double distRight = closeRight.DistanceTo(left.Pos);
                        //size
                        bool sized = distRight > sizeTol && distLeft > sizeTol;

                        Line trimmer = new Line(left.Pos, test.Pos);
                        bool intersects = enviro.IsLineIntersecting(trimmer);

                        var ccx = Rhino.Geometry.Intersect.Intersection.CurveCurve(this.Isovist.BoundCurve, trimmer.ToNurbsCurve(), 0.01, 0.01);
                        bool valid = true;
                        int point = 0;
                        foreach (var ep in ccx)
                        {
                            if (ep.IsOverlap) { valid = false; break; }
                            if (ep.IsPoint) point++;
                        }
                        if (point > 2) valid = false;

                        if (!intersects && sized && angled && valid)
                        {
                            Threshold door = new Threshold(left, test);
                            thresholds.Add(door);
                        }

                        // Both points are marked visited whether or not the pair passed. A pair
                        // that fails the filters therefore yields no threshold and is not listed
                        // by the final isolation sweep.
                        visited[crnt] = true;
                        visited[it] = true;

                        //endcheck
                        int vCount = 0;
                        foreach (var v in visited)
                        {
                            if (!v) vCount++;
                        }
                        if (vCount == 0) end = true;
                        left = null;
                        continue;
                    }
                    else
                    {
                        IsolatedIsoPoints.Add(test);
                        IsolatedIsoPoints.Add(left);
                        visited[crnt] = true;
                        visited[it] = true;

                    }
                }
            }
            // Candidates never visited are recorded as isolated.
            for (int i = 0; i < pool.Count; i++)
            {
                if (!visited[i])
                    if (pool[i].OccludesLeft || pool[i].OccludesRight)
                        IsolatedIsoPoints.Add(pool[i]);
            }

            this.Thresholds = thresholds;
        }
        /// <summary>
        /// Pairs candidates greedily, widest angle first, appending to the current Thresholds and
        /// IsolatedIsoPoints without clearing them.
        /// </summary>
        public void AssignWidestThresholds(Environment enviro, double lenTol, double sizeTol, double angleTol)
        {
            // --- 1. Setup: ALL filtering logic must happen first ---
            List<IsoPoint> possiblePoints = this.Isovist.IsoPoints
                .Where(p => (p.OccludesLeft || p.OccludesRight) && p.OccludingEdge.Length > lenTol)
                .ToList();

            if (possiblePoints.Count == 0) return;

            // --- 2. Generate ALL valid candidates ---
            List<(IsoPoint leftPt, IsoPoint rightPt, double angle)> allCandidates =
                new List<(IsoPoint, IsoPoint, double)>();

            // Every left-occluding candidate is combined with every other right-occluding one. A
            // point occluding on both sides can appear in either role, but never with itself.
            for (int i = 0; i < possiblePoints.Count; i++)
            {
                IsoPoint test1 = possiblePoints[i];
                if (test1.OccludesLeft)
                {
                    for (int j = 0; j < possiblePoints.Count; j++)
                    {
                        if (i == j) continue;

                        IsoPoint test2 = possiblePoints[j];
                        if (test2.OccludesRight)
                        {
                            // Calculate angle in degrees
                            double angleVal = Vector3d.VectorAngle(test2.FromOrigin, test1.FromOrigin, new Plane(test2.Pos - test2.FromOrigin, Vector3d.XAxis, Vector3d.YAxis)) * 180 / Math.PI;

                            // Check angle difference criteria (e.g., non-looping thresholds)
                            // Assuming 180.0 degrees is the standard requirement for non-looping.
                            if (angleVal < 180.0)
                            {
                                // The angle, measured in a plane parallel to world XY through
                                // test2.Pos − test2.FromOrigin, is stored with the pair so the
                                // candidates can be ranked by it.
                                allCandidates.Add((test1, test2, angleVal));
                            }
                        }
                    }
                }
            }

            if (allCandidates.Count == 0)
            {
                // With no candidate pair, every eligible point is isolated.
                this.IsolatedIsoPoints.AddRange(possiblePoints);
                return;
            }

            // --- 3. Sort and Select ---

            List<(IsoPoint L, IsoPoint R, double Angle)> validMaxWidthCandidates = allCandidates.ToList();



            // Sort: Widest Angle (Descending)
            List<(IsoPoint L, IsoPoint R, double Angle)> sortedCandidates = validMaxWidthCandidates
            .OrderByDescending(p => p.Angle)
            .ToList();

            // --- 4. Selection and Exclusion ---
            HashSet<IsoPoint> usedPoints = new HashSet<IsoPoint>();
            double epsilon = 0.01; // Zero distance check

            for (int k = 0; k < sortedCandidates.Count; k++)
            {
                var best = sortedCandidates[k];
                IsoPoint left = best.L;
                IsoPoint right = best.R;

                // A point takes part in at most one threshold: once it is used, every later
                // candidate containing it is skipped. Example: for (A, B, 150°), (A, C, 120°), (D,
                // C, 90°), if A–B is accepted then A–C is skipped, while D–C is still considered.
                if (usedPoints.Contains(left) || usedPoints.Contains(right)) continue;

                Threshold potential = new Threshold(left, right);

                // INTERSECTION CHECK: Check if the new line intersects any line that 
                // has ALREADY been formed (i.e., any existing threshold).
                if (this.Thresholds.Any(t => t.IsEqual(potential))) continue;

                // Any contact within 0.01 between finite segments counts as a crossing, including
                // a shared end point with a threshold that was already in the list.
                bool intersects = false;

                foreach (Threshold existing in this.Thresholds)
                {
                    if (Rhino.Geometry.Intersect.Intersection.LineLine(
                            existing.Line, potential.Line, out _, out _, epsilon, true))
                    {
                        intersects = true;
                        break;
                    }
                }

                // Only a pair that passes the crossing check goes through the four filters of
                // IsValidThreshold.
                if (!intersects && IsValidThreshold(left, right, enviro, sizeTol, angleTol))
                {
                    this.Thresholds.Add(potential);
                    usedPoints.Add(left);
                    usedPoints.Add(right);
                }
            }

            // --- 5. Isolate Remaining Points ---
            foreach (var p in possiblePoints)
            {
                if (!usedPoints.Contains(p))
                {
                    // If a point was eligible (angle difference OK) but didn't form a threshold 
                    // due to size/length/intersection filters, assign it to isolated points.
                    this.IsolatedIsoPoints.Add(p);
                }
            }
        }
        /// <summary>
        /// Adds every left–right candidate pair that passes IsValidThreshold, with no exclusion, so
        /// one point can belong to many thresholds; IsolatedIsoPoints is not touched.
        /// AssignThresholdLocalBoundaries keys thresholds by point with Dictionary.Add, so it
        /// throws on such a list.
        /// </summary>
        public void AssignAllThresholds(Environment enviro, double lenTol, double sizeTol, double angleTol)
        {
            // --- 1. Setup: ALL filtering logic must happen first ---
            List<IsoPoint> possiblePoints = this.Isovist.IsoPoints
                .Where(p => (p.OccludesLeft || p.OccludesRight) && p.OccludingEdge.Length > lenTol)
                .ToList();

            if (possiblePoints.Count == 0) return;

            // --- 2. Generate ALL valid candidates ---
            List<(IsoPoint leftPt, IsoPoint rightPt, double angle)> allCandidates =
                new List<(IsoPoint, IsoPoint, double)>();

            for (int i = 0; i < possiblePoints.Count; i++)
            {
                IsoPoint test1 = possiblePoints[i];
                if (test1.OccludesLeft)
                {
                    for (int j = 0; j < possiblePoints.Count; j++)
                    {
                        if (i == j) continue;

                        IsoPoint test2 = possiblePoints[j];
                        if (test2.OccludesRight)
                        {
                            if (IsValidThreshold(test1, test2, enviro, sizeTol, angleTol))
                            {
                                Threshold potential = new Threshold(test1, test2);
                                this.Thresholds.Add(potential);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each threshold, draws a chord across the isovist along the line from the origin
        /// through the threshold's BisectorPoint, and counts the thresholds the chord crosses.
        /// Chords whose crossed set repeats an earlier one are dropped. Returns the chords with the
        /// most crossings, with parallel lists of summed potency, summed depth, count and crossed
        /// thresholds.
        /// </summary>
        public List<Line> GetCrosslines(out List<double> totalPotencys, out List<double> totalDepths, out List<int> xCounts, out List<List<Threshold>> thresholdsCrossed)
        {
            List<Line> lines = new List<Line>();
            List<double> potencyList = new List<double>(); //store potencys per line as we find them
            List<double> depthList = new List<double>(); //store totalDepth per line as we find them
            List<int> xCountList = new List<int>(); //store count of thresholds crossed per line as we find them
            List<List<Threshold>> thresholdsCrossedList = new List<List<Threshold>>(); //store thresholds crossed per line
            List<HashSet<Threshold>> seenSets = new List<HashSet<Threshold>>(); //to avoid duplicate lines from the same thresholds

            for (int t = 0; t < Thresholds.Count; t++)
            {
                Threshold currentThreshold = Thresholds[t];
                Line centerLine = new Line(this.Isovist.Origin, currentThreshold.BisectorPoint);
                int doorXings = 0;
                double potency = 0; //sum of potentys of thresholds crossed by this line
                double depth = 0; //sum of depth of thresholds crossed by this line
                // CurveLine treats centerLine as an infinite line; any number of boundary hits
                // other than two throws.
                CurveIntersections ssxLeft = Rhino.Geometry.Intersect.Intersection.CurveLine(this.Isovist.BoundCurve, centerLine, 0.001, 0.001); //get intersection points on the isovist boundary of the center line
                if (ssxLeft.Count != 2) //centerline should always intersect the isovist boundary twice
                {
                    throw new Exception("Cross line does not intersect isovist boundary twice. Check if the threshold midpoints are correctly computed and if the isovist boundary is correct.");
                }
                // The first and last hits, read as parameters on the center line, give the chord's
                // two ends.
                Point3d centerLeft = centerLine.PointAt(ssxLeft.First().ParameterB); //intersection point on the isovist boundary
                Point3d centerRight = centerLine.PointAt(ssxLeft.Last().ParameterB); //intersection point on the isovist boundary

                Line centerCrossLine = new Line(centerLeft, centerRight); //crossline from the point where the centervisline 
                //from the origin to the midpoint of the threshold intersects the isovist boundary

                //count intersections of a crossLine with thresholds
                List<Threshold> crossingThresholds = new List<Threshold>();
                for (int th = 0; th < Thresholds.Count; th++)
                {
                    Threshold inner = Thresholds[th];
                    if (Rhino.Geometry.Intersect.Intersection.LineLine(centerCrossLine, inner.Line, out _, out _, 0.001, true))
                    {
                        doorXings++;
                        potency = potency + inner.Potency;
                        depth = depth + inner.Depth;
                        crossingThresholds.Add(inner);
                    }
                }

                // Check for duplicates: existing crosslines are not always unique because some might share the same majorthresholdlist
                HashSet<Threshold> currentSet = new HashSet<Threshold>(crossingThresholds);
                bool isUnique = true;

                // The first chord with a given crossed set is kept, and later chords with an equal
                // set under SetEquals are dropped. All chords that cross nothing collapse into
                // one.
                foreach (var existingSet in seenSets)
                {
                    if (existingSet.SetEquals(currentSet))
                    {
                        isUnique = false;
                        break;
                    }
                }
                if (isUnique)
                {
                    seenSets.Add(currentSet);
                    lines.Add(centerCrossLine); //we have a new unique line
                    potencyList.Add(potency);
                    depthList.Add(depth);
                    xCountList.Add(doorXings);
                    thresholdsCrossedList.Add(crossingThresholds);
                }

            }
            List<Line> maxAxials = new List<Line>();
            totalPotencys = new List<double>();
            totalDepths = new List<double>();
            xCounts = new List<int>();
            thresholdsCrossed = new List<List<Threshold>>();
            // Without thresholds nothing was collected, and every output stays empty.
            if (xCountList.Count == 0) { return maxAxials; } //no crosslines found
            // Only chords with the top crossing count are returned, in threshold order. The out
            // lists line up index by index with the returned lines.
            int maxMajors = xCountList.Max();
            for (int i = 0; i < xCountList.Count; i++)
            {
                if (xCountList[i] == maxMajors)
                {
                    maxAxials.Add(lines[i]);
                    totalPotencys.Add(potencyList[i]);
                    totalDepths.Add(depthList[i]);
                    xCounts.Add(xCountList[i]);
                    thresholdsCrossed.Add(thresholdsCrossedList[i]);
                }
            }
            return maxAxials;
        }
    }

}
