// Stand-in for the DevExpress grid control, its column menu and its printing (see Data.cs). The
// control paints its main view's columns and rows, group rows with their summaries, and the
// detail views of expanded master rows nested under their rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Paints the main grid view and the detail views of its expanded master rows as fixed-height
    /// text cells, recording each cell's bounds and hit information in a layout list that HitTest,
    /// mouse clicks and focus scrolling read back. Printing goes through GetPrintLines, which turns
    /// the same views into plain text lines for a monospace print preview.
    /// </summary>
    public class GridControl : Control, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        private const int RowHeight = 20;
        private const int Indent = 18;

        private BaseView mainView;
        private object dataSource;
        private BaseView focusedView;
        private readonly List<(Rectangle Bounds, GridHitInfo Hit)> layout = new();
        private int scrollY;

        public GridControl()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            BackColor = SystemColors.Window;
            TabStop = true;
        }

        public event ViewOperationEventHandler ViewRegistered;
        public event KeyEventHandler ProcessGridKey;

        public List<BaseView> ViewCollection { get; } = new();
        /// <summary>
        /// Stored but never read: cells are always drawn as plain text, whereas DevExpress takes
        /// cell editors from this repository.
        /// </summary>
        public object ExternalRepository { get; set; }

        public BaseView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value != null)
                {
                    value.GridControl = this;
                    focusedView = value;
                }
            }
        }

        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                focusedView = mainView;
                scrollY = 0;
                (mainView as GridView)?.SetDataSource(null);
                Invalidate();
            }
        }

        public BaseView FocusedView
        {
            get => focusedView ?? mainView;
            set
            {
                focusedView = value;
                Invalidate();
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        internal void RegisterView(BaseView view)
        {
            ViewCollection.Add(view);
            ViewRegistered?.Invoke(this, new ViewOperationEventArgs(view));
        }

        internal void UnregisterView(BaseView view, BaseView parent)
        {
            ViewCollection.Remove(view);
            for (var v = focusedView; v != null; v = v.ParentView)
            {
                if (v == view)
                {
                    focusedView = parent;
                    break;
                }
            }
        }

        internal void FocusedRowChanged(GridView view)
        {
            Invalidate();
            if (!IsHandleCreated)
            {
                return;
            }
            Arrange(null);
            var row = layout.FirstOrDefault(l => l.Hit.View == view && l.Hit.RowHandle == view.FocusedRowHandle && l.Hit.HitTest != GridHitTest.Column);
            if (row.Hit != null)
            {
                if (row.Bounds.Top < 0)
                {
                    scrollY += row.Bounds.Top;
                }
                else if (row.Bounds.Bottom > ClientSize.Height)
                {
                    scrollY += row.Bounds.Bottom - ClientSize.Height;
                }
            }
        }

        internal GridHitInfo HitTest(Point point)
        {
            Arrange(null);
            return layout.FirstOrDefault(l => l.Bounds.Contains(point)).Hit ?? new GridHitInfo { HitTest = GridHitTest.EmptyArea, View = mainView as GridView };
        }

        protected override bool IsInputKey(Keys keyData)
        {
            var key = keyData & Keys.KeyCode;
            return key == Keys.Up || key == Keys.Down || key == Keys.Left || key == Keys.Right || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            ProcessGridKey?.Invoke(this, e);
            if (!e.Handled && FocusedView is GridView view)
            {
                switch (e.KeyCode)
                {
                    case Keys.Down: view.MoveBy(1); e.Handled = true; break;
                    case Keys.Up: view.MoveBy(-1); e.Handled = true; break;
                    case Keys.PageDown: view.MoveBy(ClientSize.Height / RowHeight); e.Handled = true; break;
                    case Keys.PageUp: view.MoveBy(-ClientSize.Height / RowHeight); e.Handled = true; break;
                    case Keys.Home: view.MoveFirst(); e.Handled = true; break;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            scrollY = Math.Max(0, scrollY - e.Delta / 120 * RowHeight * 3);
            Invalidate();
            base.OnMouseWheel(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            var hit = HitTest(e.Location);
            if (hit.View != null && hit.RowHandle != InvalidRowHandle)
            {
                focusedView = hit.View;
                hit.View.FocusedRowHandle = hit.RowHandle;
                if (hit.HitTest == GridHitTest.MasterRowButton)
                {
                    hit.View.SetMasterRowExpanded(hit.RowHandle, !hit.View.GetMasterRowExpanded(hit.RowHandle));
                }
                else if (hit.HitTest == GridHitTest.GroupRowExpandCollapse || (hit.HitTest == GridHitTest.GroupRow && e.Clicks > 1))
                {
                    hit.View.SetRowExpanded(hit.RowHandle, !hit.View.GetRowExpanded(hit.RowHandle));
                }
            }

            if (e.Button == MouseButtons.Right && hit.View != null)
            {
                GridViewMenu menu = null;
                if (hit.HitTest == GridHitTest.Column)
                {
                    menu = new GridViewColumnMenu(hit.View);
                    menu.Init(hit.Column);
                }
                var args = new PopupMenuShowingEventArgs(e.Location, menu);
                hit.View.RaisePopupMenuShowing(args);
                if (args.Allow && args.Menu != null)
                {
                    args.Menu.Show(this, e.Location);
                }
            }
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Arrange(e.Graphics);
        }

        /// <summary>
        /// Lays the views out top to bottom, painting them when a Graphics is given.
        /// </summary>
        private void Arrange(Graphics g)
        {
            layout.Clear();
            if (!(mainView is GridView view))
            {
                return;
            }
            var y = -scrollY;
            LayoutView(g, view, 0, ClientSize.Width, ref y);
            var contentHeight = y + scrollY;
            if (scrollY > 0 && contentHeight < ClientSize.Height)
            {
                scrollY = Math.Max(0, contentHeight - ClientSize.Height);
            }
        }

        private void LayoutView(Graphics g, GridView view, int x, int width, ref int y)
        {
            var columns = view.Columns.VisibleColumns.ToList();
            var widths = ColumnWidths(view, columns, width - x - Indent);
            var headerBack = view.Appearance.HeaderPanel.BackColor.IsEmpty ? SystemColors.Control : view.Appearance.HeaderPanel.BackColor;

            var cx = x + Indent;
            for (var i = 0; i < columns.Count; i++)
            {
                var bounds = new Rectangle(cx, y, widths[i], RowHeight);
                Cell(g, bounds, columns[i].GetCaption(), headerBack, SystemColors.ControlText, true, StringAlignment.Near);
                layout.Add((bounds, new GridHitInfo { HitTest = GridHitTest.Column, Column = columns[i], View = view }));
                cx += widths[i];
            }
            y += RowHeight;

            var rowBack = view.Appearance.Row.BackColor.IsEmpty ? SystemColors.Window : view.Appearance.Row.BackColor;
            foreach (var handle in view.VisibleHandles)
            {
                var focused = FocusedView == view && view.FocusedRowHandle == handle;
                var back = focused ? (view.Appearance.FocusedRow.BackColor.IsEmpty ? SystemColors.Highlight : view.Appearance.FocusedRow.BackColor) : rowBack;
                var fore = focused ? (view.Appearance.FocusedRow.ForeColor.IsEmpty ? SystemColors.HighlightText : view.Appearance.FocusedRow.ForeColor) : SystemColors.WindowText;
                if (handle < 0)
                {
                    var group = view.GetGroup(handle);
                    var glyph = new Rectangle(x + group.Level * Indent, y, Indent, RowHeight);
                    var bounds = new Rectangle(glyph.Right, y, Math.Max(0, cx - glyph.Right), RowHeight);
                    Cell(g, glyph, group.Expanded ? "-" : "+", rowBack, SystemColors.WindowText, false, StringAlignment.Center);
                    Cell(g, bounds, view.GetGroupText(handle), back, fore, true, StringAlignment.Near);
                    layout.Add((glyph, new GridHitInfo { HitTest = GridHitTest.GroupRowExpandCollapse, RowHandle = handle, View = view }));
                    layout.Add((bounds, new GridHitInfo { HitTest = GridHitTest.GroupRow, RowHandle = handle, View = view }));
                    y += RowHeight;
                    continue;
                }

                var master = new Rectangle(x, y, Indent, RowHeight);
                if (view.IsMasterRow(handle))
                {
                    Cell(g, master, view.GetMasterRowExpanded(handle) ? "-" : "+", rowBack, SystemColors.WindowText, false, StringAlignment.Center);
                    layout.Add((master, new GridHitInfo { HitTest = GridHitTest.MasterRowButton, RowHandle = handle, View = view }));
                }
                cx = x + Indent;
                for (var i = 0; i < columns.Count; i++)
                {
                    var bounds = new Rectangle(cx, y, widths[i], RowHeight);
                    var value = view.GetListSourceRowCellValue(handle, columns[i].FieldName);
                    var numeric = value is decimal || value is double || value is int || value is long;
                    Cell(g, bounds, columns[i].DisplayFormat.GetDisplayText(value), back, fore, true, numeric ? StringAlignment.Far : StringAlignment.Near);
                    layout.Add((bounds, new GridHitInfo { HitTest = GridHitTest.RowCell, Column = columns[i], RowHandle = handle, View = view }));
                    cx += widths[i];
                }
                y += RowHeight;

                if (view.GetVisibleDetailView(handle) is GridView detail)
                {
                    LayoutView(g, detail, x + Indent, width, ref y);
                }
            }

            if (view.OptionsView.ShowFooter)
            {
                cx = x + Indent;
                for (var i = 0; i < columns.Count; i++)
                {
                    var bounds = new Rectangle(cx, y, widths[i], RowHeight);
                    var summary = columns[i].SummaryItem;
                    var text = summary.SummaryType == SummaryItemType.Sum ? string.Format(summary.DisplayFormat, view.Sum(view.AllListRows, columns[i].FieldName)) : "";
                    Cell(g, bounds, text, headerBack, SystemColors.ControlText, true, StringAlignment.Far);
                    layout.Add((bounds, new GridHitInfo { HitTest = GridHitTest.FooterCell, Column = columns[i], View = view }));
                    cx += widths[i];
                }
                y += RowHeight;
            }
        }

        private static int[] ColumnWidths(GridView view, List<GridColumn> columns, int available)
        {
            var total = columns.Sum(c => c.Width);
            if (!view.OptionsView.ColumnAutoWidth || total == 0 || available <= 0)
            {
                return columns.Select(c => c.Width).ToArray();
            }
            return columns.Select(c => Math.Max(20, c.Width * available / total)).ToArray();
        }

        private void Cell(Graphics g, Rectangle bounds, string text, Color back, Color fore, bool border, StringAlignment alignment)
        {
            if (g == null || bounds.Bottom < 0 || bounds.Top > ClientSize.Height)
            {
                return;
            }
            using (var brush = new SolidBrush(back))
            {
                g.FillRectangle(brush, bounds);
            }
            if (border)
            {
                g.DrawRectangle(SystemPens.ControlLight, bounds);
            }
            var format = new StringFormat { Alignment = alignment, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
            using (var brush = new SolidBrush(fore))
            {
                g.DrawString(text, Font, brush, new RectangleF(bounds.X + 2, bounds.Y, bounds.Width - 4, bounds.Height), format);
            }
        }

        /// <summary>
        /// The text of the rows as shown, for printing: header, rows and expanded details.
        /// </summary>
        internal List<string> GetPrintLines()
        {
            var lines = new List<string>();
            if (mainView is GridView view)
            {
                PrintView(view, "", lines, view.OptionsPrint.PrintDetails);
            }
            return lines;
        }

        private static void PrintView(GridView view, string indent, List<string> lines, bool details)
        {
            var columns = view.Columns.VisibleColumns.ToList();
            lines.Add(indent + string.Join(" | ", columns.Select(c => c.GetCaption())));
            foreach (var handle in view.VisibleHandles)
            {
                if (handle < 0)
                {
                    lines.Add(indent + new string(' ', view.GetGroup(handle).Level * 2) + view.GetGroupText(handle));
                    continue;
                }
                lines.Add(indent + string.Join(" | ", columns.Select(c => c.DisplayFormat.GetDisplayText(view.GetListSourceRowCellValue(handle, c.FieldName)))));
                if (details && view.GetVisibleDetailView(handle) is GridView detail)
                {
                    PrintView(detail, indent + "    ", lines, true);
                }
            }
        }
    }
}

namespace DevExpress.XtraGrid.Menu
{
    /// <summary>
    /// A grid's context menu: its items are shown in a Windows Forms context menu.
    /// </summary>
    public class GridViewMenu
    {
        public GridViewMenu(GridView view) => View = view;

        public GridView View { get; }
        public DXMenuItemCollection Items { get; } = new();

        public virtual void Init(object info)
        {
        }

        internal void Show(Control control, Point location)
        {
            var strip = new ContextMenuStrip();
            foreach (DXMenuItem item in Items)
            {
                strip.Items.Add(item.Caption, null, item.Click);
            }
            strip.Show(control, location);
        }
    }

    /// <summary>
    /// The menu of a column header: sorting, grouping and layout commands for that column.
    /// </summary>
    public class GridViewColumnMenu : GridViewMenu
    {
        public GridViewColumnMenu(GridView view) : base(view)
        {
        }

        public GridColumn Column { get; private set; }

        public override void Init(object info)
        {
            Column = info as GridColumn;
            Items.Clear();
            Items.Add(new DXMenuItem("Sort Ascending", (s, e) => Sort(DevExpress.Data.ColumnSortOrder.Ascending)));
            Items.Add(new DXMenuItem("Sort Descending", (s, e) => Sort(DevExpress.Data.ColumnSortOrder.Descending)));
            Items.Add(new DXMenuItem("Group By This Column", (s, e) => Group(View.Columns.Count(c => c.GroupIndex >= 0))));
            Items.Add(new DXMenuItem("UnGroup", (s, e) => Group(-1)));
            // Group By Box, Column Chooser, Best Fit, Best Fit (all columns) and Filter Editor
            // have no click handler in this stub, so choosing them does nothing; in DevExpress
            // these commands act on the view.
            Items.Add(new DXMenuItem("Group By Box", null));
            Items.Add(new DXMenuItem("Column Chooser", null));
            Items.Add(new DXMenuItem("Best Fit", null));
            Items.Add(new DXMenuItem("Best Fit (all columns)", null));
            Items.Add(new DXMenuItem("Filter Editor", null));
        }

        private void Sort(DevExpress.Data.ColumnSortOrder order)
        {
            if (Column != null)
            {
                Column.SortOrder = order;
                View.Invalidate();
            }
        }

        private void Group(int groupIndex)
        {
            if (Column != null && (groupIndex < 0 || Column.GroupIndex < 0))
            {
                Column.GroupIndex = groupIndex;
                View.Invalidate();
            }
        }
    }
}

namespace DevExpress.XtraPrinting
{
    public class LinkBase : Component
    {
        internal List<string> Lines { get; private set; } = new();

        public object Component { get; set; }
        public PrintingSystem PrintingSystemBase { get; set; }
        /// <summary>
        /// Neither PaperKind nor the printing system's ExportOptions are read here: the preview
        /// uses the default page settings with only Landscape applied, unlike DevExpress, which
        /// lays its document out on the chosen paper.
        /// </summary>
        public PaperKind PaperKind { get; set; } = PaperKind.Letter;
        public bool Landscape { get; set; }

        public void CreateDocument()
        {
            Lines = (Component as XtraGrid.GridControl)?.GetPrintLines() ?? new List<string>();
        }
    }

    /// <summary>
    /// Prints a grid: its preview is a Windows Forms print preview of the grid's rows.
    /// </summary>
    public class PrintableComponentLink : LinkBase
    {
        public PrintableComponentLink(IContainer container)
        {
            container?.Add(this);
        }

        /// <summary>
        /// The preview shows only text, one monospace line per header, group row or data row,
        /// rather than the painted grid with its colours and cell borders that DevExpress prints.
        /// </summary>
        public void ShowPreview()
        {
            CreateDocument();
            var next = 0;
            using (var document = new PrintDocument { DefaultPageSettings = { Landscape = Landscape } })
            using (var font = new Font(FontFamily.GenericMonospace, 8))
            {
                document.BeginPrint += (s, e) => next = 0;
                document.PrintPage += (s, e) =>
                {
                    var y = e.MarginBounds.Top;
                    while (next < Lines.Count && y + font.Height <= e.MarginBounds.Bottom)
                    {
                        e.Graphics.DrawString(Lines[next++], font, Brushes.Black, e.MarginBounds.Left, y);
                        y += font.Height;
                    }
                    e.HasMorePages = next < Lines.Count;
                };
                using (var preview = new PrintPreviewDialog { Document = document, Text = "Print Preview" })
                {
                    preview.ShowDialog();
                }
            }
        }
    }

    public class LinkCollection : List<LinkBase>
    {
        public void AddRange(object[] links) => AddRange(links.Cast<LinkBase>());
    }

    public class PrintingSystem : Component, ISupportInitialize
    {
        public PrintingSystem(IContainer container)
        {
            container?.Add(this);
        }

        public LinkCollection Links { get; } = new();
        public ExportOptions ExportOptions { get; } = new();

        public void BeginInit() { }
        public void EndInit() { }
    }
}
