/*
 * Loads translated UI text for a form from .resx resources and switches that form and its nested
 * controls to another culture at run time. Translate reads keys from a UIDictionary table.
 * ChangeLanguage sets the thread's UI culture, then reapplies each control's designer resources by
 * Name, taking a UserControl's own resources when it descends into one.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace DorsaTra
{
    public class cUIDictionary
    {
        private ResourceManager UILanguageManager;
        private CultureInfo culture;
        private Form frm;

        public cUIDictionary(Form frm)
        {
            this.frm = frm;

            // Get Resource Manager with the same name from subclass assembly
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            // The base name comes from the assembly that holds this class, but the table is looked
            // up in the form's assembly, which must embed it.
            UILanguageManager = new ResourceManager(appName + ".UIDictionary", frm.GetType().Assembly);
            culture = CultureInfo.CurrentUICulture;
        }

        // Auxiliar rotines
        public string Translate(string key)
        {
            return UILanguageManager.GetString(key, culture);
        }

        public void ChangeLanguage(string cultureCode)
        {

            culture = new CultureInfo(cultureCode);
            // This must come before any ApplyResources call, because ApplyResources without a
            // culture argument reads CurrentUICulture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);

            var resources = new System.ComponentModel.ComponentResourceManager(frm.GetType());

            // Apply culture to all Controls and subcontrols
            recursiveApply(frm, resources);
       
            // Apply culture to Form
            resources.ApplyResources(frm, "$this");
        }

        void recursiveApply(Control control, System.ComponentModel.ComponentResourceManager resources)
        {
            // A UserControl keeps its children's texts in its own resources, so its subtree
            // switches to that control's manager.
            if (control is UserControl)
            {
               resources = new System.ComponentModel.ComponentResourceManager(control.GetType());
            }
            foreach (Control a in control.Controls)
            {
                    resources.ApplyResources(a, a.Name);
 

                if (a is MenuStrip)
                {
                    foreach (ToolStripItem item in (a as MenuStrip).Items)
                    {
                        resources.ApplyResources(item, item.Name);
                    }
                }

                if (a.HasChildren == true)
                {
                    recursiveApply(a, resources);
                }
            }
        }

 
        
    }
}
