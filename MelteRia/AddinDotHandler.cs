/*
 * The object that other add-ins receive as the COM automation service. It adds a client's two
 * callbacks to the add-in's DocumentTemplate and KeepAlive lists, reports the assembly version and
 * passes context requests on to Contexts.GetContext.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MelteRia
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class AddinDotHandler : StandardOleMarshalObject, IAddinDotHandler
    {
        public void RegisterCallback(IAddinDotCallback callback)
        {
            Globals.ThisAddIn.DocumentTemplate.Add(new Action(callback.DocumentTemplate));
            Globals.ThisAddIn.KeepAlive.Add(new Action(callback.KeepAlive));
        }

        public string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public IAddInUtilities GetContextForAddin(Document doc, string commandBar, string group)
        {
            return Globals.ThisAddIn.Contexts.GetContext(doc, commandBar, group);
        }
    }
}
