using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;

namespace Talmeren.CMP.MedialAxisCMPs
{
    /// <summary>
    /// Hidden from the toolbar; the inputs and outputs are declared, but SolveInstance does
    /// nothing, so both outputs stay empty.
    /// </summary>
    public class OrientMACMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the OrientMACMP class.
        /// </summary>
        public OrientMACMP()
          : base("Orient Medial Axis", "OrientMedialAxis",
              "Computes the valid orientations of a medial axis that is rooted directed and acyclic graph.\n"+
              "Entrance positions and source-target label pairs are used to restrict the possible orientations.",
              "Talmeren", "MedialAxis")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Run", "R", "Set to true to attempt to find the orientations of the medial axis", GH_ParamAccess.item);
            // -1 is documented as meaning no limit on the number of orientations returned.
            pManager.AddIntegerParameter("Number of Orientations", "N", "The maximum number of oriented medial axes to output. Set to -1 to define no limit", GH_ParamAccess.item);
            pManager.AddGenericParameter("Medial Axis", "MA", "Medial axis to orientate", GH_ParamAccess.item);
            // Each entrance is tied to a single part, and parts next to an entrance are oriented
            // away from it.
            pManager.AddPointParameter("Entrance Positions", "E", "Points that represent entrances to the medial axis.\n Entrances are assigned to a single medial axis part.\n Any part adjacent to entrance parts are going otwards from it.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Setting Positions", "S", "Locus positions of settings in the building", GH_ParamAccess.list);
            // The setting labels match the setting positions one to one.
            pManager.AddTextParameter("Setting Labels", "S", "The list of setting labels corresponding to the setting positions", GH_ParamAccess.list);
            // Several inputs share the nickname "S", so they can only be told apart by full name
            // or index.
            pManager.AddTextParameter("Source Labels", "S", "The list of source labels", GH_ParamAccess.list);
            pManager.AddTextParameter("Target Labels", "T", "The list of target labels", GH_ParamAccess.list);

            // The setting and label inputs, 4 to 7, are optional; only Run, N, the medial axis and
            // entrances are required.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Determined Edges", "DE", "Lines representing the edges that are determined. The direction of this edges cannot be modified", GH_ParamAccess.list);
            pManager.AddGenericParameter("Oriented Medial Axes", "OMA", "The list of medial axes instances with valid orientations", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1A8F766A-E783-4399-B5D8-C26272E732D3"); }
        }

        /// <summary>
        /// The hidden exposure keeps it off the ribbon while still letting existing definitions
        /// load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
