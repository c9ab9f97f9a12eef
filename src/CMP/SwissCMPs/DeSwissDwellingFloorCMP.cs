/*
 * Grasshopper component that splits a Swiss Dwelling floor object into its floor ID and its list
 * of units. Both values are read straight off the SDFloor without being changed.
 */
using Grasshopper.Kernel;
using NetTopologySuite;
using System;
using System.Collections.Generic;

namespace Talmeren.CMP.SwissCMPs
{
    public class DeSwissDwellingFloorCMP : GH_Component
    {
        public DeSwissDwellingFloorCMP() : base("Deconstruct Swiss Dwelling Floor", "DeSDFloor", "Deconstructs a Swiss Dwelling Floor", "Talmeren", "SwissDwellings")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Swiss Dwelling Floor", "SDF", "The Swiss Dwelling Floor to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Floor ID", "FID", "ID of the floor", GH_ParamAccess.item);
            // With list access, each unit becomes its own item on the output, in the order of
            // f.Units.
            pManager.AddGenericParameter("SDUnits", "SDU", "List of Swiss Dweelinng Units on this floor", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            SDFloor f = null;

            // Failure raises no runtime message; the component simply leaves both outputs empty.
            if (!DA.GetData(0, ref f))
                return;

            DA.SetData(0, f.FloorId);
            DA.SetDataList(1, f.Units);
        }

        protected override System.Drawing.Bitmap Icon => Resources.SwissDwellings_DeconstructSwissDwellingFloor;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F3C714C7-C99D-4F68-AC54-82D9BD63FB20");
    }
}
