/*
 * Grasshopper component that builds an SDDataParser from a .csv path and a flag choosing the
 * modified dataset layout, then returns the parser together with the building ids it reports. The
 * parser is built only while the Create Reader toggle is true, so a false toggle leaves both
 * outputs empty. Downstream components receive the parser object itself through the generic
 * output.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class CreateSwissDwellingsReaderCMP : GH_Component
    { 
        public CreateSwissDwellingsReaderCMP() : base("Create SwissDwellings Reader", "CreateSDReader", "Creates an object that reads Swiss Dwellings from a .csv file", "Talmeren", "SwissDwellings") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddBooleanParameter("Create Reader", "CR", "Set to true to create the reader", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Use Modified Format", "M", "Set to true if reading the Modified Swiss Dwellings dataset", GH_ParamAccess.item, false);
            pManager.AddTextParameter("File Path", "F", "Path to the Swiss Dwellings .csv file", GH_ParamAccess.item);
            pManager[1].Optional = false;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddGenericParameter("Swiss Dwellings Reader", "SDR", "The Swiss Dwellings reader object", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Building IDs", "IDs", "The building ids in this file", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            bool run = false;
            bool modified = false;
            string path = "";

            if (!DA.GetData<bool>(0, ref run)) { return; }
            // Unlike the other two reads, a failed read of the format flag does not stop the
            // solve; modified then keeps its false default.
            DA.GetData<bool>(1, ref modified);
            if (!DA.GetData<string>(2, ref path)) { return; }

            if (run)
            {
                // A fresh parser is created on each solve with run set to true, so changing the
                // path or the format flag and recomputing yields a new reader object.
                SDDataParser reader = new SDDataParser(path, modified);
                List<int> buildingIds = reader.GetBuildingIds();
                DA.SetData(0, reader);
                DA.SetDataList(1, buildingIds);
            } 
        }
        protected override System.Drawing.Bitmap Icon { get { return Resources.SwissDwellings_ReadSwissDwellingsCSV;  } }
        public override Guid ComponentGuid { get { return new Guid("F3A02F7A-F404-4208-8E40-4F6B96452A38"); } }
    }
}
