// Stand-in for Word's object model (Microsoft.Office.Interop.Word), which can't be had here: the members
// that the add-in calls, and what the host side (the example, the tests) needs to play Word. It prints
// what Word is asked to do.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);

    public enum WdWordDialog { wdDialogToolsTemplates = 87 }
    public enum WdStyleType { wdStyleTypeParagraph = 1, wdStyleTypeCharacter = 2 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }

    public class Application
    {
        public Application()
        {
            CommandBars = new CommandBars(this);
            Dialogs = new Dialogs(this);
        }

        public List<Document> Documents { get; } = new List<Document>();
        /// <summary>
        /// With no document open this returns null, unlike Word, which throws a COMException. The
        /// most recently added document counts as active.
        /// </summary>
        public Document ActiveDocument { get { return Documents.Count == 0 ? null : Documents[Documents.Count - 1]; } }
        public Selection Selection { get; } = new Selection();
        public CommandBars CommandBars { get; private set; }
        public COMAddIns COMAddIns { get; } = new COMAddIns();
        public Template NormalTemplate { get; } = new Template();
        public Dialogs Dialogs { get; private set; }
        /// <summary>What a dialog's Show returns, as the user's answer: -1 is OK, 0 cancel.</summary>
        public int DialogAnswer = -1;

        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;

        public object Run(string MacroName)
        {
            return Run(MacroName, null);
        }

        public object Run(string MacroName, object varg1)
        {
            if (ActiveDocument == null || !ActiveDocument.Macros.Contains(MacroName))
                throw new COMException("Unable to run the macro " + MacroName + ".");
            Console.WriteLine("Word runs the macro " + MacroName + (varg1 == null ? "" : "(" + varg1 + ")"));
            return null;
        }

        public void Activate()
        {
            Console.WriteLine("Word gets the focus");
        }

        /// <summary>The host's part: the cursor moves into text of that style.</summary>
        public void MoveSelection(string styleName)
        {
            Selection.Apply(ActiveDocument.Styles.Find(s => s.NameLocal == styleName));
            WindowSelectionChange?.Invoke(Selection);
        }

        internal void OnDocumentChange()
        {
            DocumentChange?.Invoke();
        }
    }

    public class Document
    {
        private readonly Application application;

        public Document(Application application, string name)
        {
            this.application = application;
            Name = name;
            application.Documents.Add(this);
            application.OnDocumentChange();
        }

        public string Name { get; private set; }
        /// <summary>
        /// A plain list here, indexed from 0 by position only, whereas Word's Styles collection
        /// takes a style name or a built-in style constant.
        /// </summary>
        public List<Style> Styles { get; } = new List<Style>();
        public List<string> Macros { get; } = new List<string>();

        public void Close()
        {
            Console.WriteLine("Word closes " + Name);
            application.Documents.Remove(this);
            application.OnDocumentChange();
        }
    }

    public class Style
    {
        public Style(string nameLocal, WdStyleType type)
        {
            NameLocal = nameLocal;
            Type = type;
        }

        public string NameLocal { get; private set; }
        public WdStyleType Type { get; private set; }
        public Font Font { get; } = new Font();
    }

    public class Font
    {
        public int Bold, Italic, StrikeThrough, Subscript, Superscript, SmallCaps;
        public WdUnderline Underline;

        internal Font Copy()
        {
            return (Font)MemberwiseClone();
        }
    }

    public class Paragraphs
    {
        public object Style { get; internal set; }
    }

    public class Selection
    {
        public Paragraphs Paragraphs { get; } = new Paragraphs();
        /// <summary>
        /// Read-only from outside here, whereas in Word, setting Selection.Style applies that
        /// style.
        /// </summary>
        public object Style { get; private set; }
        public Font Font { get; private set; } = new Font();

        /// <summary>A paragraph style sets the paragraph's style, a character style only the text's.</summary>
        internal void Apply(Style style)
        {
            if (style.Type == WdStyleType.wdStyleTypeParagraph)
                Paragraphs.Style = style;
            Style = style;
            Font = style.Font.Copy();
        }
    }

    public class Template
    {
        public bool Saved { get; set; } = true;
    }

    public class Dialogs
    {
        private readonly Application application;

        internal Dialogs(Application application)
        {
            this.application = application;
        }

        public Dialog this[WdWordDialog index] { get { return new Dialog(application, index); } }
    }

    public class Dialog
    {
        private readonly Application application;
        private readonly WdWordDialog type;

        internal Dialog(Application application, WdWordDialog type)
        {
            this.application = application;
            this.type = type;
        }

        public int Show()
        {
            Console.WriteLine("Word shows the dialog " + type + ", answered " + application.DialogAnswer);
            return application.DialogAnswer;
        }
    }
}
