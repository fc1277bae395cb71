/*
 * Links one add-in document to a shared bar. Each instance holds a document, the bar it was made
 * for and a group name, while the methods that show, hide or resize bars act on every bar in
 * Globals.ThisAddIn.Contexts, not just their own. Keep-alive actions go into the add-in's
 * KeepAlive list, which its timer calls. Commands are added to the context's bar under the
 * context's group.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelteRia
{
    /// <summary>
    /// The context of an add-in document: its commands go to one bar and group.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class AddInUtilities : StandardOleMarshalObject, IAddInUtilities, IDotnetAddInUtilities
    {
        /// <summary>
        /// Contexts.Application_DocumentChange reads this to drop the context once its document is
        /// no longer among the open documents.
        /// </summary>
        internal Document Doc { get; private set; }
        internal CommandBar Bar { get; private set; }
        private string group;

        internal AddInUtilities(Document doc, CommandBar bar, string group)
        {
            Doc = doc;
            Bar = bar;
            this.group = group;
        }

        public void RegisterKeepAlive(Action keepAlive)
        {
            Globals.ThisAddIn.KeepAlive.Add(keepAlive);
        }

        public bool GetVisibleAny()
        {
            foreach (CommandBar bar in Globals.ThisAddIn.Contexts.Bars.Values)
            {
                if (bar.Pane.Visible)
                    return true;
            }
            return false;
        }

        public void ToggleCommandBar(string commandBar)
        {
            // The Dictionary indexer throws KeyNotFoundException when no bar of that name exists.
            Microsoft.Office.Tools.CustomTaskPane pane = Globals.ThisAddIn.Contexts.Bars[commandBar].Pane;
            pane.Visible = !pane.Visible;
        }

        public void ToggleAll()
        {
            // This is decided once, before the loop. If even one bar is visible, every bar is
            // hidden, including the ones that were already hidden.
            bool show = !GetVisibleAny();
            foreach (CommandBar bar in Globals.ThisAddIn.Contexts.Bars.Values)
            {
                bar.Pane.Visible = show;
            }
        }

        public void ClearArrangeInformation()
        {
            foreach (CommandBar bar in Globals.ThisAddIn.Contexts.Bars.Values)
            {
                // GetAutoSize needs at least one command.
                if (bar.CommandCount == 0)
                    continue;
                Point size = bar.GetAutoSize();
                bar.Pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionFloating;
                bar.Pane.Width = size.X;
                bar.Pane.Height = size.Y;
            }
        }

        public ListViewItem AddCommandRunFunction(Action<object> function, string caption, object data, string image)
        {
            // Several contexts can share this bar and name different groups, so the group is set
            // again before every add. A null group means the entry goes into no group.
            Bar.TargetGroup = group;
            return Bar.AddCommand(function, caption, data, image);
        }
    }
}
