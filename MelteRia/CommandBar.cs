/*
 * A Word task-pane control that lists commands in a ListView and runs the clicked one: it applies
 * a paragraph or character style, runs an Office built-in command, runs a macro or calls a
 * delegate. AddCommand appends each item to the visible list and to a hidden clone list, and
 * records the item's index by style name or built-in id. The constructor that takes an id
 * subscribes to Word's selection changes, and that handler uses those index maps to highlight the
 * items matching the selection's styles and font toggles. GetAutoSize measures the hidden clone to
 * suggest a pane size. TargetGroup must be set before adding the commands that belong to that
 * group.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelteRia {
    public class CommandBar : UserControl {

        /// <summary>
        /// Builds the child controls only; without the id constructor, no selection-change
        /// subscription is made and highlights never follow the selection.
        /// </summary>
        public CommandBar() {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that uiCommands exists before the selection handler can run.
        /// </summary>
        public CommandBar(string id) : this() {
            Id = id;
            Globals.ThisAddIn.Application.WindowSelectionChange += Application_WindowSelectionChange;
        }

        /// <summary>
        /// The getter returns the current group's header. The setter finds the group by header or
        /// creates it, and commands added afterwards go into that group; a null or empty value
        /// makes later commands ungrouped.
        /// </summary>
        public string TargetGroup {
            get {
                return targetGroup == null ? null : targetGroup.Header;
            }
            set {
                if (string.IsNullOrEmpty(value)) {
                    targetGroup = null;
                    return;
                }

                ListViewGroup newTargetGroup = null;
                foreach (ListViewGroup group in uiCommands.Groups) {
                    if (group.Header == value) {
                        newTargetGroup = group;
                        break;
                    }
                }
                // A new group is refused only while the list has items but no groups yet, meaning
                // ungrouped commands already exist; once a group exists, more can be added at any
                // time.
                if (newTargetGroup == null) {
                    // Groups MUST be set before any items are added!
                    if (uiCommands.Groups.Count == 0 && uiCommands.Items.Count > 0) {
                        throw new InvalidOperationException("Group must be set before commands are added!");
                    }
                    newTargetGroup = new ListViewGroup(value);
                    newTargetGroup.Name = value;
                    this.uiCommands.Groups.Add(newTargetGroup);
                    // The clone group is keyed by the same name, so AddCommand can look it up
                    // through targetGroup.Name.
                    this.uiCommandsClone.Groups.Add(value, value);
                }

                this.targetGroup = newTargetGroup;
            }
        }

        private ListViewGroup targetGroup;
        /// <summary>
        /// Maps a style's NameLocal to its item index in uiCommands.Items; indexes stay valid
        /// because items are only ever appended.
        /// </summary>
        private Dictionary<string, int> paraStyleIndexes = new Dictionary<string, int>();
        private Dictionary<string, int> charStyleIndexes = new Dictionary<string, int>();
        /// <summary>
        /// Keys are ExecuteMso control ids; only the seven ids handled in SetHighlights ever change
        /// highlight state.
        /// </summary>
        private Dictionary<string, int> builtinIndexes = new Dictionary<string, int>();

        private Color ListNormal;
        /// <summary>
        /// Background of highlighted items; removing a highlight restores the owning ListView's
        /// BackColor.
        /// </summary>
        private Color ListHighlight = Color.LightSkyBlue;
        /// <summary>
        /// Extra width and height added by GetAutoSize, set to (10, 30) on first use.
        /// </summary>
        private Point? Borders;

        public string Id { get; private set; }
        internal int CommandCount { get { return uiCommands.Items.Count; } }
        public Microsoft.Office.Tools.CustomTaskPane Pane { get; set; }
        /// <summary>
        /// Null means the last refresh finished. True means it failed before style names were read.
        /// False means it failed after that point. While it holds a value, the next selection
        /// change skips clearing old highlights.
        /// </summary>
        private bool? SuppressHighlights;


        /// <summary>
        /// Sel is not read, so uiCommands_Click can call this with null. Style highlights are only
        /// ever switched on by SetHighlights, so the clearing loop is what switches them off.
        /// </summary>
        private void Application_WindowSelectionChange(Microsoft.Office.Interop.Word.Selection Sel) {
            // Clear any existing highlights first
            if (!SuppressHighlights.HasValue) {
                foreach (ListViewItem item in uiCommands.Items) {
                    this.SetHighlight(item, false);
                }
            }
            try {
                SuppressHighlights = null;
                this.SetHighlights();
                SuppressHighlights = null;
            } catch {
                if (!this.SuppressHighlights.HasValue) {
                    this.SuppressHighlights = true;
                }
            }
        }

        /// <summary>
        /// Does nothing when no document is open. Style items are only turned on here, while
        /// built-in items are set on or off explicitly.
        /// </summary>
        private void SetHighlights() {
            if (Globals.ThisAddIn.Application.Documents.Count > 0
                && Globals.ThisAddIn.Application.ActiveDocument != null
                ) {
                Microsoft.Office.Interop.Word.Selection selObj = Globals.ThisAddIn.Application.Selection;
                // If Style does not return a Style object, the cast yields null, NameLocal throws,
                // and the caller's catch sets SuppressHighlights to true.
                string parastyle = (selObj.Paragraphs.Style as Microsoft.Office.Interop.Word.Style).NameLocal;
                string charstyle = (selObj.Style as Microsoft.Office.Interop.Word.Style).NameLocal;

                // Marks that the style names were read, so a later failure leaves
                // SuppressHighlights false rather than true.
                this.SuppressHighlights = false;

                int targetIndex;
                if (!string.IsNullOrEmpty(parastyle)) {
                    if (paraStyleIndexes.TryGetValue(parastyle, out targetIndex)) {
                        SetHighlight(this.uiCommands.Items[targetIndex], true);
                    }
                }
                if (!string.IsNullOrEmpty(charstyle)) {
                    if (charStyleIndexes.TryGetValue(charstyle, out targetIndex)) {
                        SetHighlight(this.uiCommands.Items[targetIndex], true);
                    }
                }
                foreach (var kvp in this.builtinIndexes) {
                    switch (kvp.Key) {
                        case "Bold":
                            // Word reports a true font flag as -1, so a mixed or off value leaves
                            // the item unhighlighted.
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.Bold == -1);
                            break;
                        case "Italic":
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.Italic == -1);
                            break;
                        case "Strikethrough":
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.StrikeThrough == -1);
                            break;
                        case "Subscript":
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.Subscript == -1);
                            break;
                        case "Superscript":
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.Superscript == -1);
                            break;
                        case "TextSmallCaps":
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.SmallCaps == -1);
                            break;
                        case "Underline":
                            // Only single underline matches; double or other underline styles
                            // leave the item unhighlighted.
                            SetHighlight(this.uiCommands.Items[kvp.Value], selObj.Font.Underline == WdUnderline.wdUnderlineSingle);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void CommandBar_Resize(object sender, EventArgs e) {
            // Fills the width minus scrollbar and a 5 px margin, e.g. width 200 with a 17 px
            // scrollbar gives 178, so no horizontal scrollbar appears.
            this.uiCommands.Columns[0].Width = this.uiCommands.Width - SystemInformation.VerticalScrollBarWidth - 5;
        }
        private void SetHighlight(ListViewItem item, bool highlight) {
            // The item must already belong to a ListView, since its BackColor is used as the
            // normal colour.
            item.BackColor = highlight ? this.ListHighlight : item.ListView.BackColor;
        }


        /// <summary>
        /// Creates a Function item with a null parameter and argument, then stores the delegate and
        /// its data in the item's Tag.
        /// </summary>
        internal ListViewItem AddCommand(Action<object> function, string caption, object data, string image) {
            ListViewItem newItem = this.AddCommand(CommandBarActionType.Function, null, caption, image, null);
            CommandBarActionInfo info = (CommandBarActionInfo)newItem.Tag;
            info.Function = function;
            info.FunctionData = data;
            return newItem;
        }
        /// <summary>
        /// The Tag holds what uiCommands_Click needs to run the command; parameter is the style
        /// name, built-in id or macro name, depending on action.
        /// </summary>
        internal ListViewItem AddCommand(CommandBarActionType action, string parameter, string caption, string image, string argument) {
            ListViewItem newItem = new ListViewItem();
            CommandBarActionInfo info = new CommandBarActionInfo();
            info.Action = action;
            info.ActionParam = parameter;
            info.Argument1 = argument;
            newItem.Tag = info;

            newItem.Text = caption;
            newItem.Group = this.targetGroup;
            if (!string.IsNullOrEmpty(image)) {
                // Both lists share imagesSmall, so GetImageMso runs only once per image id, and
                // each later command reuses the cached bitmap by key.
                if (!this.uiCommands.SmallImageList.Images.ContainsKey(image)) {
                    var imageObj = Globals.ThisAddIn.Application.CommandBars.GetImageMso(image, 16, 16);
                    Bitmap bmp = Image.FromHbitmap(new IntPtr(imageObj.Handle));
                    this.uiCommands.SmallImageList.Images.Add(image, bmp);
                }
            }
            newItem.ImageKey = image;

            // Groups are shown once any group exists, and the clone copies the setting so its
            // measured layout matches.
            this.uiCommands.ShowGroups = (this.uiCommands.Groups.Count > 0);
            this.uiCommandsClone.ShowGroups = this.uiCommands.ShowGroups;

            ListViewItem cloneItem = new ListViewItem();
            cloneItem.Text = newItem.Text;
            cloneItem.ImageKey = newItem.ImageKey;
            // The clone item goes into the group of the same name, so both lists hold the same
            // items in the same order.
            cloneItem.Group = (this.targetGroup == null ? null : this.uiCommandsClone.Groups[this.targetGroup.Name]);
            this.uiCommandsClone.Items.Add(cloneItem);

            // The index recorded below is the item's position in uiCommands, which SetHighlights
            // uses to find it again.
            int index = this.uiCommands.Items.Add(newItem).Index;
            if (action == CommandBarActionType.ApplyCharStyle) {
                // parameter is a dictionary key here, so style and built-in commands need a non-null
                // parameter. A repeated key keeps the first index.
                if (!this.charStyleIndexes.ContainsKey(parameter)) {
                    this.charStyleIndexes.Add(parameter, index);
                }
            } else if (action == CommandBarActionType.ApplyParaStyle) {
                if (!this.paraStyleIndexes.ContainsKey(parameter)) {
                    this.paraStyleIndexes.Add(parameter, index);
                }
            } else if (action == CommandBarActionType.BuiltIn) {
                if (!this.builtinIndexes.ContainsKey(parameter)) {
                    this.builtinIndexes.Add(parameter, index);
                }
            }
            return newItem;
        }

        /// <summary>
        /// Only the first selected item runs; clearing the selection keeps the row from staying
        /// selected, so the same row can be clicked again.
        /// </summary>
        private void uiCommands_Click(object sender, EventArgs e) {
            if (this.uiCommands.SelectedItems.Count == 0) return;
            CommandBarActionInfo info = (CommandBarActionInfo)this.uiCommands.SelectedItems[0].Tag;
            this.uiCommands.SelectedItems.Clear();
            switch (info.Action) {
                case CommandBarActionType.ApplyCharStyle:
                    SetSelectionStyle(info.ActionParam, false);
                    break;
                case CommandBarActionType.ApplyParaStyle:
                    SetSelectionStyle(info.ActionParam, true);
                    break;
                case CommandBarActionType.BuiltIn:
                    try {
                        // Failures of a built-in command are ignored without any message.
                        Globals.ThisAddIn.Application.CommandBars.ExecuteMso(info.ActionParam);
                    } catch (Exception) { }
                    break;
                case CommandBarActionType.Macro:
                    try {
                        // Argument1 is the argument given to AddCommand.
                        if (info.Argument1 == null) {
                            Globals.ThisAddIn.Application.Run(info.ActionParam);
                        } else {
                            Globals.ThisAddIn.Application.Run(info.ActionParam, info.Argument1);
                        }
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                case CommandBarActionType.Function:
                    try {
                        info.Function(info.FunctionData);
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                default:
                    throw new Exception("Unsupported action");
            }
            // Give the focus back to the Word Window to not interrupt the work-flow to much.
            Globals.ThisAddIn.Application.Activate();
            // Refreshes highlights at once, since the command may change formatting without moving
            // the selection.
            Application_WindowSelectionChange(null);
        }
        /// <summary>
        /// Only returns focus to Word; the first click of the double click already ran the command.
        /// </summary>
        private void uiCommands_DoubleClick(object sender, EventArgs e) {
            Globals.ThisAddIn.Application.Activate();
        }
        /// <summary>
        /// Applies a style through the add-in's StyleApplyButton. Setting its Parameter is tried at
        /// most twice, and after the first failure SetupStyleApplyButton(true) is called before the
        /// retry.
        /// </summary>
        private void SetSelectionStyle(string style, bool parastyle) {
            bool wasSaved = Globals.ThisAddIn.Application.NormalTemplate.Saved;
            for (int i = 0; i < 2; i++) {
                try {
                    Globals.ThisAddIn.StyleApplyButton.Parameter = style;
                } catch {
                    Globals.ThisAddIn.SetupStyleApplyButton(true);
                    continue;
                }
                break;
            }
            // Restores the Normal template's Saved flag as it was before the parameter change, so
            // that change does not leave it marked as modified.
            Globals.ThisAddIn.Application.NormalTemplate.Saved = wasSaved;
            Globals.ThisAddIn.StyleApplyButton.Execute();
        }

        /// <summary>
        /// Grows the hidden clone 10 px at a time from 40 px high until the last item has the same
        /// Y position after scrolling to the first item and to the last, meaning all items fit. It
        /// needs at least one command, and it relies on the clone having the same item count as
        /// uiCommands.
        /// </summary>
        internal Point GetAutoSize() {
            int lastPosAtTop = 0;
            // The two start values differ so the loop runs at least once.
            int lastPosAtEnd = 1;
            int last = this.uiCommands.Items.Count - 1;

            if (this.Borders == null) {
                this.Borders = new Point(10, 30);
            }
            this.uiCommandsClone.BeginUpdate();
            this.uiCommandsClone.Width = 40;
            this.uiCommandsClone.Height = 40;
            while (lastPosAtTop != lastPosAtEnd) {
                this.uiCommandsClone.Height = this.uiCommandsClone.Height + 10;

                this.uiCommandsClone.Items[0].EnsureVisible();
                lastPosAtTop = this.uiCommandsClone.Items[last].Position.Y;

                this.uiCommandsClone.Items[last].EnsureVisible();
                lastPosAtEnd = this.uiCommandsClone.Items[last].Position.Y;
            }
            this.uiCommandsClone.Height += SystemInformation.HorizontalScrollBarHeight; // Compensates whole-text-not-shown
            this.uiCommandsClone.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            this.uiCommandsClone.Width = this.uiCommandsClone.Columns[0].Width + SystemInformation.VerticalScrollBarWidth + 5; // Compensates text-mixes-with-scroll
            this.uiCommandsClone.Top = 0;
            this.uiCommandsClone.Left = 50;
            this.uiCommandsClone.EndUpdate();
            // With the default Borders, returns the clone's width plus 10 and its height plus 30.
            return new Point(this.uiCommandsClone.Width + this.Borders.Value.X, this.uiCommandsClone.Height + this.Borders.Value.Y);
        }


        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // Unsubscribes only when Id is set, mirroring the subscription made by the id
            // constructor.
            if (disposing && Id != null) {
                Globals.ThisAddIn.Application.WindowSelectionChange -= Application_WindowSelectionChange;
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        #region Component Designer Code

        /// <summary>
        /// uiCommands fills the control and runs commands on click. uiCommandsClone stays invisible
        /// and shares the same image list, so it lays out items just like uiCommands.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.uiCommands = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imagesSmall = new System.Windows.Forms.ImageList(this.components);
            this.uiCommandsClone = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // uiCommands
            // 
            this.uiCommands.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.uiCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiCommands.FullRowSelect = true;
            this.uiCommands.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.uiCommands.HideSelection = false;
            this.uiCommands.Location = new System.Drawing.Point(0, 0);
            this.uiCommands.MultiSelect = false;
            this.uiCommands.Name = "uiCommands";
            this.uiCommands.Size = new System.Drawing.Size(150, 150);
            this.uiCommands.SmallImageList = this.imagesSmall;
            this.uiCommands.TabIndex = 0;
            this.uiCommands.UseCompatibleStateImageBehavior = false;
            this.uiCommands.View = System.Windows.Forms.View.Details;
            this.uiCommands.Click += new System.EventHandler(this.uiCommands_Click);
            this.uiCommands.DoubleClick += new System.EventHandler(this.uiCommands_DoubleClick);
            // 
            // imagesSmall
            // 
            this.imagesSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.imagesSmall.ImageSize = new System.Drawing.Size(16, 16);
            this.imagesSmall.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // uiCommandsClone
            // 
            this.uiCommandsClone.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.uiCommandsClone.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.uiCommandsClone.FullRowSelect = true;
            this.uiCommandsClone.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.uiCommandsClone.HideSelection = false;
            this.uiCommandsClone.Location = new System.Drawing.Point(92, 103);
            this.uiCommandsClone.MultiSelect = false;
            this.uiCommandsClone.Name = "uiCommandsClone";
            this.uiCommandsClone.Size = new System.Drawing.Size(67, 63);
            this.uiCommandsClone.SmallImageList = this.imagesSmall;
            this.uiCommandsClone.TabIndex = 1;
            this.uiCommandsClone.UseCompatibleStateImageBehavior = false;
            this.uiCommandsClone.View = System.Windows.Forms.View.Details;
            this.uiCommandsClone.Visible = false;
            // 
            // CommandBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.uiCommandsClone);
            this.Controls.Add(this.uiCommands);
            this.Name = "CommandBar";
            this.Resize += new System.EventHandler(this.CommandBar_Resize);
            this.ResumeLayout(false);

        }


        #endregion

        private ImageList imagesSmall;
        private ColumnHeader columnHeader1;
        private ListView uiCommands;
        /// <summary>
        /// Mirrors the visible list only so GetAutoSize can measure it without resizing the visible
        /// list.
        /// </summary>
        private ListView uiCommandsClone;
        private ColumnHeader columnHeader2;
    }
}
