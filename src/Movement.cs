/*
 * Defines how an agent moves toward its chosen target within one step. Each Move sets the agent's
 * position and unit heading and returns whether the target counts as reached; Agent.Update stores
 * that result and uses it to force a new selection. Jump moves onto the target, cast moves part
 * way along a ray cast beyond the target to the first barrier, and step moves a fixed distance.
 * All three replace a new position with the point the environment's barrier proximity test returns
 * when that test succeeds.
 */
using Rhino.Geometry;
using System;
using Rhino.Geometry.Intersect;
using Rhino;

namespace Talmeren
{
    public abstract class Movement
    {
        /// <summary>
        /// Implementations set agent.Pos and agent.Direction; returning true makes the agent
        /// reselect on its next Update.
        /// </summary>
        public abstract bool Move(Agent agent, AgentSystem system, TIsovist tIso, ITarget target);
    }

    public class JumpMovement : Movement
    {
        public JumpMovement()
        {

        }
        /// <summary>
        /// Always reports the target as reached, so the agent selects a new target on every Update
        /// regardless of its persistence rule.
        /// </summary>
        public override bool Move(Agent agent, AgentSystem system, TIsovist tIso, ITarget target)
        {
            Point3d newPos = target.GetTargetPoint();
            Point3d barrierPt;
            // A target near a barrier is replaced by the point the proximity test gives back.
            if (system.Environment.PtInBarrierProximity(target.GetTargetPoint(), out barrierPt))
            {
                newPos = barrierPt;
            }
            Vector3d toNewPos = newPos - agent.Pos;
            toNewPos.Unitize();
            agent.Direction = toNewPos;
            agent.Pos = newPos;
            return true;
        }

        public override string ToString()
        {
            return $"JumpMovement";
        }
    }

    public class CastMovement : Movement
    {
        private double Fraction { get; }
        private bool StopAtThresh { get; }
        public CastMovement(double fraction, bool stopAtThresh)
        {
            if (fraction <= 0 || fraction >= 1)
            {
                throw new Exception($"Fraction value given for CastMovement instance must be between 0 and 1; excluding 0 and 1. Value given: '{fraction}'");
            }
            this.Fraction = fraction;
            this.StopAtThresh = stopAtThresh;
        }
        public override bool Move(Agent agent, AgentSystem system, TIsovist tIso, ITarget target)
        {
            // Building a new mesh keeps the threshold strips added below out of the environment's
            // barrier mesh.
            Mesh mesh = new Mesh();
            mesh.Append(system.Environment.BarrierMesh);
            if (this.StopAtThresh)
            {
                // Adding a point one unit above the bound's centre gives the limiting box height,
                // so the threshold extrusions are not clipped flat.
                Polyline threshLimitPline = new Polyline(system.Environment.Bound);
                threshLimitPline.Add(system.Environment.Bound.CenterPoint() + new Vector3d(0, 0, 1));
                BoundingBox threshLimit = new BoundingBox(threshLimitPline);
                // get boundary and polyline
                foreach (Threshold thresh in tIso.Thresholds)
                {
                    Mesh threshMesh = Mesh.CreateFromCurveExtrusion(thresh.Line.ToNurbsCurve(), new Vector3d(0, 0, 1), MeshingParameters.DefaultAnalysisMesh, threshLimit);
                    // Shifting the unit-high strip down 0.25 makes it span from below to above the
                    // line's height, so a ray at that height meets its interior.
                    threshMesh.Transform(Transform.Translation(new Vector3d(0, 0, -0.25)));
                    mesh.Append(threshMesh);
                }
            }

            // The ray starts at the target and points along the agent-to-target direction, so it
            // measures the free space beyond the target in the direction of travel.
            Ray3d castRay = new Ray3d(target.GetTargetPoint(), target.GetTargetPoint() - agent.Pos);
            double t = Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, castRay);
            Point3d ipt = castRay.PointAt(t);

            // MeshRay gives a negative parameter when it finds no hit.
            if (t < 0)
            {
                // if it didn't get an intersection, try other means
                Point3d robustPt;
                Point3d robustClosestPt;
                if (!Util.RobustMeshRay(
                    mesh,
                    target.GetTargetPoint(),
                    target.GetTargetPoint() - agent.Pos,
                    Plane.WorldXY,
                    system.LengthTolerance,
                    10,
                    10000.0,
                    out robustClosestPt,
                    out robustPt))
                {
                    throw new Exception("CastMovement failed: ray reached no environment obstacle");
                }
                ipt = robustPt;
            }

            Line castLine = new Line(target.GetTargetPoint(), ipt);
            // The new position lies Fraction of the way from the target to the hit: with the
            // target at (0,0), the hit at (10,0) and Fraction 0.3, it is (3,0).
            Point3d newPos = castLine.PointAt(Fraction);
            Point3d barrierPt;
            if (system.Environment.PtInBarrierProximity(newPos, out barrierPt))
            {
                newPos = barrierPt;
            }
            Vector3d toNewPos = newPos - agent.Pos;
            toNewPos.Unitize();
            agent.Direction = toNewPos;
            agent.Pos = newPos;
            // Always reports reached, so the agent reselects on every Update.
            return true;

        }

        public override string ToString()
        {
            return $"CastMovement(Fraction={Fraction};StopAtThresh={StopAtThresh})";
        }
    }

    public class StepMovement : Movement
    {
        public double StepSize { get; }

        public StepMovement(double size)
        {
            this.StepSize = size;
        }

        /// <summary>
        /// With StepSize 1 and LengthTol 0.01, a target 0.5 away is snapped onto and reported
        /// reached, while one 3 away gets a move of 1 toward it. At exactly 1 away the step lands
        /// on the target but reports false, and the next call, seeing a distance near 0, reports it
        /// reached.
        /// </summary>
        public override bool Move(Agent agent, AgentSystem system, TIsovist tIso, ITarget target)
        {
            bool reached = false;
            
            Vector3d toNewPos;
            Point3d newPos;
            double d = target.GetTargetPoint().DistanceTo(agent.Pos);
            if (d < StepSize - system.Environment.LengthTol)
            {
                toNewPos = target.GetTargetPoint() - agent.Pos;
                toNewPos.Unitize();
                newPos = target.GetTargetPoint();
                reached = true;
            }
            else
            {
                toNewPos = target.GetTargetPoint() - agent.Pos;
                toNewPos.Unitize();
                newPos = agent.Pos + (toNewPos * StepSize);
            }

            Point3d barrierPt;
            if (system.Environment.PtInBarrierProximity(newPos,out barrierPt))
            {
                newPos = barrierPt;
            }
            // The heading is recomputed from the actual displacement, so a barrier snap also
            // changes the direction.
            toNewPos = newPos - agent.Pos;
            toNewPos.Unitize();
            agent.Pos = newPos;
            agent.Direction = toNewPos;
            return reached;
        }

        public override string ToString()
        {
            return $"StepMovement(StepSize={StepSize})";
        }
    }
}
