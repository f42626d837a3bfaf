/*
 * Shows a list of file paths inside one DataGridView cell as a collapsible list with a tree glyph,
 * per-file delete buttons and delayed tooltips. The nested CellItem holds the entries, their
 * geometry and the expanded state, and raises HeightChanged, DrawNeeded, ExpandedStateChanged and
 * FileDeletionCell. The outer cell relays these to the row height, to the grid's CellValueChanged
 * event and to its own public events. When the cell joins a grid it creates its fonts, tooltip and
 * timer and subscribes to the grid's mouse and value events, and each handler filters on its own
 * row and column. Painting hands off to CellItem.Draw, which first moves every entry rectangle to
 * the cell's current position. AssignFile reads the owning grid's columns, so the cell must
 * already be in a grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;


using XCtrls.General;


namespace VisualComponents
{
    public class DataGridViewFileControlCell: DataGridViewTextBoxCell
    {
        /// <summary>
        /// Owns all file state; the cell's public properties and methods forward to it. Created in
        /// the constructor and disposed in Dispose.
        /// </summary>
        public CellItem cellItem = null;
        public delegate void ExpandedStateChangedHandler(int rowIndex, bool expandState);

        /// <summary>
        /// Lets cellItem_HeightChanged marshal a row height change onto the grid's UI thread
        /// through Control.Invoke.
        /// </summary>
        private delegate void RefreshGridHeightInvokeHandler(int val);

        public event ExpandedStateChangedHandler ExpandedStateChanged;

        /// <summary>
        /// Backing field for FileDeletion; raised from OnFileDeletion when CellItem reports a
        /// deletion.
        /// </summary>
        private DataGridViewFileEventHandler fileDeletion;
        public event DataGridViewFileEventHandler FileDeletion
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding means a handler subscribed twice is still called only
                // once per deletion.
                fileDeletion -= value;
                fileDeletion += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fileDeletion -= value;
            }
        }

        protected void OnFileDeletion(DataGridViewFileEventArgs e)
        {
            if (fileDeletion != null)
                fileDeletion(this, e);
        }

        public override object DefaultNewRowValue
        {
            get
            {
                return base.DefaultNewRowValue;
            }
        }

        public override Type ValueType
        {
            get
            {
                return base.ValueType;
            }
        }

        public override Type FormattedValueType
        {
            get
            {
                return base.FormattedValueType;
            }
        }

        /// <summary>
        /// Fixed at 50 pixels whatever the column or item width.
        /// </summary>
        new public int MinWidth
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Reads CellItem.TextWidth: the text width of the first entry, or a width derived from the
        /// item width when there are no entries.
        /// </summary>
        public int TextBoxWidth
        {
            get
            {
                return cellItem.TextWidth;
            }
        }

        public bool IsExpanded
        {
            get { return cellItem.IsExpanded; }
        }
        
        /// <summary>
        /// CellItem builds a new list of full names on each read, so changing the returned list
        /// doesn't change the cell.
        /// </summary>
        public List<string> Files
        {
            get { return cellItem.FirmwareTemplateFiles; }
        }

        /// <summary>
        /// Glyph bounds in cell-local coordinates, matching the cell-relative e.Location of mouse
        /// events. CellItem.glyphRectangle itself is in grid coordinates and gets its 10x10 size
        /// only once Location is first set during Draw; before that the size is empty and no click
        /// hits it.
        /// </summary>
        private Rectangle glyphRectangleLocal
        {
        	get
            {
                 return new Rectangle(new Point(2,5), cellItem.glyphRectangle.Size);
            }
        }

        /// <summary>
        /// Bold and regular fonts are built from the grid font each time the cell joins a grid and
        /// are disposed in ReleaseGridView.
        /// </summary>
        private Font boldFont = null;
        private Font regularFont = null;
        /// <summary>
        /// Only ever aliases regularFont, so it is cleared rather than disposed on release.
        /// </summary>
        private Font currentFont = null;
        /// <summary>
        /// Mirrors the check state of column 0 in this row; GetShortName allows the full text width
        /// when set and 20 pixels less when clear.
        /// </summary>
        private bool isChecked = false;

        /// <summary>
        /// Tooltip text waiting to be shown by the timer; an empty string means the tooltip is
        /// hidden on the next tick.
        /// </summary>
        private String toolTipText = "";

        private System.Windows.Forms.ToolTip toolTip = null;
        private DataGridViewFilesControl dataGridViewCustom = null;
        private Point toolTipPos = new Point();
        /// <summary>
        /// Delays tooltip display: set to 500 ms when the pointer moves to a new target and back to
        /// 1000 ms after each tick.
        /// </summary>
        private Timer toolTipTimer;

        /// <summary>
        /// Set by a mouse move that changed the tooltip text and cleared by the timer tick, so each
        /// change is applied once.
        /// </summary>
        bool isRefreshToolTip = false;

        /// <summary>
        /// The grid the handlers were attached to, kept so they can be detached even after
        /// DataGridView has changed to another grid or to null.
        /// </summary>
        private DataGridView hookedGridView = null;

        /// <summary>
        /// Detaches every grid handler and disposes the timer, tooltip and fonts. A new delegate
        /// for the same method on the same instance compares equal, so -= removes the original
        /// subscription. Each field is set to null afterwards, so a second call does nothing.
        /// </summary>
        private void ReleaseGridView()
        {
            if (hookedGridView != null)
            {
                hookedGridView.ColumnWidthChanged -= new DataGridViewColumnEventHandler(DataGridView_ColumnWidthChanged);
                hookedGridView.CellMouseClick -= new DataGridViewCellMouseEventHandler(DataGridView_CellMouseClick);
                hookedGridView.CellMouseDoubleClick -= new DataGridViewCellMouseEventHandler(DataGridView_CellMouseDoubleClick);
                hookedGridView.CellValueChanged -= new DataGridViewCellEventHandler(DataGridView_CellValueChanged);
                hookedGridView.CellMouseMove -= new DataGridViewCellMouseEventHandler(DataGridView_CellMouseMove);
                hookedGridView.CellMouseLeave -= new DataGridViewCellEventHandler(DataGridView_CellMouseLeave);
                hookedGridView.CellMouseEnter -= new DataGridViewCellEventHandler(DataGridView_CellMouseEnter);
                hookedGridView = null;
            }
            if (toolTipTimer != null)
            {
                toolTipTimer.Stop();
                toolTipTimer.Dispose();
                toolTipTimer = null;
            }
            if (toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }
            if (boldFont != null) { boldFont.Dispose(); boldFont = null; }
            if (regularFont != null) { regularFont.Dispose(); regularFont = null; }
            currentFont = null;
        }

        /// <summary>
        /// Wires the item's events once for the cell's lifetime. The cell isn't in a row yet, so
        /// RowIndex is -1 here; AdjustCellBorderStyle later copies the real index into cellItem.
        /// </summary>
        public DataGridViewFileControlCell()
            : base()
		{

            cellItem = new CellItem();

            cellItem.FileDeletionCell += new CellItem.FileDeleteCellHandler(cellItem_FileDeletionCell);

            cellItem.RowIndex = RowIndex;

            cellItem.HeightChanged += new Action<int>(cellItem_HeightChanged);

            cellItem.ExpandedStateChanged += new Action<bool>(cellItem_ExpandedStateChanged);

            cellItem.DrawNeeded += new Action(cellItem_DrawNeeded);
		}

        /// <summary>
        /// Relays the new state with the current row index. Clearing toolTipText makes the next
        /// mouse move treat any tooltip as new and restart the timer.
        /// </summary>
        private void cellItem_ExpandedStateChanged(bool obj)
        {
            if (ExpandedStateChanged != null)
                ExpandedStateChanged(RowIndex, obj);
            toolTipText = "";
        }


        private void cellItem_FileDeletionCell(object sender, DataGridViewFileEventArgs e)
        {
            OnFileDeletion(e);
        }

        /// <summary>
        /// Shortens a path to fit the item's text width by inserting "...\" before the file name.
        /// Example: "C:\dir\sub\file.hex" becomes "C:\dir\s...\file.hex" after the first cut. Then
        /// one prefix character is removed at a time until the text fits or the prefix is down to 3
        /// characters. After that the file name loses leading characters while it is longer than 5.
        /// The name comes back unchanged when empty, when the cell has no grid, when it already
        /// fits, or when it has no backslash; any exception returns whatever has been built so far.
        /// </summary>
        private String GetShortName(String name)
        {
            String shortName = name;

            try
            {
                if (shortName.Length > 0 && DataGridView != null)
                {

                    Graphics g = DataGridView.CreateGraphics();
                    // The first test measures with the regular font; the loop below measures with
                    // the bold font when the row is checked.
                    if (DataGridViewCell.MeasureTextWidth(g, shortName, regularFont, DataGridView.RowTemplate.Height, TextFormatFlags.Default) > (isChecked ? cellItem.TextWidth : cellItem.TextWidth - 20))
                    {
                        // Empty entries are dropped, so leading, doubled or trailing backslashes
                        // don't count as segments.
                        String[] path = shortName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                        if (path.Length > 1 && shortName.Length > 3)
                        {
                            // Removes the file name, leaving the directory part with its trailing
                            // backslash.
                            shortName = shortName.Replace(path[path.Length - 1], "");
                            String shortNameNoFile = shortName.Length > 3 ? shortName.Substring(0, shortName.Length - 3) : shortName;
                            shortName = shortNameNoFile + "...\\" + path[path.Length - 1];
                            while (DataGridViewCell.MeasureTextWidth(g, shortName, (isChecked ? boldFont : regularFont), DataGridView.RowTemplate.Height, TextFormatFlags.Default) > (isChecked ? cellItem.TextWidth : cellItem.TextWidth - 20))
                            {
                                if (shortNameNoFile.Length > 3)
                                {
                                    shortNameNoFile = shortNameNoFile.Substring(0, shortNameNoFile.Length - 1);
                                }
                                else
                                {
                                    // Keeps at least 5 characters of the file name; once that
                                    // limit is hit the loop stops even if the text is still too
                                    // wide.
                                    if (path[path.Length - 1].Length > 5) path[path.Length - 1] = path[path.Length - 1].Substring(1);
                                    else break;
                                }
                                shortName = shortNameNoFile + "...\\" + path[path.Length - 1];
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return shortName;
        }

        /// <summary>
        /// Sets this row's height to the item's new height, marshalling through Invoke when raised
        /// off the UI thread. Exceptions are swallowed, for example Rows[-1] while the cell isn't
        /// in a row.
        /// </summary>
        private void cellItem_HeightChanged(int obj)
        {
            try
            {
                if (DataGridView != null && !DataGridView.IsDisposed)
                {

                    if (DataGridView.InvokeRequired)
                    {
                        DataGridView.Invoke(new RefreshGridHeightInvokeHandler(SetGridHeightInvokeMethod), new object[] { obj });
                    }
                    else
                    {
                        DataGridView.Rows[RowIndex].Height = obj;
                    }

                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on the UI thread through the Invoke in cellItem_HeightChanged.
        /// </summary>
        private void SetGridHeightInvokeMethod(int val)
        {
            DataGridView.Rows[RowIndex].Height = val;
        }

        private void cellItem_FileDeleted(object sender, DataGridViewFileEventArgs e)
        {
            OnFileDeletion(e);
        }

        /// <summary>
        /// Reacts only to a left double-click on this cell. The glyph toggles the list. Otherwise
        /// the entry under the point is reported to the owning DataGridViewFilesControl with its
        /// index, template flag and the current entry count. Nothing is reported when the grid is
        /// another type, because dataGridViewCustom is then null.
        /// </summary>
        void DataGridView_CellMouseDoubleClick(Object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex != -1 && e.Button == MouseButtons.Left && e.ColumnIndex == ColumnIndex && e.RowIndex == RowIndex)
            {
                if (glyphRectangleLocal.Contains(e.Location)) cellItem.Toggle();
                else
                {
                    CellItem.FileFT file = cellItem.GetFileAtPoint(e.Location);
                    if (file != null )
                        if(dataGridViewCustom != null)
                            dataGridViewCustom.OnFileDoubleClick(this, new DataGridViewFileEventArgs(file.Index, file.IsTemplate, cellItem.Count));
                }
            }
        }


        /// <summary>
        /// A left click on the glyph toggles the list; otherwise CellItem tries to hit a delete
        /// button. When a file was deleted, the tooltip is hidden and cleared so it doesn't keep
        /// showing the removed file.
        /// </summary>
        void DataGridView_CellMouseClick(Object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.ColumnIndex == ColumnIndex && e.RowIndex==RowIndex)
            {
                if (glyphRectangleLocal.Contains(e.Location)) cellItem.Toggle();
                else
                    if (cellItem.DeleteFile(e.Location))
                {
                    toolTip.Hide(DataGridView.Parent);
                    toolTip.RemoveAll();
                }
            }
        }

        /// <summary>
        /// When this cell's column is resized, the item width is updated, which resizes every text
        /// rectangle through the Size setter. Every short name is then recomputed against the new
        /// width.
        /// </summary>
        void DataGridView_ColumnWidthChanged(Object sender, DataGridViewColumnEventArgs e)
        {
            if (e.Column.Index == ColumnIndex)
            {
                cellItem.Width = e.Column.Width;
                foreach (CellItem.FileFT file in cellItem.Files)
                {
                    file.ShortName = GetShortName(file.FullName);
                }
            }
        }

        void dataGridViewCustom_CellMouseHover(object sender, DataGridViewCellMouseEventArgs e)
        {

            if (e.RowIndex == RowIndex && e.ColumnIndex == ColumnIndex)
            {
                String tool = cellItem.GetToolTip(e.Location);
                String old = toolTip.GetToolTip(DataGridView);
                if (tool != "" && old != tool)
                {
                    Point p = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, true).Location;
                    p.Offset(e.Location);
                    toolTip.SetToolTip(DataGridView, tool);
                    toolTip.Active = true;
                    toolTip.Show(tool, DataGridView, p, 1000);
                }
                else toolTip.Active = false;
            }
        }

        /// <summary>
        /// Computes the tooltip for the pointer and, only when it differs from the pending text,
        /// stores a position 20 pixels below the pointer and arms the timer at 500 ms. Leaving the
        /// pointer on one target therefore doesn't re-arm the timer.
        /// </summary>
        void DataGridView_CellMouseMove(Object sender, DataGridViewCellMouseEventArgs e)
        {

            if (e.RowIndex == RowIndex && e.RowIndex != -1 && e.ColumnIndex == ColumnIndex)
            {
                String tool = cellItem.GetToolTip(e.Location);
                if (toolTipText != tool)
                {
                    toolTipPos = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, true).Location;
                    toolTipPos.Offset(e.Location);
                    toolTipPos.Y+=20;

                    lock (toolTipText)
                    {
                        toolTipText = tool;
                        isRefreshToolTip = true;
                    }
                    toolTipTimer.Interval = 500;
                    toolTipTimer.Start();
                }
            }

        }

        /// <summary>
        /// Stops the timer so one mouse change gives at most one update, and resets the interval to
        /// 1000 ms. When a change is pending, empty text hides the tooltip and any other text is
        /// shown for 10 seconds. Returns early when the cell has left its grid.
        /// </summary>
        void toolTipTimer_Tick(object sender, EventArgs e)
        {
            if (DataGridView == null) return;
            toolTipTimer.Stop();
            toolTipTimer.Interval = 1000;
            lock (toolTipText)
            {
                if (isRefreshToolTip)
                {
                    if (toolTipText == "")
                    {
                        toolTip.Hide(DataGridView.Parent);
                        toolTip.RemoveAll();
                    }
                    else
                    {
                        toolTip.Show(toolTipText, DataGridView.Parent, toolTipPos, 10000);
                    }
                }
                isRefreshToolTip = false;
            }
        }

        /// <summary>
        /// Reacts only to column 0 of this row. A CheckState.Checked value or a boolean true counts
        /// as checked. Short names are recomputed because the allowed width depends on isChecked.
        /// currentFont is reset to the regular font on uncheck; the checked branch leaves it
        /// unchanged.
        /// </summary>
        void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == RowIndex && e.ColumnIndex == 0)
            {
                if ((DataGridView.Rows[e.RowIndex].Cells[0].ValueType == typeof(System.Windows.Forms.CheckState) && (CheckState)DataGridView.Rows[e.RowIndex].Cells[0].Value == CheckState.Checked) || (DataGridView.Rows[e.RowIndex].Cells[0].Value is bool && (bool)DataGridView.Rows[e.RowIndex].Cells[0].Value))
                {
                    isChecked = true;
                }
                else
                {
                    isChecked = false;
                    currentFont = regularFont;
                }
                foreach (CellItem.FileFT file in cellItem.Files)
                {
                    file.ShortName = GetShortName(file.FullName);
                }
            }
        }

        /// <summary>
        /// Turns a CellItem redraw request into a CellValueChanged event for this cell's own column
        /// and row, skipped while the grid is disposing or disposed.
        /// </summary>
        void cellItem_DrawNeeded()
        {
            if (DataGridView != null && !DataGridView.Disposing && !DataGridView.IsDisposed)
            {
                this.RaiseCellValueChanged(new DataGridViewCellEventArgs(ColumnIndex, RowIndex));
            }
        }

        /// <summary>
        /// Draws only when the requested row is this cell's own row. The base paint draws
        /// background and borders, then CellItem.Draw positions and draws the entries at the cell's
        /// top-left corner. When the clip area misses the cell, the clip area is filled with the
        /// style's back color instead.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if(rowIndex == RowIndex)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                if(clipBounds.IntersectsWith(cellBounds))
                {
                    cellItem.Draw(graphics, cellBounds.Location, currentFont, cellStyle.ForeColor);
                }
                else
                {
                    graphics.FillRectangle(new SolidBrush(Style.BackColor), clipBounds);
                }
            }
        }


        /// <summary>
        /// The fonts, tooltip and timer are made each time the cell joins a grid, and the handlers
        /// are added again. The handlers, fonts, tooltip and timer of the previous grid are released
        /// first.
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
            // Releasing first drops handlers, fonts, tooltip and timer tied to any previous grid
            // before new ones are created.
            ReleaseGridView();

            if (DataGridView != null)
            {
                boldFont = new Font(DataGridView.Font, FontStyle.Bold);
                regularFont = new Font(DataGridView.Font, FontStyle.Regular);
                currentFont = regularFont;
                // Each entry row takes the height of the grid's row template, so one collapsed row
                // matches one grid row.
                cellItem.FilesHeight = DataGridView.RowTemplate.Height;

                DataGridView.ColumnWidthChanged += new DataGridViewColumnEventHandler(DataGridView_ColumnWidthChanged);
                DataGridView.CellMouseClick += new DataGridViewCellMouseEventHandler(DataGridView_CellMouseClick);
                DataGridView.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(DataGridView_CellMouseDoubleClick);
                DataGridView.CellValueChanged += new DataGridViewCellEventHandler(DataGridView_CellValueChanged);
                // Null when the grid isn't a DataGridViewFilesControl; the double-click handler
                // then reports nothing.
                dataGridViewCustom = DataGridView as DataGridViewFilesControl;
                DataGridView.CellMouseMove += new DataGridViewCellMouseEventHandler(DataGridView_CellMouseMove);
                DataGridView.CellMouseLeave += new DataGridViewCellEventHandler(DataGridView_CellMouseLeave);
                DataGridView.CellMouseEnter += new DataGridViewCellEventHandler(DataGridView_CellMouseEnter);
                // Remembered so ReleaseGridView detaches from this exact grid later.
                hookedGridView = DataGridView;

                toolTip = new ToolTip();
                // Lets the tooltip show even when the form isn't active.
                toolTip.ShowAlways = true;
                toolTipTimer = new Timer();
                toolTipTimer.Interval = 1000;
                toolTipTimer.Tick += new EventHandler(toolTipTimer_Tick);
            }
        }

        /// <summary>
        /// Entering this cell enables the tooltip timer and shows the delete buttons; the setter
        /// raises DrawNeeded.
        /// </summary>
        void DataGridView_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == RowIndex && e.ColumnIndex == ColumnIndex)
            {
                toolTipTimer.Enabled = true;
                cellItem.IsDrawDeleteButtonNeed = true;
            }
        }

        /// <summary>
        /// Leaving this cell disables the timer, hides the tooltip, clears the pending text so
        /// re-entry shows it again, and hides the delete buttons.
        /// </summary>
        void DataGridView_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == RowIndex && e.ColumnIndex == ColumnIndex)
            {
                toolTipTimer.Enabled = false;
                if(DataGridView != null)
                    toolTip.Hide(DataGridView.Parent);
                toolTipText = "";
                cellItem.IsDrawDeleteButtonNeed = false;
            }
        }

        /// <summary>
        /// Used as a hook during layout: copies the current column width and row index into
        /// cellItem before the base computes borders. It requires the cell to be in a grid.
        /// </summary>
        public override DataGridViewAdvancedBorderStyle AdjustCellBorderStyle(DataGridViewAdvancedBorderStyle dataGridViewAdvancedBorderStyleInput, DataGridViewAdvancedBorderStyle dataGridViewAdvancedBorderStylePlaceholder, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            cellItem.Width = DataGridView.Columns[ColumnIndex].Width;
            cellItem.RowIndex = RowIndex;
            return base.AdjustCellBorderStyle(dataGridViewAdvancedBorderStyleInput, dataGridViewAdvancedBorderStylePlaceholder, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
        }
        
        protected override bool SetValue(int rowIndex, object value)
        {
            return base.SetValue(rowIndex, value);
        }

        /// <summary>
        /// Grid resources are released only when disposing. The item is disposed in both cases,
        /// which clears its entries without raising deletion events and disposes the delete image.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseGridView();
            cellItem.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// base.Clone creates a new instance of this type through the parameterless constructor, so
        /// the copy starts with its own empty CellItem; this method doesn't carry the file list
        /// over.
        /// </summary>
        public override object Clone()
        {
            return (DataGridViewFileControlCell)base.Clone();
        }

        /// <summary>
        /// fullName may hold several paths separated by '|', each added through CellItem.AddFile
        /// with its short name. A non-template call first clears the existing entries without
        /// deletion events; a template call adds alongside them. An empty string does nothing.
        /// Example: "a.hex|b.bst" adds one plain entry and one template entry.
        /// </summary>
        public void AssignFile(String fullName, bool isTemplate, bool expand)
        {
            if (fullName != "")
            {
                cellItem.Width = DataGridView.Columns[ColumnIndex].Width;
                String[] fileNames = fullName.Split(new char[]{'|'});
                if (!isTemplate)
                {
                    ClearFiles(false);
                }
                foreach (String file in fileNames)
                {
                        cellItem.AddFile(file, GetShortName(file), expand);
                }
                   
            }
        }

        public void AssignFile(String fullName, bool isTemplate)
        {
            AssignFile(fullName, isTemplate, true);
        }

        /// <summary>
        /// Overwrites the names of the entry at position without changing its template flag.
        /// position must be a valid index into the entries.
        /// </summary>
        public void AssignFile(String fullName, int position)
        {
            if (fullName != "")
            {
                cellItem.AddFile(fullName, GetShortName(fullName), position);
            }
        }


        /// <summary>
        /// Raises FileDeletion once per removed entry, unlike ClearFiles(false).
        /// </summary>
        public void ClearFiles()
        {
            cellItem.ClearAll();
        }

        public void ClearFiles(bool sendEvent)
        {
            cellItem.ClearAll(sendEvent);
        }

        /// <summary>
        /// Returns a newly built list of the full names.
        /// </summary>
        public List<String> GetFiles()
        {
            return cellItem.FirmwareTemplateFiles;
        }

        public void ExpandCollapse(bool state)
        {
            cellItem.ExpandCollapse(state);
        }

        #region  CellItem
        /// <summary>
        /// Holds the file entries, their layout and the expanded state for one cell. Entry
        /// rectangles exist in two coordinate systems. TextRectangle, ButtonRectangle and
        /// glyphRectangle are in grid coordinates and are refreshed by the Location setter during
        /// Draw for painting. The ...Local properties are cell-relative and used for hit-testing
        /// mouse positions.
        /// </summary>
        public class CellItem
        {
            /// <summary>
            /// Pixel sizes: left indent for text, delete button square, and text line height.
            /// </summary>
            protected const int Indent = 15;
            protected const int ButtonHeight = 12;
            protected const int TextHeight = 13;
            public event Action<int> HeightChanged;
            public event Action DrawNeeded;
            public event Action<bool> ExpandedStateChanged;


            public int RowIndex;


            /// <summary>
            /// Expand glyph bounds in grid coordinates, set by the Location setter.
            /// </summary>
            public Rectangle glyphRectangle;

            protected Point location;

            /// <summary>
            /// Summary drawn in the first row while collapsed, built by ExpandCollapse(false) from
            /// the entries' extensions.
            /// </summary>
            protected String filesExtentions;

            protected bool isExpanded = false;
            protected int height;
            protected int width;

            private bool isDrawDeleteButtonNeed;

            /// <summary>
            /// Height of one entry row; FilesHeight replaces it with the grid's row template
            /// height.
            /// </summary>
            protected int ItemHeight = 22;

            /// <summary>
            /// Entry order is display order; each entry's Index equals its position, renumbered
            /// after deletions.
            /// </summary>
            protected List<FileFT> files;
            #region  FileFT
            /// <summary>
            /// The rectangles are public fields of struct type, so assignments like
            /// TextRectangle.Location change the stored value in place.
            /// </summary>
            public class FileFT
            {
                public Rectangle TextRectangle;
                public Rectangle ButtonRectangle;
                public String FullName;
                public String ShortName;
                public Boolean IsTemplate;
                public int Index;

                public int ItemHeight;

                /// <summary>
                /// Cell-local text bounds. Example: ItemHeight 22 and Index 2 give a top of 44 at x
                /// 15.
                /// </summary>
                public Rectangle TextRectangleLocal
                {
                    get
                    {
                        return new Rectangle(new Point(Indent, ItemHeight * Index), new Size(TextRectangle.Size.Width, ItemHeight));
                    }
                }
                /// <summary>
                /// Cell-local button bounds just right of the text, vertically centred in the entry
                /// row. Example: ItemHeight 22, button 12 high, Index 1 gives y = (22-12)/2 + 22 =
                /// 27.
                /// </summary>
                public Rectangle ButtonRectangleLocal
                {
                    get
                    {
                        return new Rectangle(new Point(Indent + TextRectangle.Width + 5, (ItemHeight - ButtonRectangle.Height) / 2 + ItemHeight * Index), ButtonRectangle.Size);
                    }
                }

                public FileFT()
                    : this("", "", 22)
                {
                }

                public FileFT(String fullName, String shortName, int height)
                {
                    ButtonRectangle = new Rectangle();
                    TextRectangle = new Rectangle();
                    FullName = fullName;
                    ShortName = shortName;
                    IsTemplate = false;
                    ItemHeight = height;
                }
            }
            #endregion
            public delegate void FileDeleteCellHandler(object sender, DataGridViewFileEventArgs e);
            public event FileDeleteCellHandler FileDeletionCell;

            /// <summary>
            /// Null when visual styles are off; Draw then falls back to ControlPaint menu glyphs.
            /// </summary>
            internal System.Windows.Forms.VisualStyles.VisualStyleRenderer rOpen, rClosed;
            /// <summary>
            /// Setting Height or Width goes through the Size setter, so every entry's text and
            /// button sizes are recomputed.
            /// </summary>
            public int Height
            {
                get
                {
                    return height;
                }
                set
                {
                    Size = new Size(Width, value);
                }
            }

            public int Width
            {
                get
                {
                    return width;

                }
                set
                {
                    Size = new Size(value, height);
                }
            }


            /// <summary>
            /// Example: with no entries and width 200, gives 200 - 15 - 12 - 10 = 163, the same
            /// width the Size setter gives each entry.
            /// </summary>
            public int TextWidth
            {
                get
                {
                    if (files.Count > 0)
                        return files[0].TextRectangle.Width;
                    return width - Indent - ButtonHeight - 10;
                }
            }

            /// <summary>
            /// Write-only; each assignment raises DrawNeeded so the buttons appear or disappear.
            /// </summary>
            public bool IsDrawDeleteButtonNeed
            {
                set
                {
                    isDrawDeleteButtonNeed = value;
                    OnDrawNeeded();
                }
            }
            public Point Location
            {
                get
                {
                    return location;
                }
                // Recomputes the glyph at (x+2, y+5) and every entry's grid-coordinate rectangles.
                // Example with ItemHeight 22, entry 1: text top y + (22-13)/2 + 22 = y+26, button
                // top y + 5 + 22 = y+27.
                set
                {
                    location = value;
                    glyphRectangle = new Rectangle(location.X + 2, location.Y + 10 - 5, 10, 10);
                    for (int i = 0; i < files.Count; ++i)
                    {
                        files[i].TextRectangle.Location = new Point(location.X + Indent, location.Y + (ItemHeight - TextHeight) / 2 + ItemHeight * i);
                        files[i].ButtonRectangle.Location = new Point(files[i].TextRectangle.Location.X + files[i].TextRectangle.Width + 5, location.Y + (ItemHeight - ButtonHeight) / 2 + ItemHeight * i);
                    }
                    
                }
            }

            public Size Size
            {
                get
                {
                    return new Size(width, height);
                }
                // Stores the new size and resets every entry's text size from the width and its
                // button to a 12x12 square.
                set
                {
                    width = value.Width;
                    height = value.Height;
                    for (int i = 0; i < files.Count; ++i)
                    {
                        files[i].TextRectangle.Size = new Size(width - Indent - ButtonHeight - 10, TextHeight);
                        files[i].ButtonRectangle.Size = new Size(ButtonHeight, ButtonHeight);
                    }
               }
            }

            public bool IsExpanded
            {
                get { return isExpanded; }
            }

            /// <summary>
            /// Builds a new list of full names in display order on each read.
            /// </summary>
            public List<String> FirmwareTemplateFiles
            {
                get 
                {
                    List<String> list = new List<String>();
                    for (int i = 0; i < files.Count; ++i)
                        list.Add(files[i].FullName);
                    return list;
                }
            }

            public int Count
            {
                get { return files.Count; }
            }

            public Rectangle Bounds
            {
                get
                {
                    return new Rectangle(Location, Size);
                }
            }

            /// <summary>
            /// Changes the row height for all entries. Height = Height re-runs the Size setter
            /// without changing the value, and each entry's ItemHeight is updated for its local
            /// rectangles. The total height isn't recalculated from the entry count here.
            /// </summary>
            public int FilesHeight
            {
                set
                {
                    ItemHeight = value;
                    Height = Height;
                    for (int i = 0; i < files.Count; ++i)
                        files[i].ItemHeight = ItemHeight;
                }
            }

            public List<FileFT> Files
            {
                get
                {
                    return files;
                }
            }

            /// <summary>
            /// Counts non-template entries; AddFile caps them at 4.
            /// </summary>
            protected int FirmwareFilesCount
            {
                get
                {
                    int firmwareFilesCount = 0;
                    for (int i = 0; i < files.Count; ++i)
                        if (!files[i].IsTemplate) firmwareFilesCount++;
                    return firmwareFilesCount;
                }
            }

            /// <summary>
            /// Takes a cell-relative point and returns the first entry whose text bounds contain
            /// it, or null.
            /// </summary>
            public FileFT GetFileAtPoint(Point point)
            {
                for (int i = 0; i < files.Count; ++i)
                {
                    if (files[i].TextRectangleLocal.Contains(point)) return files[i];
                }
                return null;
            }

            /// <summary>
            /// Matches on the vertical position only, inclusive at both ends, so a point on the
            /// boundary between two rows returns the upper entry.
            /// </summary>
            public FileFT GetFileIndexInCell(Point point)
            {
                for (int i = 0; i < files.Count; ++i)
                {
                    int top = files[i].TextRectangleLocal.Location.Y;
                    int bottom = files[i].TextRectangleLocal.Location.Y + files[i].TextRectangleLocal.Height;
                    if (point.Y >= top && point.Y <= bottom) return files[i];
                }
                return null;
            }

            /// <summary>
            /// Drawn for each visible entry while the pointer is over the cell; disposed in
            /// Dispose.
            /// </summary>
            public System.Drawing.Image deleteButtonImage = global::VisualComponents.Properties.Resources.DeleteRed;

            public CellItem()
            {
                isExpanded = false;
                files = new List<FileFT>();
                // Starts as a single collapsed row.
                Height = ItemHeight;
                if (System.Windows.Forms.Application.RenderWithVisualStyles)
                {
                    rOpen = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.TreeView.Glyph.Opened);
                    rClosed = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.TreeView.Glyph.Closed);
                }
            }

            /// <summary>
            /// Sets Location first so all rectangles match the cell's current position. With no
            /// entries it draws "-". With one it draws the name and optional delete button without
            /// a glyph. With several and expanded it draws the open glyph and every name with
            /// optional buttons. With several and collapsed it draws the closed glyph and the
            /// extension summary in the first row.
            /// </summary>
            public void Draw(Graphics g, Point CellBounds, Font font, Color color)
            {
                Location = CellBounds;

                if (files.Count > 0)
                {
                    if (files.Count > 1)
                    {
                        if (isExpanded)
                        {
                            if (rOpen != null)
                                rOpen.DrawBackground(g, glyphRectangle);
                            else
                                ControlPaint.DrawMenuGlyph(g, glyphRectangle, MenuGlyph.Bullet);
                            if (isDrawDeleteButtonNeed)
                                g.DrawImage(deleteButtonImage, files[0].ButtonRectangle);
                            g.DrawString(files[0].ShortName, font, new SolidBrush(color), files[0].TextRectangle);
                            for (int i = 1; i < files.Count; ++i)
                            {
                                if (isDrawDeleteButtonNeed)
                                    g.DrawImage(deleteButtonImage, files[i].ButtonRectangle);
                                g.DrawString(files[i].ShortName, font, new SolidBrush(color), files[i].TextRectangle);
                            }
                        }
                        else
                        {
                            if (rClosed != null)
                                rClosed.DrawBackground(g, glyphRectangle);
                            else
                                ControlPaint.DrawMenuGlyph(g, glyphRectangle, MenuGlyph.Arrow);
                            g.DrawString(filesExtentions, font, new SolidBrush(color), files[0].TextRectangle);
                        }
                    }
                    else
                    {
                        if (isDrawDeleteButtonNeed)
                            g.DrawImage(deleteButtonImage, files[0].ButtonRectangle);
                        g.DrawString(files[0].ShortName, font, new SolidBrush(color), files[0].TextRectangle);
                    }

                }
                else
                {
                    g.DrawString("-", font, new SolidBrush(color), new Point(Location.X + Indent, Location.Y + (ItemHeight - TextHeight) / 2));
                }
            }

            /// <summary>
            /// Returns the index of an entry with exactly the same full name, or -1.
            /// </summary>
            protected int IsFileExist(String fullName)
            {
                for (int i = 0; i < files.Count; ++i)
                {
                    if (fullName == files[i].FullName) return i;
                }

                return -1;
            }

            /// <summary>
            /// Returns the index of the first template entry, or -1.
            /// </summary>
            protected int IsTemplateAlreadyExist()
            {
                for (int i = 0; i < files.Count; ++i)
                {
                    if (files[i].IsTemplate) return i;
                }

                return -1;
            }

            /// <summary>
            /// Names containing ".bst" are templates: a first one is appended, a later one replaces
            /// the existing template and moves to the end. Other names already present move to the
            /// end; new ones are appended while fewer than 4 non-templates exist, otherwise the
            /// oldest non-template is dropped. Example: [T,A,B,C,D] plus E gives [T,B,C,D,E]. The
            /// expanded state is then set and DrawNeeded raised.
            /// </summary>
            public void AddFile(String fullName, String shortName, bool expand)
            {
                if (fullName.IndexOf(".bst") != -1)
                {
                    int pos = IsTemplateAlreadyExist();
                    if (pos == -1) AddNew(fullName, shortName, expand);
                    else ReplaceSome(fullName, shortName, pos);
                }
                else
                {
                    int pos = IsFileExist(fullName);
                    if (pos == -1)
                    {
                        if (FirmwareFilesCount < 4) AddNew(fullName, shortName, expand);
                        else ReplaceFirst(fullName, shortName);
                    }
                    else 
                    {
                        ChangePositions(pos, files.Count - 1);
                    }
                }
                ExpandCollapse(expand);
                if(DrawNeeded != null)
                    DrawNeeded();
                
            }

            public void AddFile(String fullName, String shortName)
            {
                AddFile(fullName, shortName, true);
            }

            /// <summary>
            /// Overwrites the names at an existing index; an index outside the list throws.
            /// </summary>
            public void AddFile(String fullName, String shortName, int position, bool expand)
            {
                files[position].FullName = fullName;
                files[position].ShortName = shortName;
                ExpandCollapse(expand);
                if (DrawNeeded != null)
                    DrawNeeded();
            }

            public void AddFile(String fullName, String shortName, int position)
            {
                AddFile(fullName, shortName, position, true);
            }

            /// <summary>
            /// Appends an entry. When expanding with more than one entry, the height grows by one
            /// row and HeightChanged is raised. The button x is computed while the text width is
            /// still 0, before the size is set below; the next Location assignment in Draw
            /// recomputes it.
            /// </summary>
            protected void AddNew(String fullName, String shortName, bool expand)
            {
                files.Add(new FileFT(fullName, shortName, ItemHeight));
                if (expand)
                {
                    int newHeight = height;
                    if (files.Count > 1) newHeight = height + ItemHeight;
                    Size = new Size(width, newHeight);
                    if (HeightChanged != null)
                        HeightChanged(height);
                }

                int pos = files.Count - 1;
                files[pos].Index = pos;
                files[pos].IsTemplate = (fullName.IndexOf(".bst") != -1);
                files[pos].TextRectangle.Location = new Point(Location.X + Indent, Location.Y + (ItemHeight - TextHeight) / 2 + ItemHeight * pos);
                files[pos].ButtonRectangle.Location = new Point(files[pos].TextRectangle.Location.X + files[pos].TextRectangle.Width + 5, Location.Y + (ItemHeight - ButtonHeight) / 2 + ItemHeight * pos);
                files[pos].TextRectangle.Size = new Size(width - Indent - ButtonHeight - 10, TextHeight);
                files[pos].ButtonRectangle.Size = new Size(ButtonHeight, ButtonHeight);
            }

            /// <summary>
            /// Moves the contents at posOld to posNew and shifts the ones between up by one. Entry
            /// objects, their Index and rectangles stay in place. Example: [A,B,C] with 0 and 2
            /// gives [B,C,A]. When posOld equals posNew nothing changes.
            /// </summary>
            protected void ChangePositions(int posOld, int posNew)
            {
                String fullName = files[posOld].FullName;
                String shortName = files[posOld].ShortName;
                bool template = files[posOld].IsTemplate;
                for (int i = posOld; i < posNew; i++)
                {
                    files[i].FullName = files[i + 1].FullName;
                    files[i].ShortName = files[i + 1].ShortName;
                    files[i].IsTemplate = files[i + 1].IsTemplate;

                }

                files[posNew].FullName = fullName;
                files[posNew].ShortName = shortName;
                files[posNew].IsTemplate = template;
            }

            protected void ReplaceFirst(String fullName, String shortName)
            {
                int posOld = 0;
                int posNew = files.Count - 1;
                // Skips leading templates to reach the oldest non-template, but never past the
                // last entry.
                for (; files[posOld].IsTemplate && posOld < posNew; posOld++) ;
                ChangePositions(posOld, posNew);
                files[posNew].FullName = fullName;
                files[posNew].ShortName = shortName;
                files[posNew].IsTemplate = fullName.IndexOf(".bst") != -1 ? true : false;
            }

            /// <summary>
            /// Moves the entry at oldPos to the end, then overwrites it with the new names and a
            /// template flag derived from the new name.
            /// </summary>
            protected void ReplaceSome(String fullName, String shortName, int oldPos)
            {
                int newPos = files.Count - 1;
                ChangePositions(oldPos, newPos);
                files[newPos].FullName = fullName;
                files[newPos].ShortName = shortName;
                files[newPos].IsTemplate = fullName.IndexOf(".bst")!=-1 ? true : false;
            }

            /// <summary>
            /// While collapsed with several entries, no buttons are drawn, so clicks are ignored.
            /// Otherwise the first entry whose cell-local button contains the point is deleted with
            /// an event.
            /// </summary>
            public Boolean DeleteFile(Point clickLocation)
            {
                if (!isExpanded && files.Count > 1)
                    return false;
                for (int i = 0; i < files.Count; ++i )
                {
                    if (files[i].ButtonRectangleLocal.Contains(clickLocation))
                    {
                        DeleteFile(i);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The event is raised before removal, so handlers see the entry's index and a count
            /// that still includes it. With entries left and the list expanded, the height shrinks
            /// by one row; otherwise ExpandCollapse(false) resets it. Remaining entries are
            /// renumbered so Index matches position again.
            /// </summary>
            public void DeleteFile(int i, bool sendEvent)
            {
                if (sendEvent && FileDeletionCell != null)
                {
                    FileDeletionCell(this, new DataGridViewFileEventArgs(i, files[i].IsTemplate, Count));
                }

                files.RemoveAt(i);
                if (files.Count != 0 && isExpanded)
                {
                    Size = new Size(Size.Width, Size.Height - ItemHeight);
                    if (HeightChanged != null)
                        HeightChanged(Size.Height);
                }
                else
                {
                    ExpandCollapse(false);
                }
                for (int j = 0; j < files.Count; j++)
                {
                    files[j].Index = j;
                }

            }

            public void DeleteFile(int i)
            {
                DeleteFile(i, true);
            }

            public void ClearAll(bool sendEvent)
            {
                // The count is captured first because the list shrinks; index 0 is removed each
                // time.
                for (int i = files.Count, j = 0; j < i; j++)
                {
                    DeleteFile(0, sendEvent);
                }
                if (DrawNeeded != null)
                    DrawNeeded();
            }

            public void ClearAll()
            {
                ClearAll(true);
            }

            /// <summary>
            /// Clears entries without events, then drops the list and disposes the delete image;
            /// the item isn't usable afterwards.
            /// </summary>
            public void Dispose()
            {
                ClearAll(false);
                files = null;
                deleteButtonImage.Dispose();
            }

            public void OnDrawNeeded()
            {
                if (DrawNeeded != null)
                    DrawNeeded();
            }

            /// <summary>
            /// Expanding only acts with more than one entry not already expanded, setting the
            /// height to one row per entry (3 entries at 22 give 66). Collapsing with several
            /// entries sets one row and builds the summary: "*" plus each extension, or the name
            /// after the last backslash when there is no dot. Example: "C:\a\x.hex" and
            /// "C:\a\y.bin" give "*.hex, *.bin". ExpandedStateChanged is raised with the requested
            /// state even when nothing changed.
            /// </summary>
            public void ExpandCollapse(bool state)
            {
                if (state )
                {
                    if(files.Count>1 && !isExpanded)
                    {
                        isExpanded = state;
                        Height = files.Count * ItemHeight;
                        if (HeightChanged != null)
                            HeightChanged(Height);
                        if (DrawNeeded != null)
                            DrawNeeded();
                    }
                }
                else
                {
                    if (files.Count > 1)
                    {
                        Height = ItemHeight;
                        if (HeightChanged != null)
                            HeightChanged(ItemHeight);

                        filesExtentions = "";
                        for (int i = 0; i < files.Count; ++i)
                        {
                            if (filesExtentions == "")
                            {
                                if(files[i].FullName.LastIndexOf(".")>=0)
                                    filesExtentions = "*" + files[i].FullName.Substring(files[i].FullName.LastIndexOf("."));
                                else
                                    filesExtentions = files[i].FullName.Substring(files[i].FullName.LastIndexOf("\\")+1);
                            }
                            else
                            {
                                if(files[i].FullName.LastIndexOf(".")>=0)
                                    filesExtentions = filesExtentions + ", *" + files[i].FullName.Substring(files[i].FullName.LastIndexOf("."));
                                else
                                    filesExtentions = filesExtentions + ", " + files[i].FullName.Substring(files[i].FullName.LastIndexOf("\\") + 1);
                            }
                        }
                        if (DrawNeeded != null)
                            DrawNeeded();
                    }
                    isExpanded = state;
                }
                if (ExpandedStateChanged != null)
                    ExpandedStateChanged(state);

            }

            /// <summary>
            /// Flips the state; with one entry or none, expanding has no effect because of the
            /// count check.
            /// </summary>
            public void Toggle()
            {
                ExpandCollapse(!isExpanded);
            }

            /// <summary>
            /// While collapsed with several entries, returns all full names, each followed by a
            /// newline. Otherwise the last entry whose button or text contains the cell-relative
            /// point decides: a button gives the delete message for a template or other file, text
            /// gives the full name. Returns "" when nothing is hit.
            /// </summary>
            public String GetToolTip(Point position)
            {
                String tip = "";
                if (!IsExpanded && files.Count > 1)
                {
                    for (int i = 0; i < files.Count; ++i )
                    {
                        tip = tip + files[i].FullName + "\n";
                    }
                }
                else
                {
                for (int i = 0; i < files.Count; ++i)
                {
                    Rectangle buttonRectangle = files[i].ButtonRectangleLocal;
                    
                        if (buttonRectangle.Contains(position))
                        {
                            if (files[i].IsTemplate)
                                tip = Messages.DeleteTemplate;
                            else tip = Messages.DeleteFirmware;
                        }
                        else if (files[i].TextRectangleLocal.Contains(position))
                        {
                            tip = files[i].FullName;
                        }
                    }
                }
                return tip;
            }

            public object Clone()
            {
                CellItem c = new CellItem();
                c.RowIndex = RowIndex;
                // Assigns the same list instance, so the copy and this item see the same entries;
                // the delete image is shared too.
                c.files = files;
                c.Size = Size;
                c.Location = Location;
                c.filesExtentions = filesExtentions;
                c.deleteButtonImage = deleteButtonImage;
                
                return c;
            }
        }
        #endregion
    }
}
