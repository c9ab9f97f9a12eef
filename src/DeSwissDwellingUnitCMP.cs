/*
 * Grasshopper component that splits an SDUnit into its unit id and four lists of entities: area,
 * feature, opening and separator. The output indices set in SolveInstance follow the order in
 * which the five outputs are registered. Reordering one side without the other would route data to
 * the wrong output.
 */
using System;
using Grasshopper.Kernel;

namespace Talmeren
{
    public class DeSwissDwellingUnitCMP : GH_Component
    { 
        public DeSwissDwellingUnitCMP() : base("Deconstruct SDUnit", "DeSDUnit", "Deconstructs a SDUnit", "Talmeren", "SwissDwellings") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddGenericParameter("SDUnit", "SDU", "The SDUnit to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddIntegerParameter("Unit ID", "uID", "The ID of the unit", GH_ParamAccess.item);
            pManager.AddGenericParameter("Area Entities", "AEs", "The area entities in the unit", GH_ParamAccess.list);
            pManager.AddGenericParameter("Feature Entities", "FEs", "The feature entities in the unit", GH_ParamAccess.list);
            pManager.AddGenericParameter("Opening Entities", "OEs", "The opening entities in the unit", GH_ParamAccess.list);
            pManager.AddGenericParameter("Separator Entities", "SEs", "The separator entities in the unit", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            SDUnit sdUnit = null;
            // When no unit arrives the solve stops and all outputs stay empty; the unit's
            // properties are read only after this check, so they are never read from the null
            // default.
            if (!DA.GetData<SDUnit>(0, ref sdUnit)) { return; }

            DA.SetData(0, sdUnit.UnitId);
            DA.SetDataList(1, sdUnit.AreaEntities);
            DA.SetDataList(2, sdUnit.FeatureEntities);
            DA.SetDataList(3, sdUnit.OpeningEntities);
            DA.SetDataList(4, sdUnit.SeparatorEntities);
        }
        protected override System.Drawing.Bitmap Icon { get { return Resources.SwissDwellings_DeconstructSDUnit; } }
        public override Guid ComponentGuid {
            get { return new Guid("510D465F-E35E-4993-9D60-843C47B1FB36"); }
        }
    }
}
