// 
//  UFE_LEVELS
//
// Added to provide drilldown capability at levels 2 and 3
//

// SBalSheetLevel2 implementation

namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Text;
    using System.Windows.Forms;

    using DevExpress.Data;
    using DevExpress.XtraEditors;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Columns;

    using System.Collections;

    using Microsoft.Data.SqlClient;
    using System.Data.Common;

    using System.Diagnostics;//Trace
    using System.Runtime.Versioning;

    /// <summary>
    /// Exposes the level 2 drill-down rows as a DataView over a table named "Level2", filled from
    /// the spDrillDownBalShtGL stored procedure. Through IRelationList it tells the grid that each
    /// row has exactly one detail relation. That detail is built by SBalSheetLevel3 the first time
    /// the row is expanded, and the resulting view is cached by the row's nPosition value.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SBalSheetLevel2 : DataView, IRelationList
    {
        /// <summary>
        /// Report selections shared by every query in this class; the same object is handed
        /// unchanged to each SBalSheetLevel3 created on expansion.
        /// </summary>
        private SBalSheetInputDetails inputData = null;

        /// <summary>
        /// These six fields hold copies of LoadData arguments that GetDetailList reads when it
        /// builds level 3 filters, so LoadData must run before any row is expanded.
        /// </summary>
        string parentWhereClause;
        string parentWhereTrans;
        string parentEncType;
        string parentWhereClauseNoGL;
        int level2PrintSeg;
        int level2PrintDetail;

        /// <summary>
        /// All three arrays are indexed by a row's nPosition column, not by the grid row handle.
        /// LoadData sizes them to Table.Rows.Count, so every nPosition in the result must lie in
        /// 0..Count-1. They stay null when the load returns no rows.
        /// </summary>
        private bool[] bArrExpanded = null;
        /// <summary>
        /// Starts true for every row and turns false only when an expansion finds no level 3 data;
        /// IsMasterRowEmpty returns its negation.
        /// </summary>
        private bool[] bDetailExists = null;
        /// <summary>
        /// Cached level 3 views, so reopening a row returns the first load instead of running the
        /// query again.
        /// </summary>
        private DataView[] dvArrDetail = null;
        /// <summary>
        /// Must be assigned through LevelGridView before the grid calls GetDetailList or
        /// IsMasterRowEmpty, because both map a list position to a DataRow through this view.
        /// </summary>
        private GridView gridView = null;

        /// <summary>
        /// The table starts with no columns; its columns come from the stored procedure's result
        /// set when LoadData fills it.
        /// </summary>
        public SBalSheetLevel2(SBalSheetInputDetails inputData)
        {
            this.inputData = inputData;
            // Assigning Table binds this DataView to the new, empty table.
            this.Table = new DataTable("Level2");
        }

        /// <summary>
        /// Write-only: the grid view is only read internally, to turn list positions into data
        /// rows.
        /// </summary>
        public GridView LevelGridView
        {
            set
            {
                gridView = value;
            }
        }

        // called by level 3 when the user clicks the "Details" button associated with the level 2 (composite) record

        // Signature change for C#.Net - Oct 2006
        public DataView LoadData(int nNAEAcct, string encType, string secAcctCatg, string whereTrans, string whereClause, string whereClauseNoGL, string joinTables, string joinGroupsUDFs, string joinGroupsUDFsFull, int level1PrintSeg, int level1PrintDetail, string joinSegSub, string sectionAcctCatg, string levelGLCode, string sectionType)
        {
            // The values saved here are the ones GetDetailList later combines with a clicked row's
            // own codes, so a second LoadData call replaces them for every row expanded
            // afterwards.
            parentWhereClause = whereClause;      // save to use later when retrieving level 3 data
            parentWhereClauseNoGL = whereClauseNoGL;
            parentWhereTrans = whereTrans;
            parentEncType = encType;
            level2PrintSeg = level1PrintSeg;      // app level 1
            level2PrintDetail = level1PrintDetail;// app level 1

            //Connect to Data source
            string strConn = DRARIVEL.Acctg.FinStmt.Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using SqlConnection conn = new SqlConnection(strConn);
            // The connection is a using declaration, so it is disposed when the method exits,
            // including when a non-SQL exception is rethrown from the Fill below.
            conn.Open();

            // When the state is not Open, nothing is queried, the arrays stay null, the table
            // stays empty and the method returns null.
            if (conn.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.StoredProcedure;
                // The procedure is called by name; its parameter list is not declared here but
                // discovered from the server on the next line.
                cmd.CommandText = "spDrillDownBalShtGL";

                // DeriveParameters asks the server for the procedure's parameters over the open
                // connection, so every name indexed below must exist on the procedure or the
                // indexer throws.
                SqlCommandBuilder.DeriveParameters(cmd);

                cmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrpOrd;                   // a comma delimited list of Drill Codes (eg 'Code_1, Code_3')
                cmd.Parameters["@sSelectIBPDrillCodes"].Value = inputData.ibpDrillCodes;              // comma delimited list of all Drill Codes to Aggregate on (eg 'Code_1, Code_2, Code_3' where Code_2 following locators [Not On This Level] is aggregated
                // The numeric column list is passed through unchanged from the input selections.
                cmd.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql;
                cmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;
                cmd.Parameters["@sSelectDetailListGrpOrd"].Value = inputData.detailCodesGrpOrd;
                cmd.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
                cmd.Parameters["@sSelectDetailGroupCodeTitle"].Value = inputData.detailGroupCodeTitle;
                cmd.Parameters["@sSelectDetailGroupCodeTitleGrp"].Value = inputData.detailGroupCodeTitleGrp;
                cmd.Parameters["@sSelectDetailGroupCodeTitleRaw"].Value = inputData.detailGroupCodeTitleRaw;

                // Subsidiary segment selections; segSubCodes is also expanded into select lists
                // further down.
                cmd.Parameters["@sSubSeg"].Value = inputData.segSubCodes;
                cmd.Parameters["@sSubSegTitle"].Value = inputData.segSubTitle;
                cmd.Parameters["@sSubSegSegID"].Value = inputData.segSubSegID;
                cmd.Parameters["@sSubSegJoin"].Value = joinSegSub;

                // Booleans from the input are sent as 1 or 0.
                cmd.Parameters["@nIncludeEncumb"].Value = inputData.incEncExp ? 1 : 0;
                cmd.Parameters["@sEncCode"].Value = encType;
                cmd.Parameters["@nGLSelected"].Value = inputData.glPresent ? 1 : 0;
                cmd.Parameters["@nPrintDetail"].Value = level2PrintDetail;

                // Maps the section account category to a code: "A", "L" and "LF" give 0, "FB"
                // gives 1, "NAE" gives 2, and anything else, null included, gives -1. The
                // comparisons are exact and case-sensitive, so "fb" or "A " also give -1.
                int nFundBalance = -1;
                if ((secAcctCatg == "A") || (secAcctCatg == "L") || (secAcctCatg == "LF"))
                {
                    nFundBalance = 0;
                }
                else if (secAcctCatg == "FB")
                {
                    nFundBalance = 1;
                }
                else if (secAcctCatg == "NAE")
                {
                    nFundBalance = 2;
                }
                else
                {
                    nFundBalance = -1;
                }
                cmd.Parameters["@nFundBalance"].Value = nFundBalance;
                // Passed through from the caller without change.
                cmd.Parameters["@nNAEAcct"].Value = nNAEAcct;
                cmd.Parameters["@sTable"].Value = joinTables;
                cmd.Parameters["@sGrpJoin"].Value = joinGroupsUDFs;
                cmd.Parameters["@sGrpJoinFull"].Value = joinGroupsUDFsFull;
                // The same whereClause is saved in parentWhereClause above and reused when level 3
                // filters are built.
                cmd.Parameters["@sWhere"].Value = whereClause;
                cmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;          // 7-00124-91 set applications form filter
                cmd.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;   //ITG Issue 5088
                cmd.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;   //ITG Issue 5088
                // The reporting range bounds are passed as given.
                cmd.Parameters["@dtmFrom"].Value = inputData.beginDate;
                cmd.Parameters["@dtmTo"].Value = inputData.endDate;

                // construct params for IBP stored procedure
                StringBuilder ibpSelectList = new StringBuilder();
                // The first builder holds each expression with an alias and the second holds the
                // same expressions without aliases. A separator is added to both whenever one is
                // needed, so their entries stay in step.
                StringBuilder ibpSelectList2 = new StringBuilder();
                // Split on commas and trim each entry. Empty entries match no branch and add
                // nothing.
                string[] ibpCodesByOrder = inputData.ibpDrillCodes.Split(',');
                for (int i = 0; i < ibpCodesByOrder.Length; i++)
                {
                    string ibpCodeName = ibpCodesByOrder[i].Trim();
                    // Only the final character is taken as the code number, so "Code_3" becomes
                    // "sCodeIDf_3 AS [Code_3]" and a two-digit number would keep just its last
                    // digit.
                    if (ibpCodeName.StartsWith("Code_"))
                    {
                        char codeNum = ibpCodeName[ibpCodeName.Length - 1];

                        // A comma is added only once something is already present, so no list
                        // starts with one; checking the first builder is enough because both grow
                        // together.
                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        ibpSelectList.AppendFormat("sCodeIDf_{0} AS [Code_{1}]", codeNum, codeNum);
                        ibpSelectList2.AppendFormat("sCodeIDf_{0}", codeNum);
                    }
                    else if (ibpCodeName.StartsWith("GrpCode_"))
                    {
                        // Same single-character rule: "GrpCode_2" gives "tblGroup_2.sGroupCodeID
                        // AS [GrpCode_2]".
                        char grpCodeNum = ibpCodeName[ibpCodeName.Length - 1];

                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        ibpSelectList.AppendFormat("tblGroup_{0}.sGroupCodeID AS [GrpCode_{0}]", grpCodeNum);
                        ibpSelectList2.AppendFormat("tblGroup_{0}.sGroupCodeID", grpCodeNum);
                    }
                    else if (ibpCodeName.StartsWith("_"))
                    {
                        // In this IBP list, entries starting with an underscore add nothing; the
                        // detail and subsidiary passes below do select them.
                        ibpSelectList.Append("");
                        ibpSelectList2.Append("");
                    }
                    else if (ibpCodeName.Length > 0 && !ibpCodeName.StartsWith("_"))
                    {
                        // Any other non-empty name is selected from tblGAGrantMgmt, after the
                        // renames below.
                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        // Renames are chosen by prefix, in order; a name that matches none keeps
                        // its own text as the column. Example: "AwardNumber" gives
                        // "tblGAGrantMgmt.sAcctNumber AS [AwardNumber]", and the second list gets
                        // "tblGAGrantMgmt.sAcctNumber".
                        string exception = ibpCodeName.ToString().Trim();

                        // handle exceptions for this stored procedure
                        if (exception.StartsWith("Stage"))
                            exception = "sStage";
                        else if (exception.StartsWith("AwardNumber"))
                            exception = "sAcctNumber";
                        else if (exception.StartsWith("ProjectDirector"))
                            exception = "sProjectDirector";
                        else if (exception.StartsWith("AwardType"))
                            exception = "sAwardType";
                        else if (exception.StartsWith("GrantorID"))
                            exception = "sGrantID";
                        else if (exception.StartsWith("Sponsor"))
                            exception = "sSponsor";

                        // The alias keeps the caller's name, so the result column is still called
                        // "AwardNumber" even though the source column is sAcctNumber.
                        ibpSelectList.AppendFormat("tblGAGrantMgmt.{0} AS [{1}]", exception, ibpCodeName);
                        ibpSelectList2.AppendFormat("tblGAGrantMgmt.{0}", exception);
                    }
                }
                // Both forms go to the procedure: the aliased list and the bare expression list.
                cmd.Parameters["@sSelectIBPListTrans"].Value = ibpSelectList.ToString();
                cmd.Parameters["@sSelectIBPListTrans2"].Value = ibpSelectList2.ToString();
                cmd.Parameters["@sSelectIBPUDF"].Value = inputData.ibpUDFCodes;
                cmd.Parameters["@sSelectIBPUDFGrp"].Value = inputData.ibpUDFCodesGrp;

                // construct params for Income detail stored procedure
                ibpSelectList.Length = ibpSelectList2.Length = 0;
                // This is the same build as above, run over detailDrillCodes. Here, GrpCode_ and
                // underscore entries are separated by ", ", and underscore names are selected as
                // themselves, e.g. "_X1" gives "_X1 AS [_X1]".
                ibpCodesByOrder = inputData.detailDrillCodes.Split(',');
                for (int i = 0; i < ibpCodesByOrder.Length; i++)
                {
                    string ibpCodeName = ibpCodesByOrder[i].Trim();
                    if (ibpCodeName.StartsWith("Code_"))
                    {
                        char codeNum = ibpCodeName[ibpCodeName.Length - 1];

                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        ibpSelectList.AppendFormat("sCodeIDf_{0} AS [Code_{1}]", codeNum, codeNum);
                        ibpSelectList2.AppendFormat("sCodeIDf_{0}", codeNum);
                    }
                    else if (ibpCodeName.StartsWith("GrpCode_"))
                    {
                        char grpCodeNum = ibpCodeName[ibpCodeName.Length - 1];

                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(", ");
                            ibpSelectList2.Append(", ");
                        }
                        ibpSelectList.AppendFormat("tblGroup_{0}.sGroupCodeID AS [GrpCode_{0}]", grpCodeNum);
                        ibpSelectList2.AppendFormat("tblGroup_{0}.sGroupCodeID", grpCodeNum);
                    }
                    else if (ibpCodeName.StartsWith("_"))
                    {
                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(", ");
                            ibpSelectList2.Append(", ");
                        }
                        // Underscore names are copied verbatim as both expression and alias.
                        ibpSelectList.AppendFormat("{0} AS [{0}]", ibpCodeName);
                        ibpSelectList2.AppendFormat("{0}", ibpCodeName);
                    }
                    else if (ibpCodeName.Length > 0 && !ibpCodeName.StartsWith("_"))
                    {
                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        string exception = ibpCodeName.ToString().Trim();

                        // handle exceptions for this stored procedure
                        if (exception.StartsWith("Stage"))
                            exception = "sStage";
                        else if (exception.StartsWith("AwardNumber"))
                            exception = "sAcctNumber";
                        else if (exception.StartsWith("ProjectDirector"))
                            exception = "sProjectDirector";
                        else if (exception.StartsWith("AwardType"))
                            exception = "sAwardType";
                        else if (exception.StartsWith("GrantorID"))
                            exception = "sGrantID";
                        else if (exception.StartsWith("Sponsor"))
                            exception = "sSponsor";

                        ibpSelectList.AppendFormat("tblGAGrantMgmt.{0} AS [{1}]", exception, ibpCodeName);
                        ibpSelectList2.AppendFormat("tblGAGrantMgmt.{0}", exception);
                    }
                }
                // The builders were reset to length 0 before this pass, so these lists hold only
                // detail codes.
                cmd.Parameters["@sSelectDetailListTrans"].Value = ibpSelectList.ToString();
                cmd.Parameters["@sSelectDetailListTrans2"].Value = ibpSelectList2.ToString();

                // construct params for Subsidiary segment stored procedure
                ibpSelectList.Length = ibpSelectList2.Length = 0;
                // A third pass over segSubCodes for the subsidiary segment, following the same
                // rules as the detail pass.
                ibpCodesByOrder = inputData.segSubCodes.Split(',');
                for (int i = 0; i < ibpCodesByOrder.Length; i++)
                {
                    string ibpCodeName = ibpCodesByOrder[i].Trim();
                    if (ibpCodeName.StartsWith("Code_"))
                    {
                        char codeNum = ibpCodeName[ibpCodeName.Length - 1];

                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        ibpSelectList.AppendFormat("sCodeIDf_{0} AS [Code_{1}]", codeNum, codeNum);
                        ibpSelectList2.AppendFormat("sCodeIDf_{0}", codeNum);
                    }
                    else if (ibpCodeName.StartsWith("GrpCode_"))
                    {
                        char grpCodeNum = ibpCodeName[ibpCodeName.Length - 1];

                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        // Both placeholders receive the same digit, so the output matches the form
                        // of the earlier passes.
                        ibpSelectList.AppendFormat("tblGroup_{0}.sGroupCodeID AS [GrpCode_{1}]", grpCodeNum, grpCodeNum);
                        ibpSelectList2.AppendFormat("tblGroup_{0}.sGroupCodeID", grpCodeNum);
                    }
                    else if (ibpCodeName.StartsWith("_"))
                    {
                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(", ");
                            ibpSelectList2.Append(", ");
                        }
                        ibpSelectList.AppendFormat("{0} AS [{0}]", ibpCodeName);
                        ibpSelectList2.AppendFormat("{0}", ibpCodeName);
                    }
                    else if (ibpCodeName.Length > 0 && !ibpCodeName.StartsWith("_"))
                    {
                        if (ibpSelectList.Length > 0)
                        {
                            ibpSelectList.Append(",");
                            ibpSelectList2.Append(",");
                        }
                        string exception = ibpCodeName.ToString().Trim();

                        // handle exceptions for this stored procedure
                        if (exception.StartsWith("Stage"))
                            exception = "sStage";
                        else if (exception.StartsWith("AwardNumber"))
                            exception = "sAcctNumber";
                        else if (exception.StartsWith("ProjectDirector"))
                            exception = "sProjectDirector";
                        else if (exception.StartsWith("AwardType"))
                            exception = "sAwardType";
                        else if (exception.StartsWith("GrantorID"))
                            exception = "sGrantID";
                        else if (exception.StartsWith("Sponsor"))
                            exception = "sSponsor";

                        ibpSelectList.AppendFormat("tblGAGrantMgmt.{0} AS [{1}]", exception, ibpCodeName);
                        ibpSelectList2.AppendFormat("tblGAGrantMgmt.{0}", exception);
                    }
                }
                // The subsidiary select lists are sent to the procedure.
                cmd.Parameters["@sSubSegTrans"].Value = ibpSelectList.ToString();
                cmd.Parameters["@sSubSegTrans2"].Value = ibpSelectList2.ToString();

                // sectionAcctCatg goes to the procedure as text, while secAcctCatg above only
                // chooses nFundBalance.
                cmd.Parameters["@sSecAcctCatg"].Value = sectionAcctCatg;
                cmd.Parameters["@sLevelGLCode"].Value = levelGLCode;
                cmd.Parameters["@sWhereTrans"].Value = whereTrans;

                // all spending parameters
                cmd.Parameters["@sFSReport"].Value = inputData.formatType;       // formatType is the Base financial statement id
                cmd.Parameters["@sFormatName"].Value = inputData.formatName;
                // A null sectionType would throw here, since ToString is called on it.
                cmd.Parameters["@sSectionType"].Value = sectionType.ToString();
                // Each flag selects one balance column in the procedure's output, and the headings
                // below label those columns.
                cmd.Parameters["@bBegYrBalSelect"].Value = inputData.begYrBal ? 1 : 0;
                cmd.Parameters["@bBegPrdBalSelect"].Value = inputData.begPrdBal ? 1 : 0;
                cmd.Parameters["@bCurPrdBalSelect"].Value = inputData.curPrdBal ? 1 : 0;
                cmd.Parameters["@bCurYrSelect"].Value = inputData.curYrBal ? 1 : 0;
                cmd.Parameters["@bPriorYrSelect"].Value = inputData.priorYrBal ? 1 : 0;
                cmd.Parameters["@sBegYrBalHeading"].Value = inputData.headingBegYrBal;
                cmd.Parameters["@sBegPrdBalHeading"].Value = inputData.headingBegPrdBal;
                cmd.Parameters["@sCurPrdBalHeading"].Value = inputData.headingCurPrdBal;
                cmd.Parameters["@sCurYrBalHeading"].Value = inputData.headingCurYrBal;
                cmd.Parameters["@sPriorYrBalHeading"].Value = inputData.headingPriorYrBal;

                // The adapter fills this.Table; on the first fill the table has no columns, so
                // Fill creates them from the result set.
                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                try
                {
                    // The connection is already open, so Fill leaves it open; it is closed
                    // explicitly after the try block.
                    da.Fill(this.Table);
                }
                catch (SqlException ex)
                {
                    // SQL errors are shown in two message boxes and written to the trace, but they
                    // are not rethrown. The method then continues with whatever rows were filled
                    // and returns null if there are none.
                    DRARIVEL.Acctg.FinStmt.Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();

                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                    Trace.WriteLine(ex.Message);

                    Trace.Unindent();
                }
                catch (Exception ex)
                {
                    // Any other exception is reported in the same way and then rethrown, so none
                    // of the array setup below runs.
                    DRARIVEL.Acctg.FinStmt.Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();

                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                    Trace.WriteLine(ex.Message);

                    Trace.Unindent();
                    throw;
                }
                // This is an explicit close; the using declaration would also dispose the
                // connection at method exit.
                conn.Close();

                // The arrays are sized to the row count, so an nPosition value of Count or more
                // would make the indexing in GetDetailList and IsMasterRowEmpty throw.
                if (Table.Rows.Count > 0)
                {
                    bArrExpanded = new bool[Table.Rows.Count];
                    bDetailExists = new bool[Table.Rows.Count];
                    dvArrDetail = new DataView[Table.Rows.Count];

                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        // Each row starts out reported as having detail, so the grid offers
                        // expansion until a load finds none. A false expanded flag means level 3
                        // has not been loaded yet.
                        bDetailExists[i] = true;
                        bArrExpanded[i] = false;
                    }
                }
            }

            // make columns readonly
            foreach (DataColumn clmn in Table.Columns)
                clmn.ReadOnly = true;

            // The read-only loop above runs even when nothing was loaded. The caller gets this
            // view only when rows exist, and null otherwise, which is how level 3 signals an empty
            // result as well.
            if (Table.Rows.Count > 0)
                return this;

            return null;

        }

        // IRelationList implementation
        // Signature change for C#.Net - Oct 2006
        string IRelationList.GetRelationName(int index, int relationIndex)
        {
            // There is one unnamed relation.
            return "";
        }

        // Signature change for C#.Net - Oct 2006
        int IRelationList.RelationCount
        {
            get
            {
                // With a count of 1, the grid asks for detail with relationIndex 0 only, so
                // relationIndex is not inspected below.
                return 1;
            }
        }

        // Signature change for C#.Net - Oct 2006
        IList IRelationList.GetDetailList(int nPos, int relationIndex)
        {
            // Loads the level 3 view on the first request for a row, then returns the cached view
            // on every later request.
            bool bExpanded = false;

            // use the position to locate this level's drill down filters columns
            DataRow dr = gridView.GetDataRow(gridView.GetRowHandle(nPos));
            // nPos is the grid's list position. It is turned into a row handle and then a DataRow,
            // whose nPosition column indexes the arrays. The cast needs an Int32 column value; any
            // other boxed type throws InvalidCastException.
            int nPosition = (int)dr["nPosition"];    // each level 2 row has a unique position

            // bArrExpanded is null only when LoadData found no rows or never ran.
            if (bArrExpanded != null)
                bExpanded = bArrExpanded[nPosition];  // read the per row expanded flag

            if (!bExpanded)
            {
                // The flag is set before loading, so later calls return the cached entry even when
                // the load below yields null.
                bArrExpanded[nPosition] = true;

                // lastJoin collects only the joins this expansion adds. lastFullJoin starts from
                // the group joins in dlGrpJoin and receives the same additions.
                StringBuilder lastJoin = new StringBuilder();
                StringBuilder lastFullJoin = new StringBuilder(this.inputData.dlGrpJoin);

                // ibpClassWhere is written with transaction column names (sCodeIDf_n,
                // tblGroup_n.sGroupCodeID). classWhere uses Code_n and GrpCode_n names plus the
                // parent filter. classWhereNoGL carries the same code conditions with the parent
                // filter that has no GL part.
                StringBuilder ibpClassWhere = new StringBuilder();
                StringBuilder classWhere = new StringBuilder();
                StringBuilder classWhereNoGL = new StringBuilder();

                // pass the subsidiary totals selections to the level 3 segment
                if (inputData.segSubCodes.Trim().Length > 0)
                {
                    // This picks the subsidiary column in the row. If segSubCodes starts with
                    // "tblGroup_", the column is GrpCode_ followed by segSubSegID, e.g.
                    // segSubSegID 2 gives "GrpCode_2"; otherwise segSubCodes itself is the column
                    // name.
                    StringBuilder sbField = new StringBuilder();
                    if (inputData.segSubCodes.StartsWith("tblGroup_"))
                    {
                        sbField.AppendFormat("GrpCode_{0}", inputData.segSubSegID);
                    }
                    else
                    {
                        sbField.AppendFormat("{0}", inputData.segSubCodes);
                    }
                    string fName = sbField.ToString().Trim();

                    SBalSheetLevel3 newLevelSegStat = new SBalSheetLevel3(dr[fName].ToString().Trim(), inputData);
                    // For a plain code column, one condition is added to each filter. Example:
                    // fName "Code_2" with value "100" and segSubSegID 2 gives " AND Code_2 = '100'
                    // " twice and " AND sCodeIDf_2 = '100' ".
                    if (fName.StartsWith("Code_"))
                    {
                        classWhere.AppendFormat(" AND {0} = '{1}' ", fName, EscapeLiteral(dr[fName].ToString().Trim()));
                        classWhereNoGL.AppendFormat(" AND {0} = '{1}' ", fName, EscapeLiteral(dr[fName].ToString().Trim()));
                        ibpClassWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, EscapeLiteral(dr[fName].ToString().Trim()));
                    }
                    else
                    {
                        // For a group column, the filters test both the group code and the
                        // underlying code column of the same row.
                        classWhere.AppendFormat(" AND {0} = '{1}' ", fName, EscapeLiteral(dr[fName].ToString().Trim()));
                        classWhereNoGL.AppendFormat(" AND {0} = '{1}' ", fName, EscapeLiteral(dr[fName].ToString().Trim()));
                        ibpClassWhere.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID, EscapeLiteral(dr[fName].ToString().Trim()));
                        // The code column is named from the last character of segSubCodes, while
                        // the conditions that follow write segSubSegID as the number.
                        string fCodeName = string.Format("Code_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
                        classWhere.AppendFormat(" AND Code_{0} = '{1}' ", inputData.segSubSegID, EscapeLiteral(dr[fCodeName].ToString().Trim()));
                        classWhereNoGL.AppendFormat(" AND Code_{0} = '{1}' ", inputData.segSubSegID, EscapeLiteral(dr[fCodeName].ToString().Trim()));
                        ibpClassWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, EscapeLiteral(dr[fCodeName].ToString().Trim()));
                    }
                }

                //use fomat selection parameters for prints
                // no column selection
                // application options 

                int printSeg = level2PrintSeg;		//app level 1
                // The print settings saved by LoadData are passed down unchanged.
                int printDetail = level2PrintDetail;//app level 1
                // accountCategory and legalLoc come from the clicked row and are handed to level
                // 3.
                string accountCategory = dr["SecAcctCat"].ToString().Trim();
                string legalLoc = dr["Code_0"].ToString().Trim();

                // Both branches append the same text: the parent transaction filter, then
                // sCodeIDf_0 equal to this row's Code_0.
                if (dr["Pseudo Close"].ToString().Trim() != "E")
                {
                    ibpClassWhere.AppendFormat(" {0} AND sCodeIDf_0 = '{1}' ", parentWhereTrans, EscapeLiteral(dr["Code_0"].ToString().Trim()));
                   
                }
                else
                {
                    ibpClassWhere.AppendFormat(" {0} AND sCodeIDf_0 = '{1}' ", parentWhereTrans, EscapeLiteral(dr["Code_0"].ToString().Trim()));
                }

                // use codes to constrain level 3
                if (inputData.detailDrillCodes.Length > 0)
                {
                    // Each detail drill code names a column of the clicked row, and a column
                    // missing from the row throws ArgumentException. Its value becomes an equality
                    // condition on classWhere and classWhereNoGL, unless it equals one of the two
                    // marker strings compared here, in which case nothing is added. Both branches
                    // add the same condition.
                    string[] ibpCodesByOrder = inputData.detailDrillCodes.ToString().Split(',');
                    for (int i = 0; i < ibpCodesByOrder.Length; i++)
                    {
                        string ibpCodeName = ibpCodesByOrder[i].Trim();
                        if (ibpCodeName.StartsWith("GrpCode_0") && dr[ibpCodeName].ToString().Trim() != "þ" && dr[ibpCodeName].ToString().Trim() != "Ã¾")
                        {
                            classWhere.AppendFormat(" AND {0} = '{1}' ", ibpCodeName, EscapeLiteral(dr[ibpCodeName].ToString().Trim()));
                            classWhereNoGL.AppendFormat(" AND {0} = '{1}' ", ibpCodeName, EscapeLiteral(dr[ibpCodeName].ToString().Trim()));
                        }
                        else if (!ibpCodeName.StartsWith("GrpCode_0") && dr[ibpCodeName].ToString().Trim() != "þ" && dr[ibpCodeName].ToString().Trim() != "Ã¾")
                        {
                            classWhere.AppendFormat(" AND {0} = '{1}' ", ibpCodeName, EscapeLiteral(dr[ibpCodeName].ToString().Trim()));
                            classWhereNoGL.AppendFormat(" AND {0} = '{1}' ", ibpCodeName, EscapeLiteral(dr[ibpCodeName].ToString().Trim()));
                        }
                    }
                }

                // 7-00124-91 ITG 4765 add IBP group code
                string levelGLCode = dr["Pseudo Close"].ToString().Trim();
                // Holds one condition at a time; it is cleared after each append.
                StringBuilder tmpIBPClassWhere = new StringBuilder();
                // Only entries of ibpCodesGrpOrd that start with an underscore produce filters and
                // joins here; all others are ignored in this loop.
                string[] ibpCodesGrp = inputData.ibpCodesGrpOrd.ToString().Split(',');
                for (int i = 0; i < ibpCodesGrp.Length; i++)
                {
                    string ibpCodeName = ibpCodesGrp[i].Trim();

                    // handle Application Object related filters used for drill Down (which in reality are all on tblGroup_[n])
                    if (ibpCodeName.StartsWith("_"))
                    {
                        // The join text " LEFT JOIN tblAcctCode_n " is looked for in the text of
                        // tempTableGuid and in joins already added. The join is appended only when
                        // it is absent from both, so each table is joined once per expansion.
                        StringBuilder sbJoinClause = new StringBuilder();
                        sbJoinClause.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", ibpCodeName[ibpCodeName.Length - 1]);
                        string sJoinClause = sbJoinClause.ToString();

                        bool bJoinClause = inputData.tempTableGuid.ToString().Contains(sJoinClause);
                        if (!bJoinClause)
                            bJoinClause = lastJoin.ToString().Contains(sJoinClause);

                        StringBuilder sbJoinClauseUDF = new StringBuilder();
                        // This search text has no trailing space, so it matches any existing join
                        // of that UDF table, whatever follows it.
                        sbJoinClauseUDF.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", ibpCodeName[ibpCodeName.Length - 1]);
                        string sJoinClauseUDF = sbJoinClauseUDF.ToString();

                        bool bJoinClauseUDF = inputData.tempTableGuid.ToString().Contains(sJoinClauseUDF);
                        if (!bJoinClauseUDF)
                            bJoinClauseUDF = lastJoin.ToString().Contains(sJoinClauseUDF);

                        if (!bJoinClause)
                        {
                            // The code table is joined on F1.Code_n, and its UDF table on sCodeID.
                            // Both join lists receive the same text.
                            lastJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", ibpCodeName[ibpCodeName.Length - 1]);
                            lastFullJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", ibpCodeName[ibpCodeName.Length - 1]);
                        }
                        if (!bJoinClauseUDF)
                        {
                            lastJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", ibpCodeName[ibpCodeName.Length - 1]);
                            lastFullJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", ibpCodeName[ibpCodeName.Length - 1]);
                        }

                        // The UDF column name is derived by replacing every underscore with 's'
                        // and then cutting the last two characters. Example: "_Region_3" becomes
                        // "sRegions3" and then "sRegion", giving " AND
                        // ISNULL(tblAcctCode_3_UDF.sRegion_udf, '') = 'v' ", where v is the row's
                        // "_Region_3" value.
                        tmpIBPClassWhere.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", ibpCodeName[ibpCodeName.Length - 1], ibpCodeName.Replace("_", "s").Remove(ibpCodeName.Length-2), EscapeLiteral(dr[ibpCodeName].ToString().Trim()));
                        // The condition joins ibpClassWhere, and the scratch builder is cleared
                        // for the next entry.
                        ibpClassWhere.Append(tmpIBPClassWhere.ToString());
                        tmpIBPClassWhere.Clear();
                    }
                }
                // The row's section type is passed to level 3.
                string sectionType = dr["SectionType"].ToString().Trim();
                // Only classWhere gets the Code_0 condition here; classWhereNoGL gets just the
                // parent clause without GL.
                classWhere.AppendFormat(" {0} AND Code_0 = '{1}' ", parentWhereClause, EscapeLiteral(dr["Code_0"].ToString().Trim()));
                classWhereNoGL.AppendFormat(" {0} ", parentWhereClauseNoGL);
                // All filters and joins are trimmed before they are handed to level 3.
                string lastJoinStr = lastJoin.ToString().Trim();
                string lastJoinFStr = lastFullJoin.ToString().Trim();
                string classWhereStr = classWhere.ToString().Trim();
                string classWhereNoGLStr = classWhereNoGL.ToString().Trim();
                string ibpClassWhereStr = ibpClassWhere.ToString().Trim();
                // Example ibpClassWhereStr == " AND  sCodeIDf_0 = '555-001-001'  AND ISNULL(tblAcctCode_1_UDF.Categorys_udf, '') = 'programs' " 
                // next use ibpClassWhereStr to filter all the records associated with this drill down group so that the sub-detail of the level 3 items can be
                // displayed correctly.
                SBalSheetLevel3 newLevel3 = new SBalSheetLevel3(dr["Code_0"].ToString().Trim(), inputData);
                // Level 3 receives every filter built above. Its result, either a view or null, is
                // cached under this row's position.
                dvArrDetail[nPosition] = newLevel3.LoadData (levelGLCode, ibpClassWhereStr, parentEncType, classWhereStr, classWhereNoGLStr, dr, lastJoinStr, lastJoinFStr, printSeg, printDetail, accountCategory, legalLoc, sectionType);
                // A null result marks the row as having no detail, so IsMasterRowEmpty reports it
                // empty from now on.
                if (dvArrDetail[nPosition] != null)
                    bDetailExists[nPosition] = true;
                // make this the fix for infinite recursion on returnng to level 2. 
                else
                    bDetailExists[nPosition] = false;

                // This is the same cached entry that later calls return.
                return dvArrDetail[nPosition];
            }
            else
                return dvArrDetail[nPosition];
        }


        // Signature change for C#.Net - Oct 2006
        bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
        {
            // The same position-to-row mapping as GetDetailList, so gridView and the row's
            // nPosition column are required here too.
            DataRow dr = gridView.GetDataRow(gridView.GetRowHandle(nPos));
            int nPosition = (int)dr["nPosition"];    // each level 2 row has a unique position

            if (bDetailExists != null)
                return !bDetailExists[nPosition];

            // Before any load has sized the arrays, rows are reported as not empty.
            return false;
        }

        // doubles single quotes so a value can be placed inside a quoted SQL string literal
        private static string EscapeLiteral(string value)
        {
            // Callers pass ToString() of row values, and DBNull gives an empty string, so value is
            // not null here. Example: "A'B" becomes "A''B", which stays whole inside the
            // surrounding quotes.
            return value.Replace("'", "''");
        }

    }
}
