/*
 * Builds one AgentSystem from an environment, an agent count, start points and a set of strategy
 * objects, and outputs it. Each strategy variable starts as a default object, and GetData leaves a
 * variable unchanged when an input has no data, so any optional input left empty keeps its
 * default. The first three inputs are required: if any is missing, the solve returns before a
 * system is built, so nothing is output. The other inputs are read only after those three succeed.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    public class AgentSystemCMP : GH_Component
    {
        public AgentSystemCMP()
          : base("Agent System", "AgentSystem",
              "Creates an agent system",
              "Talmeren", "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs are addressed by position: the Optional flags below and the GetData calls in
            // SolveInstance use indices 0 to 9 in this registration order, so inserting or
            // reordering inputs shifts all of them.
            pManager.AddGenericParameter("Environment", "E", "Environment for agent system", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Agent Count", "C", "Number of agents to add", GH_ParamAccess.item);
            pManager.AddPointParameter("Start Points", "P", "Agent start points", GH_ParamAccess.list);

            pManager.AddGenericParameter("Primary Selection", "PS", "Primary selection strategy", GH_ParamAccess.item);
            pManager.AddGenericParameter("Secondary Selection", "SS", "Selection strategy to use if the agent cannot find any target from the primary selection strategy", GH_ParamAccess.item);
            pManager.AddGenericParameter("Movement", "M", "Agent movement", GH_ParamAccess.item);
            pManager.AddGenericParameter("Termination Criteria", "TC", "Agent system termination criteria", GH_ParamAccess.item);
            pManager.AddGenericParameter("Persistence", "Ps", "Agent persistence logic. It defines the condition for an agent to stop movement", GH_ParamAccess.item);

            pManager.AddBooleanParameter("Track Vision", "TV", "Set to true to keep track of the total area seen by the agent. This is activated by default if Area Termination is used", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Seed", "S", "Seed for randomness. Set this to '-1' to not replicate the same results", GH_ParamAccess.item, -1);

            // Indices 3 to 9 cover every strategy input plus Track Vision and Seed. Only the first
            // three inputs are mandatory.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true; 
            pManager[6].Optional = true; 
            pManager[7].Optional = true; 
            pManager[8].Optional = true; //don't track vision
            pManager[9].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Agent System", "AS", "Agent system", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Environment env = null;
            int agCount = -1;
            List<Point3d> startPts = new List<Point3d>();

            // These objects are the fallbacks for an unconnected input. The primary is a threshold
            // selection and the secondary an occluding-edge selection at fraction 0. The
            // termination stops an agent at 95% of the environment area, and persistence is a
            // reach rule with 0.
            Selection primarySelection = new ThresholdSelection(SelectionType.TargetWeight, 1, 0, 0);
            Selection secondarySelection = new OccludingEdgeSelection(SelectionType.TargetWeight, 1, 0);
            Movement movement = new JumpMovement();
            Termination termination = new SeenAreaTermination(0.95);
            Persistence persistence = new ReachPersistence(0); 

            bool isTrackVision = false;
            int seed = -1;

            // A false return means the input is missing or cannot be converted. The component then
            // stops and its output stays empty.
            if (!DA.GetData(0, ref env)) return; //Environment must not be null or it will exit
            if (!DA.GetData(1, ref agCount)) return;
            if (!DA.GetDataList(2, startPts)) return;

            DA.GetData(3, ref primarySelection);
            DA.GetData(4, ref secondarySelection);
            DA.GetData(5, ref movement);
            DA.GetData(6, ref termination);
            DA.GetData(7, ref persistence);
            DA.GetData(8, ref isTrackVision);
            DA.GetData(9, ref seed);

            // The three 0.01 arguments are fixed constants passed to the constructor, not exposed
            // as inputs. All other arguments come from the inputs or their defaults.
            AgentSystem agSys = new AgentSystem(env, primarySelection, secondarySelection, movement, termination, persistence, agCount, startPts, 0.01, 0.01, 0.01, isTrackVision, seed);

            // The output was registered with list access, but SetData places the system as a
            // single item.
            DA.SetData(0, agSys);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Talmeren.Resources.Agent_AgentSystem;
            }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper uses this Guid to identify the component in saved definitions, so it
            // must stay constant.
            get { return new Guid("8026e4ce-4867-4ec4-89b9-f55c5949146b"); }
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
    }
}
