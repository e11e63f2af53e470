// Stand-in for the DevExpress WinForms grid, editors, menus and printing (not served by any
// registry): plain Windows Forms code with only the members the accounting drill-down calls.
using System.Collections;
using System.Drawing;

namespace DevExpress.Data
{
    /// <summary>
    /// A list whose rows have detail lists: the grid asks it for the detail of a master row.
    /// </summary>
    public interface IRelationList
    {
        int RelationCount { get; }
        IList GetDetailList(int index, int relationIndex);
        string GetRelationName(int index, int relationIndex);
        bool IsMasterRowEmpty(int index, int relationIndex);
    }

    public enum SummaryItemType { None, Sum }

    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric }

    public enum DefaultBoolean { False, Default }

    /// <summary>
    /// How a value is turned into display text.
    /// </summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";

        public string GetDisplayText(object value)
        {
            if (value == null || value is System.DBNull)
            {
                return "";
            }
            if (FormatType == FormatType.None || string.IsNullOrEmpty(FormatString))
            {
                return value.ToString();
            }
            if (FormatString.Contains("{0"))
            {
                return string.Format(FormatString, value);
            }
            return value is System.IFormattable formattable ? formattable.ToString(FormatString, null) : value.ToString();
        }
    }

    /// <summary>
    /// Colours of one part of a view.
    /// </summary>
    public class AppearanceObject
    {
        public Color BackColor { get; set; } = Color.Empty;
        public Color ForeColor { get; set; } = Color.Empty;
    }
}

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public DXMenuItem(string caption, System.EventHandler click)
        {
            Caption = caption;
            Click = click;
        }

        public string Caption { get; set; }
        public System.EventHandler Click { get; }
    }

    public class DXMenuItemCollection : CollectionBase
    {
        public DXMenuItem this[int index] => (DXMenuItem)List[index];
        public void Add(DXMenuItem item) => List.Add(item);
        public void Remove(DXMenuItem item) => List.Remove(item);
        public new void Clear() => List.Clear();
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Editor settings kept for the grid's cells; the stand-in shows cells as plain text.
    /// </summary>
    public class RepositoryItem : System.ComponentModel.Component, System.ComponentModel.ISupportInitialize
    {
        public string Name { get; set; }
        public bool AllowFocused { get; set; } = true;
        public bool AutoHeight { get; set; } = true;
        public Controls.BorderStyles BorderStyle { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
    }

    public class PersistentRepository : System.ComponentModel.Component
    {
        public PersistentRepository(System.ComponentModel.IContainer container)
        {
            container?.Add(this);
        }

        public System.Collections.Generic.List<RepositoryItem> Items { get; } = new();
    }
}

namespace DevExpress.XtraPrinting
{
    public enum ActionAfterExport { None, AskUser }

    public class PrintPreviewExportOptions
    {
        public bool ShowOptionsBeforeExport { get; set; } = true;
        public ActionAfterExport ActionAfterExport { get; set; }
    }

    public class ExportOptions
    {
        public PrintPreviewExportOptions PrintPreview { get; } = new();
    }
}
