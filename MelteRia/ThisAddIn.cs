using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;

namespace MelteRia
{
    public partial class ThisAddIn
    {
        internal Contexts Contexts { get; private set; }
        /// <summary>Called after the templates dialog was confirmed: the clients' DocumentTemplate.</summary>
        internal List<Action> DocumentTemplate = new List<Action>();
        /// <summary>Called every 60 seconds: the clients' keep-alives.</summary>
        internal List<Action> KeepAlive = new List<Action>();
        /// <summary>Word's built-in style command, on a temporary command bar; Parameter names the style.</summary>
        internal Office.CommandBarButton StyleApplyButton { get; private set; }
        private AddinDotHandler handler;
        private System.Windows.Forms.Timer keepAlive;

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            SetupStyleApplyButton(false);
            Contexts = new Contexts();
            Application.DocumentChange += Contexts.Application_DocumentChange;

            keepAlive = new System.Windows.Forms.Timer();
            keepAlive.Interval = 60000;
            keepAlive.Tick += new EventHandler(keepAlive_Tick);
            keepAlive.Enabled = true;
        }

        void keepAlive_Tick(object sender, EventArgs e)
        {
            foreach (Action a in KeepAlive)
            {
                // A client that is gone does not stop the rest.
                try
                {
                    a();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Makes the style button; with renew a new one replaces the old one, which failed.
        /// </summary>
        internal void SetupStyleApplyButton(bool renew)
        {
            if (StyleApplyButton != null && !renew)
                return;
            Office.CommandBar bar = Application.CommandBars.Add("MelteRia", Type.Missing, Type.Missing, true);
            StyleApplyButton = (Office.CommandBarButton)bar.Controls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
        }

        protected override object RequestComAddInAutomationService()
        {
            if (handler == null)
                handler = new AddinDotHandler();
            return handler;
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        #region VSTO generated code

        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion
    }
}
