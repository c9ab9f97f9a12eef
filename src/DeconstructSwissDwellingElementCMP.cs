/*
 * Grasshopper component that exposes each field of one SDElement as a separate item output: the
 * identifiers, the usage and entity type texts, the boundary curve, the elevation and height, and
 * the zoning and room type fields. Each SetData index in SolveInstance must match the position of
 * its output as registered in RegisterOutputParams. There are fourteen outputs in all, from index
 * 0 for the apartment id to index 13 for the room type, so inserting an output shifts every later
 * index on both sides.
 */
using System;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class DeconstructSwissDwellingElementCMP : GH_Component
    { 
        public DeconstructSwissDwellingElementCMP() : base("Deconstruct Swiss Dwelling Element", "DeSDElement", "Deconstructs a Swiss Dwelling Element", "Talmeren", "SwissDwellings") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) 
        {
            pManager.AddGenericParameter("Swiss Dwelling Element", "SDE", "Swiss Dwelling Element to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) 
        {
            pManager.AddTextParameter("Apartment IDs", "AID", "Apartment IDs", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Building IDs", "BID", "Building IDs", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Plan IDs", "PID", "Plan IDs", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Floor IDs", "FID", "Floor IDs", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Unit IDs", "UID", "Unit IDs", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Area IDs", "ArID", "Area IDs", GH_ParamAccess.item);
            pManager.AddTextParameter("Unit Usages", "UU", "Unit Usages", GH_ParamAccess.item);
            pManager.AddTextParameter("Entity Types", "ET", "Entity Types", GH_ParamAccess.item);
            pManager.AddTextParameter("Entity Subtypes", "ES", "Entity Subtypes", GH_ParamAccess.item);
            pManager.AddCurveParameter("Boundaries", "B", "Boundaries", GH_ParamAccess.item);
            pManager.AddNumberParameter("Elevations", "E", "Elevations", GH_ParamAccess.item);
            pManager.AddNumberParameter("Heights", "H", "Heights", GH_ParamAccess.item);
            // According to their descriptions, these two fields are only present in the modified
            // dataset; the component still sets outputs 12 and 13 from the element whichever
            // dataset it came from.
            pManager.AddTextParameter("Zoning", "Z", "Zoning. Only present in Modified Swiss Dwellings dataset", GH_ParamAccess.item);
            pManager.AddTextParameter("RoomType", "RT", "Room Type. Only present in Modified Swiss Dwellings dataset", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) 
        {
            SDElement sdElement = null;
            // A missing element ends the solve before any property is read, so all fourteen
            // outputs stay empty.
            if (!DA.GetData<SDElement>(0, ref sdElement)) { return; }

            DA.SetData(0, sdElement.ApartmentId);
            DA.SetData(1, sdElement.BuildingId);
            DA.SetData(2, sdElement.PlanID);
            DA.SetData(3, sdElement.FloorId);
            DA.SetData(4, sdElement.UnitId);
            DA.SetData(5, sdElement.AreaId);
            DA.SetData(6, sdElement.UnitUsage);
            DA.SetData(7, sdElement.EntityType);
            DA.SetData(8, sdElement.EntitySubtype);
            // Output 9 was registered as a curve parameter, and outputs 10 and 11 as number
            // parameters, so the boundary, elevation and height values set here feed those typed
            // outputs.
            DA.SetData(9, sdElement.Boundary);
            DA.SetData(10, sdElement.Elevation);
            DA.SetData(11, sdElement.Height);
            DA.SetData(12, sdElement.Zoning);
            DA.SetData(13, sdElement.RoomType);
        }
        protected override System.Drawing.Bitmap Icon { get { return Resources.SwissDwellings_DeconstructSwissDwellingElement; } }
        public override Guid ComponentGuid {
            get { return new Guid("038E7E45-36C6-4D00-8AC6-85346D5BBB62"); }
        }
    } 
}
