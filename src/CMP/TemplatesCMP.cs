/*
 * Offers Grasshopper definitions embedded in this assembly as context-menu entries, and merges the
 * chosen one into the document on the active canvas. Building the menu scans the executing
 * assembly's manifest resource names and adds an item for each name containing "Templates", with
 * every item wired to AddTemplate. AddTemplate uses the clicked item's text as the resource name
 * and reads that resource into memory. It writes the bytes to a temporary file and opens that file
 * with GH_DocumentIO. It then gives the loaded objects fresh ids, merges them into the active
 * document, deletes the temporary file and expires this component's solution.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using System.Reflection;
using Grasshopper.Kernel.Special;
using System.IO;



namespace Talmeren.CMP
{
    public class TemplatesCMP : GH_Component
    {
        /// <summary>
        /// Registers the component under category "Talmeren", subcategory "Util", with the same
        /// name and nickname.
        /// </summary>
        public TemplatesCMP() : base("Templates", "Templates",
            "Pre-made definitions", "Talmeren", "Util")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The first input parameter
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            // With its only input optional, the component still solves when nothing is connected.
            pManager[0].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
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
                // Decodes the embedded icon bytes into a bitmap, or returns null when the resource
                // yields no bytes.
                byte[] iconData = Resources.template;
                if (iconData != null)
                {
                    using (var ms = new System.IO.MemoryStream(iconData))
                    {
                        // A copy is returned, since the stream is disposed at the end of the using
                        // block.
                        return new System.Drawing.Bitmap(new System.Drawing.Bitmap(ms));
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the component type in saved definitions, so
        /// changing it stops existing files from resolving it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D5080B13-0188-4A84-85D5-8EDDE0F239BF");

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            
            // The menu item's text is the full manifest resource name, and AddTemplate looks the
            // resource up by that same text, so the two must match exactly.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();

            //add the templates from embedded resources to the context menu
            foreach (string s in resourceNames)
            {
                // This is a case-sensitive substring test, so a resource named like
                // "X.Templates.a.gh" is listed, while "X.templates.a.gh" is not.
                if (s.Contains("Templates"))
                {
                    menu.Items.Add(s, null, AddTemplate);
                }
            }


        }

        private void AddTemplate(object sender, EventArgs e)
        {
            // Check if the sender is a ToolStripMenuItem
            if (sender is ToolStripMenuItem menuItem)
            {
                // Get the text of the sender
                string text = menuItem.Text;
                string resourceName = "Talmeren.Templates." + text;
                
                Assembly assembly = Assembly.GetExecutingAssembly();
                
                byte[] data = null;
                // Load the template
                using (Stream stream = assembly.GetManifestResourceStream(text))
                {
                    // GetManifestResourceStream returns null when no resource has exactly this
                    // name, and the exception then ends the handler before any file is written.
                    if (stream == null)
                        throw new FileNotFoundException($"Resource {resourceName} not found.");

                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // The whole resource is buffered as bytes so that it can be written to
                        // disk after the resource stream is closed.
                        data = ms.ToArray();
                    }
                }
                

              
                // The temporary file takes the resource name as its file name, and any existing
                // file with that name is removed before the bytes are written.
                string tempPath = Path.Combine(Path.GetTempPath(), text);
                if (File.Exists(tempPath))
                    File.Delete(tempPath);


                File.WriteAllBytes(tempPath, data);

                GH_DocumentIO docIO = new GH_DocumentIO();
                if (!docIO.Open(tempPath))
                {
                    System.Windows.Forms.MessageBox.Show("Failed to add template.");
                    return;
                }

                // 2) Get the loaded doc
                var newDoc = docIO.Document;

                // 3) Mutate IDs if needed to avoid collisions
                newDoc.SelectAll();
                // Mutating the ids gives the loaded objects new instance GUIDs, so adding the same
                // template twice does not clash with objects already in the active document.
                newDoc.MutateAllIds();

                // 4) Merge into the active doc
                var activeCanvas = Grasshopper.Instances.ActiveCanvas;
                var activeDoc = activeCanvas.Document;
                activeDoc.DeselectAll();
                activeDoc.MergeDocument(newDoc);

            

                // purge temp file
                if (File.Exists(tempPath))
                    File.Delete(tempPath);

                // 5) Expire solution
                this.ExpireSolution(true);
            }
        }




    }
}
