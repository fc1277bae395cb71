// Stand-in for Office's ribbon, COM add-in and command bar types (Microsoft.Office.Core) and for
// stdole.IPictureDisp, which can't be had here: the members that the add-in calls. It prints what Word is
// asked to do.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public enum MsoCTPDockPosition { msoCTPDockPositionRight = 2, msoCTPDockPositionFloating = 4 }
    public enum MsoControlType { msoControlButton = 1 }

    public class COMAddIn
    {
        public string ProgId { get; set; }
        public object Object { get; set; }
    }

    public class COMAddIns : List<COMAddIn>
    {
    }

    public class CommandBars
    {
        private readonly Application application;
        private readonly List<CommandBar> bars = new List<CommandBar>();

        internal CommandBars(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// An integer index throws InvalidCastException here, whereas Office also accepts a bar's
        /// position.
        /// </summary>
        public CommandBar this[object Index] { get { return bars.Find(b => b.Name == (string)Index); } }

        /// <summary>
        /// Position, MenuBar and Temporary are ignored here; in Office they place the bar and make
        /// it temporary.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(application, (string)Name);
            bars.Add(bar);
            return bar;
        }

        /// <summary>A blank placeholder picture; its Handle is a bitmap handle, 64 bits wide under Mono.</summary>
        public stdole.IPictureDisp GetImageMso(string idMso, int Width, int Height)
        {
            return new Picture { Handle = new Bitmap(Width, Height).GetHbitmap().ToInt64() };
        }

        /// <summary>
        /// Only the ids listed below have any effect here; any other idMso only prints, whereas
        /// Office runs the built-in control with that id.
        /// </summary>
        public void ExecuteMso(string idMso)
        {
            Console.WriteLine("Word runs the built-in " + idMso);
            var font = application.Selection.Font;
            switch (idMso)
            {
                case "Bold": font.Bold = ~font.Bold; break;
                case "Italic": font.Italic = ~font.Italic; break;
                case "Strikethrough": font.StrikeThrough = ~font.StrikeThrough; break;
                case "Subscript": font.Subscript = ~font.Subscript; break;
                case "Superscript": font.Superscript = ~font.Superscript; break;
                case "TextSmallCaps": font.SmallCaps = ~font.SmallCaps; break;
                case "Underline": font.Underline = font.Underline == WdUnderline.wdUnderlineSingle ? WdUnderline.wdUnderlineNone : WdUnderline.wdUnderlineSingle; break;
                case "DocumentTemplate": application.Dialogs[WdWordDialog.wdDialogToolsTemplates].Show(); break;
            }
        }

        private class Picture : stdole.IPictureDisp
        {
            public long Handle { get; set; }
        }
    }

    public class CommandBar
    {
        internal CommandBar(Application application, string name)
        {
            Name = name;
            Controls = new CommandBarControls(application, this);
        }

        public string Name { get; private set; }
        public CommandBarControls Controls { get; private set; }
        internal bool Deleted { get; private set; }

        public void Delete()
        {
            Deleted = true;
        }
    }

    public class CommandBarControls
    {
        private readonly Application application;
        private readonly CommandBar bar;

        internal CommandBarControls(Application application, CommandBar bar)
        {
            this.application = application;
            this.bar = bar;
        }

        public CommandBarButton Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            return new CommandBarButton(application, bar);
        }
    }

    /// <summary>Word's built-in style command: Execute applies the style named in Parameter to the selection.</summary>
    public class CommandBarButton
    {
        private readonly Application application;
        private readonly CommandBar bar;
        private string parameter;

        internal CommandBarButton(Application application, CommandBar bar)
        {
            this.application = application;
            this.bar = bar;
        }

        public string Parameter
        {
            get { return parameter; }
            set
            {
                if (bar.Deleted)
                    throw new COMException("The command bar " + bar.Name + " was deleted.");
                parameter = value;
                application.NormalTemplate.Saved = false;
            }
        }

        public void Execute()
        {
            Console.WriteLine("Word applies the style " + parameter);
            application.Selection.Apply(application.ActiveDocument.Styles.Find(s => s.NameLocal == parameter));
        }
    }
}

namespace stdole
{
    public interface IPictureDisp
    {
        long Handle { get; }
    }
}
