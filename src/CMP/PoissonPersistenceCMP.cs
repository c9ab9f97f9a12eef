/*
 * Grasshopper component that reads one integer and wraps it in a new PoissonPersistence object,
 * which it outputs for an agent system to use; the component itself does no sampling.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;

namespace Talmeren.CMP
{
    public class PoissonPersistenceCMP : GH_Component
    {
        public PoissonPersistenceCMP() : base("Poisson Persistence", "PoissonPs", "Samples the number of consecutive steps towards the same target an agent will take from a Poisson distribution", "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Defaults to 5 when nothing is connected. Because the parameter is an integer, the
            // mean can only be a whole number of steps.
            pManager.AddIntegerParameter("Lambda", "λ", "The average number of steps towards the same target", GH_ParamAccess.item, 5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Poisson Persistence", "Ps", "The Persistence object to be assigned to an AgentSystem", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Same 5 as the registered default. The return value of GetData is not checked, so the
            // component still builds and outputs an object when retrieval fails.
            int lambda = 5;

            DA.GetData(0, ref lambda);

            PoissonPersistence poisPs = new PoissonPersistence(lambda);

            DA.SetData(0, poisPs);
        }

        protected override System.Drawing.Bitmap Icon => Resources.Agent_PoissonPersistence;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("580BF97A-607D-47FE-8461-BB4BA987856F");
        public override GH_Exposure Exposure => GH_Exposure.quinary;
    }
}
