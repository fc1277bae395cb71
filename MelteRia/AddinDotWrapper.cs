/*
 * Wraps an IAddinDotHandler obtained from another add-in. The constructor registers this object as
 * the handler's callback, and a call to IAddinDotCallback.DocumentTemplate is turned into the .NET
 * DocumentTemplate event with empty arguments. A Windows Forms timer calls the handler's
 * GetVersion once a minute for as long as the wrapper exists.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelteRia
{
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class AddinDotWrapper : StandardOleMarshalObject, IAddinDotCallback
    {
        System.Windows.Forms.Timer keepAlive;

        public IAddinDotHandler Handler { get; private set; }

        public delegate void DocumentTemplateEventHandler(object sender, EventArgs e);
        public event DocumentTemplateEventHandler DocumentTemplate;

        private void KeepAlive()
        {
        }

        public AddinDotWrapper(IAddinDotHandler handler)
        {
            Handler = handler;
            Handler.RegisterCallback(this);

            keepAlive = new Timer();
            // 60000 ms gives one tick per minute, and the Windows Forms timer raises Tick on the
            // thread that runs the message loop.
            keepAlive.Interval = 60000;
            keepAlive.Tick += new EventHandler(keepAlive_Tick);
            keepAlive.Enabled = true;
        }

        void keepAlive_Tick(object sender, EventArgs e)
        {
            Handler.GetVersion();
        }

        protected virtual void OnDocumentTemplate(EventArgs e)
        {
            if (DocumentTemplate != null)
                DocumentTemplate(this, e);
        }

        void IAddinDotCallback.KeepAlive()
        {
        }

        void IAddinDotCallback.DocumentTemplate()
        {
            OnDocumentTemplate(new System.EventArgs());
        }
    }
}
