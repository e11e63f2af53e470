// Stand-in for the DevExpress grid views (see Data.cs). Row handles of data rows are positions in
// the view's list; group rows have negative handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    using DevExpress.XtraGrid.Views.Base;

    /// <summary>
    /// Builds each grid view's rows on demand: once the view is marked dirty, the next read sorts
    /// its list rows by grouping columns and then sort columns, and forms nested group nodes with
    /// negative handles, while data rows keep their list positions as handles. Expanding a master
    /// row creates a child GridView over the detail list from the list's IRelationList and
    /// registers it with the grid control; collapsing removes it together with its own details.
    /// Focus, expansion and hit tests work on these handles and call back into the GridControl to
    /// repaint.
    /// </summary>
    public class ViewOperationEventArgs : EventArgs
    {
        public ViewOperationEventArgs(BaseView view) => View = view;
        public BaseView View { get; }
    }

    public delegate void ViewOperationEventHandler(object sender, ViewOperationEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl gridControl;

        public GridControl GridControl
        {
            get => gridControl;
            set { gridControl = value; LayoutChanged(); }
        }

        public string Name { get; set; }
        public BaseView ParentView { get; internal set; }
        public abstract object DataSource { get; }

        public void BeginInit() { }
        public void EndInit() { }

        internal void LayoutChanged() => gridControl?.Invalidate();
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public int ListSourceRowIndex1 { get; internal set; }
        public int ListSourceRowIndex2 { get; internal set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public enum DrawFocusRectStyle { CellFocus, RowFocus }

    public enum GroupFooterShowMode { VisibleIfExpanded, VisibleAlways }

    public class GridOptionsView
    {
        public bool ShowFooter { get; set; }
        public bool ShowGroupedColumns { get; set; }
        public GroupFooterShowMode GroupFooterShowMode { get; set; } = GroupFooterShowMode.VisibleIfExpanded;
        /// <summary>
        /// Stored but never read: the stub always draws cell borders, whereas DevExpress hides
        /// vertical grid lines when this is False.
        /// </summary>
        public DefaultBoolean ShowVerticalLines { get; set; } = DefaultBoolean.Default;
        public bool ColumnAutoWidth { get; set; } = true;
    }

    public class GridOptionsDetail { public bool ShowDetailTabs { get; set; } = true; }

    public class GridOptionsPrint
    {
        public bool PrintDetails { get; set; }
        public bool PrintFilterInfo { get; set; }
    }

    /// <summary>
    /// Stored but never read: the stub keeps one focused row and no selection, whereas DevExpress
    /// lets several rows be selected when this is true.
    /// </summary>
    public class GridOptionsSelection { public bool MultiSelect { get; set; } }

    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new();
        public AppearanceObject HeaderPanel { get; } = new();
        public AppearanceObject FocusedRow { get; } = new();
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(Point point, GridViewMenu menu)
        {
            Point = point;
            Menu = menu;
        }

        public Point Point { get; }
        public GridViewMenu Menu { get; set; }
        public bool Allow { get; set; } = true;
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    /// <summary>
    /// A table view of a list: columns, grouping with summaries, sorting, and master rows whose
    /// detail lists come from the list's IRelationList and are shown as nested views.
    /// </summary>
    public class GridView : BaseView
    {
        private object dataSource;
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private bool dirty = true;
        private readonly List<object> topNodes = new();
        private readonly Dictionary<int, GroupNode> groups = new();
        private readonly Dictionary<int, GroupNode> rowParents = new();
        private readonly Dictionary<int, GridView> details = new();

        internal class GroupNode
        {
            public int Handle;
            public int Level;
            public GridColumn Column;
            public object Value;
            public bool Expanded;
            public GroupNode Parent;
            public readonly List<object> Children = new();
            public readonly List<int> Rows = new();
        }

        public GridView()
        {
            Columns = new GridColumnCollection(this);
        }

        public GridColumnCollection Columns { get; }
        public GridGroupSummaryItemCollection GroupSummary { get; } = new();
        public GridOptionsView OptionsView { get; } = new();
        public GridOptionsDetail OptionsDetail { get; } = new();
        public GridOptionsPrint OptionsPrint { get; } = new();
        public GridOptionsSelection OptionsSelection { get; } = new();
        public GridViewAppearances Appearance { get; } = new();
        /// <summary>
        /// DetailHeight and ShowDetailTabs are stored but never read: detail views are drawn at
        /// full height under their row with no tabs, whereas DevExpress limits a detail to this
        /// height and shows relation tabs.
        /// </summary>
        public int DetailHeight { get; set; } = 350;
        public DrawFocusRectStyle FocusRectStyle { get; set; }

        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event CustomColumnSortEventHandler CustomColumnSort;

        public override object DataSource => ParentView == null && GridControl != null && GridControl.MainView == this ? GridControl.DataSource : dataSource;

        internal IList List => DataSource as IList;

        internal int SourceRowHandle { get; set; }

        internal void SetDataSource(object value)
        {
            dataSource = value;
            details.Clear();
            Invalidate();
        }

        internal void Invalidate()
        {
            dirty = true;
            LayoutChanged();
        }

        /// <summary>
        /// Makes one column per field of the rows, in field order.
        /// </summary>
        public void PopulateColumns()
        {
            Columns.Clear();
            var index = 0;
            foreach (PropertyDescriptor property in ListBindingHelper.GetListItemProperties(DataSource))
            {
                Columns.Add(new GridColumn { FieldName = property.Name, ColumnType = property.PropertyType, VisibleIndex = index++ });
            }
            Invalidate();
        }

        internal object GetListSourceRowCellValue(int listIndex, string fieldName)
        {
            var item = List[listIndex];
            if (item is DataRowView rowView)
            {
                return rowView.Row.Table.Columns.Contains(fieldName) ? rowView[fieldName] : null;
            }
            return TypeDescriptor.GetProperties(item)[fieldName]?.GetValue(item);
        }

        public DataRow GetDataRow(int rowHandle) =>
            rowHandle >= 0 && List != null && rowHandle < List.Count ? (List[rowHandle] as DataRowView)?.Row : null;

        /// <summary>
        /// Row handles in this stub are list positions, so the index comes back unchanged; in
        /// DevExpress data row handles follow the view's sorted order and can differ from data
        /// source indexes once the view is sorted or grouped.
        /// </summary>
        public int GetRowHandle(int dataSourceIndex) => dataSourceIndex;

        public int FocusedRowHandle
        {
            get
            {
                EnsureStructure();
                if (focusedRowHandle == GridControl.InvalidRowHandle && VisibleHandles.Count > 0)
                {
                    focusedRowHandle = VisibleHandles[0];
                }
                return focusedRowHandle;
            }
            set
            {
                focusedRowHandle = value;
                GridControl?.FocusedRowChanged(this);
            }
        }

        public bool IsGroupRow(int rowHandle)
        {
            EnsureStructure();
            return rowHandle < 0 && groups.ContainsKey(rowHandle);
        }

        public bool GetRowExpanded(int rowHandle)
        {
            EnsureStructure();
            return groups.TryGetValue(rowHandle, out var group) && group.Expanded;
        }

        public void SetRowExpanded(int rowHandle, bool expanded)
        {
            EnsureStructure();
            if (groups.TryGetValue(rowHandle, out var group))
            {
                group.Expanded = expanded;
                LayoutChanged();
            }
        }

        public int GetParentRowHandle(int rowHandle)
        {
            EnsureStructure();
            GroupNode parent = null;
            if (rowHandle < 0 && groups.TryGetValue(rowHandle, out var group))
            {
                parent = group.Parent;
            }
            else if (rowHandle >= 0)
            {
                rowParents.TryGetValue(rowHandle, out parent);
            }
            return parent?.Handle ?? GridControl.InvalidRowHandle;
        }

        public void ExpandAllGroups() => SetAllGroups(true);

        public void CollapseAllGroups() => SetAllGroups(false);

        private void SetAllGroups(bool expanded)
        {
            EnsureStructure();
            foreach (var group in groups.Values)
            {
                group.Expanded = expanded;
            }
            LayoutChanged();
        }

        public void MoveBy(int delta)
        {
            var visible = VisibleHandles;
            if (visible.Count == 0)
            {
                return;
            }
            var index = Math.Max(0, visible.IndexOf(FocusedRowHandle));
            FocusedRowHandle = visible[Math.Max(0, Math.Min(visible.Count - 1, index + delta))];
        }

        public void MoveNext() => MoveBy(1);

        public void MoveFirst()
        {
            if (VisibleHandles.Count > 0)
            {
                FocusedRowHandle = VisibleHandles[0];
            }
        }

        public int GetVisibleRowHandle(int visibleIndex) =>
            visibleIndex >= 0 && visibleIndex < VisibleHandles.Count ? VisibleHandles[visibleIndex] : GridControl.InvalidRowHandle;

        /// <summary>
        /// Nothing is ever selected in this stub, so this only repaints; in DevExpress it deselects
        /// the selected rows.
        /// </summary>
        public void ClearSelection() => LayoutChanged();

        public bool IsMasterRow(int rowHandle) =>
            rowHandle >= 0 && List is IRelationList relations && relations.RelationCount > 0 && rowHandle < List.Count;

        public bool GetMasterRowExpanded(int rowHandle) => details.ContainsKey(rowHandle);

        /// <summary>
        /// Expanding asks the list for the detail list of the row and registers a detail view over
        /// it; collapsing removes that view and its own details.
        /// </summary>
        public void SetMasterRowExpanded(int rowHandle, bool expanded)
        {
            if (expanded == GetMasterRowExpanded(rowHandle) || !IsMasterRow(rowHandle))
            {
                return;
            }

            if (!expanded)
            {
                RemoveDetail(rowHandle);
                return;
            }

            var relations = (IRelationList)List;
            if (relations.IsMasterRowEmpty(rowHandle, 0))
            {
                return;
            }
            var detailList = relations.GetDetailList(rowHandle, 0);
            if (detailList == null)
            {
                return;
            }

            var detail = new GridView { ParentView = this, SourceRowHandle = rowHandle, Name = relations.GetRelationName(rowHandle, 0) };
            detail.SetDataSource(detailList);
            detail.GridControl = GridControl;
            detail.PopulateColumns();
            details[rowHandle] = detail;
            GridControl?.RegisterView(detail);
            LayoutChanged();
        }

        public BaseView GetVisibleDetailView(int rowHandle) => details.TryGetValue(rowHandle, out var detail) ? detail : null;

        /// <summary>
        /// relationIndex is ignored and the one detail view of the row is returned; in DevExpress
        /// the index chooses which relation's detail view is returned.
        /// </summary>
        public BaseView GetDetailView(int rowHandle, int relationIndex) => GetVisibleDetailView(rowHandle);

        public void CollapseAllDetails()
        {
            foreach (var rowHandle in details.Keys.ToList())
            {
                RemoveDetail(rowHandle);
            }
        }

        private void RemoveDetail(int rowHandle)
        {
            var detail = details[rowHandle];
            detail.CollapseAllDetails();
            details.Remove(rowHandle);
            GridControl?.UnregisterView(detail, this);
            LayoutChanged();
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var hit = GridControl?.HitTest(point);
            return hit != null && hit.View == this ? hit : new GridHitInfo { HitTest = GridHitTest.EmptyArea, View = this };
        }

        internal void RaisePopupMenuShowing(PopupMenuShowingEventArgs e) => PopupMenuShowing?.Invoke(this, e);

        internal List<int> VisibleHandles
        {
            get
            {
                EnsureStructure();
                var handles = new List<int>();
                AddVisible(topNodes, handles);
                return handles;
            }
        }

        private static void AddVisible(List<object> nodes, List<int> handles)
        {
            foreach (var node in nodes)
            {
                if (node is GroupNode group)
                {
                    handles.Add(group.Handle);
                    if (group.Expanded)
                    {
                        AddVisible(group.Children, handles);
                    }
                }
                else
                {
                    handles.Add((int)node);
                }
            }
        }

        internal GroupNode GetGroup(int rowHandle)
        {
            EnsureStructure();
            return groups.TryGetValue(rowHandle, out var group) ? group : null;
        }

        internal IEnumerable<int> AllRows(int rowHandle) => GetGroup(rowHandle)?.Rows ?? Enumerable.Empty<int>();

        internal decimal Sum(IEnumerable<int> rows, string fieldName)
        {
            decimal total = 0;
            foreach (var row in rows)
            {
                var value = GetListSourceRowCellValue(row, fieldName);
                if (value != null && !(value is DBNull))
                {
                    total += Convert.ToDecimal(value);
                }
            }
            return total;
        }

        internal IEnumerable<int> AllListRows => Enumerable.Range(0, List?.Count ?? 0);

        internal string GetGroupText(int rowHandle)
        {
            var group = GetGroup(rowHandle);
            var text = $"{group.Column.GetCaption()}: {group.Column.DisplayFormat.GetDisplayText(group.Value)}";
            foreach (var item in GroupSummary.Where(i => i.SummaryType == SummaryItemType.Sum))
            {
                text += "   " + string.Format(item.DisplayFormat, Sum(group.Rows, item.FieldName));
            }
            return text;
        }

        internal IEnumerable<KeyValuePair<int, GridView>> Details => details;

        private void EnsureStructure()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;
            topNodes.Clear();
            groups.Clear();
            rowParents.Clear();
            if (List == null)
            {
                return;
            }

            var groupColumns = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            var sortColumns = groupColumns.Concat(Columns.Where(c => c.SortOrder != ColumnSortOrder.None && c.GroupIndex < 0)).ToList();
            var rows = Enumerable.Range(0, List.Count).ToList();
            rows.Sort((a, b) =>
            {
                foreach (var column in sortColumns)
                {
                    var result = Compare(column, a, b);
                    if (result != 0)
                    {
                        return column.SortOrder == ColumnSortOrder.Descending ? -result : result;
                    }
                }
                return a.CompareTo(b);
            });

            var nextHandle = -1;
            var open = new List<GroupNode>();
            foreach (var row in rows)
            {
                for (var level = 0; level < groupColumns.Count; level++)
                {
                    var value = GetListSourceRowCellValue(row, groupColumns[level].FieldName);
                    if (open.Count > level && Equals(open[level].Value, value))
                    {
                        continue;
                    }
                    open.RemoveRange(level, open.Count - level);
                    var group = new GroupNode { Handle = nextHandle--, Level = level, Column = groupColumns[level], Value = value, Parent = level > 0 ? open[level - 1] : null };
                    groups[group.Handle] = group;
                    (group.Parent?.Children ?? topNodes).Add(group);
                    open.Add(group);
                }

                var parent = open.Count > 0 ? open[open.Count - 1] : null;
                (parent?.Children ?? topNodes).Add(row);
                if (parent != null)
                {
                    rowParents[row] = parent;
                }
                for (var group = parent; group != null; group = group.Parent)
                {
                    group.Rows.Add(row);
                }
            }
        }

        private int Compare(GridColumn column, int a, int b)
        {
            var value1 = GetListSourceRowCellValue(a, column.FieldName);
            var value2 = GetListSourceRowCellValue(b, column.FieldName);
            if (column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
            {
                var e = new CustomColumnSortEventArgs { Column = column, ListSourceRowIndex1 = a, ListSourceRowIndex2 = b };
                CustomColumnSort(this, e);
                if (e.Handled)
                {
                    return e.Result;
                }
            }
            return Comparer.Default.Compare(value1 is DBNull ? null : value1, value2 is DBNull ? null : value2);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    using DevExpress.XtraGrid.Views.Grid;

    public enum GridHitTest
    {
        EmptyArea, Column, ColumnEdge, ColumnButton, ColumnFilterButton, RowCell, RowIndicator,
        EmptyRow, GroupRow, GroupRowExpandCollapse, MasterRowButton, FooterCell, FilterPanel, Grid, CustomizationForm
    }

    public class GridHitInfo
    {
        public GridHitTest HitTest { get; internal set; }
        public GridColumn Column { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridView View { get; internal set; }
    }
}
