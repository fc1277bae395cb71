/*
 * Connects a client to the MelteRia COM add-in loaded in Word, and lets the client register .NET
 * actions as commands. GetCmdBarsHandler searches Word's COM add-ins for ProgId MelteRia, checks
 * the version it reports and wraps it in an AddinDotWrapper. An instance holds an IAddInUtilities
 * object and a keyed table of registered actions. It hands the utilities its own Callback together
 * with a key, and that key later selects the action and its data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using System.Reflection;
using stdole;
using System.Windows.Forms;

namespace MelteRia
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class DotnetAddInUtilities : StandardOleMarshalObject, IDotnetAddInUtilities
    {
        public IAddInUtilities Utils { get; private set; }
        public static AddinDotWrapper GetCmdBarsHandler()
        {
            // Without the running add-in and its Word application there are no COM add-ins to
            // search.
            if (Globals.ThisAddIn == null || Globals.ThisAddIn.Application == null)
                throw new InvalidOperationException();
            return GetCmdBarsHandler(Globals.ThisAddIn.Application);
        }


        public static AddinDotWrapper GetCmdBarsHandler(Microsoft.Office.Interop.Word.Application application)
        {
            // find the proper AddInUtilities interface. Have to do it this way because we don't know what version we are dealing with
            foreach (COMAddIn cai in application.COMAddIns)
            {
                if (cai.ProgId == "MelteRia")
                {
                    IAddinDotHandler inner = null;
                    try
                    {
                        inner = (IAddinDotHandler)cai.Object;
                        if (new Version(inner.GetVersion()) < Assembly.GetExecutingAssembly().GetName().Version)
                            throw new NotSupportedException();
                    }
                    catch (InvalidCastException)
                    {
                        // An object that does not implement IAddinDotHandler is reported the same
                        // way as an outdated one.
                        throw new NotSupportedException();
                    }
                    return new AddinDotWrapper(inner);
                }
            }

            // did not find the add in
            return null;
        }



        // add-in clients can either instantiate AddInUtilities directly or use this function to get the interface
        public static DotnetAddInUtilities CreateInstance(Document doc, IAddinDotHandler handler)
        {
            return new DotnetAddInUtilities(handler.GetContextForAddin(doc, null, null));
        }

        private Dictionary<string, DotnetActionInfo> Functions = new Dictionary<string, DotnetActionInfo>();


        System.Windows.Forms.Timer keepAlive;

        internal DotnetAddInUtilities(IAddInUtilities utils)
        {
            Utils = utils;
            Utils.RegisterKeepAlive(new Action(KeepAlive));
            keepAlive = new Timer();
            keepAlive.Interval = 60000;
            keepAlive.Tick += new EventHandler(keepAlive_Tick);
            keepAlive.Enabled = true;

        }

        void keepAlive_Tick(object sender, EventArgs e)
        {
            // Calls into Utils once a minute and discards the returned value.
            Utils.GetVisibleAny();
        }

        private void KeepAlive()
        {
        }

        public System.Windows.Forms.ListViewItem AddCommandRunFunction(Action<object> function, string caption)
        {
            return AddCommandRunFunction(function, caption, null);
        }

        public System.Windows.Forms.ListViewItem AddCommandRunFunction(Action<object> function, string caption, object data)
        {
            return AddCommandRunFunction(function, caption, data, null);
        }

        public System.Windows.Forms.ListViewItem AddCommandRunFunction(Action<object> function, string caption, object data, string image)
        {
            // Keys follow the registration count, so the first action gets func1 and the second
            // gets func2. Nothing here removes entries, so keys do not repeat and Add does not
            // meet a duplicate.
            string key = "func" + (Functions.Count + 1).ToString();
            DotnetActionInfo info = new DotnetActionInfo();
            info.Function = function;
            info.FunctionData = data;
            Functions.Add(key, info);

            // Utils is given the shared Callback and the key, not the caller's action, and
            // Callback expects that key as its argument.
            return ((IDotnetAddInUtilities)this.Utils).AddCommandRunFunction(new Action<Object>(Callback), caption, key, image);
        }

        private void Callback(object key)
        {
            // The key is looked up as a string, and a key not in Functions makes the indexer throw
            // KeyNotFoundException.
            DotnetActionInfo info = Functions[key.ToString()];
            info.Function.Invoke(info.FunctionData);

        }
    }
}
