/*
 * Reports one agent's run next to the configuration of the agent system given with it. The system
 * supplies the environment name, the full ToString text of each strategy, the seed, and the
 * strategies' short names. The agent supplies its index, step count, path length, seen area and
 * selection counts. The seen fraction divides the agent's area by the given system's environment
 * total area, so the agent should be paired with the system that produced it. Every output is a
 * text parameter, so the numeric values are converted to text by Grasshopper.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    public class GetRunDataCMP : GH_Component
    {
        public GetRunDataCMP()
          : base("Get Run Data", "GetRunData",
              "Gets the information from agent runs",
              "Talmeren", "Agent")
        {}

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Agent System", "AS", "Agent system where the agent was created", GH_ParamAccess.item);
            pManager.AddGenericParameter("Agent", "A", "Agent instance to retrieve fata from", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Environment Name", "EN", "Name of the environment where the agent system ran", GH_ParamAccess.item);
            pManager.AddTextParameter("Primary Selection", "PS", "Full name of the primary selection", GH_ParamAccess.item);
            pManager.AddTextParameter("Secondary Selection", "SS", "Full name of the secondary selection", GH_ParamAccess.item);
            pManager.AddTextParameter("Movement", "M", "Full name of the movement strategy", GH_ParamAccess.item);
            pManager.AddTextParameter("Termination", "T", "Full name of the termination strategy", GH_ParamAccess.item);
            pManager.AddTextParameter("Persistence", "P", "Full name of the persistence strategy", GH_ParamAccess.item);
            pManager.AddTextParameter("Seed", "S", "Seed used for the run", GH_ParamAccess.item);

            pManager.AddTextParameter("Agent Index", "I", "Index of the agent relative to its agent system", GH_ParamAccess.item);
            pManager.AddTextParameter("Step Count", "SC", "Number of steps taken in the run", GH_ParamAccess.item);
            pManager.AddTextParameter("Path Length (cm)", "PL", "Total path length taken by the agent", GH_ParamAccess.item);
            pManager.AddTextParameter("Area Seen (cm2)", "AS", "Total area seen by the agent", GH_ParamAccess.item);
            pManager.AddTextParameter("Fraction Area Seen", "FAS", "Fraction of the environment seen by the agent", GH_ParamAccess.item);
            pManager.AddTextParameter("Primary Selection Simple", "PSS", "Simple name of the primary selection", GH_ParamAccess.item);
            pManager.AddTextParameter("Secondary Selection Simple", "SSS", "Simple name of the secondary selection", GH_ParamAccess.item);
            pManager.AddTextParameter("Primary Selection Count", "PSC", "Number of times the primary selection was used to select a target", GH_ParamAccess.item);
            pManager.AddTextParameter("Secondary Selection Count", "SSC", "Number of times the secondary selection was used to select a target", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AgentSystem agentSystem = null;
            Agent agent = null;

            // Both inputs are required. If either is missing, all outputs stay empty.
            if (!DA.GetData(0, ref agentSystem)) return;
            if (!DA.GetData(1, ref agent)) return;

            DA.SetData(0, agentSystem.Environment.Name);
            // These call ToString, giving each strategy's full description with its settings.
            // Outputs 12 and 13 use GetSimpleName for the short forms.
            DA.SetData(1, agentSystem.PrimarySelection.ToString());
            DA.SetData(2, agentSystem.SecondarySelection.ToString());
            DA.SetData(3, agentSystem.Movement.ToString());
            DA.SetData(4, agentSystem.Termination.ToString());
            DA.SetData(5, agentSystem.Persistence.ToString());
            DA.SetData(6, agentSystem.Seed.ToString());

            DA.SetData(7, agent.Index);
            // The step count is the number of points stored in agent.Path.
            DA.SetData(8, agent.Path.Count);
            // The polyline's length is the sum of its segment lengths. For example, the path
            // (0,0), (3,4), (3,10) gives 5 + 6 = 11.
            Polyline p = new Polyline(agent.Path);
            DA.SetData(9, p.Length);
            DA.SetData(10, agent.SeenArea);
            // With SeenArea 450 and TotalArea 1000 this gives 0.45. A TotalArea of 0 yields an
            // infinite or NaN double rather than an exception.
            DA.SetData(11, agent.SeenArea / agentSystem.Environment.TotalArea);
            DA.SetData(12, agentSystem.PrimarySelection.GetSimpleName());
            DA.SetData(13, agentSystem.SecondarySelection.GetSimpleName());
            DA.SetData(14, agent.PrimarySelectionCount);
            DA.SetData(15, agent.SecondarySelectionCount);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid
        {
            // The Guid identifies this component in saved definitions, so it must stay constant.
            get { return new Guid("EDB107D1-5E22-4071-9EFB-167ADDFDB4D8"); }
        }
    }
}
