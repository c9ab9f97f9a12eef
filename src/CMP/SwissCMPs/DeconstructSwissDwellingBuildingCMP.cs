/*
 * Grasshopper component that splits a Swiss Dwelling building into its building ID and its floors.
 * Each floor goes out as a generic object, ready to be passed on for further deconstruction.
 */
using Grasshopper.Kernel;

namespace Talmeren.CMP.SwissCMPs
{
    public class DeconstructSwissDwellingBuildingCMP : GH_Component
    {
        public DeconstructSwissDwellingBuildingCMP() : base("Deconstruct Swiss Dwelling Building", "DeSDBuilding", "Deconstructs a Swiss Dwelling Building, returning elements by floor", "Talmeren", "SwissDwellings")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Swiss Dwelling Building", "SDB", "The Swiss Dwelling Building to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Building ID", "BID", "ID of the building", GH_ParamAccess.item);
            // As a generic parameter, it lets the floor objects pass through unchanged rather than
            // being converted to geometry.
            pManager.AddGenericParameter("Floors", "F", "List of floors with their elements", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SDBuilding b = null;

            // A missing building ends the solve with both outputs empty and no runtime message.
            if (!DA.GetData(0, ref b))
                return;

            DA.SetData(0, b.BuildingId);
            DA.SetDataList(1, b.Floors);
            
        }

        protected override System.Drawing.Bitmap Icon => Resources.SwissDwellings_DeconstructSwissDwellingBuilding;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A0D47367-2E9D-4EAA-BEDB-108ED6A4404B");
    }
}
