using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Word = Microsoft.Office.Interop.Word;

namespace Example
{
    /// <summary>
    /// Does Word's part and no more: makes a stand-in Word with one document, loads the add-in through the
    /// stand-in VSTO runtime, then does what each line of standard input asks: "click control-id",
    /// "select style", "pick bar caption", "answer n" (what the next dialog returns), "show" (the visible
    /// panes' entries, * marking the highlighted ones) and "close" (closes the document).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Word.Application word = new Word.Application();
            AddInBase addIn = Start(word);
            Timer messageBoxes = new Timer { Interval = 100, Enabled = true };
            messageBoxes.Tick += (sender, e) => CloseMessageBoxes();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Do(word, addIn, line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
                Application.DoEvents();
            }
        }

        /// <summary>Word with one document, and the add-in loaded into it.</summary>
        public static AddInBase Start(Word.Application word)
        {
            Word.Document doc = new Word.Document(word, "Example.docm");
            doc.Styles.Add(new Word.Style("Normal", Word.WdStyleType.wdStyleTypeParagraph));
            doc.Styles.Add(new Word.Style("Heading 1", Word.WdStyleType.wdStyleTypeParagraph));
            doc.Styles.Add(new Word.Style("Quote", Word.WdStyleType.wdStyleTypeParagraph));
            doc.Styles.Add(new Word.Style("Strong", Word.WdStyleType.wdStyleTypeCharacter));
            doc.Styles.Add(new Word.Style("Emphasis", Word.WdStyleType.wdStyleTypeCharacter));
            doc.Styles[1].Font.Bold = -1;
            doc.Styles[2].Font.Italic = -1;
            doc.Styles[3].Font.Bold = -1;
            doc.Styles[4].Font.Italic = -1;
            doc.Macros.Add("TestMacro");
            word.MoveSelection("Normal");
            return AddInBase.Load(word, typeof(MelteRia.ThisAddIn), "MelteRia");
        }

        public static void Do(Word.Application word, AddInBase addIn, string line)
        {
            string[] words = line.Split(new char[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "click": addIn.Click(rest); break;
                case "select": word.MoveSelection(rest); break;
                case "pick": Pick(rest); break;
                case "answer": word.DialogAnswer = int.Parse(rest); break;
                case "show": Show(); break;
                case "close": word.ActiveDocument.Close(); break;
                default: Console.WriteLine("unknown: " + line); break;
            }
        }

        /// <summary>The visible panes, each with its list of entries.</summary>
        public static ILookup<string, ListView> Panes()
        {
            return Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Controls.Count > 0 && f.Controls[0] is MelteRia.CommandBar)
                .ToLookup(f => f.Text, f => f.Controls[0].Controls.Cast<Control>().OfType<ListView>().First(l => l.Visible));
        }

        /// <summary>A click on the entry of a visible pane.</summary>
        public static void Pick(string barAndCaption)
        {
            foreach (var pane in Panes().Where(p => barAndCaption.StartsWith(p.Key + " ")))
            {
                ListView entries = pane.First();
                ListViewItem item = entries.Items.Cast<ListViewItem>().First(i => i.Text == barAndCaption.Substring(pane.Key.Length + 1));
                item.Selected = true;
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(entries, new object[] { EventArgs.Empty });
                return;
            }
            throw new ArgumentException("no visible pane shows " + barAndCaption);
        }

        private static void Show()
        {
            foreach (var pane in Panes())
            {
                Console.WriteLine(pane.Key + ":");
                foreach (ListViewItem item in pane.First().Items)
                {
                    Console.WriteLine((item.BackColor == item.ListView.BackColor ? "    " : "  * ") + (item.Group == null ? "" : "[" + item.Group.Header + "] ") + item.Text);
                }
            }
        }

        /// <summary>Prints the text of each open message box and presses its button; Mono's message box keeps its text in msgbox_text.</summary>
        public static void CloseMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                Console.WriteLine("message box: " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                ((Button)box.Controls[0]).PerformClick();
            }
        }
    }
}
