/*
 * Exercises the API that another .NET add-in in the same Word uses. It finds the handler
 * registered under the MelteRia ProgId, wraps it in DotnetAddInUtilities, adds function entries,
 * aims contexts at a bar and group, and fires the keep-alive and template callbacks. Handler reads
 * the object of the first COM add-in in the Word the base class started, and the tests compare it
 * with what GetCmdBarsHandler returns or create contexts from it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MelteRia;
using COMAddIn = Microsoft.Office.Core.COMAddIn;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    /// <summary>What a .NET add-in loaded beside this one calls.</summary>
    public class ApiTests : AddInTests
    {
        private IAddinDotHandler Handler { get { return (IAddinDotHandler)word.COMAddIns[0].Object; } }

        /// <summary>
        /// Reports version "0.9", so GetCmdBarsHandler rejects it with NotSupportedException, as it
        /// does a plain object registered under the same ProgId.
        /// </summary>
        private class OutdatedHandler : IAddinDotHandler
        {
            public void RegisterCallback(IAddinDotCallback callback) { }
            public string GetVersion() { return "0.9"; }
            public IAddInUtilities GetContextForAddin(Word.Document doc, string commandBar, string group) { return null; }
        }

        private class Callback : IAddinDotCallback
        {
            /// <summary>
            /// Counts KeepAlive calls so the keep-alive test can check that the callback ran
            /// exactly once.
            /// </summary>
            public int KeptAlive;
            public void KeepAlive() { KeptAlive++; }
            public void DocumentTemplate() { }
        }

        [Fact]
        public void GetCmdBarsHandlerFindsOnlyAnUpToDateHandler()
        {
            Assert.Same(Handler, DotnetAddInUtilities.GetCmdBarsHandler(word).Handler);
            Assert.Same(Handler, DotnetAddInUtilities.GetCmdBarsHandler().Handler);
            // A Word with no MelteRia add-in gives null rather than an exception. An add-in whose
            // object is the wrong type or an outdated handler throws instead.
            Assert.Null(DotnetAddInUtilities.GetCmdBarsHandler(new Word.Application()));

            var other = new Word.Application();
            other.COMAddIns.Add(new COMAddIn { ProgId = "MelteRia", Object = new object() });
            Assert.Throws<NotSupportedException>(() => DotnetAddInUtilities.GetCmdBarsHandler(other));
            other.COMAddIns[0].Object = new OutdatedHandler();
            Assert.Throws<NotSupportedException>(() => DotnetAddInUtilities.GetCmdBarsHandler(other));

            // With no running add-in, the overload without a Word instance has nothing to read and
            // throws InvalidOperationException.
            Globals.ThisAddIn = null;
            Assert.Throws<InvalidOperationException>(() => DotnetAddInUtilities.GetCmdBarsHandler());
        }

        [Fact]
        public void WrapperHearsTheTemplatesDialogConfirmed()
        {
            int heard = 0;
            DotnetAddInUtilities.GetCmdBarsHandler(word).DocumentTemplate += (sender, e) => heard++;
            addIn.Click("DocumentTemplate");
            Assert.Equal(1, heard);
        }

        [Fact]
        public void FunctionEntriesCallTheClientsDelegateWithItsData()
        {
            DotnetAddInUtilities utilities = DotnetAddInUtilities.CreateInstance(word.ActiveDocument, Handler);
            var called = new List<object>();
            // The entries are picked in the order Third, First, Second, so the list must read 3,
            // null, "data". This shows that each entry passes its own data, and that an entry
            // added without data passes null.
            utilities.AddCommandRunFunction(called.Add, "First");
            utilities.AddCommandRunFunction(called.Add, "Second", "data");
            utilities.AddCommandRunFunction(called.Add, "Third", 3, "Bold");
            // The bar named after the document has to be shown before its entries can be picked.
            utilities.Utils.ToggleCommandBar("Example.docm");

            Pick("Example.docm Third");
            Pick("Example.docm First");
            Pick("Example.docm Second");

            Assert.Equal(new object[] { 3, null, "data" }, called);
        }

        [Fact]
        public void ContextAimsEntriesAtItsBarAndGroupAndGroupsComeFirst()
        {
            var grouped = (IDotnetAddInUtilities)Handler.GetContextForAddin(word.ActiveDocument, "Tools", "Group");
            var item = grouped.AddCommandRunFunction(data => { }, "Entry", null, null);
            Assert.Equal("Group", item.Group.Header);
            Assert.Equal("Tools", ((CommandBar)item.ListView.Parent).Id);

            ((IDotnetAddInUtilities)Handler.GetContextForAddin(word.ActiveDocument, null, null)).AddCommandRunFunction(data => { }, "Ungrouped", null, null);
            var late = (IDotnetAddInUtilities)Handler.GetContextForAddin(word.ActiveDocument, null, "Late");
            Assert.Throws<InvalidOperationException>(() => late.AddCommandRunFunction(data => { }, "Late", null, null));
        }

        [Fact]
        public void KeepAliveCallsEveryRegisteredKeepAlive()
        {
            var utilities = Handler.GetContextForAddin(word.ActiveDocument, null, null);
            var callback = new Callback();
            int calls = 0;
            Handler.RegisterCallback(callback);
            utilities.RegisterKeepAlive(() => calls++);
            // GetVisibleAny is false until a bar is toggled on.
            Assert.False(utilities.GetVisibleAny());
            utilities.ToggleCommandBar("Example.docm");
            Assert.True(utilities.GetVisibleAny());

            // Reflection calls the private timer handler directly instead of waiting for the
            // timer. One tick has to reach both the delegate registered through the context and
            // the callback registered on the handler.
            typeof(ThisAddIn).GetMethod("keepAlive_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Globals.ThisAddIn, new object[] { null, EventArgs.Empty });

            Assert.Equal(1, calls);
            Assert.Equal(1, callback.KeptAlive);
        }
    }
}
