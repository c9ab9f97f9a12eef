/*
 * Measures how far apart two settings are inside an arrangement. The distance is split into
 * forward and outward step counts, which Arrangement.SequesterDistance returns through out
 * parameters, and a total that is their plain sum. All three inputs are required; if any read
 * fails, no output is set. For example, 2 forward steps and 3 outward steps give a total of 5.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System.Windows.Forms;
using System.Drawing;

namespace Talmeren.CMP.SettingCMPs
{
    public class SequesterDistanceCMP : GH_Component
    {
        public SequesterDistanceCMP()
            : base("Sequester Distance", "SequesterDistance", "Calculates the (forward-outward) sequester distance  between two settings", "Talmeren", "Setting")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Arrangement", "A", "Arrangement containing the settings", GH_ParamAccess.item);
            pManager.AddGenericParameter("Setting A", "A", "Setting to calculate distance from", GH_ParamAccess.item);
            pManager.AddGenericParameter("Setting B", "B", "Setting to calculate distance to", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Forward Distance", "F", "The number of forward steps from the root between the two settings", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Outward Distance", "O", "The number of outward steps from the root between the two settings", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Total Distance", "T", "Sum of forward and outward steps", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Arrangement arrangement = null;
            Setting a = null, b = null;
            if (!DA.GetData(0, ref arrangement)) return;
            if (!DA.GetData(1, ref a)) return;
            if (!DA.GetData(2, ref b)) return;

            // The zero initializers are placeholders. SequesterDistance must assign both out
            // arguments before it returns normally, so the values written below are always the
            // ones it produced.
            int forwardDistance = 0, outwardDistance = 0;
            // Setting A is passed first and B second, matching the from and to roles in the input
            // descriptions.
            arrangement.SequesterDistance(a, b, out forwardDistance, out outwardDistance);
            DA.SetData(0, forwardDistance);
            DA.SetData(1, outwardDistance);
            DA.SetData(2, forwardDistance + outwardDistance);
        }

        protected override System.Drawing.Bitmap Icon => Talmeren.Resources.Setting_SequesterDistance;
        public override Guid ComponentGuid => new Guid("24F0D00C-6E2C-45E1-B090-A19ED838C162");
    }
}
