/*
 * Shows a maximized drill-down window for one report. The constructor reads an XML info file into
 * an SAInputDetails, and SALevel1 then fills the master grid, whose columns are hidden, grouped,
 * formatted and summed here. Deeper levels appear as detail views of that grid, and
 * gridControl1_ViewRegistered styles each one as it is created. Row colours are read from storage
 * on the first load and reused by every level, while Reset rebuilds only the master grid. Toolbar
 * buttons, keyboard shortcuts and Right/Left navigation all pass through tbMain_ButtonClick and
 * gridControl1_ProcessGridKey.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;
using DRARIVEL.Acctg.MIPSMO.Icons;
using DRARIVEL.Acctg.MIPSMO.SALevels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace DRARIVEL.Acctg.FinStmt
{
    /// <summary>
    /// The statement of activities drill-down: level 1 rows grouped as the report prints them, and
    /// each row drilling down through its GL, numeric and document levels.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class frmSA : System.Windows.Forms.Form
    {
        DevExpress.XtraGrid.GridControl gridControl1;
        DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        System.Windows.Forms.Button btnClose;
        System.Windows.Forms.Button btnHelp;
        /// <summary>
        /// Keeps the path given to the constructor, which is empty for the parameterless one.
        /// </summary>
        public string infoFile;
        System.Windows.Forms.ToolStrip tbMain;
        System.Windows.Forms.ToolStripButton tbPrint;
        System.Windows.Forms.ToolStripButton tbReset;
        System.Windows.Forms.ToolStripSeparator tbSeparator;
        System.Windows.Forms.ToolStripButton tbCollapse;
        System.Windows.Forms.ToolStripButton tbColor;
        System.Windows.Forms.ImageList imageList1;
        DevExpress.XtraPrinting.PrintingSystem printingSystem1;
        DevExpress.XtraPrinting.PrintableComponentLink printableComponentLink1;
        System.Windows.Forms.ToolTip toolTipClose;
        System.Windows.Forms.ToolTip toolTipHelp;
        System.Windows.Forms.HelpProvider helpProvider1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// RowStyle1 colours the level 1 rows and headers, and RowStyle2 to RowStyle4 colour the
        /// Level2 to Level4 detail views; all five are filled on the first LoadInitialGrid call.
        /// </summary>
        Color RowStyle1;
        Color RowStyle2;
        Color RowStyle3;
        Color RowStyle4;
        Color RowStyle5;

        /// <summary>
        /// Holds every setting read from the info file, and SALevel1 receives this same instance.
        /// It keeps its defaults when no file is read.
        /// </summary>
        SAInputDetails inputData = new SAInputDetails();

        /// <summary>
        /// Passes an empty path, so no file is read and the grid stays empty.
        /// </summary>
        public frmSA() : this("")
        {
        }

        /// <summary>
        /// A file that cannot be read, or that lacks an element, raises ApplicationException.
        /// </summary>
        public frmSA(string infoFile)
        {
            this.infoFile = infoFile;

            // The controls must exist before the toolbar items and tooltips below are touched.
            InitializeComponent();

            // Items[4] is tbColor, which stays hidden as in the other drill-down windows.
            tbMain.Items[4].Enabled = false;
            tbMain.Items[4].Visible = false;

            // The grid loads only when a file was read. If the load fails, a message is shown and
            // the form still opens with an empty grid.
            if (ReadInputFile(infoFile))
            {
                LoadInitialGrid(false);
            }

            Text = Text + " : " + inputData.ReportName;
            toolTipClose.SetToolTip(btnClose, "Close (Ctrl + L)");
            toolTipHelp.SetToolTip(btnHelp, "Help (Ctrl + H)");
            SetupHelp();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls by hand. The toolbar order set here (0 print, 1 reset, 2 separator,
        /// 3 collapse, 4 colour) is relied on by index in the constructor, tbMain_ButtonClick and
        /// the key handler.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            btnClose = new System.Windows.Forms.Button();
            btnHelp = new System.Windows.Forms.Button();
            tbMain = new System.Windows.Forms.ToolStrip();
            tbPrint = new System.Windows.Forms.ToolStripButton();
            tbReset = new System.Windows.Forms.ToolStripButton();
            tbSeparator = new System.Windows.Forms.ToolStripSeparator();
            tbCollapse = new System.Windows.Forms.ToolStripButton();
            tbColor = new System.Windows.Forms.ToolStripButton();
            imageList1 = new System.Windows.Forms.ImageList(components);
            printingSystem1 = new DevExpress.XtraPrinting.PrintingSystem(components);
            printableComponentLink1 = new DevExpress.XtraPrinting.PrintableComponentLink(components);
            toolTipClose = new System.Windows.Forms.ToolTip(components);
            toolTipHelp = new System.Windows.Forms.ToolTip(components);
            helpProvider1 = new System.Windows.Forms.HelpProvider();
            SuspendLayout();

            gridControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gridControl1.Location = new Point(19, 39);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.Size = new Size(834, 493);
            gridControl1.TabIndex = 0;
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView1 });
            gridControl1.ViewRegistered += new ViewOperationEventHandler(gridControl1_ViewRegistered);
            gridControl1.ProcessGridKey += new KeyEventHandler(gridControl1_ProcessGridKey);

            gridView1.DetailHeight = 1000;
            gridView1.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsDetail.ShowDetailTabs = false;
            gridView1.OptionsPrint.PrintDetails = true;
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleIfExpanded;
            gridView1.OptionsView.ShowGroupedColumns = true;
            gridView1.OptionsView.ShowVerticalLines = DefaultBoolean.False;
            gridView1.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView_ShowGridMenu);

            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.Location = new Point(652, 551);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(90, 29);
            btnClose.TabIndex = 1;
            btnClose.Text = "Close";
            btnClose.Click += new EventHandler(btnClose_Click);

            btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnHelp.Location = new Point(767, 551);
            btnHelp.Name = "btnHelp";
            btnHelp.Size = new Size(90, 29);
            btnHelp.TabIndex = 2;
            btnHelp.Text = "Help";
            btnHelp.Click += new EventHandler(btnHelp_Click);

            tbMain.ImageList = imageList1;
            tbMain.Items.AddRange(new ToolStripItem[] { tbPrint, tbReset, tbSeparator, tbCollapse, tbColor });
            tbMain.Name = "tbMain";
            tbMain.TabIndex = 3;
            tbMain.ItemClicked += new ToolStripItemClickedEventHandler(tbMain_ButtonClick);
            tbPrint.ImageIndex = 0;
            tbPrint.Name = "tbPrint";
            tbPrint.ToolTipText = "Print (Ctrl + Shift + P)";
            tbReset.ImageIndex = 1;
            tbReset.Name = "tbReset";
            tbReset.ToolTipText = "Reset (Ctrl + Shift + R)";
            tbSeparator.Name = "tbSeparator";
            tbCollapse.ImageIndex = 2;
            tbCollapse.Name = "tbCollapse";
            tbCollapse.ToolTipText = "Collapse (Ctrl + Shift + C)";
            tbColor.ImageIndex = 3;
            tbColor.Name = "tbColor";
            tbColor.ToolTipText = "Color ( Ctrl + Shift + L)";

            imageList1.ColorDepth = ColorDepth.Depth8Bit;
            imageList1.TransparentColor = Color.Transparent;
            var imageKeys = new List<string> { "print.ico", "clear.ico", "move_up.ico", "calculate.ico" };
            foreach (KeyValuePair<string, Image> loaderImage in ImagesLoader.LoadImages(imageKeys))
            {
                imageList1.Images.Add(loaderImage.Key, loaderImage.Value);
            }

            printingSystem1.Links.AddRange(new object[] { printableComponentLink1 });
            printableComponentLink1.Component = gridControl1;
            printableComponentLink1.PrintingSystemBase = printingSystem1;

            ClientSize = new Size(872, 597);
            Controls.Add(gridControl1);
            Controls.Add(tbMain);
            Controls.Add(btnHelp);
            Controls.Add(btnClose);
            MinimizeBox = false;
            Name = "frmSA";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Statement of Activities Drill Down";
            helpProvider1.SetHelpKeyword(this, "Drill Down");
            helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
            helpProvider1.SetShowHelp(this, true);
            WindowState = FormWindowState.Maximized;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Read the input file into the input data. An empty path reads nothing.
        /// </summary>
        bool ReadInputFile(string infoFile)
        {
            if (infoFile.Length == 0)
            {
                return false;
            }

            // A missing element makes SelectSingleNode return null, so the InnerText access throws
            // and the catch turns that into an ApplicationException naming the file. Every element
            // must therefore be present, even if it is empty.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(infoFile);
                XmlNode root = xmlDoc.DocumentElement;

                inputData.ServerName = root.SelectSingleNode("Server").InnerText;
                inputData.DatabaseName = root.SelectSingleNode("OrgDB").InnerText;
                bool isClusterModeDatabase;
                // TryParse accepts only true/false text, so a value of "1" gives false, unlike the
                // "1" flags below.
                bool.TryParse(root.SelectSingleNode("IsClusterModeDatabase").InnerText, out isClusterModeDatabase);
                inputData.IsClusterModeDatabase = isClusterModeDatabase;
                inputData.ReportName = root.SelectSingleNode("ReportTitle").InnerText;

                inputData.formatName = root.SelectSingleNode("FormatName").InnerText;
                inputData.formatType = root.SelectSingleNode("FormatType").InnerText;
                // A non-numeric level makes Convert.ToInt32 throw, which also ends in the
                // ApplicationException.
                inputData.fsLevel = Convert.ToInt32(root.SelectSingleNode("FSLevel").InnerText);
                // Flags such as HaveGL count as set only when the text is exactly "1"; "true" or "
                // 1" read as false.
                inputData.glPresent = root.SelectSingleNode("HaveGL").InnerText == "1";
                inputData.tempTableGuid = root.SelectSingleNode("TempTableGuid").InnerText;
                // A comma-separated list of field names; LoadInitialGrid trims each entry, then
                // formats and sums the matching columns.
                inputData.numericColumns = root.SelectSingleNode("DisplayOrder").InnerText;
                inputData.guidTable = root.SelectSingleNode("GuidTable").InnerText;

                inputData.ibpCodes = root.SelectSingleNode("CodeIBP").InnerText;
                inputData.ibpCodesGrp = root.SelectSingleNode("CodeIBPRaw").InnerText;
                inputData.detailCodes = root.SelectSingleNode("CodeDetail").InnerText;
                inputData.detailCodesGrp = root.SelectSingleNode("CodeDetailRaw").InnerText;
                inputData.detailCodesGrpOrd = root.SelectSingleNode("CodeDetailRawGrp").InnerText;
                inputData.detailCodesGrpNoGL = root.SelectSingleNode("CodeDetailRawNoGL").InnerText;
                inputData.detailDrillCodes = root.SelectSingleNode("CodeDetailDrill").InnerText;
                inputData.detailGroupCodeTitle = root.SelectSingleNode("GroupCodeTitle").InnerText;
                inputData.detailGroupCodeTitleGrp = root.SelectSingleNode("GroupCodeTitleGrp").InnerText;
                inputData.detailGroupCodeTitleRaw = root.SelectSingleNode("GroupCodeTitleRaw").InnerText;
                inputData.numericColumnsSql = root.SelectSingleNode("NumSQLItems").InnerText;
                inputData.crossTab = root.SelectSingleNode("CrossTab").InnerText;
                inputData.crossGrpSet = root.SelectSingleNode("CrossGrpSet").InnerText;

                inputData.segTemp = root.SelectSingleNode("TempTblCode").InnerText;
                inputData.segSubCodes = root.SelectSingleNode("SegSubCode").InnerText;
                inputData.segSubTitle = root.SelectSingleNode("SegSubTitle").InnerText;
                inputData.segSubSegID = root.SelectSingleNode("SegSubSegID").InnerText;
                inputData.segSubJoin = root.SelectSingleNode("SegSubJoin").InnerText;

                inputData.roundVal = root.SelectSingleNode("RoundVal").InnerText == "1";
                inputData.Actual = root.SelectSingleNode("Actual").InnerText == "1";
                inputData.Budget = root.SelectSingleNode("Budget").InnerText == "1";
                inputData.ALSWhere = root.SelectSingleNode("ALSWhere").InnerText;
                inputData.dlGrpJoin = root.SelectSingleNode("DLGrpJoin").InnerText;
                inputData.dlGrpWhere = root.SelectSingleNode("DLGrpWhere").InnerText;
                inputData.numericLevelJoin = root.SelectSingleNode("NumericLevelJoin").InnerText;

                // The dates stay as text, and SALevel4 passes them straight into its stored
                // procedure's date parameters.
                inputData.beginDate = root.SelectSingleNode("DateFrom").InnerText;
                inputData.endDate = root.SelectSingleNode("DateTo").InnerText;
                inputData.priorBegYr = root.SelectSingleNode("DatePriorBegYr").InnerText;
                inputData.priorEndYr = root.SelectSingleNode("DatePriorEndYr").InnerText;
                inputData.currRptYrDate = root.SelectSingleNode("DateCurrRptYr").InnerText;
                inputData.balBeginDate = root.SelectSingleNode("DateBalBegin").InnerText;
                inputData.rptWhere = root.SelectSingleNode("RptWhere").InnerText;
                inputData.rptBudgetVersion = root.SelectSingleNode("RptBudgetVersion").InnerText;
            }
            catch (Exception ex)
            {
                // The message goes to the trace listeners, and the original exception is kept as
                // InnerException.
                Trace.WriteLine(ex.Message);
                throw new ApplicationException("Unable to read the drill-down file '" + infoFile + "'.", ex);
            }
            return true;
        }

        /// <summary>
        /// Binds the level 1 data and redoes column visibility, grouping, amount formats and group
        /// sums. With reset true it keeps the colours and appearance from the first call. After
        /// showing a message it returns false if SalLevel1 fails, and the constructor and toolbar
        /// both ignore that result.
        /// </summary>
        bool LoadInitialGrid(bool reset)
        {
            try
            {
                SALevel1 level1Obj = new SALevel1(inputData, gridView1);
                gridControl1.DataSource = level1Obj.LoadData();
                // PopulateColumns recreates the columns from the new source, so hiding and
                // grouping must be redone on every load.
                gridView1.PopulateColumns();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            HideColumns(gridView1);
            GroupCols();

            // Without this clear, each reset would add another Total line for every numeric
            // column.
            if (reset)
                gridView1.GroupSummary.Clear();

            // Names that match no column are skipped, so an empty list or stray entries do
            // nothing.
            foreach (string field in inputData.numericColumns.Split(','))
            {
                GridColumn col = gridView1.Columns.ColumnByFieldName(field.Trim());
                if (col != null)
                {
                    // With rounding, N0 shows 1234.56 as 1,235. Otherwise the value shows as
                    // 1,234.56 followed by a space, and -1234.56 shows as (1,234.56).
                    FormatAmount(col, inputData.roundVal ? "N0" : "#,##0.00 ;(#,##0.00)");
                    var sum = gridView1.GroupSummary.Add(SummaryItemType.Sum, col.FieldName, col);
                    // Group totals use the culture's currency format, with no decimals when
                    // rounding and two decimals otherwise.
                    sum.DisplayFormat = inputData.roundVal ? "Total {0:c0}" : "Total {0:c2}";
                }
            }

            // Colours and the focused-row appearance are set only on the first load, so a reset
            // keeps what is on screen.
            if (!reset)
            {
                // If no stored colours are returned, these defaults apply to all five levels.
                if (!Utils.GetDrillDownColorsFromStorage(ref RowStyle1, ref RowStyle2, ref RowStyle3, ref RowStyle4, ref RowStyle5))
                {
                    RowStyle1 = Color.Moccasin;
                    RowStyle2 = Color.Honeydew;
                    RowStyle3 = Color.PeachPuff;
                    RowStyle4 = Color.PapayaWhip;
                    RowStyle5 = Color.PaleTurquoise;
                }
                gridView1.ClearSelection();
                gridView1.Appearance.FocusedRow.BackColor = SystemColors.Highlight;
                gridView1.Appearance.FocusedRow.ForeColor = SystemColors.HighlightText;
                gridView1.Appearance.HeaderPanel.BackColor = RowStyle1;
                gridView1.Appearance.Row.BackColor = RowStyle1;
            }
            return true;
        }

        /// <summary>
        /// Hides the code, position and flag columns that only drive the drill-down.
        /// </summary>
        void HideColumns(GridView view)
        {
            // Starts with ibpCodesGrp, adds the drill codes, then adds the fixed helper fields.
            // When both lists are empty the result begins with a comma, which gives an empty name
            // that matches no column.
            StringBuilder hideCodes = new StringBuilder(inputData.ibpCodesGrp);
            if (inputData.detailDrillCodes.Length > 0)
            {
                if (hideCodes.Length > 0) hideCodes.Append(",");
                hideCodes.Append(inputData.detailDrillCodes);
            }
            hideCodes.Append(",Code_0,GrpCode_0,nPosition,PrintSeg,PrintDetail,SecAcctCat,CloseYr,nSeq,FSLevelID,sCodeIDf_0,dDocID,sRecordType,nPosted");

            foreach (string field in hideCodes.ToString().Split(','))
            {
                GridColumn col = view.Columns.ColumnByFieldName(field.Trim());
                // VisibleIndex -1 hides the column but leaves it in Columns, so GroupCols treats
                // it as hidden.
                if (col != null) col.VisibleIndex = -1;
            }
        }

        /// <summary>
        /// Groups by every visible column up to and including Title, and expands the groups.
        /// </summary>
        void GroupCols()
        {
            // Walks the columns in collection order and gives each visible one the next group
            // index until Title is reached. For example, visible A, B, Title become group levels
            // 0, 1 and 2.
            int counter = 0;
            for (int ii = 0; ii < gridView1.Columns.Count; ii++)
            {
                GridColumn col = gridView1.Columns[ii];
                if (col.VisibleIndex != -1)
                {
                    col.GroupIndex = counter++;
                    // Title itself is grouped before the loop stops. If there is no Title column,
                    // every visible column is grouped.
                    if (col.FieldName == "Title")
                        break;
                }
                // Width is set only for columns reached before the break, so Title and later
                // columns keep their widths.
                if (col.VisibleIndex != -1 && col.ColumnType == typeof(string))
                    col.Width = ColumnWidths.StringWidth;
            }
            gridView1.ExpandAllGroups();
        }

        static void FormatAmount(GridColumn col, string format)
        {
            col.DisplayFormat.FormatType = FormatType.Numeric;
            col.DisplayFormat.FormatString = format;
        }

        /// <summary>
        /// Runs as each detail view is created and styles the new view according to the name of its
        /// data table. A view whose source is not a DataView is left as it is.
        /// </summary>
        void gridControl1_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            var gridView = e.View as GridView;
            var dataView = gridView?.DataSource as DataView;
            if (dataView == null)
            {
                return;
            }

            gridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            gridView.OptionsView.ColumnAutoWidth = true;
            // Each detail view is a new object, so the menu handler is attached here as well as on
            // gridView1.
            gridView.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView_ShowGridMenu);
            HideColumns(gridView);

            switch (dataView.Table.TableName)
            {
                case "Level2":
                    gridView.Appearance.Row.BackColor = RowStyle2;
                    ((SALevel2)dataView).LevelGridView = gridView;
                    break;
                case "Level3":
                    gridView.Appearance.Row.BackColor = RowStyle3;
                    ((SALevel3)dataView).LevelGridView = gridView;
                    break;
                case "Level4":
                    gridView.Appearance.Row.BackColor = RowStyle4;
                    // Only Level4 turns its footer on here, so only its decimal columns get footer
                    // sums below.
                    gridView.OptionsView.ShowFooter = true;
                    break;
            }

            foreach (GridColumn col in gridView.Columns)
            {
                if (col.ColumnType == typeof(decimal))
                {
                    // Detail amounts always use two decimals, whatever roundVal says.
                    FormatAmount(col, "#,##0.00 ;(#,##0.00)");
                    if (gridView.OptionsView.ShowFooter)
                    {
                        col.SummaryItem.SummaryType = SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:c2}";
                    }
                }
            }
        }

        /// <summary>
        /// Show the custom column menu, or no menu over the empty area.
        /// </summary>
        private void gridView_ShowGridMenu(object sender, PopupMenuShowingEventArgs e)
        {
            // The same handler serves the master view and every detail view, so the sender decides
            // which view the menu acts on.
            var view = sender as GridView;
            if (view == null)
                return;

            var info = view.CalcHitInfo(e.Point);
            if (info.HitTest == GridHitTest.EmptyArea)
            {
                e.Allow = false;
            }
            else if (info.HitTest == GridHitTest.Column || info.HitTest == GridHitTest.RowCell || info.HitTest == GridHitTest.EmptyRow)
            {
                DataView dataView = view.DataSource as DataView;
                if (dataView != null)
                {
                    // The first argument is true only for the master level, whose table is Level1.
                    // Other hit areas, such as group rows, keep the grid's own menu.
                    e.Menu = new DRARIVELGridColumnMenu(dataView.Table.TableName == "Level1", view);
                    e.Menu.Init(info.Column);
                }
            }
        }

        void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        void btnHelp_Click(object sender, EventArgs e)
        {
            showHelp();
        }

        void tbMain_ButtonClick(object sender, ToolStripItemClickedEventArgs e)
        {
            // Actions are chosen by item position, so reordering tbMain.Items changes which action
            // runs. The separator at 2 and the hidden colour button at 4 fall through and do
            // nothing.
            switch (tbMain.Items.IndexOf(e.ClickedItem))
            {
                case 0: //Print
                    // The paper size follows the default printer's default page, and pages print
                    // landscape. CreateDocument builds the document from the grid as it is now,
                    // before the preview opens.
                    printingSystem1.Links[0].PaperKind = new PrinterSettings().DefaultPageSettings.PaperSize.Kind;
                    printingSystem1.Links[0].Landscape = true;
                    printingSystem1.Links[0].CreateDocument();
                    // When Utils.IsHostMode is true, the preview asks the user what to do after an
                    // export and skips the export options dialog.
                    if (Utils.IsHostMode())
                    {
                        printingSystem1.ExportOptions.PrintPreview.ActionAfterExport = ActionAfterExport.AskUser;
                        printingSystem1.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
                    }
                    printableComponentLink1.ShowPreview();
                    break;
                case 1: //Reset
                    // A SalLevel1 failure is caught inside LoadInitialGrid, so the cursor is
                    // restored after its message.
                    Cursor.Current = Cursors.WaitCursor;
                    LoadInitialGrid(true);
                    Cursor.Current = Cursors.Default;
                    break;
                case 3: //Collapse
                    gridView1.CollapseAllDetails();
                    gridView1.CollapseAllGroups();
                    break;
            }
        }

        /// <summary>
        /// Right expands the focused master or group row and steps into it; Left collapses it, or
        /// goes back to the parent row. The toolbar shortcuts and Ctrl+L are handled here too.
        /// </summary>
        void gridControl1_ProcessGridKey(object sender, KeyEventArgs e)
        {
            // FocusedView may be a detail view, so every key acts on whichever level has focus.
            var grid = (GridControl)sender;
            var view = (GridView)grid.FocusedView;
            int handle = view.FocusedRowHandle;

            // Right on a collapsed master row opens its detail and focuses that view's top visible
            // row, which may be a group row. On an already expanded row the key is only swallowed.
            if (e.KeyCode == Keys.Right && view.IsMasterRow(handle))
            {
                if (!view.GetMasterRowExpanded(handle))
                {
                    view.SetMasterRowExpanded(handle, true);
                    var detailView = view.GetVisibleDetailView(handle) as GridView;
                    if (detailView != null)
                    {
                        grid.FocusedView = detailView;
                        detailView.FocusedRowHandle = detailView.GetVisibleRowHandle(0);
                    }
                }
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Right && view.IsGroupRow(handle))
            {
                view.SetRowExpanded(handle, true);
                // Steps onto the first child row that was just shown.
                view.MoveBy(1);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Left && view.IsMasterRow(handle) && view.GetMasterRowExpanded(handle))
            {
                view.SetMasterRowExpanded(handle, false);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Left && view.ParentView is GridView masterView)
            {
                int masterHandle = masterView.FocusedRowHandle;
                masterView.SetMasterRowExpanded(masterHandle, false);
                grid.FocusedView = masterView;
                masterView.FocusedRowHandle = masterHandle;
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Left && view.IsGroupRow(handle))
            {
                view.SetRowExpanded(handle, false);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Left && view.IsGroupRow(view.GetParentRowHandle(handle)))
            {
                int parent = view.GetParentRowHandle(handle);
                view.SetRowExpanded(parent, false);
                view.FocusedRowHandle = parent;
                e.Handled = true;
            }
            else if (e.Control && e.Shift && (e.KeyCode == Keys.P || e.KeyCode == Keys.R || e.KeyCode == Keys.C))
            {
                // Maps P, R and C to toolbar positions 0, 1 and 3 and reuses the toolbar handler,
                // so Ctrl+Shift+C collapses all details and groups.
                int item = e.KeyCode == Keys.P ? 0 : e.KeyCode == Keys.R ? 1 : 3;
                tbMain_ButtonClick(this, new ToolStripItemClickedEventArgs(tbMain.Items[item]));
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.L && e.Control)
            {
                // Shift is not checked, so Ctrl+Shift+L also closes the form here. The key is not
                // marked handled.
                Close();
            }
            else if (e.KeyCode == Keys.H && e.Control)
            {
                showHelp();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Help comes from FundAccounting.chm in the Help folder beside the last PROGS folder of the
        /// assembly path, as in the other drill-down windows; without that file there is no help.
        /// </summary>
        void SetupHelp()
        {
            string helpPath = GetHelpPath();
            if (File.Exists(helpPath))
                helpProvider1.HelpNamespace = helpPath;
        }

        /// <summary>
        /// Upper-cases the assembly path and cuts it just before the last PROGS, dropping the
        /// separator before it. For example, C:\APP\PROGS\BIN\X.DLL gives
        /// C:\APP\Help\FundAccounting.chm. Without PROGS it returns an empty string, which
        /// File.Exists reports as missing.
        /// </summary>
        string GetHelpPath()
        {
            string exePath = Assembly.GetExecutingAssembly().Location.ToUpper();
            int progsIdx = exePath.LastIndexOf(@"PROGS", exePath.Length - 1);
            if (progsIdx != -1)
                return exePath.Substring(0, progsIdx - 1) + @"\Help\FundAccounting.chm";
            return "";
        }

        void showHelp()
        {
            // The path is worked out again on every call. Nothing happens when the file is absent.
            string helpPath = GetHelpPath();
            if (File.Exists(helpPath))
                Help.ShowHelp(this, helpPath, HelpNavigator.Topic, "Drill Down");
        }
    }
}
