/*
 * Builds test bars the way a client does. It gets the handler wrapper, subscribes to its
 * DocumentTemplate event and asks the handler for contexts on the active document. The first bar
 * lists every paragraph and character style. The second sorts them into groups by type and adds a
 * group of built-in commands. The third holds two macro entries and a function entry, and its
 * context is kept in DotUtils. Globals.ThisAddIn and an active document must exist before
 * StartTestEnvironment is called.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Diagnostics;

namespace MelteRia
{
    /// <summary>
    /// The debugging set-up that Ribbon_Load starts under a debugger. It acts as a .NET client add-in
    /// would, on the active document, and makes the three bars that the test tab toggles.
    /// </summary>
    internal static class TestHelper
    {
        private static AddinDotWrapper wrapper;

        internal static IAddInUtilities DotUtils { get; private set; }

        internal static void StartTestEnvironment()
        {
            // GetContext goes through wrapper.Handler, so the wrapper must be set before any bar
            // is made.
            wrapper = DotnetAddInUtilities.GetCmdBarsHandler();
            wrapper.DocumentTemplate += new AddinDotWrapper.DocumentTemplateEventHandler(wrapper_DocumentTemplate);
            Document doc = Globals.ThisAddIn.Application.ActiveDocument;

            CommandBar all = GetContext(doc, "All styles mixed").Bar;
            foreach (Style style in doc.Styles)
            {
                AddStyle(all, style);
            }

            CommandBar byType = GetContext(doc, "Styles by type").Bar;
            foreach (Style style in doc.Styles)
            {
                // The group is set before each add, so each entry lands under the group current at
                // that moment. A style of any other type is filed under Character styles here, but
                // AddStyle adds nothing for it.
                byType.TargetGroup = style.Type == WdStyleType.wdStyleTypeParagraph ? "Paragraph styles" : "Character styles";
                AddStyle(byType, style);
            }
            byType.TargetGroup = "Built-ins";
            foreach (string builtIn in new string[] { "Bold", "Italic", "Underline", "Strikethrough", "Subscript", "Superscript", "TextSmallCaps" })
            {
                // The built-in's name serves as the command to run, the caption and the image.
                byType.AddCommand(CommandBarActionType.BuiltIn, builtIn, builtIn, builtIn, null);
            }

            AddInUtilities macros = GetContext(doc, "Macros");
            macros.Bar.AddCommand(CommandBarActionType.Macro, "TestMacro", "TestMacro", null, null);
            // The same macro again, this time run with the argument "Argument" and shown under its
            // own caption.
            macros.Bar.AddCommand(CommandBarActionType.Macro, "TestMacro", "TestMacro with argument", null, "Argument");
            // Goes through DotnetAddInUtilities, as a .NET client would, instead of calling the
            // bar directly.
            new DotnetAddInUtilities(macros).AddCommandRunFunction(new Action<object>(TestFunction), "Test function", "Test data");
            DotUtils = macros;
        }

        private static AddInUtilities GetContext(Document doc, string commandBar)
        {
            // The handler returns the interface, so the result is cast back to get at Bar. A null
            // group means no group.
            return (AddInUtilities)wrapper.Handler.GetContextForAddin(doc, commandBar, null);
        }

        private static void AddStyle(CommandBar bar, Style style)
        {
            // Styles that are neither paragraph nor character styles get no entry.
            if (style.Type == WdStyleType.wdStyleTypeParagraph)
                bar.AddCommand(CommandBarActionType.ApplyParaStyle, style.NameLocal, style.NameLocal, null, null);
            else if (style.Type == WdStyleType.wdStyleTypeCharacter)
                bar.AddCommand(CommandBarActionType.ApplyCharStyle, style.NameLocal, style.NameLocal, null, null);
        }

        private static void TestFunction(object data)
        {
            Debug.WriteLine("TestHelper: function called with " + data);
        }

        private static void wrapper_DocumentTemplate(object sender, EventArgs e)
        {
            Debug.WriteLine("TestHelper: DocumentTemplate");
        }
    }
}
