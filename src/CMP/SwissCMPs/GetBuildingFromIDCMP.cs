/*
 * Grasshopper component that pulls one building out of an SDDataParser by integer ID. It first
 * asks the parser for the elements of that building. It then passes those elements, with the same
 * ID, to the static OrganizeBuildingElements, and outputs the result as a single building object.
 */
using Grasshopper.Kernel;
using System;
using System.Linq;

namespace Talmeren.CMP.SwissCMPs
{
    public class GetBuildingFromIDCMP : GH_Component
    {
        public GetBuildingFromIDCMP() : base("Get Building From ID", "GetBuilding", "Gets a building from its integer ID and ReadSwissDwellings component", "Talmeren", "SwissDwellings")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Swiss Dwellings Reader", "R", "Set to true to read the file", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Building ID", "bID", "ID of the building to read", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Swiss Dwelling Building", "SDB", "The selected Swiss Dwelling Building", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SDDataParser swissParser = null;
            // -1 is only a placeholder; if no ID arrives, the solve returns before it is used.
            int buildingId = -1;

            if (!DA.GetData(0, ref swissParser))
                return;

            if (!DA.GetData(1, ref buildingId))
                return;

            // Two steps in order: select this building's elements from the parser instance, then
            // organize them through the static method under the same ID.
            var result = SDDataParser.OrganizeBuildingElements(swissParser.GetElementsForBuilding(buildingId), buildingId);

            DA.SetData(0, result);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("6B77284D-185D-4DF2-9B4B-FDBAC701ACBB");
    }
}
