// Stand-in for the ObjectListView library, which no registry here serves: written from
// MainForm's calls alone, with only the members that MainForm uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// A ListView that shows model objects, one a row, through the columns' aspects. It is always
    /// virtual: the rows come from the models through RetrieveVirtualItem, and with OwnerDraw the
    /// list paints them itself.
    /// </summary>
    public class ObjectListView : ListView, ISupportInitialize
    {
        private List<OLVColumn> _allColumns = new List<OLVColumn>();
        private ArrayList _objects = new ArrayList();
        private ArrayList _rows = new ArrayList();
        private ToolTip _toolTip = new ToolTip();
        private int _hoverRow = -1;
        private int _hoverColumn = -1;
        private ColumnHeader _hoverHeader;

        public event EventHandler<FormatRowEventArgs> FormatRow;
        public event EventHandler<ToolTipShowingEventArgs> CellToolTipShowing;
        public event EventHandler<ToolTipShowingEventArgs> HeaderToolTipShowing;

        public ObjectListView()
        {
            // The library's plain ObjectListView keeps real ListViewItems and leaves virtual mode
            // to its Fast and Virtual subclasses. This stub always runs virtual, so rows exist
            // only as OnRetrieveVirtualItem builds them.
            VirtualMode = true;
            HighlightBackgroundColor = SystemColors.Highlight;
            HighlightForegroundColor = SystemColors.HighlightText;
            UnfocusedHighlightBackgroundColor = SystemColors.Control;
            UnfocusedHighlightForegroundColor = SystemColors.ControlText;

            // Under Mono the column header is a child control of its own, and its mouse events
            // do not reach the list.
            FieldInfo field = typeof(ListView).GetField("header_control", BindingFlags.NonPublic | BindingFlags.Instance);
            Control header = (field == null) ? null : field.GetValue(this) as Control;
            if (header != null)
            {
                header.MouseMove += new MouseEventHandler(Header_MouseMove);
                header.MouseLeave += new EventHandler(Header_MouseLeave);
            }
        }

        #region Properties
        /// <summary>
        /// Every column, shown or not; RebuildColumns shows those whose IsVisible is true.
        /// </summary>
        public List<OLVColumn> AllColumns
        {
            get
            {
                return _allColumns;
            }
        }

        public Color HighlightBackgroundColor { get; set; }
        public Color HighlightForegroundColor { get; set; }
        public Color UnfocusedHighlightBackgroundColor { get; set; }
        public Color UnfocusedHighlightForegroundColor { get; set; }
        public bool OwnerDrawnHeader { get; set; }
        /// <summary>
        /// In this stub ShowSortIndicators, SortGroupItemsByPrimaryColumn, AlternateRowBackColor
        /// and both SelectColumns settings are only stored and change nothing. In the library they
        /// draw sort arrows, order grouped rows, colour alternate rows, and give the header a
        /// right-click menu for choosing columns.
        /// </summary>
        public bool ShowSortIndicators { get; set; }
        public bool SortGroupItemsByPrimaryColumn { get; set; }
        public Color AlternateRowBackColor { get; set; }
        public bool SelectColumnsMenuStaysOpen { get; set; }
        public bool SelectColumnsOnRightClick { get; set; }

        /// <summary>
        /// The index of the selected row, or -1; setting it selects that row alone.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return (SelectedIndices.Count == 0) ? -1 : SelectedIndices[0];
            }
            set
            {
                SelectedIndices.Clear();
                if (value >= 0 && value < _rows.Count)
                {
                    Items[value].Selected = true;
                    FocusedItem = Items[value];
                }
            }
        }
        #endregion

        public void BeginInit()
        {
            BeginUpdate();
        }

        public void EndInit()
        {
            EndUpdate();
        }

        public void SetObjects(IEnumerable collection)
        {
            _objects = new ArrayList();
            foreach (object model in collection)
                _objects.Add(model);
            BuildList(false);
        }

        /// <summary>
        /// The models to show, one a row, in order.
        /// </summary>
        protected virtual ArrayList GetRows()
        {
            return _objects;
        }

        protected object GetRow(int index)
        {
            return _rows[index];
        }

        /// <summary>
        /// Shows the rows anew; with shouldPreserveState the selected model stays selected.
        /// </summary>
        public virtual void BuildList(bool shouldPreserveState)
        {
            object selected = shouldPreserveState ? GetSelectedObject() : null;
            // The stub has no sorting, so rows keep GetRows' order. The library re-sorts the rows
            // by a column whenever its header is clicked.
            _rows = GetRows();
            VirtualListSize = _rows.Count;
            SelectObject(selected);
            Invalidate();
        }

        public object GetSelectedObject()
        {
            int index = SelectedIndex;
            return (index >= 0 && index < _rows.Count) ? _rows[index] : null;
        }

        public void SelectObject(object model)
        {
            int index = _rows.IndexOf(model);
            if (index != SelectedIndex)
                SelectedIndex = index;
        }

        public void RefreshObject(object model)
        {
            int index = _rows.IndexOf(model);
            if (index >= 0)
                RedrawItems(index, index, true);
        }

        public void RebuildColumns()
        {
            BeginUpdate();
            Columns.Clear();
            foreach (OLVColumn column in _allColumns)
            {
                if (column.IsVisible)
                    Columns.Add(column);
            }
            EndUpdate();
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            object model = _rows[e.ItemIndex];
            ListViewItem item = new ListViewItem();
            item.BackColor = BackColor;
            item.ForeColor = ForeColor;
            for (int i = 0; i < Columns.Count; i++)
            {
                OLVColumn column = Columns[i] as OLVColumn;
                string text = (column == null) ? "" : column.GetStringValue(model);
                if (i == 0)
                    item.Text = text;
                else
                    item.SubItems.Add(text);
            }

            if (FormatRow != null)
                FormatRow(this, new FormatRowEventArgs(model, item));
            e.Item = item;
        }

        protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
        {
            OLVColumn column = Columns[e.ColumnIndex] as OLVColumn;
            if (column != null)
            {
                if (e.NewWidth < column.MinimumWidth)
                    e.NewWidth = column.MinimumWidth;
                if (column.MaximumWidth >= 0 && e.NewWidth > column.MaximumWidth)
                    e.NewWidth = column.MaximumWidth;
            }
            base.OnColumnWidthChanging(e);
        }

        #region Drawing
        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            OLVColumn column = e.Header as OLVColumn;
            if (!OwnerDrawnHeader || column == null)
            {
                e.DrawDefault = true;
                return;
            }

            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
            if (column.HeaderTextAlign == HorizontalAlignment.Center)
                flags |= TextFormatFlags.HorizontalCenter;
            else if (column.HeaderTextAlign == HorizontalAlignment.Right)
                flags |= TextFormatFlags.Right;
            e.DrawBackground();
            TextRenderer.DrawText(e.Graphics, column.Text, Font, e.Bounds, ForeColor, flags);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            Color back = e.Item.BackColor;
            Color fore = e.Item.ForeColor;
            if (e.Item.Selected)
            {
                back = ContainsFocus ? HighlightBackgroundColor : UnfocusedHighlightBackgroundColor;
                fore = ContainsFocus ? HighlightForegroundColor : UnfocusedHighlightForegroundColor;
            }
            using (SolidBrush brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, e.Bounds);

            Rectangle bounds = e.Bounds;
            if (e.ColumnIndex == 0)
                bounds = DrawTree(e.Graphics, e.ItemIndex, bounds, fore);

            OLVColumn column = e.Header as OLVColumn;
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            flags |= (column != null && column.WordWrap) ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
            // Cell text is always drawn left-aligned here, whatever the column's TextAlign is. The
            // library's renderer aligns each cell by it.
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, bounds, fore, flags);
        }

        /// <summary>
        /// Draws what comes before the first cell's text, and returns where the text goes.
        /// </summary>
        protected virtual Rectangle DrawTree(Graphics graphics, int index, Rectangle bounds, Color color)
        {
            return bounds;
        }
        #endregion

        #region Tooltips
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            int row = (hit.Item == null) ? -1 : hit.Item.Index;
            int column = (hit.Item == null) ? -1 : hit.Item.SubItems.IndexOf(hit.SubItem);
            if (row == _hoverRow && column == _hoverColumn)
                return;

            _hoverRow = row;
            _hoverColumn = column;
            _toolTip.Hide(this);
            if (row >= 0 && column >= 0)
                ShowToolTip(CellToolTipShowing, new ToolTipShowingEventArgs(_rows[row], hit.SubItem.Text), this, e.Location);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hoverRow = -1;
            _toolTip.Hide(this);
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            ColumnHeader[] ordered = new ColumnHeader[Columns.Count];
            foreach (ColumnHeader header in Columns)
                ordered[header.DisplayIndex] = header;

            ColumnHeader found = null;
            int left = 0;
            foreach (ColumnHeader header in ordered)
            {
                if (e.X >= left && e.X < left + header.Width)
                    found = header;
                left += header.Width;
            }
            if (found == _hoverHeader)
                return;

            _hoverHeader = found;
            _toolTip.Hide((Control)sender);
            OLVColumn column = found as OLVColumn;
            if (column != null)
                ShowToolTip(HeaderToolTipShowing, new ToolTipShowingEventArgs(null, column.ToolTipText), (Control)sender, e.Location);
        }

        private void Header_MouseLeave(object sender, EventArgs e)
        {
            _hoverHeader = null;
            _toolTip.Hide((Control)sender);
        }

        private void ShowToolTip(EventHandler<ToolTipShowingEventArgs> handler, ToolTipShowingEventArgs args, Control window, Point location)
        {
            if (handler != null)
                handler(this, args);
            if (!String.IsNullOrEmpty(args.Text))
                _toolTip.Show(args.Text, window, location.X, location.Y + 20, args.AutoPopDelay);
        }
        #endregion
    }
}
