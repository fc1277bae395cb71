/*
 * Shared base for the xunit test classes: it starts the add-in through Example.Program against a
 * fresh Word.Application and captures everything written to the console, so tests can count the
 * lines Word reports. Each test gets a new instance. The constructor redirects Console.Out before
 * starting the add-in, and Dispose closes any open forms and restores the console. The assembly
 * attribute turns off parallel runs because the console and the add-in's static Globals are shared
 * by the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MelteRia;
using Microsoft.Office.Tools;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Loads the add-in into a stand-in Word as the example does, and reads what Word is asked to do.</summary>
    public abstract class AddInTests : IDisposable
    {
        /// <summary>
        /// Keeps the original writer so Dispose can put it back; without that, later tests and the
        /// runner would keep writing into this test's buffer.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        protected readonly StringWriter output = new StringWriter();
        protected readonly Word.Application word = new Word.Application();
        protected readonly AddInBase addIn;

        protected AddInTests()
        {
            // The redirect comes before Start so that anything the add-in prints while loading is
            // captured too.
            Console.SetOut(output);
            addIn = Example.Program.Start(word);
        }

        public void Dispose()
        {
            // ToList takes a copy first, because disposing a form can change Application.OpenForms
            // while it is being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            Console.SetOut(console);
        }

        protected int Count(string text)
        {
            // Counts only whole lines equal to text, so text must not end in the newline and
            // partial matches are ignored. For example, output "A\nA\nAB\n" gives 2 for "A".
            return output.ToString().Split('\n').Count(line => line == text);
        }

        /// <summary>Picks an entry while message boxes are pressed away as the example does.</summary>
        protected void Pick(string barAndCaption)
        {
            // The timer ticks every 100 ms on the message loop while Pick runs and closes any
            // message box, so a modal box cannot block the test. Disposing it at the end of the
            // using stops the ticks.
            using (Timer messageBoxes = new Timer { Interval = 100, Enabled = true })
            {
                messageBoxes.Tick += (sender, e) => Example.Program.CloseMessageBoxes();
                Example.Program.Pick(barAndCaption);
            }
        }
    }

    public class RibbonTests : AddInTests
    {
        [Fact]
        public void LoadingRegistersTheHandlerAndEveryCallbackIsPublic()
        {
            Assert.IsType<AddinDotHandler>(word.COMAddIns.Single(a => a.ProgId == "MelteRia").Object);
            var xml = XElement.Parse(new Ribbon().GetCustomUI("Microsoft.Word.Document"));
            var callbacks = xml.DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).ToList();
            Assert.Equal(8, callbacks.Count);
            Assert.All(callbacks, callback => Assert.NotNull(typeof(Ribbon).GetMethod(callback.Value)));
        }

        [Fact]
        public void TestTabIsHiddenWithoutDebugger()
        {
            Assert.Throws<InvalidOperationException>(() => addIn.Click("ToggleMacrosCmdBar"));
            Assert.Equal(0, Count("Word shows the tab MelteRia Test"));
        }

        [Fact]
        public void UnderDebuggerTheTestTabTogglesTheTestBars()
        {
            var start = new ProcessStartInfo("mono", "Debugger.exe Example.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write("click ToggleMacrosCmdBar\nclick ToggleStylesAllCmdBar\nshow\npick Macros Test function\nclick ToggleMacrosCmdBar\nshow\n");
                process.StandardInput.Close();
                string shown = process.StandardOutput.ReadToEnd();
                Assert.StartsWith("Word shows the tab MelteRia Test\nMacros:\n    TestMacro\n    TestMacro with argument\n    Test function\nAll styles mixed:\n    Normal\n", shown);
                Assert.Contains("[debug] TestHelper: function called with Test data\nWord gets the focus\nAll styles mixed:\n    Normal\n", shown);
                Assert.DoesNotContain("error", shown);
            }
        }

        [Theory]
        [InlineData(-1, 1)]
        [InlineData(0, 0)]
        public void TemplatesDialogShowsOnceAndOnOkCallsEveryListener(int answer, int calls)
        {
            var other = new Word.Document(word, "Other.dotm");
            Globals.ThisAddIn.Contexts.GetContext(other, null, null);
            word.Documents.Remove(other);
            int called = 0;
            Globals.ThisAddIn.DocumentTemplate.Add(() => { throw new Exception(); });
            Globals.ThisAddIn.DocumentTemplate.Add(() => called++);
            word.DialogAnswer = answer;

            addIn.Click("DocumentTemplate");

            Assert.Equal(1, Count("Word shows the dialog wdDialogToolsTemplates, answered " + answer));
            Assert.Equal(calls, called);
            Assert.Equal(calls == 0, Globals.ThisAddIn.Contexts.Bars.ContainsKey("Other.dotm"));
        }
    }
}
