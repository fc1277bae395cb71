// Stand-in for the VSTO runtime (Microsoft.Office.Tools) and for the loading that Word and the VSTO runtime
// do, which can't be had here: task panes shown in plain windows, and the add-in base class, which loads the
// add-in, reads its ribbon XML and turns clicks on the ribbon into the callbacks that the XML names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        private readonly Form window;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
            window = new Form { Text = title, ShowInTaskbar = false };
            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
        }

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        /// <summary>
        /// Only stored here and the window never moves, whereas Office docks or floats the pane
        /// according to this value.
        /// </summary>
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public bool Visible { get { return window.Visible; } set { window.Visible = value; } }
        private int width, height;
        /// <summary>The size asked for; Mono's window keeps a minimum width of its own.</summary>
        public int Width { get { return width; } set { window.Width = width = value; } }
        public int Height { get { return height; } set { window.Height = height = value; } }

        internal void Close()
        {
            window.Dispose();
        }
    }

    public class CustomTaskPaneCollection
    {
        public CustomTaskPane Add(UserControl control, string title)
        {
            return new CustomTaskPane(control, title);
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            customTaskPane.Close();
            return true;
        }
    }

    public class AddInBase : IRibbonUI
    {
        private Microsoft.Office.Interop.Word.Application host;
        private IRibbonExtensibility ribbon;
        private XElement customUI;
        private readonly List<XElement> hidden = new List<XElement>();

        public event EventHandler Startup;

        protected Microsoft.Office.Interop.Word.Application HostApplication { get { return host; } }

        protected virtual void Initialize()
        {
        }

        protected virtual object RequestComAddInAutomationService()
        {
            return null;
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>Loads the add-in into Word as Word and the VSTO runtime do.</summary>
        public static AddInBase Load(Microsoft.Office.Interop.Word.Application application, Type addInType, string progId)
        {
            AddInBase addIn = (AddInBase)Activator.CreateInstance(addInType, true);
            addIn.host = application;
            addIn.Initialize();
            addIn.Startup?.Invoke(addIn, EventArgs.Empty);
            application.COMAddIns.Add(new COMAddIn { ProgId = progId, Object = addIn.RequestComAddInAutomationService() });
            addIn.ribbon = addIn.CreateRibbonExtensibilityObject();
            addIn.customUI = XElement.Parse(addIn.ribbon.GetCustomUI("Microsoft.Word.Document"));
            addIn.Invalidate();
            addIn.Call(addIn.customUI, "onLoad", addIn);
            return addIn;
        }

        /// <summary>
        /// Here only the getVisible callbacks are called again, and at once; Office instead calls a
        /// control's callbacks again when it next displays it.
        /// </summary>
        public void Invalidate()
        {
            hidden.Clear();
            foreach (XElement element in customUI.Descendants().Where(e => e.Attribute("getVisible") != null))
            {
                if ((bool)Call(element, "getVisible", new RibbonControl((string)element.Attribute("id"))))
                    Console.WriteLine("Word shows the tab " + (string)element.Attribute("label"));
                else
                    hidden.Add(element);
            }
        }

        /// <summary>A click on the control with this id (idMso for a repurposed command).</summary>
        public void Click(string id)
        {
            XElement control = customUI.Descendants().First(e => (string)e.Attribute("id") == id || (string)e.Attribute("idMso") == id);
            if (control.Ancestors().Intersect(hidden).Any())
                throw new InvalidOperationException(id + " is on a hidden tab");
            if (control.Name.LocalName != "command")
            {
                Call(control, "onAction", new RibbonControl(id));
                return;
            }
            object[] args = { new RibbonControl(id), false };
            Call(control, "onAction", args);
            if (!(bool)args[1])
                host.CommandBars.ExecuteMso(id);
        }

        private object Call(XElement element, string callback, params object[] args)
        {
            try
            {
                return ribbon.GetType().GetMethod((string)element.Attribute(callback)).Invoke(ribbon, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; private set; }
        }
    }
}
