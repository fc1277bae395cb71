/*
 * Supplies Word's ribbon. Its XML is read from an embedded resource, and its callbacks either
 * forward button clicks to the test helper's command bar utilities or run the document template
 * dialog. When a debugger is attached at load, a test environment starts and the test tab becomes
 * visible through GetTestTabVisible.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using System.Windows.Forms;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using Office = Microsoft.Office.Core;

namespace MelteRia
{
    [ComVisible(true)]
    public class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        private IRibbonUI ribbon;
        private bool debug;

        public Ribbon()
        {
        }

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {
            // Every ribbon ID gets the same markup, and GetResourceText matches the resource name
            // without regard to case.
            return GetResourceText("MelteRia.Ribbon.xml");
        }

        #endregion

        #region Ribbon Callbacks
        //Create callback methods here. For more information about adding callback methods, visit http://go.microsoft.com/fwlink/?LinkID=271226

        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
            if (System.Diagnostics.Debugger.IsAttached)
            {
                debug = true;
                TestHelper.StartTestEnvironment();
                // Invalidate makes Office query the controls' callbacks again, so
                // GetTestTabVisible now returns true.
                ribbon.Invalidate();

            }
        }

        public void ToggleStylesAllCmdBar_Click(Office.IRibbonControl control)
        {
            TestHelper.DotUtils.ToggleCommandBar("All styles mixed");
        }

        public void ToggleStylesGroupedCmdBar_Click(Office.IRibbonControl control)
        {
            TestHelper.DotUtils.ToggleCommandBar("Styles by type");
        }

        public void ToggleMacrosCmdBar_Click(Office.IRibbonControl control)
        {
            TestHelper.DotUtils.ToggleCommandBar("Macros");
        }

        public void groupCmdBars_DialogLauncherClick(Office.IRibbonControl control)
        {
            TestHelper.DotUtils.ToggleAll();
        }

        public void ResetBarArrange_Click(Office.IRibbonControl control)
        {
            TestHelper.DotUtils.ClearArrangeInformation();
        }

        public void DocumentTemplate_Click(Office.IRibbonControl control, ref bool cancelDefault)
        {
            // Setting cancelDefault stops Word from also running its built-in Templates command.
            cancelDefault = true;

            Dialog dlg = Globals.ThisAddIn.Application.Dialogs[WdWordDialog.wdDialogToolsTemplates];
            int ret = dlg.Show();
            // Show returns -1 when the user closes the dialog with OK; any other result leaves the
            // contexts and listeners untouched.
            if (ret == -1)
            {
                Globals.ThisAddIn.Contexts.Application_DocumentChange();
                foreach (Action a in Globals.ThisAddIn.DocumentTemplate)
                {
                    // Each listener's exception is swallowed, so one failing action does not stop
                    // the rest from running.
                    try
                    {
                        a();
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        public bool GetTestTabVisible(Office.IRibbonControl control)
        {
            return debug;
        }


        #region Helpers

        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // The comparison ignores case, so a resource named melteria.ribbon.xml would still
                // match.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            // This is reached when no resource name matches, and GetCustomUI then returns null.
            return null;
        }

        #endregion

    }
}
