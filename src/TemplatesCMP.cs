/*
 * Adds a context-menu entry for each embedded resource whose name contains "Templates", and merges
 * the chosen resource into the active Grasshopper canvas as a definition. The component's input,
 * output and SolveInstance do nothing. All the work happens in the menu handler, which copies the
 * resource to a temporary file, opens it as a Grasshopper document, and merges it into the canvas.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Talmeren
{
    /// <summary>
    /// TemplatesCMP component
    /// </summary>
    public class TemplatesCMP : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the TemplatesCMP class.
        /// </summary>
        public TemplatesCMP()
          : base("Templates", "Templates",
              "Pre-made definitions",
              "Talmeren",
              "General")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The single unnamed optional input and output only give the component connection
            // points. SolveInstance ignores them.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.General_Templates;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("D5080B13-0188-4A84-85D5-8EDDE0F239BF"); }
        }
        
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Every manifest resource name is checked. Each name that contains "Templates" becomes
            // a menu item, and its full resource name is used as the item text.
            foreach (string resName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (resName.Contains("Templates"))
                {
                    // Each item is bound to AddTemplate, which later reads the item text back as
                    // the resource name.
                    menu.Items.Add(resName, null, AddTemplate);
                }
            }
        }

        private void AddTemplate(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem item)
            {
                string templateName = item.Text;
                // The resource lookup below uses templateName directly. This prefixed string
                // appears only in the exception message.
                string resourceName = "Talmeren.Templates." + templateName;

                Assembly assembly = Assembly.GetExecutingAssembly();
                byte[] buffer = null;

                // The resource is copied into a byte array because GH_DocumentIO.Open reads from a
                // file path, not from a stream.
                using (Stream stream = assembly.GetManifestResourceStream(templateName))
                {
                    if (stream == null)
                        throw new FileNotFoundException("Resource " + resourceName + " not found.");

                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        buffer = ms.ToArray();
                    }
                }

                // The temporary file takes the resource name as its file name. Any existing file
                // with that name is deleted first, then overwritten.
                string tempPath = Path.Combine(Path.GetTempPath(), templateName);

                if (File.Exists(tempPath)) File.Delete(tempPath);
                File.WriteAllBytes(tempPath, buffer);

                GH_DocumentIO docIo = new GH_DocumentIO();
                if (!docIo.Open(tempPath))
                {
                    MessageBox.Show("Failed to add template.");
                    return;
                }

                GH_Document doc = docIo.Document;
                doc.SelectAll();
                // Giving the loaded objects new IDs stops them from colliding with objects already
                // on the canvas when the same template is merged more than once.
                doc.MutateAllIds();

                GH_Document ghDoc = Instances.ActiveCanvas.Document;
                // The canvas selection is cleared first, so after the merge only the template
                // objects, selected by SelectAll, remain selected.
                ghDoc.DeselectAll();
                ghDoc.MergeDocument(doc);
                // The temporary file is removed after a successful merge. If opening fails, the
                // method returns before this step.
                if (File.Exists(tempPath)) File.Delete(tempPath);
                ExpireSolution(true);
            }

        }
    }
}
