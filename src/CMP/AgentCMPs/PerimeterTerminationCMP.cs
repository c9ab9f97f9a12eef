using Grasshopper.Kernel;
using System;
using System.Linq;

namespace Talmeren.CMP.AgentCMPs
{
    public class PerimeterTerminationCMP : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public PerimeterTerminationCMP()
          : base("Perimeter Termination", "PerimeterTerm",
              "Termination criteria. Terminates an agent when a fraction of the total wall perimeter of the environment has been seen",
              "Talmeren", "Agent")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The description says area, but the fraction is applied to the total wall perimeter
            // including holes.
            pManager.AddNumberParameter("Fraction", "F", "Fraction of total area seen for termination", GH_ParamAccess.item, 0.85);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Termination Criteria", "T", "Termination criteria created", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double fraction = 0.85;

            // If the input is empty, the 0.85 default above is kept.
            DA.GetData(0, ref fraction);

            // The fraction is passed on unchecked, so values at or below 0 make every agent
            // terminate at once.
            var termination = new SeenWallTermination(fraction);

            DA.SetData(0, termination);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("305AA893-D46F-4E0F-9F98-D91F42C25990"); }
        }

        /// <summary>
        /// The Exposure property controls where in the panel a component icon 
        /// will appear. There are seven possible locations (primary to septenary), 
        /// each of which can be combined with the GH_Exposure.obscure flag, which 
        /// ensures the component will only be visible on panel dropdowns.
        /// </summary>
        public override GH_Exposure Exposure
        {
            // Because it is hidden, the component is left off the panel and can only be used
            // through existing files or search.
            get { return GH_Exposure.hidden; }
        }
    }
}
