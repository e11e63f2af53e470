/*
 * Shows a maximized, multi-level drill-down grid for a balance sheet or statement of financial
 * position report whose settings come from an XML file. The constructor reads that file into one
 * shared SBalSheetInputDetails. LoadInitialGrid then has SBalSheetLevel1 load the base table,
 * hides helper columns, groups the columns up to Title, sizes them, orders Title by nPosition and
 * adds totals and row colors. Deeper levels appear as detail views when a master row expands, and
 * gridControl1_ViewRegistered styles each one by its table name (Level2 to Level5) from the same
 * settings and colors. Toolbar buttons and keyboard shortcuts share one dispatch method keyed by
 * toolbar item position, and arrow keys expand, collapse and move focus across levels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using DevExpress.XtraGrid;
using DevExpress.XtraPrinting;
using DRARIVEL.Acctg.MIPSMO;
using DRARIVEL.Acctg.MIPSMO.Icons;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DRARIVEL.Acctg.MIPSMO.SBalSheetLevels;
using DevExpress.XtraEditors;
using System.Runtime.Versioning;

namespace DRARIVEL.Acctg.FinStmt
{
    /// <summary>
    /// Windows Forms window holding the drill-down grid, a toolbar and Close and Help buttons.
    /// inputData and RowStyle1 to RowStyle5 are filled during construction and read by every later
    /// handler.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class frmBalSheet : System.Windows.Forms.Form
    {
        /// <summary>
        /// Passes an empty path, so ReadInputFile returns false at once and no grid is loaded; the
        /// window still gets its caption suffix, tooltips and help file.
        /// </summary>
        public frmBalSheet() : this("")
        {

        }

        /// <summary>
        /// Report settings filled by ReadInputFile and handed to SBalSheetLevel1. Column hiding,
        /// totals and detail-view styling also read them, so they must be set before
        /// LoadInitialGrid runs.
        /// </summary>
        private SBalSheetInputDetails inputData = new SBalSheetInputDetails();
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraEditors.Repository.PersistentRepository persistentRepository1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnHelp;
        /// <summary>
        /// Path of the drill-down XML file given to the constructor.
        /// </summary>
        public string infoFile;
        private System.Windows.Forms.ToolStrip tbMain;

        private DevExpress.XtraPrinting.PrintingSystem printingSystem1;
        private DevExpress.XtraPrinting.PrintableComponentLink printableComponentLink1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripButton tbPrint;
        private System.Windows.Forms.ToolStripButton tbReset;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripSeparator tbSeparator;
        private System.Windows.Forms.ToolStripButton tbCollapse;
        private System.Windows.Forms.ToolStripButton tbColor;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private ToolTip toolTipClose;
        private ToolTip toolTipHelp;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Row background colors per drill level: RowStyle1 for the main view's rows and header,
        /// RowStyle2 to RowStyle5 for the Level2 to Level5 detail views. Only AddCustomStylesToGrid
        /// assigns them, during the first load.
        /// </summary>
        Color RowStyle1;
        Color RowStyle2;
        Color RowStyle3;
        Color RowStyle4;
        Color RowStyle5;
        /// <summary>
        /// InitializeComponent must run first, because ReadInputFile may overwrite this.Text and
        /// LoadInitialGrid needs gridView1 and its columns collection.
        /// </summary>
        public frmBalSheet(string infoFile)
        {
            this.infoFile = infoFile;
            InitializeComponent();
            // Item 4 is tbColor, given the order print, reset, separator, collapse, color. It is
            // disabled and hidden here, and tbMain_ButtonClick has no case for index 4.
            this.tbMain.Items[4].Enabled = false;
            this.tbMain.Items[4].Visible = false;

            // A false result (empty path or malformed XML) skips grid loading, and the window
            // opens with an empty grid.
            if (ReadInputFile(infoFile))
            {
                LoadInitialGrid(false);
            }

            // The suffix is appended after ReadInputFile so that it follows any caption chosen
            // there from the format type. For example, format type "B/S" with report title "Q1"
            // gives "Balance Sheet Drill Down : Q1".
            this.Text = this.Text + " : " + this.inputData.ReportName;
            toolTipClose.SetToolTip(this.btnClose, "Close (Ctrl + L)");
            toolTipHelp.SetToolTip(this.btnHelp, "Help (Ctrl + H)");
            SetupHelp();
        }
        /// <summary>
        /// Disposing the designer container also disposes everything created with it: the
        /// repository, image list, printing system, component link and both tooltips.
        /// </summary>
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
        /// Builds the layout and wires the grid's ViewRegistered, ProcessGridKey, PopupMenuShowing
        /// and CustomColumnSort events and the toolbar's ItemClicked event. The toolbar ImageIndex
        /// values 0 to 3 are positions in imageList1, so they match the right icons only in the
        /// order ImagesLoader.LoadImages yields them. printableComponentLink1 prints gridControl1,
        /// and PrintDetails on gridView1 lets expanded levels print too. gridControl1 is added to
        /// Controls first, which puts it in front of panel1, the control it overlaps.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBalSheet));
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.persistentRepository1 = new DevExpress.XtraEditors.Repository.PersistentRepository(this.components);
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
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
            this.gridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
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
            this.gridControl1.ViewRegistered += new DevExpress.XtraGrid.ViewOperationEventHandler(this.gridControl1_ViewRegistered);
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
            this.repositoryItemTextEdit1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // gridView1
            // 
            this.gridView1.DetailHeight = 1000;
            this.gridView1.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsDetail.ShowDetailTabs = false;
            this.gridView1.OptionsPrint.PrintDetails = true;
            this.gridView1.OptionsPrint.PrintFilterInfo = true;
            this.gridView1.OptionsSelection.MultiSelect = true;
            this.gridView1.OptionsView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.VisibleAlways;
            this.gridView1.OptionsView.ShowGroupedColumns = true;
            this.gridView1.PopupMenuShowing += new DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventHandler(this.gridView_ShowGridMenu);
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
            this.tbMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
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
            this.imageList1.TransparentColor = Color.Transparent;
            var iconsToUse = new List<String> { "print.ico", "clear.ico", "move_up.ico", "calculate.ico" };
            var images = ImagesLoader.LoadImages(iconsToUse);
            foreach (var image in images)
            {
                imageList1.Images.Add(image.Key, image.Value);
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
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.panel1.AutoScroll = true;
            this.panel1.BorderStyle = BorderStyle.Fixed3D;
            this.helpProvider1.SetHelpKeyword(this.panel1, "\"Drill Down\"");
            this.helpProvider1.SetHelpNavigator(this.panel1, System.Windows.Forms.HelpNavigator.KeywordIndex);
            this.helpProvider1.SetHelpString(this.panel1, "");
            this.panel1.Location = new System.Drawing.Point(0, 39);
            this.panel1.Name = "panel1";
            this.helpProvider1.SetShowHelp(this.panel1, true);
            this.panel1.Size = new System.Drawing.Size(872, 601);
            this.panel1.TabIndex = 4;
            // 
            // frmBalSheet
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
            this.Name = "frmBalSheet";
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
            

        }

        /// <summary>
        /// Closes the form. An OutOfMemoryException raised while closing is written to the trace
        /// output instead of propagating.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (System.OutOfMemoryException ex)
            {
                Utils.TraceToConsole();
                // AutoFlush pushes the message to the trace listeners immediately rather than
                // leaving it buffered.
                Trace.AutoFlush = true;
                Trace.Indent();
                Trace.WriteLine(ex.Message);
                Trace.Unindent();
            }
        }

        /// <summary>
        /// The Help button and the Ctrl+H shortcut both go through showHelp.
        /// </summary>
        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            showHelp();
        }
        /// <summary>
        /// Serves the main view and every detail view, because gridControl1_ViewRegistered attaches
        /// this same handler to each new view. A right-click on the row indicator gets no menu at
        /// all. Column headers, column buttons, empty grid area and group rows get a
        /// DRARIVELGridColumnMenu instead. Every other spot keeps the grid's default menu.
        /// </summary>
        private void gridView_ShowGridMenu(object sender, PopupMenuShowingEventArgs e)
        {
            GridView view = sender as GridView;
            if (view != null)
            {
                GridHitInfo hitInfo = view.CalcHitInfo(e.Point);
                if (hitInfo.HitTest == GridHitTest.RowIndicator)
                {
                    // Setting Allow to false suppresses the menu entirely for row-indicator
                    // clicks.
                    e.Allow = false;
                    return;
                }

                if (hitInfo.HitTest == GridHitTest.Column ||
                    hitInfo.HitTest == GridHitTest.ColumnButton ||
                    hitInfo.HitTest == GridHitTest.Grid ||
                    hitInfo.HitTest == GridHitTest.GroupRow ||
                    hitInfo.HitTest == GridHitTest.GroupRowExpandCollapse)
                {
                    // A view whose data source is not a DataView keeps the default menu.
                    DataView dv = view.DataSource as DataView;
                    if (dv != null)
                    {
                        DataTable dt = dv.Table;
                        // The first menu argument is true only for the Level1 base table, so the
                        // main view and the detail levels get differently configured menus.
                        if (dt.TableName == "Level1")
                        {
                            e.Menu = new DRARIVELGridColumnMenu(true, view);
                            e.Menu.Init(hitInfo.Column);
                        }
                        else
                        {
                            e.Menu = new DRARIVELGridColumnMenu(false, view);
                            e.Menu.Init(hitInfo.Column);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full load or reload pipeline. The order matters: HideCols runs before GroupCols, because
        /// grouping takes only visible columns, and before TotalNumericCols, which skips hidden
        /// ones. Returns false only when PopulateGrid failed; in that case nothing after it runs.
        /// </summary>
        private bool LoadInitialGrid(bool reset)
        {
            if (PopulateGrid())
            {
                HideCols();
                GroupCols();
                SetCustomColWidths();
                // Title uses custom ascending sorting, so gridView1_CustomColumnSort orders its
                // rows by nPosition rather than by the title text.
                GridColumn gridCol = gridView1.Columns["Title"];
                if (gridCol != null)
                {
                    gridCol.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                    gridCol.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }
                // On reset, the group summaries from the previous load are cleared before
                // TotalNumericCols adds them again. Without this, each reset would stack another
                // Total line per numeric column.
                if (reset)
                {
                    this.gridView1.GroupSummary.Clear();
                }

                TotalNumericCols();
                // Colors are applied only on the first load. A reset keeps the appearance already
                // set.
                if (!reset) AddCustomStylesToGrid();
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Returns false without reading anything when the path is empty. A missing element makes
        /// SelectSingleNode return null and the InnerText access throw. That failure, and any other
        /// non-XML failure, is traced and rethrown out of the constructor. An XmlException is traced,
        /// and the method returns false, so no grid is loaded.
        /// </summary>
        private bool ReadInputFile(string infoFile)
        {
            if (infoFile.Length > 0)
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    //Load Drill Down XML which has information about the
                    //report for Drill Down
                    xmlDoc.Load(infoFile);

                    //General Details About the Fund/Organization- Server Name, Org DB
                    XmlNodeList nodes = xmlDoc.GetElementsByTagName("Server");
                    XmlNode serverNode = (System.Xml.XmlNode)nodes.Item(0);

                    XmlNode node = xmlDoc.DocumentElement;
                    // SelectSingleNode with a bare name matches only direct children of the root
                    // element, so each setting must sit directly under it.
                    this.inputData.ServerName = node.SelectSingleNode("Server").InnerText;
                    this.inputData.DatabaseName = node.SelectSingleNode("OrgDB").InnerText;

                 
                    bool isClusterModeDatabase = false;
                    
                    // TryParse accepts "true" or "false" in any letter case. Any other text leaves
                    // isClusterModeDatabase false.
                    bool.TryParse(node.SelectSingleNode("IsClusterModeDatabase").InnerText, out isClusterModeDatabase);

                    this.inputData.IsClusterModeDatabase = isClusterModeDatabase;

                    this.inputData.ReportName = node.SelectSingleNode("ReportTitle").InnerText;
                    this.inputData.formatName = node.SelectSingleNode("FormatName").InnerText;
                    this.inputData.formatType = node.SelectSingleNode("FormatType").InnerText;
                    // fsLevel must be plain integer text. "3" gives 3, while "3a" throws a
                    // FormatException that the general catch traces and rethrows.
                    this.inputData.fsLevel = Convert.ToInt32(node.SelectSingleNode("FSLevel").InnerText);
                    String glPres = node.SelectSingleNode("HaveGL").InnerText;
                    // Flags are true only for the exact text "1". "true", "Y" and "1 " with a
                    // trailing space all give false, and the same rule holds for every flag read
                    // through glPres below.
                    this.inputData.glPresent = (glPres == "1") ? true : false;
                    this.inputData.tempTableGuid = node.SelectSingleNode("TempTableGuid").InnerText;
                    // numericColumns is a comma-separated list of field names, later split by
                    // HideCols, TotalNumericCols and the Level2 styling.
                    this.inputData.numericColumns = node.SelectSingleNode("DisplayOrder").InnerText;
                    this.inputData.guidTable = node.SelectSingleNode("GuidTable").InnerText;
                    this.inputData.joinGrantAdmin = node.SelectSingleNode("GrantAdminJoin").InnerText;
                    this.inputData.ibpCodes = node.SelectSingleNode("CodeIBP").InnerText;
                    // ibpCodesGrp is a comma list of fields hidden in the main view. The detail
                    // levels use ibpCodesGrpOrd, read next, instead.
                    this.inputData.ibpCodesGrp = node.SelectSingleNode("CodeIBPRaw").InnerText;
                    this.inputData.ibpCodesGrpOrd = node.SelectSingleNode("CodeIBPRawGrpOrd").InnerText;
                    this.inputData.ibpUDFCodes = node.SelectSingleNode("CodeIBPUDF").InnerText;
                    this.inputData.ibpUDFCodesOrder = node.SelectSingleNode("CodeIBPUDFOrder").InnerText;
                    this.inputData.ibpUDFCodesGrp = node.SelectSingleNode("CodeIBPUDFRaw").InnerText;
                    // detailDrillCodes is a comma list of fields hidden in the main view and in
                    // the Level2, Level3 and Level4 detail views.
                    this.inputData.ibpDrillCodes = node.SelectSingleNode("CodeIBPDrill").InnerText;
                    this.inputData.detailCodes = node.SelectSingleNode("CodeDetail").InnerText;
                    this.inputData.detailCodesGrp = node.SelectSingleNode("CodeDetailRaw").InnerText;
                    this.inputData.detailCodesOrder = node.SelectSingleNode("CodeDetailOrder").InnerText;
                    this.inputData.detailCodesGrpOrd = node.SelectSingleNode("CodeDetailRawGrp").InnerText;
                    this.inputData.detailDrillCodes = node.SelectSingleNode("CodeDetailDrill").InnerText;
                    this.inputData.detailGroupCodeTitle = node.SelectSingleNode("GroupCodeTitle").InnerText;
                    this.inputData.detailGroupCodeTitleGrp = node.SelectSingleNode("GroupCodeTitleGrp").InnerText;
                    this.inputData.detailGroupCodeTitleRaw = node.SelectSingleNode("GroupCodeTitleRaw").InnerText;
                    this.inputData.numericColumnsSql = node.SelectSingleNode("NumSQLItems").InnerText;
                    // segTemp is a comma list of fields hidden in Level2 detail views, each one
                    // together with the Code_ column that shares its last character.
                    this.inputData.segTemp = node.SelectSingleNode("TempTblCode").InnerText;
                    // segSubCodes is one field name. Its last character selects the matching code
                    // column hidden in Level3 and Level4 views.
                    this.inputData.segSubCodes = node.SelectSingleNode("SegSubCode").InnerText;
                    this.inputData.segSubGLCodes = node.SelectSingleNode("SegSubGLCode").InnerText;
                    this.inputData.segSubTitle = node.SelectSingleNode("SegSubTitle").InnerText;
                    this.inputData.segSubSegID = node.SelectSingleNode("SegSubSegID").InnerText;
                    this.inputData.segSubJoin = node.SelectSingleNode("SegSubJoin").InnerText;
                    this.inputData.segSubTrans = node.SelectSingleNode("SegSubTrans").InnerText;
                    // glPres is reused to hold the raw text of each flag in turn.
                    glPres = node.SelectSingleNode("RoundVal").InnerText;
                    // roundVal switches TotalNumericCols to whole-number formats and totals.
                    this.inputData.roundVal = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("SupLineZero").InnerText;
                    this.inputData.supLineZero = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("EncExp").InnerText;
                    this.inputData.incEncExp = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("BegYrBal").InnerText;
                    this.inputData.begYrBal = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("BegPrdBal").InnerText;
                    this.inputData.begPrdBal = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("CurPrdBal").InnerText;
                    this.inputData.curPrdBal = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("CurYrBal").InnerText;
                    this.inputData.curYrBal = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("PriorYrBal").InnerText;
                    this.inputData.priorYrBal = (glPres == "1") ? true : false;
                    this.inputData.headingBegYrBal = node.SelectSingleNode("BegYrBalHeading").InnerText;
                    this.inputData.headingBegPrdBal = node.SelectSingleNode("BegPrdBalHeading").InnerText;
                    this.inputData.headingCurPrdBal = node.SelectSingleNode("CurPrdBalHeading").InnerText;
                    this.inputData.headingCurYrBal = node.SelectSingleNode("CurYrBalHeading").InnerText;
                    this.inputData.headingPriorYrBal = node.SelectSingleNode("PriorYrBalHeading").InnerText;
                    this.inputData.seqBegYrBal = node.SelectSingleNode("BegYrBalSeq").InnerText;
                    this.inputData.seqBegPrdBal = node.SelectSingleNode("BegPrdBalSeq").InnerText;
                    this.inputData.seqCurPrdBal = node.SelectSingleNode("CurPrdBalSeq").InnerText;
                    this.inputData.seqCurYrBal = node.SelectSingleNode("CurYrBalSeq").InnerText;
                    this.inputData.seqPriorYrBal = node.SelectSingleNode("PriorYrBalSeq").InnerText;
                    this.inputData.ALSWhere = node.SelectSingleNode("ALSWhere").InnerText;
                    this.inputData.tblJoinFirst = node.SelectSingleNode("TableJoins").InnerText;
                    this.inputData.dlGrpJoin = node.SelectSingleNode("DLGrpJoin").InnerText;
                    this.inputData.dlGrpJoinGL = node.SelectSingleNode("DLGrpJoinGL").InnerText;
                    this.inputData.dlGrpWhere = node.SelectSingleNode("DLGrpWhere").InnerText;
                    this.inputData.dlRawCodes = node.SelectSingleNode("DLRawCodes").InnerText;
                    this.inputData.dlRawCodesGrp = node.SelectSingleNode("DLRawCodesGrp").InnerText;
                    this.inputData.beginDate = node.SelectSingleNode("DateFrom").InnerText;
                    this.inputData.endDate = node.SelectSingleNode("DateTo").InnerText;
                    this.inputData.priorBegYr = node.SelectSingleNode("DatePriorBegYr").InnerText;
                    this.inputData.priorEndYr = node.SelectSingleNode("DatePriorEndYr").InnerText;
                    this.inputData.throughDate = node.SelectSingleNode("DateThroughDate").InnerText;
                    this.inputData.currRptYrDate = node.SelectSingleNode("DateCurrRptYr").InnerText;
                    this.inputData.balBeginDate = node.SelectSingleNode("DateBalBegin").InnerText;
                    this.inputData.begQryDate = node.SelectSingleNode("BegQryDate").InnerText;
                    this.inputData.fyEndDate = node.SelectSingleNode("FYEndDate").InnerText;
                    this.inputData.rptWhere = node.SelectSingleNode("RptWhere").InnerText;
                    this.inputData.rptNoGrpWhere = node.SelectSingleNode("RptNoGrpWhere").InnerText;
                    this.inputData.numericSuppZero = node.SelectSingleNode("RptSuppZeroWhere").InnerText;
                    glPres = node.SelectSingleNode("RptIncludeYEAdjust").InnerText;
                    this.inputData.incYEAdjust = (glPres == "1") ? true : false;
                    glPres = node.SelectSingleNode("RptIncludeUnposted").InnerText;
                    this.inputData.incUnposted = (glPres == "1") ? true : false;

                    // Only the format types "B/S" and "S/P" change the caption. Any other value
                    // keeps the designer caption "Drill Down".
                    if (this.inputData.formatType == "B/S") this.Text = "Balance Sheet Drill Down";
                    else if (this.inputData.formatType == "S/P") this.Text = "Statement of Financial Position Drill Down";
                }
                catch (XmlException ex1)
                {
                    // Malformed XML is traced, and false makes the constructor skip loading the
                    // grid.
                    Trace.WriteLine(ex1.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    // A bare throw rethrows with the original stack trace, so the failure surfaces
                    // from the constructor.
                    throw; 
                }
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Level1 receives the settings and gridView1, and the DataView its LoadData returns
        /// becomes the grid's data source. PopulateColumns then rebuilds the columns from that
        /// source, which drops earlier hiding, grouping and formats. That is why LoadInitialGrid
        /// reapplies all of them after every call.
        /// </summary>
        private bool PopulateGrid()
        {
            try
            {
                SBalSheetLevel1 level1 = new SBalSheetLevel1(inputData, gridView1);//level 1 is the base table
                gridControl1.DataSource = level1.LoadData();//Populate the DataColumns 

                 gridView1.PopulateColumns();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and reported as false, which stops
                // LoadInitialGrid before any column work.
                MessageBox.Show(ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Hides helper and code columns in the main view. A VisibleIndex of -1 removes a column
        /// from display but keeps its field in the data, and names with no matching column are
        /// skipped.
        /// </summary>
        private void HideCols()
        {
            // The separator is added only when the first part is non-empty. "" with "Code_2" gives
            // "Code_2"; "GrpCode_1" with "Code_2" gives "GrpCode_1,Code_2".
            StringBuilder columnsToHide = new StringBuilder(inputData.ibpCodesGrp);

            if (inputData.detailDrillCodes.Length > 0 || inputData.ibpCodesGrp.Length > 0)
            {
                if (columnsToHide.Length > 0) columnsToHide.Append(",");
                columnsToHide.Append(inputData.detailDrillCodes);
            }
            // Splitting an empty list yields one empty entry, which the length check below skips.
            string[] columns = columnsToHide.ToString().Trim().Split(',');
            for (int i = 0; i < columns.Length; i++)
            {
                string columnName = columns[i].Trim();
                if (columnName.Length > 0)
                {
                    GridColumn column = gridView1.Columns.ColumnByFieldName(columnName);
                    if (column != null)
                        column.VisibleIndex = -1;
                }
            }

            // Fixed helper fields that the user never needs to see; any that the data source lacks
            // are ignored.
            GridColumn dtcol = gridView1.Columns.ColumnByFieldName("Stage_Code");
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("PrintSeg");
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("PrintDetail");
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("SecAcctCat");
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("SectionType");
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("nPosition");
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("FSLevelID");
            if (dtcol != null) dtcol.VisibleIndex = -1;

            dtcol = gridView1.Columns.ColumnByFieldName("Order");
            if (dtcol != null) dtcol.VisibleIndex = -1;

            dtcol = gridView1.Columns.ColumnByFieldName("CloseYr");
            if (dtcol != null) dtcol.VisibleIndex = -1;

            // Format number columns
            string[] numericColumnsArray = inputData.numericColumns.Split(',');
            // Among the listed numeric fields, decimal columns whose names contain "Change" or
            // "Variance" are hidden. A text column with such a name stays visible.
            for (int i = 0; i < numericColumnsArray.Length; i++)
            {
                string columnName = numericColumnsArray[i].Trim();
                dtcol = gridView1.Columns.ColumnByFieldName(columnName);
                if (dtcol != null)
                {
                    if (dtcol.ColumnType.Name.Equals("Decimal"))
                    {
                        if (dtcol.FieldName.Contains("Change")) dtcol.VisibleIndex = -1;
                        if (dtcol.FieldName.Contains("Variance")) dtcol.VisibleIndex = -1;
                    }
                }
            }

            // hide the Code_ and GrpCode_ columns
            for (int i = 0; i < columns.Length; i++)
            {
                // The column name is rebuilt from the prefix plus only the last character.
                // "Code_3" maps to "Code_3", and "xGrpCode_4", which contains GrpCode_ without
                // starting with it, maps to "GrpCode_4".
                string labelName = columns[i].Trim();
                if (labelName.StartsWith("Code_"))
                {
                    string label = string.Format("Code_{0}", labelName[labelName.Length - 1]);
                    dtcol = gridView1.Columns.ColumnByFieldName(label);
                    if (dtcol != null)
                        dtcol.VisibleIndex = -1;
                }
                else if (labelName.Contains("GrpCode_"))
                {
                    string label = string.Format("GrpCode_{0}", labelName[labelName.Length - 1]);
                    dtcol = gridView1.Columns.ColumnByFieldName(label);
                    if (dtcol != null)
                        dtcol.VisibleIndex = -1;
                }
            }

            // hide the Code_0 and GrpCode_0 columns
            dtcol = gridView1.Columns.ColumnByFieldName("Code_0");
            // Code_0 and GrpCode_0 are hidden even when neither list names them.
            if (dtcol != null) dtcol.VisibleIndex = -1;
            dtcol = gridView1.Columns.ColumnByFieldName("GrpCode_0");
            if (dtcol != null) dtcol.VisibleIndex = -1;
        }

        /// <summary>
        /// Walks the columns in collection order and gives each visible one the next group level,
        /// stopping after Title. With visible columns Fund, Section, Title and Amount, Fund becomes
        /// group 0, Section 1 and Title 2, and Amount stays ungrouped. Hidden helper columns are
        /// skipped, so HideCols must run first. All groups are then expanded.
        /// </summary>
        private void GroupCols()
        {
            int count = this.gridView1.Columns.Count;
            if (count > 0)
            {
                int index = 0;
                GridColumn gCol = null;
                bool foundTitle = false;

                for (int i = 0; i < count && !foundTitle; i++)
                {
                    gCol = this.gridView1.Columns[i];
                    if (gCol.VisibleIndex != -1)
                    {
                        if (gCol.FieldName == "Title") foundTitle = true;

                        gCol.GroupIndex = index;
                        index++;
                    }
                }
            }
            this.gridView1.ExpandAllGroups();
        }

        // Converts the column widths back to normal after grouping
        private void SetCustomColWidths()
        {
            // Only visible string and decimal columns get the shared ColumnWidths values. Columns
            // of other types keep their current width.
            int count = this.gridView1.Columns.Count;
            if (count > 0)
            {
                GridColumn gCol = null;
                for (int i = 0; i < count; i++)
                {
                    gCol = this.gridView1.Columns[i];
                    if (gCol.VisibleIndex != -1)
                    {
                        if (gCol.ColumnType == typeof(String))
                            gCol.Width = ColumnWidths.StringWidth;
                        else if (gCol.ColumnType == typeof(Decimal))
                            gCol.Width = ColumnWidths.DecimalWidth;
                    }
                }
            }
        }
        /// <summary>
        /// Formats each listed numeric column that is still visible and adds its totals, so hidden
        /// Change and Variance columns get none. Fields absent from the view are skipped.
        /// </summary>
        private void TotalNumericCols()
        {
            string[] numericColumnsArray = this.inputData.numericColumns.Split(',');
            for (int i = 0; i < numericColumnsArray.Length; i++)
            {
                string columnName = numericColumnsArray[i].Trim();
                GridColumn dtcol = this.gridView1.Columns.ColumnByFieldName(columnName);
                if (dtcol != null)
                {
                    if (dtcol.VisibleIndex != -1)
                    {
                        dtcol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        if (inputData.roundVal)
                            dtcol.DisplayFormat.FormatString = "N0";
                        else
                        {
                            // Negatives appear in parentheses. -1234.5 shows as "(1,234.50)" and
                            // 1234.5 as "1,234.50 " with a trailing space.
                            dtcol.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                            // The footer sum is set only in the two-decimal mode. With roundVal
                            // on, a column gets group totals but no footer summary item.
                            dtcol.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                            dtcol.SummaryItem.DisplayFormat = "{0:c2}";
                        }
                        // One Sum group summary per visible numeric column, shown as "Total" and
                        // the amount in the current culture's currency format, with 0 decimals
                        // when rounding and 2 otherwise.
                        GridGroupSummaryItem item = this.gridView1.GroupSummary.Add(
                                    DevExpress.Data.SummaryItemType.Sum, columnName, dtcol);
                        if (inputData.roundVal)
                            item.DisplayFormat = "Total {0:c0}";
                        else
                            item.DisplayFormat = "Total {0:c2}";

                    }
                }
            }
        }

        private void AddCustomStylesToGrid()
        {
            // GetDrillDownColorsFromStorage fills the five colors by reference. When it returns
            // false, the fixed defaults below are used instead.
            if (!Utils.GetDrillDownColorsFromStorage(ref RowStyle1, ref RowStyle2, ref RowStyle3, ref RowStyle4, ref RowStyle5))
            {
                RowStyle1 = Color.Moccasin;
                RowStyle2 = Color.Honeydew;
                RowStyle3 = Color.PeachPuff;
                RowStyle4 = Color.PapayaWhip;
                RowStyle5 = Color.PaleTurquoise;
            }

                    // Any initial selection is cleared. The focused row then uses the system
                    // highlight colors, while the header and ordinary rows use the Level1 color.
                    this.gridView1.ClearSelection();
                    this.gridView1.Appearance.FocusedRow.BackColor = System.Drawing.SystemColors.Highlight;
                    this.gridView1.Appearance.FocusedRow.ForeColor = System.Drawing.SystemColors.HighlightText;
                    this.gridView1.Appearance.HeaderPanel.BackColor = RowStyle1;
                    this.gridView1.Appearance.Row.BackColor = RowStyle1;
        }


   
        //event-handler for GridLevels view
        private void gridControl1_ViewRegistered(object sender, DevExpress.XtraGrid.ViewOperationEventArgs e)
        {
            // Runs when the grid creates a detail view for an expanded master row. The detail
            // DataView's table name picks the level, and for Levels 2 to 4 the DataView is cast to
            // its SBalSheetLevel type so that LevelGridView can point back at the new view. Every
            // view gets cell focus, auto column width and the shared context menu, even one not
            // bound to a DataView.
            GridView view = e.View as GridView;
            if (view != null)
            {
                view.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
                view.OptionsView.ColumnAutoWidth = true;

                view.PopupMenuShowing += new DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventHandler(this.gridView_ShowGridMenu);
                DataView dv = view.DataSource as DataView;
                if (dv != null)
                {
                    DataTable dt = dv.Table;
                    // Level1 is the main view and is set up by LoadInitialGrid, so nothing is done
                    // for it here.
                    if (dt.TableName == "Level1")//base-table
                    {
                        //(the table is already loaded when the drill down report is loaded in initial-grid)
                    }
                    if (dt.TableName == "Level2")
                    {
                        // The hiding below mirrors HideCols but uses ibpCodesGrpOrd rather than
                        // ibpCodesGrp, and adds Pseudo Close.
                        view.Appearance.Row.BackColor = RowStyle2;
                        SBalSheetLevel2 gLevel2 = dv as SBalSheetLevel2;
                        gLevel2.LevelGridView = view;
                        GridColumn gCol = view.Columns.ColumnByFieldName("nPosition");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("Pseudo Close");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("PrintSeg");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("PrintDetail");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("SecAcctCat");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("SectionType");
                        if (gCol != null) gCol.VisibleIndex = -1;
                      
                        StringBuilder columnsToHide = new StringBuilder(inputData.ibpCodesGrpOrd);
                        if (inputData.detailDrillCodes.Length > 0)
                        {
                            if (columnsToHide.Length > 0) columnsToHide.Append(",");
                            columnsToHide.Append(inputData.detailDrillCodes);
                        }
                        string[] columns = columnsToHide.ToString().Split(',');
                        for (int i = 0; i < columns.Length; i++)
                        {
                            string columnName = columns[i].Trim();
                            if (columnName.Length > 0)
                            {
                                gCol = view.Columns.ColumnByFieldName(columnName);
                                if (gCol != null) gCol.VisibleIndex = -1;
                            }
                        }

                        //Hide code_0
                        gCol = view.Columns.ColumnByFieldName("Code_0");
                        if (gCol != null) gCol.VisibleIndex = -1;

                        string[] tempArray;
                        // Hide segment header and detail columns
                        if (inputData.segTemp.Trim().Length > 0)
                        {
                            // Each segment code is hidden together with the Code_ column named by
                            // its last character. "GrpCode_3" hides both "GrpCode_3" and "Code_3".
                            string tempCodes = inputData.segTemp.Trim();
                            tempArray = tempCodes.Split(',');
                            for (int i = 0; i < tempArray.Length; i++)
                            {
                                string segTempCode = tempArray[i].Trim();

                                if (segTempCode.Length > 0)
                                {
                                    string hiddenCodesGrpCode = string.Format("Code_{0}", segTempCode[segTempCode.Length - 1]);
                                    gCol = view.Columns.ColumnByFieldName(segTempCode);
                                    if (gCol != null) gCol.VisibleIndex = -1;

                                    gCol= view.Columns.ColumnByFieldName(hiddenCodesGrpCode);
                                    if (gCol != null) gCol.VisibleIndex = -1;
                                }
                            }
                        }
                        // totals all numeric columns

                        tempArray = inputData.numericColumns.Split(',');
                        // Visible numeric columns get the two-decimal format whatever roundVal
                        // says, and this level adds no totals.
                        for (int i = 0; i < tempArray.Length; i++)
                        {
                            string tempC = tempArray[i].Trim();
                            if (tempC.Length > 0)
                            {
                                gCol = view.Columns.ColumnByFieldName(tempC);
                                if (gCol != null)
                                {
                                    if (gCol.VisibleIndex != -1)
                                    {
                                        gCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                                        gCol.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                                    }
                                }
                            }
                        }
                        view.Columns.ColumnByFieldName("SecAcctCat").VisibleIndex = -1;
                        // hide the amount and rate variance and change columns
                        tempArray = inputData.numericColumns.Split(',');
                        // Same Change and Variance rule as HideCols, applied after the formatting
                        // above.
                        for (int i = 0; i < tempArray.Length; i++)
                        {
                            string columnName = tempArray[i].Trim();
                            GridColumn column = view.Columns.ColumnByFieldName(columnName);
                            if (column != null)
                            {
                                if (column.ColumnType.Name.Equals("Decimal"))
                                {
                                    if (column.FieldName.Contains("Change")) column.VisibleIndex = -1;
                                    if (column.FieldName.Contains("Variance")) column.VisibleIndex = -1;
                                }
                            }
                        }
                    }
                    if (dt.TableName == "Level3")
                    {
                        // Level3 hides its own helper fields, the grouped and drill codes, and the
                        // sub-segment column.
                        view.Appearance.Row.BackColor = RowStyle3;
                        SBalSheetLevel3 gLevel3 = dv as SBalSheetLevel3;
                        gLevel3.LevelGridView = view;
                        GridColumn gCol = view.Columns.ColumnByFieldName("nPosition");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("SecAcctCat");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("SectionType");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("AcctType");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("Pseudo Close");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("PrintSeg");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("PrintDetail");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("ColumnOrder");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("Numeric");
                        if (gCol != null) gCol.VisibleIndex = -1;

                        StringBuilder columnsToHide = new StringBuilder(inputData.ibpCodesGrpOrd);
                        if (inputData.detailDrillCodes.Length > 0)
                        {
                            if (columnsToHide.Length > 0) columnsToHide.Append(",");
                            columnsToHide.Append(inputData.detailDrillCodes);
                        }
                        // The sub-segment field and its code column are both hidden. "GrpCode_2"
                        // adds "GrpCode_2" and "Code_2" to the list.
                        if (inputData.segSubCodes.Length > 0)
                        {
                            if (columnsToHide.Length > 0) columnsToHide.Append(",");
                            columnsToHide.Append(inputData.segSubCodes);
                            string hiddenCodesGrp = string.Format("Code_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
                            if (columnsToHide.Length > 0) columnsToHide.Append(",");
                            columnsToHide.Append(hiddenCodesGrp);
                        }
                        string[] columns = columnsToHide.ToString().Split(',');
                        for (int i = 0; i < columns.Length; i++)
                        {
                            string columnName = columns[i].Trim();
                            if (columnName.Length > 0)
                            {
                                GridColumn col = view.Columns.ColumnByFieldName(columnName);
                                if (col != null) col.VisibleIndex = -1;
                            }
                        }

                        //Hide code_0
                        gCol = view.Columns.ColumnByFieldName("Code_0");
                        if (gCol != null) gCol.VisibleIndex = -1;


                        // Amount gets the same parenthesized two-decimal format as the other
                        // levels.
                        view.Columns["Amount"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        view.Columns["Amount"].DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                    }
                    if (dt.TableName == "Level4")
                    {
                        // The footer is shown so that the Applied Amount sum set below is visible.
                        view.Appearance.Row.BackColor = RowStyle4;
                        view.OptionsView.ShowFooter = true;

                        SBalSheetLevel4 gLevel4 = dv as SBalSheetLevel4;
                        gLevel4.LevelGridView = view;

                        GridColumn gCol = view.Columns.ColumnByFieldName("dDocID");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("nPosition");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("sRecordType");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        gCol = view.Columns.ColumnByFieldName("SecAcctCat");
                        if (gCol != null) gCol.VisibleIndex = -1;
                        // Source/ID stays visible only when the level's module list contains AP,
                        // AR or PR; for any other list it is hidden.
                        if (gLevel4.ModuleList.Contains("AP") || gLevel4.ModuleList.Contains("AR") || gLevel4.ModuleList.Contains("PR"))
                        {
                        }
                        else
                        {
                           view.Columns.ColumnByFieldName("Source/ID").VisibleIndex = -1;
                        }
                        gCol = view.Columns.ColumnByFieldName("nPosted");
                        if (gCol != null) gCol.VisibleIndex = -1;

                        StringBuilder columnsToHide = new StringBuilder(inputData.ibpCodesGrpOrd);
                        if (inputData.detailDrillCodes.Length > 0)
                        {
                            if (columnsToHide.Length > 0) columnsToHide.Append(",");
                            columnsToHide.Append(inputData.detailDrillCodes);
                        }

                        // Level4 names its code fields differently. A Code_ entry maps to
                        // sCodeIDf_ plus the last character ("Code_4" gives "sCodeIDf_4"), while
                        // GrpCode_ entries, names starting with an underscore and any other
                        // non-empty name are hidden under their own name.
                        string[] columns = columnsToHide.ToString().Split(',');
                        for (int i = 0; i < columns.Length; i++)
                        {
                            string labelName = columns[i].Trim();
                            if (labelName.StartsWith("Code_"))
                            {
                                string newFieldName = string.Format("sCodeIDf_{0}", labelName[labelName.Length - 1]);
                                GridColumn column = view.Columns.ColumnByFieldName(newFieldName);
                                if (column != null)
                                    column.VisibleIndex = -1;
                            }
                            else if (labelName.StartsWith("GrpCode_"))
                            {
                                string newFieldName = string.Format("GrpCode_{0}", labelName[labelName.Length - 1]); ;
                                GridColumn column = view.Columns.ColumnByFieldName(newFieldName);
                                if (column != null)
                                    column.VisibleIndex = -1;
                            }
                            else if (labelName.StartsWith("_"))
                            {
                                string newFieldName = labelName;
                                GridColumn column = view.Columns.ColumnByFieldName(newFieldName);
                                if (column != null)
                                    column.VisibleIndex = -1;
                            }
                            else if (labelName.Length > 0 && !labelName.StartsWith("_"))
                            {
                                string newFieldName = labelName.ToString().Trim();
                                GridColumn column = view.Columns.ColumnByFieldName(newFieldName);
                                if (column != null)
                                    column.VisibleIndex = -1;
                            }
                        }

                        // "Code_5" becomes "sCodeIDf_5", while "GrpCode_5" keeps its name. In both
                        // cases the sCodeIDf_ column for the last character ("sCodeIDf_5") is
                        // hidden as well.
                        if (inputData.segSubCodes.Trim().Length > 0)
                        {
                            StringBuilder fieldCodes = new StringBuilder();
                            if (inputData.segSubCodes.StartsWith("Code_"))
                                fieldCodes.AppendFormat("{0}", inputData.segSubCodes.Replace("Code_", "sCodeIDf_").ToString().Trim());
                            if (inputData.segSubCodes.StartsWith("GrpCode_"))
                                fieldCodes.AppendFormat("{0}", inputData.segSubCodes.ToString().Trim());

                            string newFieldName = fieldCodes.ToString().Trim();
                            GridColumn column = view.Columns.ColumnByFieldName(newFieldName);
                            if (column != null)
                                column.VisibleIndex = -1;

                            string newFieldName3 = string.Format("sCodeIDf_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
                            column = view.Columns.ColumnByFieldName(newFieldName3);
                            if (column != null)
                                column.VisibleIndex = -1;
                        }
                        //Hide sCodeIDf_0
                        gCol = view.Columns.ColumnByFieldName("sCodeIDf_0");
                        if (gCol != null) gCol.VisibleIndex = -1;

                        // Document Amount is formatted only. Applied Amount, when present, is
                        // formatted and also summed in the footer.
                        view.Columns["Document Amount"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        view.Columns["Document Amount"].DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";

                        gCol = view.Columns["Applied Amount"];
                        if (gCol != null)
                        {
                            gCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                            gCol.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                            gCol.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                            gCol.SummaryItem.DisplayFormat = "{0:c2}";
                        }

                        gCol = view.Columns.ColumnByFieldName("PrintSeg");
                        if (gCol != null) gCol.VisibleIndex = -1;
                    }
                    if (dt.TableName == "Level5")
                    {
                        // Level5 gets no LevelGridView assignment. Any of the five named amount
                        // columns present are formatted and summed in the footer.
                        view.Appearance.Row.BackColor = RowStyle5;
                        view.OptionsView.ShowFooter = true;

                        GridColumn gCol = view.Columns.ColumnByFieldName("nPosition");
                        if (gCol != null) gCol.VisibleIndex = -1;

                        // Format number columns
                        string[] numColArr = new string[] { "Applied Amount", "Credit", "Debit", "Increase", "Decrease" };
                        foreach (string column in numColArr)
                        {
                            gCol = view.Columns[column];
                            if (gCol != null)
                            {
                                gCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                                gCol.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                                gCol.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
                                gCol.SummaryItem.DisplayFormat = "{0:c2}";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the clicked item's position (0 print, 1 reset, 3 collapse), so reordering
        /// tbMain's items changes which action runs. Keyboard shortcuts reuse it with synthesized
        /// event arguments.
        /// </summary>
        private void tbMain_ButtonClick(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (this.tbMain.Items.IndexOf(e.ClickedItem))
            {
                case 0:
                    // The paper size comes from the default printer's default page settings. The
                    // page is set to landscape, and the document is built before the preview
                    // opens.
                    System.Drawing.Printing.PrinterSettings pSet = new System.Drawing.Printing.PrinterSettings();
                    printingSystem1.Links[0].PaperKind = pSet.DefaultPageSettings.PaperSize.Kind;
                    printingSystem1.Links[0].Landscape = true;
                    printingSystem1.Links[0].CreateDocument(); // Create the document for printing preview.
                    // Show the print preview window.
                    if (Utils.IsHostMode())
                    {
                        // In host mode the preview asks the user what to do after an export and
                        // skips the export options dialog.
                        printingSystem1.ExportOptions.PrintPreview.ActionAfterExport = ActionAfterExport.AskUser;
                        printingSystem1.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
                    }
                    printableComponentLink1.ShowPreview();
                    break;

                case 1:
                    //Mouse Cursor is converted to WaitCursor
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    // Reset reruns the whole load pipeline with reset set to true, under a wait
                    // cursor.
                    this.LoadInitialGrid(true);
                    //Mouse Cursor is converted to Default Cursor
                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                    break;
                case 3:
                    // Collapsing the details first and then the groups leaves gridView1 showing
                    // only its top group rows.
                    this.gridView1.CollapseAllDetails();
                    this.gridView1.CollapseAllGroups();
                    break;
            }
        }

        /// <summary>
        /// The help file is attached only when it exists. F1 on the form and its controls then
        /// opens it at the "Drill Down" keyword.
        /// </summary>
        private void SetupHelp()
        {
            // create help path
            string helpPath = GetHelpPath();

            // test if file exist, then show
            if (System.IO.File.Exists(helpPath))
                this.helpProvider1.HelpNamespace = helpPath;
        }

        /// <summary>
        /// Keeps the executable path up to the separator before its last PROGS folder.
        /// "C:\APP\PROGS\RPT.EXE" gives "C:\APP\Help\FundAccounting.chm".
        /// </summary>
        private string GetHelpPath()
        {
            // assign path to the exe location 
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Uppercasing makes the search for PROGS case-insensitive, and the returned path is
            // uppercase too.
            path = path.ToUpper();

            // retrieve start location of relative path executable 
            int end = path.LastIndexOf(@"PROGS", path.Length - 1);
            if (end != -1)
            {
                // get base path only, just withouth removing "progs/" text to get relative path 
                string basePath = path.Substring(0, end - 1);
                // get final string 
                string helpPath = basePath + @"\Help\FundAccounting.chm";
                return helpPath;
            }
            // An empty path fails File.Exists, so help silently does nothing when the executable
            // is not under a PROGS folder.
            return "";
        }

        ///<summary>
        ///
        /// Shows Help.
        ///
        ///</summary>
        private void showHelp()
        {
            // Opens the keyword index at "Drill Down", but only when the help file exists.
            string path = GetHelpPath();
            if (System.IO.File.Exists(path))
            {
                Help.ShowHelp(this, path, HelpNavigator.KeywordIndex, "Drill Down");
            }
        }

        /// <summary>
        /// Keys act on whichever view has focus, which may be a detail view at any level. The arrow
        /// keys walk the levels, and the Ctrl combinations repeat the toolbar and button actions.
        /// </summary>
        private void gridControl1_ProcessGridKey(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            GridControl grid = (GridControl)sender;
            GridView view = (GridView)grid.FocusedView;
            if (e.KeyCode == System.Windows.Forms.Keys.Right)
            {
                //If you Press the Right Key on a Parent Row that hasn't expanded yet, this will expand it and move the focus to the first detail child row.
                //If you Press the Right Key on a Parent Row that has already expanded, this will move the focus to the first detail child row.
                //If you Press the Right Key on a Detail child Row/Group Row that has not expanded yet, this will expand it and move down.
                //If you Press the Right Key on a Detail child Row/Group Row (assuming the GroupRow itself has been expanded already), this will move down.
                if (view.IsMasterRow(view.FocusedRowHandle))
                {
                    if (!view.GetMasterRowExpanded(view.FocusedRowHandle))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        view.SetMasterRowExpanded(view.FocusedRowHandle, true);
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                        // Detail relation 0 is the only one used. Focus moves to the first visible
                        // row of the new detail view.
                        GridView detailView = view.GetDetailView(view.FocusedRowHandle, 0) as GridView;
                        if (detailView != null)
                        {
                            grid.FocusedView = detailView;
                            detailView.FocusedRowHandle = detailView.GetVisibleRowHandle(0);
                            detailView.MoveFirst();
                        }
                    }
                    // Marking the key handled stops the grid from also treating Right as a move to
                    // the next cell.
                    e.Handled = true;
                }
                else if (view.IsGroupRow(view.FocusedRowHandle))
                {
                    bool isExpanded = view.GetRowExpanded(view.FocusedRowHandle);
                    if (!isExpanded)
                    {
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        view.SetRowExpanded(view.FocusedRowHandle, true);
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                        // The expanded state is read again, and focus moves down into the group
                        // only if the row actually opened. e.Handled stays false on this path, so
                        // the grid also applies its own Right-key handling.
                        isExpanded = view.GetRowExpanded(view.FocusedRowHandle);

                    }
                    if (isExpanded)
                    {
                        view.MoveBy(1);
                    }
                }
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Left)
            {
                //If you Press the Left Key on a Parent Row that has already expanded, this will collapse it.
                //If you Press the Left Key on a Parent Row that hasn't expanded, this will move the focus against the Parent Row to the master view.
                //If you Press the Left Key on a Detail child Row/Group Row (assuming the GroupRow itself has been expanded already), this will collapse it and move Parent Row.
                //If you Press the Left Key on a Detail child Row/Group Row that has not expanded yet, this will move Parent Row and collapse that row.
                //If you Press the Left Key on a Detail child Row (assuming that it is the only child-row for NPI), you will see nothing happen, but in fact, it is just expanding and collapsing quickly.
                if (view.IsMasterRow(view.FocusedRowHandle))
                {
                    if (view.GetMasterRowExpanded(view.FocusedRowHandle))
                    {
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        view.SetMasterRowExpanded(view.FocusedRowHandle, false);
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                        
                    }
                    else
                    {
                        // A non-null ParentView means the focused view is a detail. The parent's
                        // focused master row, the one owning this detail, is collapsed and focus
                        // returns to it.
                        GridView pView = view.ParentView as GridView;
                        if (pView != null)
                        {
                            int masterrow = pView.FocusedRowHandle;
                            pView.SetMasterRowExpanded(masterrow, false);
                            grid.FocusedView = pView;
                            pView.FocusedRowHandle = masterrow;
                        }
                        else
                        {
                            // In the top view, the group row enclosing the focused row is
                            // collapsed, focus steps up one row, and MoveNext advances until the
                            // focused handle equals the group's handle.
                            int parentHandle = view.GetParentRowHandle(view.FocusedRowHandle);
                            if (view.IsGroupRow(parentHandle))
                            {
                                view.SetRowExpanded(parentHandle, false);
                                view.MoveBy(-1);
                                while (parentHandle != view.FocusedRowHandle)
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
                    if (view.GetRowExpanded(view.FocusedRowHandle))
                    {

                        view.SetRowExpanded(view.FocusedRowHandle, false);
                       
                    }
                    else
                    {
                        int parentHandle = view.GetParentRowHandle(view.FocusedRowHandle);
                        // A parent handle of 0 is a data row and int.MinValue is the grid's
                        // invalid handle; in either case there is no enclosing group to collapse
                        // or focus.
                        if (parentHandle != 0 && parentHandle != int.MinValue)
                        {
                            if (view.GetRowExpanded(parentHandle))
                            {
                                view.SetRowExpanded(parentHandle, false);
                            }

                            view.MoveBy(-1);
                            while (parentHandle != view.FocusedRowHandle)
                            {
                                view.MoveNext();
                            }
                        }
                    }
                    e.Handled = true;
                }
            }

            else if (e.KeyCode == System.Windows.Forms.Keys.P && e.Control && e.Shift)
            {
                // Builds ItemClicked arguments for toolbar item 0 and calls the toolbar handler
                // directly, so the shortcut prints exactly as the button does.
                System.Windows.Forms.ToolStripItemClickedEventArgs tse = 
                    new System.Windows.Forms.ToolStripItemClickedEventArgs(
                        this.tbMain.Items[0]);
                tbMain_ButtonClick(this, tse);
                e.Handled = true;
            }

            else if (e.KeyCode == System.Windows.Forms.Keys.R && e.Control && e.Shift)
            {
                System.Windows.Forms.ToolStripItemClickedEventArgs tse1 =
                    new System.Windows.Forms.ToolStripItemClickedEventArgs(
                        this.tbMain.Items[1]);
                // Runs the toolbar's reset case through the same handler. e.Handled is left unset.
                tbMain_ButtonClick(this, tse1);
                tbMain_ButtonClick(this, tse1);
            }

            else if (e.KeyCode == System.Windows.Forms.Keys.C && e.Control && e.Shift)
            {
                System.Windows.Forms.ToolStripItemClickedEventArgs tse =
                   new System.Windows.Forms.ToolStripItemClickedEventArgs(
                       this.tbMain.Items[3]);
                // Runs the collapse case for toolbar item 3.
                tbMain_ButtonClick(this, tse);
                e.Handled = true;
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.L)
            {
                // Control with L closes the form whether or not Shift is held. The key is not
                // marked handled.
                if (e.Control)
                {
                    this.Close();
                }
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.H && e.Control)
            {
                showHelp();
                e.Handled = true;
            }

        }

        /// <summary>
        /// Attached only to gridView1. Title rows are ordered by the integer nPosition of their
        /// underlying DataView rows, so two titles at positions 3 and 7 compare as -1 and the first
        /// sorts earlier. Every other column keeps the default comparison.
        /// </summary>
        private void gridView1_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.FieldName == "Title")
            {
                //get the values stored while reading 
                GridView view = sender as GridView;
                DataRowView dataRow1 = (view.DataSource as DataView)[e.ListSourceRowIndex1];
                // extracting the nPosition value from the row
                int nPosition1 = Convert.ToInt32(dataRow1["nPosition"]);
                // performing same procedure for the second value
                DataRowView dataRow2 = (view.DataSource as DataView)[e.ListSourceRowIndex2];
                int nPosition2 = Convert.ToInt32(dataRow2["nPosition"]);
                //compare values from the nPosition 
                e.Result = nPosition1.CompareTo(nPosition2);
                // Setting Handled makes the grid use this result instead of comparing the title
                // text.
                e.Handled = true;
            }
        }
    }
}
