using Microsoft.Office.Interop.Word;
using System.Collections.Generic;

namespace MelteRia
{
    /// <summary>
    /// The contexts of the add-in documents, and their bars by name.
    /// </summary>
    internal class Contexts
    {
        internal Dictionary<string, CommandBar> Bars = new Dictionary<string, CommandBar>();
        private List<AddInUtilities> contexts = new List<AddInUtilities>();

        /// <summary>
        /// A context aimed at the bar commandBar (null: the bar named after the document), made with its
        /// pane when it does not exist yet, and the group group (null: none).
        /// </summary>
        internal AddInUtilities GetContext(Document doc, string commandBar, string group)
        {
            string name = commandBar ?? doc.Name;
            CommandBar bar;
            if (!Bars.TryGetValue(name, out bar))
            {
                bar = new CommandBar(name);
                bar.Pane = Globals.ThisAddIn.CustomTaskPanes.Add(bar, name);
                Bars.Add(name, bar);
            }
            AddInUtilities context = new AddInUtilities(doc, bar, group);
            contexts.Add(context);
            return context;
        }

        /// <summary>
        /// Drops the contexts whose add-in document is no longer open, and the bars that no context
        /// uses any more, with their panes.
        /// </summary>
        internal void Application_DocumentChange()
        {
            List<Document> open = new List<Document>();
            foreach (Document doc in Globals.ThisAddIn.Application.Documents)
            {
                open.Add(doc);
            }
            contexts.RemoveAll(context => !open.Contains(context.Doc));
            foreach (string name in new List<string>(Bars.Keys))
            {
                if (!contexts.Exists(context => context.Bar == Bars[name]))
                {
                    Globals.ThisAddIn.CustomTaskPanes.Remove(Bars[name].Pane);
                    Bars.Remove(name);
                }
            }
        }
    }
}
