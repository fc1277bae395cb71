namespace MelteRia
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Microsoft.Office.Interop.Word.Application Application;

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.HostApplication;
            Globals.ThisAddIn = this;
            this.CustomTaskPanes = new Microsoft.Office.Tools.CustomTaskPaneCollection();
            this.InternalStartup();
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        private static ThisAddIn _ThisAddIn;

        internal static ThisAddIn ThisAddIn
        {
            get { return _ThisAddIn; }
            set { _ThisAddIn = value; }
        }
    }
}
