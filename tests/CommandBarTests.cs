/*
 * Checks the test command bars that TestHelper.StartTestEnvironment builds in the constructor,
 * driving them through TestHelper.DotUtils and reading the shown panes from Example.Program.Panes.
 * Visible lists the names of the shown bars in sorted order. Highlighted lists the entries in a
 * bar's first pane whose back color differs from the list view's, which is how a highlighted entry
 * is detected.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelteRia;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    /// <summary>The test bars, made by TestHelper as Ribbon_Load makes them under a debugger.</summary>
    public class CommandBarTests : AddInTests
    {
        public CommandBarTests()
        {
            TestHelper.StartTestEnvironment();
        }

        private static string[] Visible()
        {
            // Sorting makes the result independent of the order the panes were opened in.
            return Example.Program.Panes().Select(p => p.Key).OrderBy(k => k).ToArray();
        }

        private static string[] Highlighted(string bar)
        {
            return Example.Program.Panes()[bar].First().Items.Cast<ListViewItem>().Where(i => i.BackColor != i.ListView.BackColor).Select(i => i.Text).ToArray();
        }

        [Fact]
        public void BarsToggleOneByOneAndAll()
        {
            TestHelper.DotUtils.ToggleCommandBar("Macros");
            Assert.Equal(new[] { "Macros" }, Visible());
            // With one bar shown, ToggleAll hides everything. With none shown, it shows all three
            // bars.
            TestHelper.DotUtils.ToggleAll();
            Assert.Empty(Visible());
            TestHelper.DotUtils.ToggleAll();
            Assert.Equal(new[] { "All styles mixed", "Macros", "Styles by type" }, Visible());
            TestHelper.DotUtils.ToggleCommandBar("Macros");
            Assert.Equal(new[] { "All styles mixed", "Styles by type" }, Visible());
        }

        [Fact]
        public void ResetPutsEveryPaneFloatingAtItsAutoSize()
        {
            TestHelper.DotUtils.ToggleAll();
            TestHelper.DotUtils.ClearArrangeInformation();
            Assert.Equal(3, Globals.ThisAddIn.Contexts.Bars.Count);
            foreach (CommandBar bar in Globals.ThisAddIn.Contexts.Bars.Values)
            {
                Assert.Equal(Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionFloating, bar.Pane.DockPosition);
                Assert.Equal(bar.GetAutoSize(), new Point(bar.Pane.Width, bar.Pane.Height));
            }
        }

        [Fact]
        public void StyleEntryAppliesTheStyleThroughARebuiltButtonAndKeepsNormalSaved()
        {
            TestHelper.DotUtils.ToggleCommandBar("All styles mixed");
            // Deleting the MelteRia command bar first makes the entry rebuild the button it
            // applies the style through. The normal template must still count as saved afterwards.
            word.CommandBars["MelteRia"].Delete();

            Pick("All styles mixed Heading 1");

            Assert.Equal("Heading 1", ((Word.Style)word.Selection.Paragraphs.Style).NameLocal);
            Assert.True(word.NormalTemplate.Saved);
            Assert.EndsWith("Word applies the style Heading 1\nWord gets the focus\n", output.ToString());
            Assert.Equal(new[] { "Heading 1" }, Highlighted("All styles mixed"));
        }

        [Fact]
        public void BuiltInEntryRunsItAndHighlightsTheFontFlag()
        {
            TestHelper.DotUtils.ToggleCommandBar("Styles by type");

            Pick("Styles by type Underline");

            Assert.EndsWith("Word runs the built-in Underline\nWord gets the focus\n", output.ToString());
            // Normal stays highlighted along with Underline because the selected paragraph keeps
            // the Normal style.
            Assert.Equal(new[] { "Normal", "Underline" }, Highlighted("Styles by type"));
        }

        [Fact]
        public void MacroEntriesRunTheMacroOrShowTheError()
        {
            TestHelper.DotUtils.ToggleCommandBar("Macros");
            Pick("Macros TestMacro");
            Pick("Macros TestMacro with argument");
            // With the macros cleared, the third pick shows an error message box, which the timer
            // in Pick closes. Word still gets the focus after each of the three picks.
            word.ActiveDocument.Macros.Clear();
            Pick("Macros TestMacro");

            Assert.Equal(1, Count("Word runs the macro TestMacro"));
            Assert.Equal(1, Count("Word runs the macro TestMacro(Argument)"));
            Assert.Equal(1, Count("message box: Unable to run the macro TestMacro."));
            Assert.Equal(3, Count("Word gets the focus"));
        }

        [Fact]
        public void MovingTheSelectionHighlightsItsStylesAndFontFlags()
        {
            TestHelper.DotUtils.ToggleCommandBar("Styles by type");
            word.MoveSelection("Strong");
            // Strong highlights the paragraph style Normal, the character style Strong and the
            // Bold flag. Emphasis inside a Quote paragraph highlights both styles plus Italic.
            Assert.Equal(new[] { "Normal", "Strong", "Bold" }, Highlighted("Styles by type"));
            word.MoveSelection("Quote");
            Assert.Equal(new[] { "Quote", "Italic" }, Highlighted("Styles by type"));
            word.MoveSelection("Emphasis");
            Assert.Equal(new[] { "Quote", "Emphasis", "Italic" }, Highlighted("Styles by type"));
        }

        [Fact]
        public void ClosingTheDocumentDropsItsBarsAndPanes()
        {
            TestHelper.DotUtils.ToggleAll();
            // Closing the document removes its bars from Contexts.Bars and closes their panes.
            word.ActiveDocument.Close();
            Assert.Empty(Globals.ThisAddIn.Contexts.Bars);
            Assert.Empty(Visible());
        }
    }
}
