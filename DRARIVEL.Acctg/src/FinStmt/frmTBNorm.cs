/*
 * Shows a drill-down grid over trial balance data. The constructor reads an XML parameter file
 * into inputData, and LoadInitialGrid then binds the level-one data source and hides, groups,
 * sizes, sorts and formats its columns. Detail views for levels two to five are set up in
 * gridControl1_ViewRegistered as the grid creates them. That setup reads the same inputData and
 * the RowStyle colors, which AddCustomStylesToGrid sets during the first load. Toolbar clicks and
 * keyboard shortcuts both go through tbMain_ButtonClick to print, reload or collapse the grid.
 * ProcessGridKey uses the arrow keys to move between parent and child rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DRARIVEL.Acctg.MIPSMO.Icons;
using DRARIVEL.Acctg.MIPSMO.TBNormLevels;
using ListBox = System.Windows.Forms.ListBox;
using TextBox = System.Windows.Forms.TextBox;

namespace DRARIVEL.Acctg.FinStmt
{
    /// <summary>
    /// The form runs only on Windows. ReadInputFile must fill inputData before any grid method
    /// runs, because every later step reads its column lists and flags.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class frmTBNorm : Form
    {
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraEditors.Repository.PersistentRepository persistentRepository1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnHelp;
        /// <summary>
        /// Path of the XML parameter file. When it is empty, ReadInputFile returns false and the
        /// grid is never populated.
        /// </summary>
        public string infoFile;
        private ToolStrip tbMain;
        private ToolStripButton tbPrint;
        private ToolStripButton tbReset;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripSeparator tbSeparator;
        private ToolStripButton tbCollapse;
        private DevExpress.XtraPrinting.PrintingSystem printingSystem1;
        private DevExpress.XtraPrinting.PrintableComponentLink printableComponentLink1;
        private Panel panel1;
        private ToolStripButton tbColor;
        private HelpProvider helpProvider1;
        private ToolTip toolTipClose;
        private ToolTip toolTipHelp;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Background colors for the drill levels. RowStyle1 is used for the header and level-one
        /// rows, and RowStyle2 to RowStyle5 color the detail views of levels two to five. They are
        /// assigned only in AddCustomStylesToGrid, which runs only on the first load.
        /// </summary>
        Color RowStyle1;
        Color RowStyle2;
        Color RowStyle3;
        Color RowStyle4;
        Color RowStyle5;

        /// <summary>
        /// Chains to the main constructor with an empty path, so no file is read and no grid is
        /// loaded. The title still gets " : " and inputData.ReportName appended.
        /// </summary>
        public frmTBNorm()
          : this("")
        {

        }

        /// <summary>
        /// Holds every parameter read from the XML file. It is passed to STBNormLevel1 and read by
        /// the hiding, grouping and formatting passes and by the detail-view setup.
        /// </summary>
        private STBNormInputBalances inputData = new STBNormInputBalances();

        /// <summary>
        /// The steps run in a fixed order: controls are built, the file is read, the grid is loaded
        /// only if reading worked, the title is extended, and help is wired last.
        /// </summary>
        public frmTBNorm(string infoFile)
        {
            this.infoFile = infoFile;
            InitializeComponent();

            // Items[4] is tbColor, the fifth item added to tbMain. It is disabled and hidden here,
            // and tbMain_ButtonClick has no case for index 4.
            this.tbMain.Items[4].Enabled = false;
            this.tbMain.Items[4].Visible = false;

            // A malformed XML file makes ReadInputFile return false, so the form opens with an
            // empty grid. Any other exception during reading is rethrown out of this constructor.
            if (this.ReadInputFile(this.infoFile))
            {
                LoadInitialGrid(false);
            }
            // This runs whether or not reading worked. ReadInputFile may already have replaced
            // Text with a report-specific title, so the result reads, for example, "Normal Trial
            // Balance Drill Down : " followed by the ReportTitle value.
            this.Text += " : " + this.inputData.ReportName;

            // These shortcuts work only while the grid has focus, because they are handled in
            // gridControl1_ProcessGridKey.
            toolTipClose.SetToolTip(btnClose, "Close (Ctrl + L)");
            toolTipHelp.SetToolTip(btnHelp, "Help (Ctrl + H)");
            SetupHelp();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Creates and lays out the controls. It hooks the grid, view, button and toolbar events,
        /// links the printing system to gridControl1, and fills imageList1 from ImagesLoader. The
        /// toolbar buttons use ImageIndex 0 to 3, which are the positions of the images in the
        /// order the foreach adds them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmTBNorm));
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.persistentRepository1 = new DevExpress.XtraEditors.Repository.PersistentRepository(this.components);
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tbMain = new System.Windows.Forms.ToolStrip();
            this.tbPrint = new System.Windows.Forms.ToolStripButton();
            this.tbReset = new System.Windows.Forms.ToolStripButton();
            this.tbSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.tbCollapse = new System.Windows.Forms.ToolStripButton();
            this.tbColor = new System.Windows.Forms.ToolStripButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.printingSystem1 = new DevExpress.XtraPrinting.PrintingSystem(this.components);
            this.printableComponentLink1 = new DevExpress.XtraPrinting.PrintableComponentLink(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.toolTipClose = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipHelp = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.tbMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gridControl1.ExternalRepository = this.persistentRepository1;
            this.helpProvider1.SetHelpKeyword(this.gridControl1, "Drill Down");
            this.helpProvider1.SetHelpNavigator(this.gridControl1, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.helpProvider1.SetHelpString(this.gridControl1, "");
            this.gridControl1.Location = new System.Drawing.Point(19, 59);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.helpProvider1.SetShowHelp(this.gridControl1, true);
            this.gridControl1.Size = new System.Drawing.Size(834, 473);
            this.gridControl1.TabIndex = 0;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            this.gridControl1.ViewRegistered += new ViewOperationEventHandler(this.gridControl1_ViewRegistered);
            this.gridControl1.ProcessGridKey += new System.Windows.Forms.KeyEventHandler(this.gridControl1_ProcessGridKey);
            // 
            // persistentRepository1
            // 
            this.persistentRepository1.Items.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1});
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AllowFocused = false;
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // gridView1
            // 
            this.gridView1.DetailHeight = 1000;
            this.gridView1.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsDetail.ShowDetailTabs = false;
            this.gridView1.OptionsPrint.PrintDetails = true;
            this.gridView1.OptionsPrint.PrintFilterInfo = true;
            this.gridView1.OptionsSelection.MultiSelect = true;
            this.gridView1.OptionsView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.VisibleAlways;
            this.gridView1.OptionsView.ShowFooter = true;
            this.gridView1.OptionsView.ShowGroupedColumns = true;
            this.gridView1.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView_ShowGridMenu);
            this.gridView1.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridView1_CustomColumnSort);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.helpProvider1.SetHelpKeyword(this.btnClose, "Drill Down");
            this.helpProvider1.SetHelpNavigator(this.btnClose, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.helpProvider1.SetHelpString(this.btnClose, "");
            this.btnClose.Location = new System.Drawing.Point(652, 551);
            this.btnClose.Name = "btnClose";
            this.helpProvider1.SetShowHelp(this.btnClose, true);
            this.btnClose.Size = new System.Drawing.Size(90, 29);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.helpProvider1.SetHelpKeyword(this.btnHelp, "Drill Down");
            this.helpProvider1.SetHelpNavigator(this.btnHelp, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.helpProvider1.SetHelpString(this.btnHelp, "");
            this.btnHelp.Location = new System.Drawing.Point(767, 551);
            this.btnHelp.Name = "btnHelp";
            this.helpProvider1.SetShowHelp(this.btnHelp, true);
            this.btnHelp.Size = new System.Drawing.Size(90, 29);
            this.btnHelp.TabIndex = 2;
            this.btnHelp.Text = "Help";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // tbMain
            // 
            this.helpProvider1.SetHelpKeyword(this.tbMain, "Drill Down");
            this.helpProvider1.SetHelpNavigator(this.tbMain, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.helpProvider1.SetHelpString(this.tbMain, "");
            this.tbMain.ImageList = this.imageList1;
            this.tbMain.Items.AddRange(new ToolStripItem[] {
            this.tbPrint,
            this.tbReset,
            this.tbSeparator,
            this.tbCollapse,
            this.tbColor});
            this.tbMain.Location = new System.Drawing.Point(0, 0);
            this.tbMain.Name = "tbMain";
            this.helpProvider1.SetShowHelp(this.tbMain, true);
            this.tbMain.Size = new System.Drawing.Size(872, 25);
            this.tbMain.TabIndex = 3;
            this.tbMain.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tbMain_ButtonClick);
            // 
            // tbPrint
            // 
            this.tbPrint.ImageIndex = 0;
            this.tbPrint.Name = "tbPrint";
            this.tbPrint.Size = new System.Drawing.Size(23, 22);
            this.tbPrint.ToolTipText = "Print (Ctrl + Shift + P)";
            // 
            // tbReset
            // 
            this.tbReset.ImageIndex = 1;
            this.tbReset.Name = "tbReset";
            this.tbReset.Size = new System.Drawing.Size(23, 22);
            this.tbReset.ToolTipText = "Reset (Ctrl + Shift + R)";
            // 
            // tbSeparator
            // 
            this.tbSeparator.Name = "tbSeparator";
            this.tbSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // tbCollapse
            // 
            this.tbCollapse.ImageIndex = 2;
            this.tbCollapse.Name = "tbCollapse";
            this.tbCollapse.Size = new System.Drawing.Size(23, 22);
            this.tbCollapse.ToolTipText = "Collapse (Ctrl + Shift + C)";
            // 
            // tbColor
            // 
            this.tbColor.ImageIndex = 3;
            this.tbColor.Name = "tbColor";
            this.tbColor.Size = new System.Drawing.Size(23, 22);
            this.tbColor.ToolTipText = "Color ( Ctrl + Shift + L)";
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            List<string> iconNames = new List<string>();
            iconNames.Add("print.ico");
            iconNames.Add("clear.ico");
            iconNames.Add("move_up.ico");
            iconNames.Add("calculate.ico");
            IDictionary<string, Image> images = ImagesLoader.LoadImages(iconNames);
            foreach (KeyValuePair<string, Image> pair in images)
            {
                imageList1.Images.Add(pair.Key, pair.Value);
            }
            // 
            // printingSystem1
            // 
            this.printingSystem1.Links.AddRange(new object[] {
            this.printableComponentLink1});
            // 
            // printableComponentLink1
            // 
            this.printableComponentLink1.Component = this.gridControl1;
            this.printableComponentLink1.PrintingSystemBase = this.printingSystem1;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoScroll = true;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.helpProvider1.SetHelpKeyword(this.panel1, "\"Drill Down\"");
            this.helpProvider1.SetHelpNavigator(this.panel1, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.helpProvider1.SetHelpString(this.panel1, "");
            this.panel1.Location = new System.Drawing.Point(0, 39);
            this.panel1.Name = "panel1";
            this.helpProvider1.SetShowHelp(this.panel1, true);
            this.panel1.Size = new System.Drawing.Size(872, 601);
            this.panel1.TabIndex = 4;
            // 
            // frmTBNorm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            this.ClientSize = new System.Drawing.Size(872, 597);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.tbMain);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.panel1);
            this.helpProvider1.SetHelpKeyword(this, "Drill Down");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "frmTBNorm";
            this.helpProvider1.SetShowHelp(this, true);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Drill Down";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.tbMain.ResumeLayout(false);
            this.tbMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }//end InitializeComponent


        /// <summary>
        /// Only an OutOfMemoryException thrown while closing is caught. Its message is written to
        /// the trace output with indentation after Utils.TraceToConsole runs. Any other exception
        /// propagates to the caller.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (OutOfMemoryException ex)
            {
                Utils.TraceToConsole();
                Trace.AutoFlush = true;
                Trace.Indent();
                Trace.WriteLine(ex.Message);
                Trace.Unindent();
            }
        }


        /// <summary>
        /// Opens the help file's keyword index; nothing happens if the file is not found.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            this.showHelp();
        }

        /// <summary>
        /// Handles the popup menu for gridView1 and, through gridControl1_ViewRegistered, for every
        /// detail view. A right-click on a footer cell shows no menu. A right-click on a column
        /// header, column edge, filter button, customization form or filter panel gets a
        /// DRARIVELGridColumnMenu for that column. Other areas keep the grid's default menu.
        /// </summary>
        private void gridView_ShowGridMenu(object sender, PopupMenuShowingEventArgs e)
        {
            GridView view = sender as GridView;
            if (view != null)
            {
                GridHitInfo hi = view.CalcHitInfo(e.Point);
                switch (hi.HitTest)
                {
                    case GridHitTest.FooterCell:
                        e.Allow = false;
                        break;
                    case GridHitTest.Column:
                    case GridHitTest.ColumnEdge:
                    case GridHitTest.ColumnFilterButton:
                    case GridHitTest.CustomizationForm:
                    case GridHitTest.FilterPanel:

                        // When the view's source is not a DataView, no custom menu is assigned and
                        // the default one stays.
                        DataView dvw = view.DataSource as DataView;
                        if (dvw != null)
                        {
                            DataTable dtbl = dvw.Table;

                            if (dtbl.TableName == "Level1")
                            {
                                e.Menu = new DRARIVELGridColumnMenu(true, view);
                                e.Menu.Init(hi.Column);
                            }
                            else
                            {
                                e.Menu = new DRARIVELGridColumnMenu(true, view);
                                e.Menu.Init(hi.Column);
                            }
                        }// end if dvw
                        break;
                }
            }//end if view

        }//end gridView_ShowGridMenu

        /// <summary>
        /// Returns false only when PopulateGrid fails, and then no formatting is done. Reset reuses
        /// the same path with reset true: it clears the group summaries that are already there and
        /// keeps the row colors already applied. The order matters because PopulateGrid rebuilds
        /// the columns, and each later pass works on the new columns.
        /// </summary>
        private bool LoadInitialGrid(bool reset)
        {
            if (this.PopulateGrid())
            {
                this.HideCols();
                this.GroupCols();
                this.SetCustomColWidths();

                // Title is sorted ascending in Custom mode, so gridView1_CustomColumnSort orders
                // it by the hidden nPosition value rather than by text.
                GridColumn col = gridView1.Columns["Title"];

                if (col != null)
                {
                    col.SortOrder = ColumnSortOrder.Ascending;
                    col.SortMode = ColumnSortMode.Custom;
                }

                if (reset)
                {
                    // TotalNumericCols adds a new group summary item on every call, so without
                    // this clear a reset would show a second "Total" line for each numeric column.
                    gridView1.GroupSummary.Clear();
                }

                TotalNumericCols();

                // This pass also covers hidden columns. It runs after TotalNumericCols, so the
                // display format and footer sum set here, whole numbers when rounding, are the
                // ones that stay on each listed column.
                string[] ncols = inputData.numericColumns.Split(new char[] { ',' });
                for (int c = 0; c < ncols.Length; ++c)
                {
                    // A "Debit Balance" entry in the DisplayOrder list maps to the grid's
                    // "Balance" column, for example " Debit Balance " becomes "Balance". Blank
                    // entries, such as the one a trailing comma leaves, are skipped.
                    string fld = (ncols[c].Replace("Debit Balance", "Balance")).ToString().Trim();
                    if (fld.Length > 0)
                    {
                        col = gridView1.Columns.ColumnByFieldName(fld);
                        if (col != null)
                        {
                            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                            // With rounding, 1234.56 shows as "1,235". Without it, 1234.5 shows as
                            // "1,234.50 " and -1234.5 as "(1,234.50)". The trailing space in the
                            // positive pattern lines positive values up with the closing
                            // parenthesis of negatives.
                            col.DisplayFormat.FormatString = inputData.roundVal ? "N0" : "#,##0.00 ;(#,##0.00)";

                            col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                            // Footer totals use the current culture's currency format, with zero
                            // or two decimals depending on the RoundVal flag.
                            col.SummaryItem.DisplayFormat = inputData.roundVal ? "{0:c0}" : "{0:c2}";
                        }
                    }
                }

                // The colors are applied only on the first load. A reset keeps the appearance
                // already on gridView1 and does not read the stored colors again.
                if (!reset)
                    this.AddCustomStylesToGrid();// do this after  this.TotalNumericCols

            }//end if
            else
                return false;
            return true;
        }//end LoadInitialGrid




        //Get the required parameters from the input file
        private bool ReadInputFile(string infoFile)
        {
            // Every element read below must be a direct child of the root element.
            // SelectSingleNode returns null for a missing element, so reading InnerText then
            // throws, and that exception is rethrown by the general catch.
            if (infoFile.Length != 0)
            {
                // Acquire the XML input file that will contain the information needed to generate
                // the report.
                XmlDocument xmlDL = new XmlDocument();
                try
                {
                    xmlDL.Load(infoFile);

                    // Get the server name.
                    XmlNodeList nlsServer = xmlDL.GetElementsByTagName("Server");
                    XmlNode servNode = nlsServer.Item(0);

                    // Select on Report Information
                    XmlNode repNode = xmlDL.DocumentElement;
                    // The server and database names, like the other parameters, are only stored in
                    // inputData here. The level data classes use them later.
                    inputData.ServerName = repNode.SelectSingleNode("Server").InnerText;
                    inputData.DatabaseName = repNode.SelectSingleNode("OrgDB").InnerText;

                    bool isClusterModeDatabase;
                    // bool.TryParse accepts only "True" or "False" in any case, with surrounding
                    // whitespace allowed. A value of "1" or an unparseable value leaves the flag
                    // false.
                    bool.TryParse(repNode.SelectSingleNode("IsClusterModeDatabase").InnerText, out isClusterModeDatabase);
                    inputData.IsClusterModeDatabase = isClusterModeDatabase;

                    inputData.reportMenu = repNode.SelectSingleNode("ReportMenu").InnerText;			// Menu asking pgm
                    inputData.ReportName = repNode.SelectSingleNode("ReportTitle").InnerText;
                    String tmp = repNode.SelectSingleNode("HaveGL").InnerText;
                    // Only the exact text "1" turns a flag on. " 1", "true" or "Y" all read as
                    // false. The same rule applies to every "== \"1\"" flag below.
                    inputData.glPresent = (tmp == "1") ? true : false;
                    // DisplayOrder is a comma-separated list of column names. TotalNumericCols,
                    // the format pass in LoadInitialGrid and the level-two setup all treat it as
                    // the list of numeric columns.
                    inputData.numericColumns = repNode.SelectSingleNode("DisplayOrder").InnerText;
                    inputData.tempTableGuid = repNode.SelectSingleNode("TempTableGuid").InnerText;
                    inputData.guidTable = repNode.SelectSingleNode("GuidTable").InnerText;
                    inputData.ibpCodes = repNode.SelectSingleNode("CodeIBP").InnerText;
                    inputData.ibpCodesGrp = repNode.SelectSingleNode("CodeIBPRaw").InnerText;
                    inputData.ibpCodesGrpOrd = repNode.SelectSingleNode("CodeIBPRawGrpOrd").InnerText;
                    inputData.detailCodes = repNode.SelectSingleNode("CodeDetail").InnerText;
                    inputData.detailCodesGrp = repNode.SelectSingleNode("CodeDetailRaw").InnerText;
                    inputData.detailCodesGrpOrd = repNode.SelectSingleNode("CodeDetailRawGrp").InnerText;
                    inputData.detailDrillCodes = repNode.SelectSingleNode("CodeDetailDrill").InnerText;
                    inputData.numericColumnsSql = repNode.SelectSingleNode("NumSQLItems").InnerText;
                    // TempTblCode is a comma-separated list of columns that the level-two setup
                    // hides.
                    inputData.segTemp = repNode.SelectSingleNode("TempTblCode").InnerText;
                    inputData.whereNumSuppZero = repNode.SelectSingleNode("RptSuppZeroWhere").InnerText;

                    tmp = repNode.SelectSingleNode("RoundVal").InnerText;
                    inputData.roundVal = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("SupLineZero").InnerText;
                    inputData.supLineZero = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("CurEndBal").InnerText;
                    inputData.curEndBal = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("BegYrBal").InnerText;
                    inputData.begYrBal = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("BegPrdBal").InnerText;
                    inputData.begPrdBal = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("CurPrdBal").InnerText;
                    inputData.curPrdBal = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("CurYrBal").InnerText;
                    inputData.curYrBal = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("PriorYrBal").InnerText;
                    inputData.priorYrBal = (tmp == "1") ? true : false;


                    inputData.ALSWhere = repNode.SelectSingleNode("ALSWhere").InnerText;
                    inputData.tblJoinFirst = repNode.SelectSingleNode("TableJoins").InnerText;
                    inputData.dlGrpJoin = repNode.SelectSingleNode("DLGrpJoin").InnerText;
                    inputData.dlGrpWhere = repNode.SelectSingleNode("DLGrpWhere").InnerText;
                    inputData.dlRawCodes = repNode.SelectSingleNode("DLRawCodes").InnerText;
                    inputData.dlRawCodesGrp = repNode.SelectSingleNode("DLRawCodesGrp").InnerText;
                    inputData.beginDate = repNode.SelectSingleNode("DateFrom").InnerText;
                    inputData.endDate = repNode.SelectSingleNode("DateTo").InnerText;
                    inputData.currRptYrDate = repNode.SelectSingleNode("DateCurrRptYr").InnerText;
                    inputData.balBeginDate = repNode.SelectSingleNode("DateBalBegin").InnerText;
                    inputData.rptWherePosted = repNode.SelectSingleNode("RptWherePosted").InnerText;
                    inputData.rptWhereUnposted = repNode.SelectSingleNode("RptWhereUnposted").InnerText;
                    inputData.rptNoGrpWhere = repNode.SelectSingleNode("RptNoGrpWhere").InnerText;

                    tmp = repNode.SelectSingleNode("RptIncludeUnposted").InnerText;
                    inputData.incUnposted = (tmp == "1") ? true : false;
                    tmp = repNode.SelectSingleNode("RptIncludeYEAdjust").InnerText;
                    inputData.incYEAdjust = (tmp == "1") ? true : false;

                    // The ReportMenu value picks the window title. Any other value keeps the
                    // designer title "Drill Down", and the constructor then appends the report
                    // name.
                    if (inputData.reportMenu == "TBNorm") // Standard TB NORM
                        this.Text = "Normal Trial Balance Drill Down";
                    else if (inputData.reportMenu == "AllocTBNorm") // Standard TB NORM with Pre-Allocations
                        this.Text = "Pre-Allocations Normal Trial Balance Drill Down";
                }
                catch (XmlException xEx)
                {
                    Trace.WriteLine(xEx.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    throw;
                }
                return true;
            }
            else
                return false;
        }//end ReadInputFile


        ///<summary>
        /// Fill the grid by calling the methods from the pertinent data levels
        ///</summary>
        private bool PopulateGrid()
        {
            // Builds the level-one data object from inputData and gridView1 and binds what
            // LoadData returns. PopulateColumns then regenerates the view's columns from that
            // source, so all column settings must be applied after this call. Any exception is
            // shown in a message box and reported as false.
            STBNormLevel1 level1 = null;
            try
            {
                level1 = new STBNormLevel1(this.inputData, this.gridView1);
                this.gridControl1.DataSource = level1.LoadData();
                gridView1.PopulateColumns();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }//end PopulateGrid


        ///<summary>
        ///Set what columns to hide or be visible in level 1
        ///</summary>
        private void HideCols()
        {
            // A VisibleIndex of -1 hides a column but keeps its data. The later passes check for
            // -1 to skip hidden columns.
            GridColumn col = gridView1.Columns.ColumnByFieldName("nPosition");// hidden col from db
            if (col != null)
                col.VisibleIndex = -1;

            // Hide IBP Segment columns
            StringBuilder cols = new StringBuilder(inputData.ibpCodesGrp);// ,Code_0'Code_0=sCode0
            if (inputData.detailCodesGrp.Length > 0)
            {
                if (cols.Length > 0)
                    cols.Append(",");
                cols.Append(inputData.detailCodesGrp);
            }
            string[] colsData = cols.ToString().Trim().Split(new char[] { ',' });
            for (int i = 0; i < colsData.Length; i++)
            {
                string data = colsData[i].Trim();
                if (data.Length > 0)
                {
                    col = gridView1.Columns.ColumnByFieldName(data);
                    if (col != null)
                        col.VisibleIndex = -1;
                }
            }

            // Hides a column whose field name is empty, if the data source produced one.
            col = gridView1.Columns.ColumnByFieldName("");
            if (col != null)
                col.VisibleIndex = -1;

            // The change and percent-change columns are always hidden at level one, whatever
            // DisplayOrder says.
            col = gridView1.Columns.ColumnByFieldName("Current Period Change");
            if (col != null)
                col.VisibleIndex = -1;

            col = gridView1.Columns.ColumnByFieldName("Current Period % Change");
            if (col != null)
                col.VisibleIndex = -1;

            col = gridView1.Columns.ColumnByFieldName("YTD Change");
            if (col != null)
                col.VisibleIndex = -1;

            col = gridView1.Columns.ColumnByFieldName("YTD % Change");
            if (col != null)
                col.VisibleIndex = -1;

            col = gridView1.Columns.ColumnByFieldName("Current Year Change");
            if (col != null)
                col.VisibleIndex = -1;

            col = gridView1.Columns.ColumnByFieldName("Current Year % Change");
            if (col != null)
                col.VisibleIndex = -1;

            col = gridView1.Columns.ColumnByFieldName("AcctType");
            if (col != null)
                col.VisibleIndex = -1;
        }//end HideCols



        ///<summary>
        /// Method that will group level1 view according to blank
        ///</summary>
        private void GroupCols()
        {
            // Groups level one by its leading visible columns. It walks the columns in collection
            // order and skips hidden ones. For each column it searches the pieces of ibpCodes,
            // split on ']', for a piece that contains the field name as a substring. A match gets
            // the next group index (0, 1, 2 and so on).
            int count = gridView1.Columns.Count;

            if (count > 0)
            {
                bool found = false;
                int grpIndex = 0;
                GridColumn col = null;
                bool stop = false;
                // The scan continues past a column only if its name appears in the first non-empty
                // piece. If the match is in a later piece, that column is still grouped but the
                // scan ends. If no piece matches, or the column is Balance or "Account
                // Code/Title", the scan ends after it. An empty ibpCodes groups nothing.
                for (int i = 0; i < count && !stop; ++i)
                {
                    found = false;
                    col = gridView1.Columns[i];
                    if (col.VisibleIndex == -1)
                        continue;

                    StringBuilder cols = new StringBuilder(inputData.ibpCodes);
                    string[] colsData = cols.ToString().Trim().Split(new char[] { ']' });
                    for (int j = 0; j < colsData.Length; j++)
                    {
                        string data = colsData[j].Trim();
                        if (data.Length > 0)
                        {
                            // Contains is a substring test, so a field named "Code" matches a
                            // piece that holds "Code_0".
                            if (data.Contains(col.FieldName))
                                found = true;

                            if (col.FieldName == "Balance" || col.FieldName == "Account Code/Title" || found == false)
                            {
                                stop = true;
                            }

                            if (found)
                            {
                                col.GroupIndex = grpIndex;
                                ++grpIndex;
                                break;
                            }
                        }
                    }
                }//end for i ... gridview1
            }

            //Expand all rows
            this.gridView1.ExpandAllGroups();
        }//end GroupCols



        ///<summary>
        /// These columns will contain custom column widths.
        ///</summary>
        private void SetCustomColWidths()
        {
            // Sets the width of visible string and decimal columns from the ColumnWidths values.
            // Columns of other types keep the width PopulateColumns gave them.
            int count = gridView1.Columns.Count;

            if (count > 0)
            {
                GridColumn col = null;
                for (int i = 0; i < count; ++i)
                {
                    col = gridView1.Columns[i];
                    if (col.VisibleIndex == -1)
                        continue;

                    if (col.ColumnType == typeof(String))
                        col.Width = ColumnWidths.StringWidth;
                    else if (col.ColumnType == typeof(Decimal))
                        col.Width = ColumnWidths.DecimalWidth;
                }
            }
        }// end setCustomColWidths

        ///<summary>
        /// These columns should have totals.
        ///</summary>
        private void TotalNumericCols()
        {
            //Sum the following columns
            string[] ncols = inputData.numericColumns.Split(new char[] { ',' });
            // For each visible column named in DisplayOrder, this sets the display format and adds
            // a group summary labelled "Total". Without rounding it also sets the footer sum here.
            // With rounding, the footer sum and the numeric format type come from the pass in
            // LoadInitialGrid, which also covers hidden columns. Hidden columns get no group
            // summary.
            for (int c = 0; c < ncols.Length; ++c)
            {
                string fld = (ncols[c].Replace("Debit Balance", "Balance")).ToString().Trim();
                GridColumn col = gridView1.Columns.ColumnByFieldName(fld);
                if (col != null)
                {
                    if (col.VisibleIndex == -1)
                        continue;

                    if (inputData.roundVal)
                        col.DisplayFormat.FormatString = "N0";
                    else
                    {
                        col.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                        col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:c2}";
                    }

                    // The group summary sums the column named fld and is shown under that column,
                    // for example "Total $1,234.50" with two decimals in a US culture.
                    GridGroupSummaryItem item = this.gridView1.GroupSummary.Add(DevExpress.Data.SummaryItemType.Sum, fld, col);
                    if (inputData.roundVal)
                        item.DisplayFormat = "Total {0:c0}";
                    else
                        item.DisplayFormat = "Total {0:c2}";
                }
            }
        }// end totalNumericCols


        /// <summary>
        /// Uses stored drill-down colors when Utils.GetDrillDownColorsFromStorage reports success.
        /// Otherwise all five colors fall back to fixed defaults. The selection is cleared, focused
        /// rows use the system highlight colors, and RowStyle1 colors both the header panel and the
        /// level-one rows, which also applies in print.
        /// </summary>
        private void AddCustomStylesToGrid()
        {
            if (!Utils.GetDrillDownColorsFromStorage(ref RowStyle1, ref RowStyle2, ref RowStyle3, ref RowStyle4, ref RowStyle5))
            {
                RowStyle1 = Color.Moccasin;

                RowStyle2 = Color.Honeydew;

                RowStyle3 = Color.PeachPuff;

                RowStyle4 = Color.PapayaWhip;

                RowStyle5 = Color.PaleTurquoise;
            }
            //Set Style for Select Rows
            gridView1.ClearSelection();
            gridView1.Appearance.FocusedRow.BackColor = SystemColors.Highlight;
            gridView1.Appearance.FocusedRow.ForeColor = SystemColors.HighlightText;

            // Set Style for Level 1 when printing
            gridView1.Appearance.HeaderPanel.BackColor = RowStyle1;
            gridView1.Appearance.Row.BackColor = RowStyle1;
        }


        ///<summary>
        /// Grid view event trigerred when the parent view and the pertinent detail view for the
        /// group has been created.
        ///</summary>
        private void gridControl1_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            GridView view = e.View as GridView;
            if (view != null)
            {
                view.FocusRectStyle = DrawFocusRectStyle.RowFocus;
                view.OptionsView.ColumnAutoWidth = true;
                // Each detail view gets the same column-menu handler as gridView1.
                view.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView_ShowGridMenu);

                DataView dvw = view.DataSource as DataView;
                if (dvw != null)
                {
                    DataTable dtbl = dvw.Table;

                    if (dtbl.TableName == "Level1")
                    {
                    }
                    else if (dtbl.TableName == "Level2")
                    {
                        view.Appearance.Row.BackColor = RowStyle2;
                        // The level-two DataView is expected to be an STBNormLevel2. If the cast
                        // gives null, the next line throws. Levels three and four have the same
                        // rule for their own types.
                        STBNormLevel2 lvl = dvw as STBNormLevel2;
                        lvl.LevelGridView = view;
                        GridColumn col = view.Columns.ColumnByFieldName("nPosition");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("Pseudo Close");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("PrintSeg");   // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("PrintDetail");   // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        // Hide IBP Segment columns
                        StringBuilder cols = new StringBuilder(inputData.ibpCodesGrp);// ,Code_0'Code_0=sCode0
                        if (inputData.detailCodesGrp.Length > 0)
                        {
                            if (cols.Length > 0)
                                cols.Append(",");
                            cols.Append(inputData.detailCodesGrp);
                        }

                        // Builds the same combined code list as HideCols and hides those columns
                        // in the detail view.
                        string[] colsData = cols.ToString().Split(new char[] { ',' });
                        for (int i = 0; i < colsData.Length; i++)
                        {
                            string data = colsData[i].Trim();
                            if (data.Length > 0)
                            {
                                col = view.Columns.ColumnByFieldName(data);
                                if (col != null)
                                    col.VisibleIndex = -1;
                            }
                        }

                        col = view.Columns.ColumnByFieldName("Code_0");   // hidden col from db
                        if (col != null)
                            col.VisibleIndex = -1;

                        // Segment Temp Table Code
                        // this temp table code is created with modification in ALS
                        string tempCols = this.inputData.segTemp.Trim();
                        string[] temp = tempCols.Split(new char[] { ',' });

                        for (int iTemp = 0; iTemp < temp.Length; ++iTemp)
                        {
                            string field = temp[iTemp].Trim();
                            if (field.Length > 0)
                            {
                                GridColumn col2 = view.Columns.ColumnByFieldName(field);
                                if (col2 != null)
                                    col2.VisibleIndex = -1;
                            }
                        }


                        col = view.Columns.ColumnByFieldName("Current Period Change");
                        if (col != null)
                            col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("Current Period % Change");
                        if (col != null)
                            col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("YTD Change");
                        if (col != null)
                            col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("YTD % Change");
                        if (col != null)
                            col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("Current Year Change");
                        if (col != null)
                            col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("Current Year % Change");
                        if (col != null)
                            col.VisibleIndex = -1;


                        // Unlike level one, names are used as written, so "Debit Balance" is not
                        // mapped to "Balance". The format always shows two decimals, whatever
                        // RoundVal says.
                        string[] ncols = inputData.numericColumns.Split(new char[] { ',' });
                        for (int c = 0; c < ncols.Length; ++c)
                        {
                            string fld = ncols[c].Trim();
                            if (fld.Length > 0)
                            {
                                col = view.Columns.ColumnByFieldName(fld);
                                if (col != null)
                                {
                                    if (col.VisibleIndex == -1)
                                        continue;

                                    col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                                    col.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                                }
                            }
                        }

                    } // end if dtbl.TableName == "Level2"
                    else if (dtbl.TableName == "Level3")
                    {
                        view.Appearance.Row.BackColor = RowStyle3;
                        STBNormLevel3 lvl3 = dvw as STBNormLevel3;
                        lvl3.LevelGridView = view;
                        GridColumn col = view.Columns.ColumnByFieldName("nPosition");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("SecAcctCat");   // hidden col from db
                        if (col != null)
                            col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("AcctType");   // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        // Hide IBP Segment columns
                        //'Code_0=sCode0', 'Code_1=sCode1','Code_2=sCode2',	'Code_3=sCode3', ,'Code_4=sCode4'
                        StringBuilder cols = new StringBuilder(inputData.ibpCodesGrp);
                        if (inputData.detailCodesGrp.Length > 0)
                        {
                            if (cols.Length > 0)
                                cols.Append(",");
                            cols.Append(inputData.detailCodesGrp);
                        }

                        // Level three also hides the columns listed in inputData.segSubCodes,
                        // joined with a comma in the same way.
                        if (inputData.segSubCodes.Length > 0)
                        {
                            if (cols.Length > 0)
                                cols.Append(",");
                            cols.Append(inputData.segSubCodes);
                        }

                        string[] colsData = cols.ToString().Split(new char[] { ',' });
                        for (int i = 0; i < colsData.Length; i++)
                        {
                            string data = colsData[i].Trim();
                            if (data.Length > 0)
                            {
                                GridColumn col2 = view.Columns.ColumnByFieldName(data);
                                if (col2 != null)
                                    col2.VisibleIndex = -1;
                            }
                        }

                        col = view.Columns.ColumnByFieldName("Code_0");   // hidden col from db
                        if (col != null)
                            col.VisibleIndex = -1;

                        // Level-three data must contain an Amount column. The Columns indexer is
                        // not null-checked here.
                        view.Columns["Amount"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        view.Columns["Amount"].DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";

                    }//end if dtbl.TableName == "Level3"
                    else if (dtbl.TableName == "Level4")
                    {
                        view.Appearance.Row.BackColor = RowStyle4;
                        view.OptionsView.ShowFooter = true;
                        STBNormLevel4 lvl = dvw as STBNormLevel4;
                        lvl.LevelGridView = view;

                        GridColumn col = view.Columns.ColumnByFieldName("dDocID");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("nPosition");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("nPosted");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        col = view.Columns.ColumnByFieldName("AcctType");      // hidden col from db
                        if (col != null) col.VisibleIndex = -1;

                        // The Source/ID column stays visible only when ModuleList contains AP, AR
                        // or PR. Otherwise it is hidden, and then it must exist because the lookup
                        // is not null-checked.
                        if ((lvl.ModuleList.Contains("AP") || lvl.ModuleList.Contains("AR"))
                          || lvl.ModuleList.Contains("PR"))
                        {
                        }
                        else
                        {
                            view.Columns.ColumnByFieldName("Source/ID").VisibleIndex = -1;
                        }

                        //'Code_0=sCode0', 'Code_1=sCode1', 'Code_2=sCode2', 'Code_3=sCode3',
                        StringBuilder cols = new StringBuilder(inputData.ibpCodesGrp);
                        if (inputData.detailCodesGrp.Length > 0)
                        {
                            if (cols.Length > 0)
                                cols.Append(",");
                            cols.Append(inputData.detailCodesGrp);
                        }
                        string[] colsData = cols.ToString().Split(new char[] { ',' });
                        for (int i = 0; i < colsData.Length; i++)
                        {
                            string data = colsData[i].Trim();
                            // At level four, each code is mapped to a column name built from its
                            // last character. For example, "Code_2" hides "sCodeIDf_2" and
                            // "GrpCode_1" hides "GrpCode_1". Names starting with "_" and any other
                            // non-empty names are hidden as written.
                            if (data.StartsWith("Code_"))
                            {
                                string data2 = string.Format("sCodeIDf_{0}", data[data.Length - 1]);
                                GridColumn col2 = view.Columns.ColumnByFieldName(data2);
                                if (col2 != null)
                                    col2.VisibleIndex = -1;
                            }
                            else if (data.StartsWith("GrpCode_"))
                            {
                                string data2 = string.Format("GrpCode_{0}", data[data.Length - 1]);
                                GridColumn col2 = view.Columns.ColumnByFieldName(data2);
                                if (col2 != null)
                                    col2.VisibleIndex = -1;
                            }
                            else if (data.StartsWith("_"))
                            {
                                string data2 = data;
                                GridColumn col2 = view.Columns.ColumnByFieldName(data2);
                                if (col2 != null)
                                    col2.VisibleIndex = -1;
                            }
                            else if (data.Length > 0 && !data.StartsWith("_"))
                            {
                                string data2 = data.ToString().Trim();
                                GridColumn col2 = view.Columns.ColumnByFieldName(data2);
                                if (col2 != null)
                                    col2.VisibleIndex = -1;
                            }
                        }

                        // Level-four data must contain a Document Amount column. Applied Amount is
                        // optional, and when present it also gets a footer sum.
                        view.Columns["Document Amount"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        view.Columns["Document Amount"].DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                        col = view.Columns["Applied Amount"];
                        if (col != null)
                        {

                            col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                            col.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                            col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                            col.SummaryItem.DisplayFormat = "{0:c2}";
                        }
                    } // end if dtbl.TableName == "Level4"
                    else if (dtbl.TableName == "Level5")
                    {
                        view.Appearance.Row.BackColor = RowStyle5;
                        // The footer is turned on so the sums set below are shown.
                        view.OptionsView.ShowFooter = true;
                        GridColumn col = view.Columns.ColumnByFieldName("nPosition");
                        if (col != null)
                            col.VisibleIndex = -1;

                        // Each of these level-five columns that exists gets two-decimal formatting
                        // and a footer sum. Missing ones are skipped.
                        string[] lvl5FmtData = new string[] { "Applied Amount", "Credit", "Debit", "Increase", "Decrease" };

                        foreach (var data in lvl5FmtData)
                        {
                            col = view.Columns[data];
                            if (col != null)
                            {
                                col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                                col.DisplayFormat.FormatString = "N2";
                                col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                                col.SummaryItem.DisplayFormat = "{0:c2}";
                            }
                        }

                    } // end if dtbl.TableName == "Level5"
                }//end if dvw
            }//end if view

        }


        /// <summary>
        /// Dispatches by the clicked item's position, so the Items order set in InitializeComponent
        /// must be kept. Index 2 is the separator and index 4 is the hidden color button, so
        /// neither has a case.
        /// </summary>
        private void tbMain_ButtonClick(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {
            switch (tbMain.Items.IndexOf(e.ClickedItem))
            {
                case 0: // Print
                    // Perform paper size and orientation set up
                    PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
                    // Uses the paper size of the default printer's default page in landscape.
                    // CreateDocument rebuilds the document from the grid as it is now, including
                    // expanded details, because PrintDetails is on.
                    printingSystem1.Links[0].PaperKind = printerSettings.DefaultPageSettings.PaperSize.Kind;
                    printingSystem1.Links[0].Landscape = true;
                    printingSystem1.Links[0].CreateDocument();
                    // In host mode, exporting from the preview neither opens the exported file nor
                    // shows the export options first.
                    if (Utils.IsHostMode())
                    {
                        //https://documentation.devexpress.com/#WindowsForms/CustomDocument114284
                        printingSystem1.ExportOptions.PrintPreview.ActionAfterExport = DevExpress.XtraPrinting.ActionAfterExport.None;
                        printingSystem1.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
                    }
                    printableComponentLink1.ShowPreview();
                    break;
                case 1: // reset
                    Cursor.Current = Cursors.WaitCursor;
                    // Reset queries the data again and reapplies the column setup through the
                    // reset path of LoadInitialGrid.
                    this.LoadInitialGrid(true);
                    Cursor.Current = Cursors.Default;
                    break;
                case 3: // Collapse
                    // Collapse all details and groups of the grid.
                    this.gridView1.CollapseAllDetails();
                    this.gridView1.CollapseAllGroups();
                    break;
            }//end switch tbMain.Items.IndexOf(e.ClickedItem)
        }//end tbMain_ButtonClick




        /// <summary>
        /// F1 help through helpProvider1 works only when the help file exists at the derived path.
        /// </summary>
        private void SetupHelp()
        {
            string helpPath = GetHelpPath();
            if (File.Exists(helpPath))
                this.helpProvider1.HelpNamespace = helpPath;

        }//end SetupHelp

        /// <summary>
        /// Upper-cases the assembly's path, cuts it just before the separator that precedes the
        /// last "PROGS", and appends the help file name. For example, "C:\App\Progs\x.dll" becomes
        /// "C:\APP\PROGS\X.DLL". PROGS starts at index 7, so the kept text is "C:\APP", and the
        /// result is "C:\APP\Help\FundAccounting.chm". If no PROGS is found, the result is empty
        /// and File.Exists rejects it.
        /// </summary>
        private string GetHelpPath()
        {
            string s = System.Reflection.Assembly.GetExecutingAssembly().Location;
            s = s.ToUpper();
            int pos = s.LastIndexOf("PROGS", s.Length - 1);
            if (pos != -1)
            {
                string path = s.Substring(0, pos - 1);
                string helpFile = path + "\\Help\\FundAccounting.chm";
                return helpFile;
            }
            return "";
        }//end GetHelpPath

        /// <summary>
        /// Opens the keyword index at "Drill Down", the same keyword the help provider uses for F1.
        /// </summary>
        private void showHelp()
        {
            string helpPath = GetHelpPath();
            if (File.Exists(helpPath))
            {
                Help.ShowHelp(this, helpPath, HelpNavigator.KeywordIndex, "Drill Down");
            }
        }

        ///<summary>
        ///This event has been created so that  from parent to child and vice-versa can be navigatable 
        ///through the gridview using the keyboard.
        ///</summary>
        private void gridControl1_ProcessGridKey(object sender, KeyEventArgs e)
        {
            GridControl grid = (GridControl)sender;
            GridView view = (GridView)grid.FocusedView;

            if (e.KeyCode == Keys.Right)
            {
                if (view.IsMasterRow(view.FocusedRowHandle))
                {
                    if (!view.GetMasterRowExpanded(view.FocusedRowHandle))
                    {
                        this.Cursor = Cursors.WaitCursor;
                        // view is layer 1, accessing details
                        view.SetMasterRowExpanded(view.FocusedRowHandle, true);
                        this.Cursor = Cursors.Default;
                        // The detail view exists only after SetMasterRowExpanded, so it is fetched
                        // afterwards. If none is visible, focus stays on the master row.
                        GridView childView = view.GetVisibleDetailView(view.FocusedRowHandle) as GridView;
                        if (childView != null)
                        {
                            grid.FocusedView = childView;
                            childView.FocusedRowHandle = childView.GetVisibleRowHandle(0);
                            childView.MoveFirst();
                        }
                    }
                    // Marking the key handled stops the grid's own Right-arrow handling for master
                    // rows. Group rows are not marked handled.
                    e.Handled = true;
                }
                else if (view.IsGroupRow(view.FocusedRowHandle))
                {
                    bool expanded = view.GetRowExpanded(view.FocusedRowHandle);
                    if (!expanded)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        // view is layer 2, changing the group rows
                        view.SetRowExpanded(view.FocusedRowHandle, true);
                        this.Cursor = Cursors.Default;
                        expanded = view.GetRowExpanded(view.FocusedRowHandle);
                    }

                    // Focus moves into the group only if it really is expanded now. If the group
                    // did not expand, focus stays put.
                    if (expanded)
                    {
                        view.MoveBy(1);
                    }
                }
            }
            else if (e.KeyCode == Keys.Left)
            {
                if (view.IsMasterRow(view.FocusedRowHandle))
                {
                    if (view.GetMasterRowExpanded(view.FocusedRowHandle))
                    {
                        this.Cursor = Cursors.WaitCursor;
                        // view is layer1, accessing rows through details
                        view.SetMasterRowExpanded(view.FocusedRowHandle, false);
                        this.Cursor = Cursors.Default;
                    }
                    else
                    {
                        // A non-null ParentView means the focused row is inside a detail view.
                        GridView parentView = view.ParentView as GridView;
                        if (parentView != null)
                        {
                            // The parent's focused row is the master row that owns this detail.
                            // Its handle is saved before collapsing, which removes the detail
                            // view, and focus is then put back on it in the parent.
                            int rowHandle = parentView.FocusedRowHandle;
                            parentView.SetMasterRowExpanded(rowHandle, false);
                            grid.FocusedView = parentView;
                            parentView.FocusedRowHandle = rowHandle;
                        }
                        else
                        {
                            // returning parent group of an detail label group
                            int parentRowHandle = view.GetParentRowHandle(view.FocusedRowHandle);
                            // The loop steps up one row and then forward until the collapsed
                            // parent group is focused. It relies on that group being reachable by
                            // moving forward from the row above.
                            if (view.IsGroupRow(parentRowHandle))
                            {
                                view.SetRowExpanded(parentRowHandle, false);
                                view.MoveBy(-1);
                                while (view.FocusedRowHandle != parentRowHandle)
                                {
                                    view.MoveNext();
                                }
                            }
                        }
                    }
                    e.Handled = true;
                }
                else if (view.IsGroupRow(view.FocusedRowHandle))
                {
                    // Handling groups
                    if (view.GetRowExpanded(view.FocusedRowHandle))
                    {
                        view.SetRowExpanded(view.FocusedRowHandle, false);
                    }
                    else
                    {
                        int parentRowHandle = view.GetParentRowHandle(view.FocusedRowHandle);
                        // A group with no parent group returns GridControl.InvalidRowHandle, which
                        // is int.MinValue. In that case, and when the parent handle is 0, Left
                        // does nothing more. Otherwise the parent is collapsed if needed and
                        // focused.
                        if (parentRowHandle != 0 && parentRowHandle != int.MinValue)
                        {
                            bool isExpanded = view.GetRowExpanded(parentRowHandle);
                            if (isExpanded)
                            {
                                view.SetRowExpanded(parentRowHandle, false);
                            }
                            view.MoveBy(-1);
                            while (view.FocusedRowHandle != parentRowHandle)
                            {
                                view.MoveNext();
                            }
                        }
                    }
                    e.Handled = true;
                }

            }
            // Shortcut Keys:
            else if (e.KeyCode == Keys.P && e.Control && e.Shift) // Print with options
            {
                // Each shortcut builds the click arguments for the toolbar item at the matching
                // index and calls the toolbar handler directly.
                ToolStripItemClickedEventArgs e2 = new ToolStripItemClickedEventArgs(this.tbMain.Items[0]);
                this.tbMain_ButtonClick(this, e2);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.R && e.Control && e.Shift) // Repaint/Refresh
            {
                // encountered a bug in the .DLL that sometimes is not redrawing the grid after
                // clicking refresh, in order to avoid this the refresh button is clicked twice to force
                // the refreshing of the grid.
                ToolStripItemClickedEventArgs e2 = new ToolStripItemClickedEventArgs(this.tbMain.Items[1]);
                this.tbMain_ButtonClick(this, e2);
                // e.Handled is left unset after the double reset, so the key also reaches the
                // grid.
                this.tbMain_ButtonClick(this, e2);
            }
            else if (e.KeyCode == Keys.C && e.Control && e.Shift) // Collapse
            {
                ToolStripItemClickedEventArgs e2 = new ToolStripItemClickedEventArgs(this.tbMain.Items[3]);
                this.tbMain_ButtonClick(this, e2);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.L)// Close
            {
                // The check does not exclude Shift, so Ctrl+Shift+L also closes the form.
                if (e.Control)
                {
                    this.Close();
                }
            }
            else if (e.KeyCode == Keys.H && e.Control)// Help
            {
                showHelp();
                e.Handled = true;
            }

        }//end gridControl1_ProcessGridKey

        /// <summary>
        /// Only gridView1 uses this handler, and it fires for columns in Custom sort mode, which
        /// LoadInitialGrid sets on Title. For a Title column, rows are ordered by nPosition. For
        /// example, nPosition 3 against 7 gives -1, so the first row sorts first. Every row must
        /// have an nPosition that Convert.ToInt32 can convert, or the sort throws.
        /// </summary>
        private void gridView1_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.FieldName.Contains("Title"))
            {
                GridView view = sender as GridView;
                DataRowView row1 = (view.DataSource as DataView)[e.ListSourceRowIndex1];
                int nPosition1 = Convert.ToInt32(row1["nPosition"]);
                DataRowView row2 = (view.DataSource as DataView)[e.ListSourceRowIndex2];
                int nPosition2 = Convert.ToInt32(row2["nPosition"]);

                e.Result = nPosition1.CompareTo(nPosition2);
                e.Handled = true;
            }
        }
    }//end frmTBNorm
}//end DRARIVEL.Acctg.FinStmt
