/*
 * Decides, once per agent step, whether the agent keeps its current target; a false result makes
 * Agent.Update select again. Each variant counts steps in CurrentSteps, and Copy gives every agent
 * an independent counter.
 */
using MathNet.Numerics.Distributions;
using Rhino.Geometry;
using System;

namespace Talmeren
{
    // The lambda value for Poisson follows the documentation for math.net
    public abstract class Persistence
    {
        public int CurrentSteps { get; protected set; }
        public Persistence(int currentSteps = 0)
        {
            CurrentSteps = currentSteps;
        }
        public abstract bool PersistTarget(Agent agent, AgentSystem AS);
        public abstract Persistence Copy();
    }
    public class ReachPersistence : Persistence
    {
        public ReachPersistence(int currentSteps = 0) : base(currentSteps)
        {
        }

        /// <summary>
        /// Never asks for reselection, so the target changes only when the movement reports it
        /// reached.
        /// </summary>
        public override bool PersistTarget(Agent agent, AgentSystem AS)
        {
            CurrentSteps += 1;
            return true;
        }

        public override Persistence Copy()
        {
            return new ReachPersistence(CurrentSteps);
        }

        public override string ToString()
        {
            return $"ReachPersistence";
        }
    }

    public class StepPersistence : Persistence
    {
        public int MaximumSteps { get; }  = 0;
        public StepPersistence(int maxSteps,int currentSteps = 0) : base(currentSteps)
        {
            MaximumSteps = maxSteps;

        }
        /// <summary>
        /// With MaximumSteps 3, calls return true three times, raising the counter from 0 to 3,
        /// then false with a reset, so reselection happens every fourth call. MaximumSteps 0
        /// returns false on every call.
        /// </summary>
        public override bool PersistTarget(Agent agent, AgentSystem AS)
        {
            if (CurrentSteps >= MaximumSteps)
            {
                CurrentSteps = 0;
                return false;
            }
            else
            {
                CurrentSteps += 1;
                return true;
            }
        }
        public override Persistence Copy()
        {
            return new StepPersistence(MaximumSteps, CurrentSteps);
        }

        public override string ToString()
        {
            return $"StepPersistence(MaxSteps={MaximumSteps})";
        }
    }
    
    public class PoissonPersistence : Persistence
    {
        public double Lambda { get; } = 0;
        /// <summary>
        /// -1 means no length has been drawn yet; the first call draws one from the system's shared
        /// Random.
        /// </summary>
        public int Steps { get; private set; } = -1;
        public PoissonPersistence(double lambda, int currentSteps = 0) : base(currentSteps) {
            this.Lambda = lambda;
        }

        public override bool PersistTarget(Agent agent, AgentSystem AS)
        {
            if (this.Steps == -1)
            {
                this.Steps = MathNet.Numerics.Distributions.Poisson.Sample(AS.Random, Lambda);
            }
            // A draw of 0 makes the next call return false at once.
            if (this.CurrentSteps >= this.Steps)
            {
                this.Steps = MathNet.Numerics.Distributions.Poisson.Sample(AS.Random, Lambda);
                this.CurrentSteps = 0;
                return false;
            }
            else
            {
                this.CurrentSteps += 1;
                return true;
            }
        }

        public override Persistence Copy()
        {
            // Steps is not passed on, so the copy draws a fresh length on its first call.
            return new PoissonPersistence(Lambda, CurrentSteps);
        }

        public override string ToString()
        {
            return $"PoissonPersistence(Lambda={Lambda})";
        }
    }
}
