/*
 * Shows a drill-down grid for a financial report whose settings all come from one XML input file.
 * The constructor reads that file into an SREInputDetails object. LoadInitialGrid then asks
 * SRELevel1 for the top-level data, hides bookkeeping columns, groups rows by the visible columns
 * up to Title, sets column widths, sorts Title by nPosition and adds sum totals. DevExpress
 * creates detail views named Level2 to Level5 as rows are expanded, and
 * gridControl1_ViewRegistered gives each one its own row colour, hidden columns and number
 * formats, using the same inputData and the RowStyle colours set during the first load. The
 * toolbar and the grid's keyboard handler share one dispatcher for print, reset and collapse, and
 * the arrow keys expand and collapse master and group rows.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;
using DRARIVEL.Acctg.MIPSMO.SRELevels;
using DRARIVEL.Acctg.MIPSMO.Icons;
using Microsoft.Data.SqlClient;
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
using System.Linq;


namespace DRARIVEL.Acctg.FinStmt
{
    /// <summary>
    /// Marks the form as Windows-only for platform analyzers, since it is built on Windows Forms,
    /// System.Drawing and Windows printing.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class frmSRE : System.Windows.Forms.Form
    {
        DevExpress.XtraGrid.GridControl gridControl1;
        DevExpress.XtraEditors.Repository.PersistentRepository persistentRepository1;
        DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        System.Windows.Forms.Button btnClose;
        System.Windows.Forms.Button btnHelp;
        /// <summary>
        /// Path of the XML input file given to the constructor. The parameterless constructor
        /// passes an empty string here, so ReadInputFile returns false and no grid is loaded.
        /// </summary>
        public string infoFile;
        System.Windows.Forms.ToolStrip tbMain;
        System.Windows.Forms.ToolStripButton tbPrint;
        System.Windows.Forms.ToolStripButton tbReset;
        System.Windows.Forms.ImageList imageList1;
        System.Windows.Forms.ToolStripSeparator tbSeparator;
        System.Windows.Forms.ToolStripButton tbCollapse;
        DevExpress.XtraPrinting.PrintingSystem printingSystem1;
        DevExpress.XtraPrinting.PrintableComponentLink printableComponentLink1;
        System.Windows.Forms.Panel panel1;
        System.Windows.Forms.ToolStripButton tbColor;
        System.Windows.Forms.HelpProvider helpProvider1;
        System.Windows.Forms.ToolTip toolTipClose;
        System.Windows.Forms.ToolTip toolTipHelp;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Row colours for drill levels 1 to 5. AddCustomStylesToGrid fills them once, from storage
        /// or from a fixed palette. gridControl1_ViewRegistered reads them later, whenever a detail
        /// view is created. RowStyle1 is also used for the header panel of the top grid.
        /// </summary>
        Color RowStyle1;
        Color RowStyle2;
        Color RowStyle3;
        Color RowStyle4;
        Color RowStyle5;

        /// <summary>
        /// Chains to the main constructor with an empty path, which skips reading input and loading
        /// data. The form still builds its controls, tooltips and help.
        /// </summary>
        public frmSRE() : this("")
        {
        }

        //Create the input data structure
        //This holds all the data we need to build the grid.
        SREInputDetails inputData = new SREInputDetails();

        /// <summary>
        /// The order matters here: InitializeComponent must run before tbMain is touched, and the
        /// input file must be read before the grid is loaded and before ReportName is added to the
        /// title.
        /// </summary>
        public frmSRE(string infoFile)
        {
            // Stored before anything else so the public field always matches the path that was
            // actually read.
            this.infoFile = infoFile;

            InitializeComponent();

            // Disable, and hide the color
            // toolbar button
            tbMain.Items[4].Enabled = false;
            // Index 4 is tbColor, the fifth item added to tbMain in InitializeComponent.
            // tbMain_ButtonClick has no case for it, so hiding it leaves no dead button.
            tbMain.Items[4].Visible = false;

            //load up the data
            if (ReadInputFile(infoFile))
            {
                // Passing false keeps the group summaries as they are, since none exist yet, and
                // applies the colour styles. Those colours must be set before any detail view
                // registers and reads RowStyle2 to RowStyle5.
                LoadInitialGrid(false);
            }

            // Set up user controls and help
            // Append Report Name to Form title bar
            Text = Text + " : " + inputData.ReportName;
            // These shortcut texts match what gridControl1_ProcessGridKey handles. That handler
            // only sees keys while the grid has focus.
            toolTipClose.SetToolTip(btnClose, "Close (Ctrl + L)");
            toolTipHelp.SetToolTip(btnHelp, "Help (Ctrl + H)");
            // Must run after InitializeComponent, because it sets the help file on helpProvider1.
            SetupHelp();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Standard dispose pattern: the designer container owns the components created with
            // it, so disposing the container releases them. The base form then disposes its child
            // controls.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSRE));
            gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.persistentRepository1 = new DevExpress.XtraEditors.Repository.PersistentRepository(this.components);
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            btnClose = new System.Windows.Forms.Button();
            btnHelp = new System.Windows.Forms.Button();
            tbMain = new System.Windows.Forms.ToolStrip();
            tbPrint = new System.Windows.Forms.ToolStripButton();
            tbReset = new System.Windows.Forms.ToolStripButton();
            this.tbSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.tbCollapse = new System.Windows.Forms.ToolStripButton();
            this.tbColor = new System.Windows.Forms.ToolStripButton();
            imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.printingSystem1 = new DevExpress.XtraPrinting.PrintingSystem(this.components);
            this.printableComponentLink1 = new DevExpress.XtraPrinting.PrintableComponentLink(this.components);
            panel1 = new System.Windows.Forms.Panel();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.toolTipClose = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipHelp = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).BeginInit();
            tbMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem1)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            gridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            gridControl1.ExternalRepository = this.persistentRepository1;
            this.helpProvider1.SetHelpKeyword(gridControl1, "Drill Down");
            this.helpProvider1.SetHelpNavigator(gridControl1, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider1.SetHelpString(gridControl1, "");
            gridControl1.Location = new System.Drawing.Point(19, 59);
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            this.helpProvider1.SetShowHelp(gridControl1, true);
            gridControl1.Size = new System.Drawing.Size(834, 473);
            gridControl1.TabIndex = 0;
            gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            gridView1});
            gridControl1.ViewRegistered += new DevExpress.XtraGrid.ViewOperationEventHandler(gridControl1_ViewRegistered);
            gridControl1.ProcessGridKey += new System.Windows.Forms.KeyEventHandler(gridControl1_ProcessGridKey);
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
            gridView1.DetailHeight = 1000;
            gridView1.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            gridView1.OptionsDetail.ShowDetailTabs = false;
            gridView1.OptionsPrint.PrintDetails = true;
            gridView1.OptionsPrint.PrintFilterInfo = true;
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.OptionsView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.VisibleIfExpanded;
            gridView1.OptionsView.ShowGroupedColumns = true;
            gridView1.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
            gridView1.PopupMenuShowing += new DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventHandler(gridView_ShowGridMenu);
            gridView1.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(gridView1_CustomColumnSort);
            // 
            // btnClose
            // 
            btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.helpProvider1.SetHelpKeyword(btnClose, "Drill Down");
            this.helpProvider1.SetHelpNavigator(btnClose, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider1.SetHelpString(btnClose, "");
            btnClose.Location = new System.Drawing.Point(652, 551);
            btnClose.Name = "btnClose";
            this.helpProvider1.SetShowHelp(btnClose, true);
            btnClose.Size = new System.Drawing.Size(90, 29);
            btnClose.TabIndex = 1;
            btnClose.Text = "Close";
            btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnHelp
            // 
            btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.helpProvider1.SetHelpKeyword(btnHelp, "Drill Down");
            this.helpProvider1.SetHelpNavigator(btnHelp, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider1.SetHelpString(btnHelp, "");
            btnHelp.Location = new System.Drawing.Point(767, 551);
            btnHelp.Name = "btnHelp";
            this.helpProvider1.SetShowHelp(btnHelp, true);
            btnHelp.Size = new System.Drawing.Size(90, 29);
            btnHelp.TabIndex = 2;
            btnHelp.Text = "Help";
            btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // tbMain
            // 
            this.helpProvider1.SetHelpKeyword(tbMain, "Drill Down");
            this.helpProvider1.SetHelpNavigator(tbMain, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider1.SetHelpString(tbMain, "");
            tbMain.ImageList = imageList1;
            tbMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            tbPrint,
            tbReset,
            this.tbSeparator,
            this.tbCollapse,
            this.tbColor});
            tbMain.Location = new System.Drawing.Point(0, 0);
            tbMain.Name = "tbMain";
            this.helpProvider1.SetShowHelp(tbMain, true);
            tbMain.Size = new System.Drawing.Size(872, 25);
            tbMain.TabIndex = 3;
            tbMain.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(tbMain_ButtonClick);
            // 
            // tbPrint
            // 
            tbPrint.ImageIndex = 0;
            tbPrint.Name = "tbPrint";
            tbPrint.Size = new System.Drawing.Size(23, 22);
            tbPrint.ToolTipText = "Print (Ctrl + Shift + P)";
            // 
            // tbReset
            // 
            tbReset.ImageIndex = 1;
            tbReset.Name = "tbReset";
            tbReset.Size = new System.Drawing.Size(23, 22);
            tbReset.ToolTipText = "Reset (Ctrl + Shift + R)";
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
            imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            imageList1.TransparentColor = System.Drawing.Color.Transparent;

            var imageKeys = new List<string> {"print.ico", "clear.ico", "move_up.ico", "calculate.ico"};
            var imageLoaderDictionary = ImagesLoader.LoadImages(imageKeys);
            foreach (KeyValuePair<string, Image> loaderImage in imageLoaderDictionary)
            {
                imageList1.Images.Add(loaderImage.Key, loaderImage.Value);
            }

            // 
            // printingSystem1
            // 
            this.printingSystem1.Links.AddRange(new object[] {
            this.printableComponentLink1});
            // 
            // printableComponentLink1
            // 
            this.printableComponentLink1.Component = gridControl1;
            this.printableComponentLink1.PrintingSystemBase = this.printingSystem1;
            // 
            // panel1
            // 
            panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            panel1.AutoScroll = true;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.helpProvider1.SetHelpKeyword(panel1, "\"Drill Down\"");
            this.helpProvider1.SetHelpNavigator(panel1, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider1.SetHelpString(panel1, "");
            panel1.Location = new System.Drawing.Point(0, 39);
            panel1.Name = "panel1";
            this.helpProvider1.SetShowHelp(panel1, true);
            panel1.Size = new System.Drawing.Size(872, 601);
            panel1.TabIndex = 4;
            // 
            // frmSRE
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            this.ClientSize = new System.Drawing.Size(872, 597);
            this.Controls.Add(gridControl1);
            this.Controls.Add(tbMain);
            this.Controls.Add(btnHelp);
            this.Controls.Add(btnClose);
            this.Controls.Add(panel1);
            this.helpProvider1.SetHelpKeyword(this, "Drill Down");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "frmSRE";
            this.helpProvider1.SetShowHelp(this, true);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Statement of Revenues and Expenditures Drill Down";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).EndInit();
            tbMain.ResumeLayout(false);
            tbMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Closes the form. Only an OutOfMemoryException raised while closing is caught here; any
        /// other exception propagates to the caller.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (OutOfMemoryException ex)
            {
                // Utils.TraceToConsole is called before writing. AutoFlush makes the message reach
                // the listeners at once rather than staying buffered.
                Utils.TraceToConsole();
                Trace.AutoFlush = true;
                Trace.Indent();
                Trace.WriteLine(ex.Message);
                Trace.Unindent();
            }
        }

        /// <summary>
        /// Shares the lookup with the Ctrl+H shortcut. Nothing happens if the help file can't be
        /// found.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            showHelp();
        }


        /// <summary>
        /// Show the custom column menu, or no menu over the empty area.
        /// </summary>
        private void gridView_ShowGridMenu(object sender, PopupMenuShowingEventArgs e)
        {
            // Handles the context menu for gridView1 and for every detail view hooked up in
            // gridControl1_ViewRegistered. A sender that isn't a GridView leaves the default menu
            // unchanged.
            var view = sender as GridView;
            if (view != null)
            {
                // Hit-testing the click point decides whether there is a column or row under the
                // mouse worth a menu.
                var info = view.CalcHitInfo(e.Point);
                switch (info.HitTest)
                {
                    case GridHitTest.EmptyArea:
                        // Suppresses any menu over the blank area of the view.
                        e.Allow = false;
                        break;
                    case GridHitTest.Column:
                    case GridHitTest.ColumnFilterButton:
                    case GridHitTest.ColumnButton:
                    case GridHitTest.RowCell:
                    case GridHitTest.EmptyRow:
                        // Views not bound to a DataView keep the default menu. Hit types not
                        // listed above, such as group rows or footers, also keep the default menu.
                        DataView dataView = view.DataSource as DataView;
                        if (dataView != null)
                        {
                            DataTable dtb = dataView.Table;
                            // The flag passed to DRARIVELGridColumnMenu is true only for the
                            // top-level Level1 table and false for every detail level. Init
                            // receives the column under the mouse, which may be null for row-area
                            // hits.
                            if (dtb.TableName == @"Level1")
                            {
                                e.Menu = new DRARIVELGridColumnMenu(true, view);
                                e.Menu.Init(info.Column);
                            }
                            else
                            {
                                e.Menu = new DRARIVELGridColumnMenu(false, view);
                                e.Menu.Init(info.Column);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fill the grid and apply the column layout, grouping, totals and styles.
        /// </summary>
        bool LoadInitialGrid(bool reset)
        {
            // Every layout step depends on the columns that PopulateGrid creates through
            // PopulateColumns. After a reset those columns are created again, so hiding, grouping,
            // widths and formats must all be applied again.
            if (PopulateGrid())
            {
                // Hiding must come first: GroupCols and SetCustomColWidths only act on columns
                // whose VisibleIndex is not -1.
                HideCols();
                GroupCols();
                SetCustomColWidths();

                // Sorting Title with a custom mode sends every comparison to
                // gridView1_CustomColumnSort. Rows and groups then follow nPosition rather than
                // the alphabetical order of the titles.
                GridColumn titleCol = gridView1.Columns["Title"];
                if (titleCol != null)
                {
                    titleCol.SortOrder = ColumnSortOrder.Ascending;
                    titleCol.SortMode = ColumnSortMode.Custom;
                }

                // On reset the old group summaries are removed first. Without this,
                // TotalNumericCols would add a second set of totals to every group.
                if (reset)
                    gridView1.GroupSummary.Clear();

                // Runs on both the first load and a reset, because the column display formats
                // belong to the newly created columns.
                TotalNumericCols();

                // Colours are only set on the first load. A reset keeps the RowStyle values and
                // the appearance already on gridView1.
                if (!reset)
                    AddCustomStylesToGrid();
            }
            else
            {
                // PopulateGrid has already shown the error to the user, so the caller only gets
                // false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read the Input file and populate the Input Data structure.
        /// </summary>
        /// <param name="infoFile">The full path to the input file</param>
        bool ReadInputFile(string infoFile)
        {
            // An empty path returns false quietly. A malformed file returns false after tracing.
            // Any other failure is traced and rethrown to the constructor. This includes a missing
            // element, because SelectSingleNode then returns null and InnerText throws, and a
            // non-numeric FSLevel.
            if (infoFile.Length > 0)
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    // Loads the whole document at once. Every value below is read from it, and
                    // each one is required.
                    xmlDoc.Load(infoFile);

                    // All the element names below are direct children of the document element, so
                    // the relative XPath names match only top-level elements.
                    XmlNode root = xmlDoc.DocumentElement;

                    inputData.ServerName = root.SelectSingleNode("Server").InnerText;
                    inputData.DatabaseName = root.SelectSingleNode("OrgDB").InnerText;
                    bool isClusterModeDatabase;
                    // TryParse leaves the flag false when the text is not "true" or "false" in any
                    // letter case. The element itself must still exist.
                    bool.TryParse(root.SelectSingleNode("IsClusterModeDatabase").InnerText, out isClusterModeDatabase);
                    inputData.IsClusterModeDatabase = isClusterModeDatabase;

                    // Shown in the title bar after the constructor's " : " separator.
                    inputData.ReportName = root.SelectSingleNode("ReportTitle").InnerText;

                    inputData.formatName = root.SelectSingleNode("FormatName").InnerText;
                    inputData.formatType = root.SelectSingleNode("FormatType").InnerText;

                    // Convert.ToInt32 throws FormatException on text that is not a whole number.
                    // That exception reaches the general catch and is rethrown.
                    inputData.fsLevel = Convert.ToInt32(root.SelectSingleNode("FSLevel").InnerText);

                    string haveGL = root.SelectSingleNode("HaveGL").InnerText;
                    // Flags in this file use "1" for true. Any other text, including "true" or an
                    // empty value, counts as false. The same rule applies to RoundVal,
                    // SupLineZero, EncExp and the RptInclude flags below.
                    inputData.glPresent = (haveGL == "1") ? true : false;

                    inputData.tempTableGuid = root.SelectSingleNode("TempTableGuid").InnerText;
                    // The DisplayOrder element becomes numericColumns: comma-separated field names
                    // that HideCols, TotalNumericCols and the Level2 view setup format, total or
                    // hide.
                    inputData.numericColumns = root.SelectSingleNode("DisplayOrder").InnerText;
                    inputData.guidTable = root.SelectSingleNode("GuidTable").InnerText;
                    inputData.joinGrantAdmin = root.SelectSingleNode("GrantAdminJoin").InnerText;

                    // Comma-separated field lists. ibpCodesGrp and detailDrillCodes choose the
                    // columns hidden in the top grid, and ibpCodesGrpOrd the columns hidden in
                    // levels 2 to 4.
                    inputData.ibpCodes = root.SelectSingleNode("CodeIBP").InnerText;
                    inputData.ibpCodesGrp = root.SelectSingleNode("CodeIBPRaw").InnerText;
                    inputData.ibpCodesGrpOrd = root.SelectSingleNode("CodeIBPRawGrpOrd").InnerText;
                    inputData.ibpDrillCodes = root.SelectSingleNode("CodeIBPDrill").InnerText;
                    inputData.ibpUDFCodes = root.SelectSingleNode("CodeIBPUDF").InnerText;
                    inputData.ibpUDFCodesGrp = root.SelectSingleNode("CodeIBPUDFRaw").InnerText;

                    inputData.detailCodes = root.SelectSingleNode("CodeDetail").InnerText;
                    inputData.detailCodesGrp = root.SelectSingleNode("CodeDetailRaw").InnerText;
                    inputData.detailCodesGrpOrd = root.SelectSingleNode("CodeDetailRawGrp").InnerText;
                    inputData.detailCodesGrpNoGL = root.SelectSingleNode("CodeDetailRawNoGL").InnerText;
                    inputData.detailCodesOrder = root.SelectSingleNode("CodeDetailOrder").InnerText;
                    inputData.detailCodesGrpOrd = root.SelectSingleNode("CodeDetailRawGrp").InnerText;
                    inputData.detailDrillCodes = root.SelectSingleNode("CodeDetailDrill").InnerText;
                    inputData.detailGroupCodeTitle = root.SelectSingleNode("GroupCodeTitle").InnerText;
                    inputData.detailGroupCodeTitleGrp = root.SelectSingleNode("GroupCodeTitleGrp").InnerText;
                    inputData.detailGroupCodeTitleRaw = root.SelectSingleNode("GroupCodeTitleRaw").InnerText;

                    inputData.numericColumnsSql = root.SelectSingleNode("NumSQLItems").InnerText;

                    // segTemp is a comma-separated list. In levels 2 and 3 each entry is hidden
                    // together with a Code_ column built from its last character.
                    inputData.segTemp = root.SelectSingleNode("TempTblCode").InnerText;
                    // segSubCodes is matched by its prefix and last character when the Level4 view
                    // hides sub-segment columns.
                    inputData.segSubCodes = root.SelectSingleNode("SegSubCode").InnerText;
                    inputData.segSubGLCodes = root.SelectSingleNode("SegSubGLCode").InnerText;
                    inputData.segSubTitle = root.SelectSingleNode("SegSubTitle").InnerText;
                    inputData.segSubSegID = root.SelectSingleNode("SegSubSegID").InnerText;
                    inputData.segSubJoin = root.SelectSingleNode("SegSubJoin").InnerText;
                    inputData.segSubTrans = root.SelectSingleNode("SegSubTrans").InnerText;

                    // roundVal switches the top grid between whole-number formats and two-decimal
                    // formats with footer sums.
                    string roundVal = root.SelectSingleNode("RoundVal").InnerText;
                    inputData.roundVal = (roundVal == "1") ? true : false;

                    string supLineZero = root.SelectSingleNode("SupLineZero").InnerText;
                    inputData.supLineZero = (supLineZero == "1") ? true : false;

                    string encExp = root.SelectSingleNode("EncExp").InnerText;
                    inputData.incEncExp = (encExp == "1") ? true : false;

                    inputData.ALSWhere = root.SelectSingleNode("ALSWhere").InnerText;
                    inputData.tblJoinFirst = root.SelectSingleNode("TableJoins").InnerText;

                    inputData.dlGrpJoin = root.SelectSingleNode("DLGrpJoin").InnerText;
                    inputData.dlGrpJoinGL = root.SelectSingleNode("DLGrpJoinGL").InnerText;
                    inputData.dlGrpWhere = root.SelectSingleNode("DLGrpWhere").InnerText;

                    inputData.dlRawCodes = root.SelectSingleNode("DLRawCodes").InnerText;
                    inputData.dlRawCodesGrp = root.SelectSingleNode("DLRawCodesGrp").InnerText;

                    //date fields
                    inputData.beginDate = root.SelectSingleNode("DateFrom").InnerText;
                    // Dates are kept as the raw strings from the file. No parsing or validation
                    // happens here.
                    inputData.endDate = root.SelectSingleNode("DateTo").InnerText;

                    inputData.priorBegYr = root.SelectSingleNode("DatePriorBegYr").InnerText;
                    inputData.priorEndYr = root.SelectSingleNode("DatePriorEndYr").InnerText;
                    inputData.throughDate = root.SelectSingleNode("DateThroughDate").InnerText;
                    inputData.currRptYrDate = root.SelectSingleNode("DateCurrRptYr").InnerText;
                    
                    inputData.balBeginDate = root.SelectSingleNode("DateBalBegin").InnerText;

                    inputData.budgetBeginDate = root.SelectSingleNode("BudgetBeginDate").InnerText;
                    inputData.budgetEndDate = root.SelectSingleNode("BudgetEndDate").InnerText;

                    inputData.begQryDate = root.SelectSingleNode("BegQryDate").InnerText;
                    inputData.fyEndDate = root.SelectSingleNode("FYEndDate").InnerText;

                    //not zero conditions.
                    inputData.rptWhere = root.SelectSingleNode("RptWhere").InnerText;
                    // Read as text and stored, with no checks made in this form.
                    inputData.rptNoGrpWhere = root.SelectSingleNode("RptNoGrpWhere").InnerText;
                    inputData.numericSuppZero = root.SelectSingleNode("RptSuppZeroWhere").InnerText;

                    string includeUnposted = root.SelectSingleNode("RptIncludeUnposted").InnerText;
                    inputData.incUnposted = (includeUnposted == "1") ? true : false;
                    string includeYEAdjust = root.SelectSingleNode("RptIncludeYEAdjust").InnerText;
                    inputData.incYEAdjust = (includeYEAdjust == "1") ? true : false;

                    //Headings and names.
                    inputData.headingBegPrdAct = root.SelectSingleNode("BegPrdActHeading").InnerText;
                    // Column headings and alias names, stored as text for the level objects that
                    // build the data.
                    inputData.headingCurPrdAct = root.SelectSingleNode("CurPrdActHeading").InnerText;
                    inputData.headingCurYrAct = root.SelectSingleNode("CurYrActHeading").InnerText;
                    inputData.headingPriorYrPrdAct = root.SelectSingleNode("PriorYrPrdActHeading").InnerText;
                    inputData.headingPriorYrAct = root.SelectSingleNode("PriorYrActHeading").InnerText;

                    inputData.headingsBDCCurPrd = root.SelectSingleNode("BDCCurPrdHeading").InnerText;
                    inputData.headingsBDCYTD = root.SelectSingleNode("BDCYTDHeading").InnerText;
                    inputData.headingsBDCTotal = root.SelectSingleNode("BDCTotalHeading").InnerText;

                    inputData.asNamesBDCCurPrd = root.SelectSingleNode("BDCCurPrdAsName").InnerText;
                    inputData.asNamesBDCYTD = root.SelectSingleNode("BDCYTDAsName").InnerText;
                    inputData.asNamesBDCTotal = root.SelectSingleNode("BDCTotalAsName").InnerText;

                }
                catch (XmlException ex)
                {
                    // Bad XML is reported as false, so the constructor skips the grid but still
                    // shows the form.
                    Trace.WriteLine(ex.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    // Rethrown with its stack intact, so the caller sees the original exception
                    // after it has been traced.
                    throw;
                }
                // Only reached after every element above was read without throwing.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Populate the grid and notify the user if there is an error.
        /// </summary>
        bool PopulateGrid()
        {

            // Any exception from building or loading the data is shown in a message box and
            // reported as false, so LoadInitialGrid stops before touching the columns.
            try
            {
                //pass in the gridview so events can be hooked to it.
                SRELevel1 level1Obj = new SRELevel1(inputData, gridView1);
                // LoadData supplies the top-level data source. Detail levels are produced by that
                // source when rows are expanded and arrive through gridControl1_ViewRegistered.
                gridControl1.DataSource = level1Obj.LoadData();
                // Creates one column per field of the new source. This is why HideCols and the
                // other layout steps must follow every call.
                gridView1.PopulateColumns();
                // Reaching this line means both the data load and the column creation succeeded.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Returned only when the catch above has shown the error.
            return false;
        }

        /// <summary>
        /// Turn off display for several columns based on XML input info.
        /// </summary>
        void HideCols()
        {
            // Joins ibpCodesGrp and detailDrillCodes into one list. For example, "Code_1,Code_2"
            // and "Code_3" give "Code_1,Code_2,Code_3". The comma is only added when the first
            // part is non-empty, so "" and "Code_3" give "Code_3".
            StringBuilder hideCodes = new StringBuilder(inputData.ibpCodesGrp);
            if ((inputData.detailDrillCodes.Length > 0) || (inputData.ibpCodesGrp.Length > 0))
            {
                if (hideCodes.Length > 0) hideCodes.Append(@",");
                hideCodes.Append(inputData.detailDrillCodes);
            }

            // Empty entries, including the single empty string left when both lists are blank, are
            // skipped by the length check below.
            string[] strSubSplit = hideCodes.ToString().Trim().Split(',');
            for (int ii = 0; ii < strSubSplit.Length; ii++)
            {
                string strHide = strSubSplit[ii].Trim();
                if (strHide.Length > 0)
                {
                    GridColumn ibpCol = gridView1.Columns.ColumnByFieldName(strHide);
                    if (ibpCol != null)
                    {
                        // Setting VisibleIndex to -1 hides the column but keeps its field in the
                        // data. nPosition is hidden this way and is still read by the custom Title
                        // sort.
                        ibpCol.VisibleIndex = -1;
                    }
                }
            }

            // These are bookkeeping fields of the level-1 data. Each is hidden only if the column
            // exists, so a missing field is simply skipped.
            GridColumn dCol = gridView1.Columns.ColumnByFieldName("Stage_Code");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("Code_0");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("GrpCode_0");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("PrintSeg");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("PrintDetail");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("SecAcctCat");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("nPosition");
            if (dCol != null) dCol.VisibleIndex = -1;

            dCol = gridView1.Columns.ColumnByFieldName("FSLevelID");
            if (dCol != null) dCol.VisibleIndex = -1;

            // Q16378
            dCol = gridView1.Columns.ColumnByFieldName("Order");  
            if (dCol != null) dCol.VisibleIndex = -1;

            // Among the numeric fields, only decimal columns whose names contain "Change" or
            // "Variance" are hidden. The other numeric columns stay visible.
            string[] numColSplit = inputData.numericColumns.Split(',');
            for (int ii = 0; ii < numColSplit.Length; ii++)
            {
                string strField = numColSplit[ii].Trim();
                dCol = gridView1.Columns.ColumnByFieldName(strField);
                if (dCol != null)
                {
                    // Q16378
                    if (dCol.ColumnType.Name.Equals("Decimal"))
                    {
                        if (dCol.FieldName.Contains("Change"))
                            dCol.VisibleIndex = -1;
                        if (dCol.FieldName.Contains("Variance"))
                            dCol.VisibleIndex = -1;
                    }
                }
            }

            // Q16378
            GridColumn Col = gridView1.Columns.ColumnByFieldName("StageFilter");
            // Filter fields are hidden in the same way when present.
            if (Col != null) Col.VisibleIndex = -1;
            Col = gridView1.Columns.ColumnByFieldName("AwardNumFilter");
            if (Col != null) Col.VisibleIndex = -1;
            Col = gridView1.Columns.ColumnByFieldName("ProjDirFilter");
            if (Col != null) Col.VisibleIndex = -1;
            Col = gridView1.Columns.ColumnByFieldName("AwardFilter");
            if (Col != null) Col.VisibleIndex = -1;
            Col = gridView1.Columns.ColumnByFieldName("GrantorIDFilter");
            if (Col != null) Col.VisibleIndex = -1;
            Col = gridView1.Columns.ColumnByFieldName("SponsorFilter");
            if (Col != null) Col.VisibleIndex = -1;
        }

        void GroupCols()
        {
            // This is the total column count, including hidden columns. The loop checks
            // VisibleIndex to skip the hidden ones.
            int visColCount = gridView1.Columns.Count;
            if (visColCount > 0)
            {
                int counter = 0;
                GridColumn col = null;
                bool groupwithTitle = false;
                // Each visible column, in collection order, gets the next GroupIndex, up to and
                // including Title; then the loop stops. With visible columns Fund, Dept, Title and
                // Amount, Fund gets 0, Dept 1 and Title 2, and Amount stays ungrouped. If there is
                // no Title, every visible column is grouped.
                for (int ii = 0; ((ii < visColCount) && !groupwithTitle); ii++)
                {
                    col = gridView1.Columns[ii];
                    if (col.VisibleIndex != -1)
                    {
                        if (col.FieldName == "Title")
                        {
                            groupwithTitle = true;
                        }
                        // Hidden columns don't use up an index, so the grouping levels stay
                        // consecutive from 0.
                        col.GroupIndex = counter;
                        counter++;
                    }
                }
            }

            // Opens every group level so the rows are visible straight after loading or a reset.
            // The designer sets ShowGroupedColumns, so grouped columns still appear as columns
            // too.
            gridView1.ExpandAllGroups();
        }

        /// <summary>
        /// Role through all the columns, and match up the width with the columns that exist
        /// </summary>
        void SetCustomColWidths()
        {
            // Only visible string and decimal columns get the widths from ColumnWidths. Columns of
            // other types, and hidden columns, keep their default width.
            int colCount = gridView1.Columns.Count;
            if (colCount > 0)
            {
                GridColumn col = null;
                for (int ii = 0; ii < colCount; ii++)
                {
                    col = gridView1.Columns[ii];
                    if (col.VisibleIndex != -1)
                    {
                        if (col.ColumnType == typeof(string))
                            col.Width = ColumnWidths.StringWidth;
                        else if (col.ColumnType == typeof(decimal))
                            col.Width = ColumnWidths.DecimalWidth;
                    }

                }
            }
        }

        /// <summary>
        /// Add the summary totals at the bottom of the view.
        /// </summary>
        void TotalNumericCols()
        {
            // Every field listed in numericColumns that exists in gridView1 gets a number format
            // and a per-group sum. Names that don't match a column are ignored.
            string[] numColSplit = inputData.numericColumns.Split(',');
            for (int ii = 0; ii < numColSplit.Length; ii++)
            {
                string strField = numColSplit[ii].Trim();
                GridColumn col = gridView1.Columns.ColumnByFieldName(strField);
                if (col != null)
                {
                    col.DisplayFormat.FormatType = FormatType.Numeric;
                    // With rounding, "N0" shows whole numbers with group separators and no column
                    // summary is set. Otherwise negatives are shown in parentheses and a currency
                    // sum is set on the column.
                    if (inputData.roundVal)
                        col.DisplayFormat.FormatString = "N0";
                    else
                    {
                        // The positive section ends with a space, so 1234.5 shows as "1,234.50 "
                        // and -1234.5 as "(1,234.50)". Positive and negative values then line up
                        // in width.
                        col.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                        col.SummaryItem.SummaryType = SummaryItemType.Sum;
                        col.SummaryItem.DisplayFormat = "{0:c2}";
                    }
                    // A group sum is added for every numeric field whether or not rounding is on.
                    // Only the currency format of the "Total" text changes, with 0 or 2 decimals.
                    var sum = gridView1.GroupSummary.Add(SummaryItemType.Sum, strField, col);
                    if (inputData.roundVal)
                        sum.DisplayFormat = "Total {0:c0}";
                    else
                        sum.DisplayFormat = "Total {0:c2}";
                }
            }
        }

        /// <summary>
        /// Add custom style formats and colors to the grid.
        /// </summary>
        void AddCustomStylesToGrid()
        {
            // Utils.GetDrillDownColorsFromStorage fills all five colours through ref parameters.
            // When it returns false, all five are replaced by the fixed palette below.
            if (!Utils.GetDrillDownColorsFromStorage(ref RowStyle1, ref RowStyle2, ref RowStyle3, ref RowStyle4, ref RowStyle5)) 
            {
                RowStyle1 = Color.Moccasin;
                RowStyle2 = Color.Honeydew;
                RowStyle3 = Color.PeachPuff;
                RowStyle4 = Color.PapayaWhip;
                RowStyle5 = Color.PaleTurquoise;
            }

            // Clear the selection
            gridView1.ClearSelection();

            // Highlighted rows' color
            gridView1.Appearance.FocusedRow.BackColor = SystemColors.Highlight;
            // Gives the focused row the system highlight colours, so it stays visible over the
            // RowStyle1 background.
            gridView1.Appearance.FocusedRow.ForeColor = SystemColors.HighlightText;

            // Only the top view is coloured here. Detail views take their level colour when they
            // register.
            gridView1.Appearance.HeaderPanel.BackColor = RowStyle1;
            gridView1.Appearance.Row.BackColor = RowStyle1;
        }

        /// <summary>
        /// Set up colors, formats and hidden columns for every detail grid view as it is registered.
        /// </summary>
        void gridControl1_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            // get the registered grid view, which can be invoked in
            // different detail levels
            var gridView = e.View as GridView;

            // Runs each time DevExpress creates a detail view for an expanded master row, so the
            // setup below is repeated for each new view. Views that are not GridViews are ignored.
            if (gridView != null)
            {
                gridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
                gridView.OptionsView.ColumnAutoWidth = true;

                // Detail views get the same custom context menu as gridView1. Each view is
                // registered once, so the handler is attached once per view.
                gridView.PopupMenuShowing += new PopupMenuShowingEventHandler(gridView_ShowGridMenu);
                //Get the Data view.
                var dataView = gridView.DataSource as DataView;
                // The level is found from the name of the table behind the view. A data source
                // that isn't a DataView gets only the general settings above.
                if (dataView != null)
                {
                    //get the associated datatable
                    DataTable dtbKind = dataView.Table;
                    // Level1 is the top table. It is configured in LoadInitialGrid, so there is
                    // nothing to do here.
                    if (dtbKind.TableName == @"Level1")
                    {


                    }
                    else if (dtbKind.TableName == "Level2")
                    {
                        // After the colour, the data view is used as an SRELevel2 and given this
                        // grid view through LevelGridView.
                        gridView.Appearance.Row.BackColor = RowStyle2;
                        SRELevel2 level2Obj = dataView as SRELevel2;
                        level2Obj.LevelGridView = gridView;

                        GridColumn dCol = gridView.Columns.ColumnByFieldName("nPosition");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        // Levels 2 to 4 start from ibpCodesGrpOrd instead of the ibpCodesGrp used
                        // for the top grid. detailDrillCodes is appended after a comma when the
                        // start is non-empty.
                        StringBuilder hideCodes = new StringBuilder(inputData.ibpCodesGrpOrd);
                        if (inputData.detailDrillCodes.Length > 0)
                        {
                            if (hideCodes.Length > 0) hideCodes.Append(@",");
                            hideCodes.Append(inputData.detailDrillCodes);
                        }

                        string[] ibpSplit = hideCodes.ToString().Split (',');
                        for (int ii = 0; ii < ibpSplit.Length; ii++)
                        {
                            string strField = ibpSplit[ii].Trim();
                            if (strField.Length > 0)
                            {
                                dCol = gridView.Columns.ColumnByFieldName(strField);
                                if (dCol != null) dCol.VisibleIndex = -1;
                            }
                        }

                        dCol = gridView.Columns.ColumnByFieldName("Code_0");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        // Each segTemp entry hides its own column and a Code_ column named from
                        // the entry's last character. For example, "Seg3" hides "Seg3" and
                        // "Code_3". Only one character is used, so an entry ending in 12 maps to
                        // Code_2.
                        if (inputData.segTemp.Trim().Length > 0)
                        {
                            string segList = inputData.segTemp.Trim();
                            string[] segSplit = segList.Split(',');
                            for (int ii = 0; ii < segSplit.Length; ii++)
                            {
                                string curSeg = segSplit[ii].Trim();
                                if (curSeg.Length > 0)
                                {
                                    string curSegCode = string.Format("Code_{0}", curSeg[(curSeg.Length - 1)]);
                                    dCol = gridView.Columns.ColumnByFieldName(curSeg);
                                    if (dCol != null) dCol.VisibleIndex = -1;
                                    dCol = gridView.Columns.ColumnByFieldName(curSegCode);
                                    if (dCol != null) dCol.VisibleIndex = -1;
                                }
                            }
                        }

                        // At this level numeric columns get the parenthesised two-decimal format
                        // but no summaries and no rounding option.
                        string[] numColSplit = inputData.numericColumns.Split(',');
                        for (int ii = 0; ii < numColSplit.Length; ii++)
                        {
                            string strField = numColSplit[ii].Trim();
                            if (strField.Length > 0)
                            {
                                dCol = gridView.Columns.ColumnByFieldName(strField);
                                if (dCol != null)
                                {
                                    dCol.DisplayFormat.FormatType = FormatType.Numeric;
                                    dCol.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                                }
                            }
                        }

                        dCol = gridView.Columns.ColumnByFieldName("SecAcctCat");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        // Q16378
                        numColSplit = inputData.numericColumns.Split(',');
                        for (int ii = 0; ii < numColSplit.Length; ii++)
                        {
                            string strField = numColSplit[ii].Trim();

                            dCol = gridView.Columns.ColumnByFieldName(strField);
                            if (dCol != null)
                            {
                                if (dCol.ColumnType.Name.Equals("Decimal"))
                                {
                                    if (dCol.FieldName.Contains("Change"))
                                        dCol.VisibleIndex = -1;
                                    if (dCol.FieldName.Contains("Variance"))
                                        dCol.VisibleIndex = -1;
                                }
                            }
                        }
                    }
                    else if (dtbKind.TableName == "Level3")
                    {
                        // Level3 uses the third colour and hides its own set of bookkeeping
                        // fields.
                        gridView.Appearance.Row.BackColor = RowStyle3;
                        SRELevel3 level3Obj = dataView as SRELevel3;
                        level3Obj.LevelGridView = gridView;

                        GridColumn dCol = gridView.Columns.ColumnByFieldName("nPosition");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("SecAcctCat");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("PrintSeg");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("PrintDetail");
                        if (dCol != null) dCol.VisibleIndex = -1;


                        StringBuilder hideCodes = new StringBuilder(inputData.ibpCodesGrpOrd);
                        if (inputData.detailDrillCodes.Length > 0)
                        {
                            if (hideCodes.Length > 0) hideCodes.Append(@",");
                            hideCodes.Append(inputData.detailDrillCodes);
                        }

                        string[] ibpSplit = hideCodes.ToString().Split(',');
                        for (int ii = 0; ii < ibpSplit.Length; ii++)
                        {
                            string strField = ibpSplit[ii].Trim();
                            if (strField.Length > 0)
                            {
                                dCol = gridView.Columns.ColumnByFieldName(strField);
                                if (dCol != null) dCol.VisibleIndex = -1;
                            }
                        }

                        // Amount is looked up by indexer without a null check, so Level3 data is
                        // expected to contain this column.
                        gridView.Columns["Amount"].DisplayFormat.FormatType = FormatType.Numeric;
                        gridView.Columns["Amount"].DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";

                        // The same segTemp rule as Level2: each entry and its Code_ column named
                        // from the entry's last character are hidden.
                        if (inputData.segTemp.Trim().Length > 0)
                        {
                            string segList = inputData.segTemp.Trim();
                            string[] segSplit = segList.Split(',');
                            for (int ii = 0; ii < segSplit.Length; ii++)
                            {
                                string curSeg = segSplit[ii].Trim();
                                if (curSeg.Length > 0)
                                {
                                    string curSegCode = string.Format("Code_{0}", curSeg[(curSeg.Length - 1)]);
                                    dCol = gridView.Columns.ColumnByFieldName(curSeg);
                                    if (dCol != null) dCol.VisibleIndex = -1;
                                    dCol = gridView.Columns.ColumnByFieldName(curSegCode);
                                    if (dCol != null) dCol.VisibleIndex = -1;
                                }
                            }
                        }

                        // Budget version, numeric type and Code_0 are hidden when present.
                        dCol = gridView.Columns.ColumnByFieldName("BudgetVersion");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("NumericType");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("Code_0");
                        if (dCol != null) dCol.VisibleIndex = -1;
                    }
                    else if (dtbKind.TableName == "Level4")
                    {
                        // Level4 turns on the footer so the Applied Amount sum set below is shown.
                        gridView.Appearance.Row.BackColor = RowStyle4;
                        gridView.OptionsView.ShowFooter = true;
                        SRELevel4 level4Obj = dataView as SRELevel4;
                        level4Obj.LevelGridView = gridView;

                        GridColumn dCol = gridView.Columns.ColumnByFieldName("dDocID");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("nPosition");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("sRecordType");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        //Format Source/ID only if the report contains AP, AR and or PR modules. 
                        //If PR included Source/ID column field must displayed.
                        if (!level4Obj.ModuleList.Contains("AP") &&
                            !level4Obj.ModuleList.Contains("AR") &&
                            !level4Obj.ModuleList.Contains("PR"))
                        {
                            dCol = gridView.Columns.ColumnByFieldName("Source/ID");
                            if (dCol != null) dCol.VisibleIndex = -1;
                        }

                        dCol = gridView.Columns.ColumnByFieldName("nPosted");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        dCol = gridView.Columns.ColumnByFieldName("SecAcctCat");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        StringBuilder hideCodes = new StringBuilder(inputData.ibpCodesGrpOrd);
                        if (inputData.detailDrillCodes.Length > 0)
                        {
                            if (hideCodes.Length > 0) hideCodes.Append(@",");
                            hideCodes.Append(inputData.detailDrillCodes);
                        }

                        // Each hide entry is mapped to Level4 field names. "Code_3" hides both
                        // "sCodeIDf_3" and "Code_3". "GrpCode_3" hides "GrpCode_3". An entry
                        // starting with "_", or any other non-empty name, is hidden as it is. Only
                        // the last character of the entry is used as the number.
                        string[] ibpSplit = hideCodes.ToString().Split(',');
                        for (int ii = 0; ii < ibpSplit.Length; ii++)
                        {
                            string strField = ibpSplit[ii].Trim();
                            if (strField.StartsWith("Code_"))
                            {
                                string curSegCode = string.Format("sCodeIDf_{0}", strField[strField.Length - 1]);
                                dCol = gridView.Columns.ColumnByFieldName(curSegCode);
                                if (dCol != null) dCol.VisibleIndex = -1;

                                string curSeg = string.Format("Code_{0}", strField[strField.Length - 1]);
                                dCol = gridView.Columns.ColumnByFieldName(curSeg);
                                if (dCol != null) dCol.VisibleIndex = -1;
                            }
                            else if (strField.StartsWith("GrpCode_"))
                            {
                                string curSeg = string.Format("GrpCode_{0}", strField[strField.Length - 1]);
                                dCol = gridView.Columns.ColumnByFieldName(curSeg);
                                if (dCol != null) dCol.VisibleIndex = -1;
                            }
                            else if (strField.StartsWith("_"))
                            {
                                string curSeg = strField;
                                dCol = gridView.Columns.ColumnByFieldName(curSeg);
                                if (dCol != null) dCol.VisibleIndex = -1;
                            }
                            else if (strField.Length > 0 && !strField.StartsWith("_"))
                            {
                                string curSegCode = strField.ToString().Trim();
                                dCol = gridView.Columns.ColumnByFieldName(curSegCode);
                                if (dCol != null) dCol.VisibleIndex = -1;
                            }

                        }

                        // sCodeIDf_0 is hidden in every Level4 view, regardless of the lists
                        // above.
                        dCol = gridView.Columns.ColumnByFieldName("sCodeIDf_0");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        // A segSubCodes value starting with "Code_" is turned into the matching
                        // "sCodeIDf_" name, and a "GrpCode_" value is kept as it is. Then
                        // "sCodeIDf_" plus the last character is hidden too. For example,
                        // "GrpCode_4" hides "GrpCode_4" and "sCodeIDf_4".
                        if (inputData.segSubCodes.Trim().Length > 0)
                        {
                            StringBuilder sbSegSub = new StringBuilder();
                            if (inputData.segSubCodes.StartsWith("Code_"))
                                sbSegSub.AppendFormat("{0}", inputData.segSubCodes.Replace("Code_", "sCodeIDf_").ToString().Trim());
                            if (inputData.segSubCodes.StartsWith("GrpCode_"))
                                sbSegSub.AppendFormat("{0}", inputData.segSubCodes.ToString().Trim());
                            string strSegSubCodes = sbSegSub.ToString().Trim();

                            dCol = gridView.Columns.ColumnByFieldName(strSegSubCodes);
                            if (dCol != null) dCol.VisibleIndex = -1;
                            string subSegCode = string.Format("sCodeIDf_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
                            dCol = gridView.Columns.ColumnByFieldName(subSegCode);
                            if (dCol != null) dCol.VisibleIndex = -1;
                        }

                        // Document Amount is formatted without a null check. Applied Amount below
                        // is optional and also gets a currency footer sum.
                        gridView.Columns["Document Amount"].DisplayFormat.FormatType = FormatType.Numeric;
                        gridView.Columns["Document Amount"].DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";

                        GridColumn col = gridView.Columns["Applied Amount"];
                        if (col != null)
                        {
                            col.DisplayFormat.FormatType = FormatType.Numeric;
                            col.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                            col.SummaryItem.SummaryType = SummaryItemType.Sum;
                            col.SummaryItem.DisplayFormat = "{0:c2}";   
                        }
                        
                    }
                    else if (dtbKind.TableName == "Level5")
                    {
                        // Level5 formats and sums whichever of the five named amount columns
                        // exist. Missing ones are skipped.
                        gridView.Appearance.Row.BackColor = RowStyle5;
                        gridView.OptionsView.ShowFooter = true;
                        GridColumn dCol = gridView.Columns.ColumnByFieldName("nPosition");
                        if (dCol != null) dCol.VisibleIndex = -1;

                        string[] strField = { "Applied Amount", "Credit", "Debit", "Increase", "Decrease" };

                        foreach (var field in strField)
                        {
                            dCol = gridView.Columns[field];
                            if (dCol != null)
                            {
                                dCol.DisplayFormat.FormatType = FormatType.Numeric;
                                dCol.DisplayFormat.FormatString = "#,##0.00 ;(#,##0.00)";
                                dCol.SummaryItem.SummaryType = SummaryItemType.Sum;               
                                dCol.SummaryItem.DisplayFormat = "{0:c2}";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches by position in tbMain.Items: 0 Print, 1 Reset, 3 Collapse. Index 2 is the
        /// separator and index 4 the hidden colour button, so neither does anything. The keyboard
        /// shortcuts pass tbMain.Items[n] here, so reordering the toolbar changes both.
        /// </summary>
        void tbMain_ButtonClick(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (tbMain.Items.IndexOf(e.ClickedItem))
            {
                case 0: //Print

                    // A new PrinterSettings describes the system's default printer, so the preview
                    // uses that printer's default paper size, always in landscape.
                    PrinterSettings ps = new PrinterSettings();
                    printingSystem1.Links[0].PaperKind = ps.DefaultPageSettings.PaperSize.Kind;
                    printingSystem1.Links[0].Landscape = true;
                    // The document must be created from the grid's current state before
                    // ShowPreview. Expanded details print because the designer sets PrintDetails.
                    printingSystem1.Links[0].CreateDocument();

                    //Call automatically for Hosting Mode
                    //https://www.devexpress.com/Support/Center/Question/Details/T781155/skip-export-options-dialog-when-opening-preview-from-link
                    if (Utils.IsHostMode())
                    {
                        // In host mode, exporting from the preview asks the user what to do next
                        // and skips the export options dialog.
                        printingSystem1.ExportOptions.PrintPreview.ActionAfterExport = ActionAfterExport.AskUser;
                        printingSystem1.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
                    }

                    printableComponentLink1.ShowPreview();
                    break;
                case 1: //Reset
                    Cursor.Current = Cursors.WaitCursor;
                    // Reset queries the data again through PopulateGrid and rebuilds the layout.
                    // It clears the group summaries first and keeps the colours. The wait cursor
                    // covers the reload.
                    LoadInitialGrid(true);
                    Cursor.Current = Cursors.Default;
                    break;
                case 3: //Collapse
                    // Collapses the master-detail rows first and then the group rows of the top
                    // view.
                    gridView1.CollapseAllDetails();
                    gridView1.CollapseAllGroups();
                    break;
            }
        }

        void SetupHelp()
        {
            // helpProvider1 only gets a help file when one is found on disk. Otherwise F1 on the
            // controls uses no help file.
            string helpPath = GetHelpPath();
            if (File.Exists(helpPath))
                helpProvider1.HelpNamespace = helpPath;
        }

        string GetHelpPath()
        {
            // Upper-cases the assembly path, finds the last "PROGS", and keeps everything before
            // the character in front of it, then adds the help file name. For example,
            // C:\APP\PROGS\X.DLL gives C:\APP plus \Help\ and the .chm name. Without PROGS an
            // empty string is returned, which File.Exists treats as missing.
            string exePath = Assembly.GetExecutingAssembly().Location;
            exePath = exePath.ToUpper();
            int progsIdx = exePath.LastIndexOf(@"PROGS", exePath.Length - 1);
            if (progsIdx != -1)
            {
                string drive = exePath.Substring(0, progsIdx - 1);
                string helpFile = drive + @"\Help\FundAccounting.chm";
                return helpFile;
            }
            return "";
        }

        void showHelp()
        {
            string helpPath = GetHelpPath();
            if (File.Exists(helpPath))
            {
                // Opens the "Drill Down" topic of the help file, with this form as the parent
                // window.
                Help.ShowHelp(this, helpPath, HelpNavigator.Topic, "Drill Down");
            }
        }

        void gridControl1_ProcessGridKey(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Handles keys for whichever view has focus, including detail views, so all levels
            // share the same navigation.
            var grid = (GridControl)sender;
            var view = (GridView)grid.FocusedView;

            // Right on a collapsed master row expands it and moves focus to the first visible row
            // of the new detail view. Right on a row that is already expanded is consumed and does
            // nothing.
            if (e.KeyCode == Keys.Right)
            {
                if (view.IsMasterRow(view.FocusedRowHandle))
                {
                    if (!view.GetMasterRowExpanded(view.FocusedRowHandle))
                    {
                        this.Cursor = Cursors.WaitCursor;
                        view.SetMasterRowExpanded(view.FocusedRowHandle, true);
                        this.Cursor = Cursors.Default;

                        // The detail view only exists once the row is expanded, so it is looked up
                        // after SetMasterRowExpanded.
                        var detailView = view.GetVisibleDetailView(view.FocusedRowHandle) as GridView;
                        if (detailView != null)
                        {
                            grid.FocusedView = detailView;
                            detailView.FocusedRowHandle = detailView.GetVisibleRowHandle(0);
                            detailView.MoveFirst();
                        }
                    }
                    e.Handled = true;
                }
                else if (view.IsGroupRow(view.FocusedRowHandle))
                {
                    // The state is read again after expanding, because the expansion may not take
                    // effect. The move down only happens when the group really is open. e.Handled
                    // is not set in this branch.
                    bool isGroupRowExpanded = view.GetRowExpanded(view.FocusedRowHandle);
                    if (!isGroupRowExpanded)
                    {
                        this.Cursor = Cursors.WaitCursor;
                        view.SetRowExpanded(view.FocusedRowHandle, true);
                        this.Cursor = Cursors.Default;
                        isGroupRowExpanded = view.GetRowExpanded(view.FocusedRowHandle);
                    }

                    if (isGroupRowExpanded)
                    {
                        // Moves focus from the group row onto its first child row.
                        view.MoveBy(1);
                    }
                }
            }
            else if (e.KeyCode == Keys.Left)
            {
                // Left collapses an open master row. On a collapsed one it steps up a level,
                // either to the master row of a detail view or to the parent group row in the top
                // view.
                if (view.IsMasterRow(view.FocusedRowHandle))
                {
                    if (view.GetMasterRowExpanded(view.FocusedRowHandle))
                    {
                        this.Cursor = Cursors.WaitCursor;
                        view.SetMasterRowExpanded(view.FocusedRowHandle, false);
                        this.Cursor = Cursors.Default;
                    }
                    else
                    {
                        // Inside a detail view, the parent's focused row is the one that owns this
                        // detail. That row is collapsed and focus returns to it in the parent
                        // view.
                        var masterView = view.ParentView as GridView;
                        if (masterView != null)
                        {
                            var handle = masterView.FocusedRowHandle;
                            masterView.SetMasterRowExpanded(handle, false);
                            grid.FocusedView = masterView;
                            masterView.FocusedRowHandle = handle;
                        }
                        else
                        {
                            // In the top view, the parent group is collapsed. Focus then steps
                            // back one row and forward until it reaches the group's handle.
                            int handle = view.GetParentRowHandle(view.FocusedRowHandle);
                            if (view.IsGroupRow(handle))
                            {
                                view.SetRowExpanded(handle, false);
                                view.MoveBy(-1);
                                while (view.FocusedRowHandle != handle)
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
                        // A collapsed group row moves to its parent group and collapses it if
                        // needed. Handles 0 and int.MinValue are not treated as a parent, so a
                        // top-level group stays where it is.
                        int parentHandle = view.GetParentRowHandle(view.FocusedRowHandle);
                        if ((parentHandle != 0) && (parentHandle != int.MinValue))
                        {
                            if (view.GetRowExpanded(parentHandle))
                            {
                                view.SetRowExpanded(parentHandle, false);
                            }
                            view.MoveBy(-1);
                            while (view.FocusedRowHandle != parentHandle)
                            {
                                view.MoveNext();
                            }
                        }
                    }
                    e.Handled = true;
                }
            }
            else if ((e.KeyCode == Keys.P) && e.Control && e.Shift)
            {
                // Ctrl+Shift+P runs the same Print case as the toolbar button.
                var printToolStripItemClickedEventArgs = new ToolStripItemClickedEventArgs(tbMain.Items[0]);
                tbMain_ButtonClick(this, printToolStripItemClickedEventArgs);
                e.Handled = true;
            }
            else if ((e.KeyCode == Keys.R) && e.Control && e.Shift)
            {
                // Ctrl+Shift+R runs the Reset case through the toolbar dispatcher.
                var resetToolStripItemClickedEventArgs = new ToolStripItemClickedEventArgs(tbMain.Items[1]);
                tbMain_ButtonClick(this, resetToolStripItemClickedEventArgs);
                tbMain_ButtonClick(this, resetToolStripItemClickedEventArgs);
            }
            else if ((e.KeyCode == Keys.C) && e.Control && e.Shift)
            {
                // Ctrl+Shift+C runs the Collapse case.
                var collapseToolStripItemClickedEventArgs = new ToolStripItemClickedEventArgs(tbMain.Items[3]);
                tbMain_ButtonClick(this, collapseToolStripItemClickedEventArgs);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.L)
            {
                // L closes the form only when Control is held. The Shift state is not checked.
                if (e.Control)
                    Close();
            }
            else if ((e.KeyCode == Keys.H) && e.Control)
            {
                // Ctrl+H opens help, the same as the Help button.
                showHelp();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Attached only to gridView1, so detail views keep the default sort. For Title, rows are
        /// ordered by nPosition: a row with nPosition 3 gets Result -1 against one with 10,
        /// whatever the title text. Other columns fall through to the default comparison.
        /// </summary>
        private void gridView1_CustomColumnSort(Object sender, CustomColumnSortEventArgs e)
        {
            // Q42956
            if (e.Column.FieldName == "Title")
            {
                var GridView1 = sender as GridView;

                // we were able to do this without caching the data list earlier because the data itself
                // contains the information we needed (nposition). Do not forget that e.ListSourceRowIndex1
                // is the neccessary parameter and NOT the standard e.RowHandle1 because the GridView can
                // be grouped
                var firstRow = (GridView1.DataSource as DataView)[e.ListSourceRowIndex1];
                // Convert.ToInt32 accepts the stored numeric types. A DBNull value in nPosition
                // would throw here.
                int firstValue = Convert.ToInt32(firstRow["nPosition"]);
                var secondRow = (GridView1.DataSource as DataView)[e.ListSourceRowIndex2];
                int secondValue = Convert.ToInt32(secondRow["nPosition"]);

                e.Result = firstValue.CompareTo(secondValue);
                // Handled tells the grid to use this Result instead of comparing the Title values.
                e.Handled = true;
            }
        }
        
    }
}
