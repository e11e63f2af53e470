// Stand-in for the DevExpress grid columns (see Data.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    using DevExpress.XtraGrid.Columns;

    public enum ColumnSortMode { Default, Custom }

    public class GridGroupSummaryItem
    {
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; } = "{0}";
    }

    public class GridGroupSummaryItemCollection : IEnumerable<GridGroupSummaryItem>
    {
        private readonly List<GridGroupSummaryItem> items = new();


        /// <summary>
        /// The showInColumn argument is ignored in this stub; in DevExpress it sets the column in
        /// whose group footer the summary appears.
        /// </summary>
        public GridGroupSummaryItem Add(SummaryItemType summaryType, string fieldName, GridColumn showInColumn)
        {
            var item = new GridGroupSummaryItem { SummaryType = summaryType, FieldName = fieldName };
            items.Add(item);
            return item;
        }

        public void Clear() => items.Clear();

        public IEnumerator<GridGroupSummaryItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumnSummaryItem
    {
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; } = "{0}";
    }

    /// <summary>
    /// A column of a view, bound to one field of its rows. VisibleIndex -1 hides it.
    /// </summary>
    public class GridColumn
    {
        /// <summary>
        /// A new column here starts at VisibleIndex 0 and so counts as visible; a new DevExpress
        /// column starts hidden at -1.
        /// </summary>
        private int visibleIndex;
        private int groupIndex = -1;

        public GridView View { get; internal set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public Type ColumnType { get; internal set; } = typeof(object);
        public int Width { get; set; } = 110;
        public FormatInfo DisplayFormat { get; } = new();
        public GridColumnSummaryItem SummaryItem { get; } = new();
        public ColumnSortOrder SortOrder { get; set; }
        public ColumnSortMode SortMode { get; set; }

        public int VisibleIndex
        {
            get => visibleIndex;
            set { visibleIndex = value; View?.LayoutChanged(); }
        }

        /// <summary>
        /// Read-only here; in DevExpress Visible can be set to show or hide the column.
        /// </summary>
        public bool Visible => visibleIndex >= 0;

        public int GroupIndex
        {
            get => groupIndex;
            set { groupIndex = value; View?.LayoutChanged(); }
        }

        public string GetCaption() => string.IsNullOrEmpty(Caption) ? FieldName : Caption;
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> columns = new();
        private readonly GridView view;

        internal GridColumnCollection(GridView view)
        {
            this.view = view;
        }

        public int Count => columns.Count;
        public GridColumn this[int index] => columns[index];
        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName);

        public GridColumn ColumnByFieldName(string fieldName) =>
            columns.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.Ordinal));

        internal void Clear() => columns.Clear();

        internal void Add(GridColumn column)
        {
            column.View = view;
            columns.Add(column);
        }

        internal IEnumerable<GridColumn> VisibleColumns => columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex);

        public IEnumerator<GridColumn> GetEnumerator() => columns.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => columns.GetEnumerator();
    }
}
