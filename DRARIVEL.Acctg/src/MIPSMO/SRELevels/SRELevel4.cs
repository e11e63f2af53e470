/*
 * Loads one drill-down level of a financial statement into a read-only DataView by running the
 * spDrillDownREDocument stored procedure, and acts as a DevExpress master-detail source for a
 * grid. LoadData chooses the date range and the actual/budget flags from the LineType, fills the
 * table, and sizes per-row arrays for expansion state and cached detail views. When the grid
 * expands a row, GetDetailList turns that row's code, group, UDF and grant values into a WHERE
 * clause and join text, then asks a new SRELevel5 for the transaction rows and caches the result.
 * LevelGridView must be set before any row is expanded, because both row lookups go through it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using DRARIVEL.Acctg.FinStmt;
using Microsoft.Data.SqlClient;

namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{
    /// <summary>
    /// The per-row arrays are indexed by the nPosition column the procedure returns, not by the
    /// grid's visible order, so each nPosition must fall between 0 and the loaded row count minus
    /// one.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SRELevel4 : DataView, IRelationList
    {
        /// <summary>
        /// Saved by LoadData and read again in GetDetailList, so the detail query uses the same
        /// date range as the rows of this level.
        /// </summary>
        private LineType recordType;
        /// <summary>
        /// Write-only, and GetDetailList and IsMasterRowEmpty both dereference the grid view, so it
        /// has to be assigned before the grid asks for any detail.
        /// </summary>
        public GridView LevelGridView
        {
            set { gridView = value; }
        }

        /// <summary>
        /// Expansion flag, detail-presence flag and cached detail view for each row; all three stay
        /// null until LoadData returns at least one row.
        /// </summary>
        private bool[] bArrExpanded = null;
        private bool[] bDetailExists = null;
        private DataView[] dvArrDetail = null;
        private GridView gridView = null;

        private SREInputDetails inputData = null;
        /// <summary>
        /// When this is non-empty, GetDetailList adds a segment 0 filter to any row whose clause
        /// does not already have one.
        /// </summary>
        private string glCode = "";
        private int level4PrintSeg = 0;

        /// <summary>
        /// Filled on first read of ModuleList and then reused for the life of the instance.
        /// </summary>
        private StringCollection _moduleList = null;

        public SRELevel4(string glCode, SREInputDetails inputData)
        {
            this.glCode = glCode;
            this.inputData = inputData;
            // The table starts empty; LoadData fills it in place and the DataView serves it to the
            // grid.
            this.Table = new DataTable("Level4");
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL quoted literal, e.g. a'b
        /// becomes a''b; null becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Current-year actuals and current-period budgets use beginDate to endDate, prior-year
        /// current period uses priorEndYr to throughDate, prior year uses priorBegYr to
        /// throughDate, YTD budgets run from currRptYrDate to endDate, and total budgets use
        /// budgetBeginDate to budgetEndDate. Any other LineType leaves all three arguments as the
        /// caller passed them.
        /// </summary>
        private void GetDates(LineType nType, ref string fromDate, ref string toDate, ref string curRptYrDate)
        {
            if (nType == LineType.CurrentYearCurrentPeriodActual)
            {
                fromDate = inputData.beginDate;
                toDate = inputData.endDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.CurrentYearActual)
            {
                fromDate = inputData.beginDate;
                toDate = inputData.endDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.BeginningPeriodActual)
            {
                fromDate = inputData.beginDate;
                toDate = inputData.endDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.PriorYearCurrentPeriodActual)
            {
                fromDate = inputData.priorEndYr;
                toDate = inputData.throughDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.PriorYearActual)
            {
                fromDate = inputData.priorBegYr;
                toDate = inputData.throughDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.CurrentPeriodOriginalBudget ||
                nType == LineType.CurrentPeriodBudgetRevisions ||
                nType == LineType.CurrentPeriodRevisedBudget)
            {
                fromDate = inputData.beginDate;
                toDate = inputData.endDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.YTDOriginalBudget ||
                nType == LineType.YTDBudgetRevisions ||
                nType == LineType.YTDRevisedBudget)
            {
                fromDate = inputData.currRptYrDate;
                toDate = inputData.endDate;
                curRptYrDate = inputData.currRptYrDate;
            }
            else if (nType == LineType.TotalOriginalBudget ||
                nType == LineType.TotalBudgetRevisions ||
                nType == LineType.TotalRevisedBudget)
            {
                fromDate = inputData.budgetBeginDate;
                toDate = inputData.budgetEndDate;
                curRptYrDate = inputData.currRptYrDate;
            }
        }
        /// <summary>
        /// Returns this view when the procedure yields rows and null otherwise. Fill adds to
        /// whatever the table already holds, because the table is not cleared first. A SqlException
        /// is shown and traced but not rethrown, so the method goes on and returns based on
        /// whatever rows were loaded; any other exception is rethrown after being shown.
        /// </summary>
        public DataView LoadData(LineType nType, int nFBCFSelected, string whereClause, string whereClauseNoGL, string joinGroupsUDFs, string rawCodesSegSub, int parentPrintSeg, string budgetVersion, string secAcctCatg)
        {
            level4PrintSeg = parentPrintSeg;
            this.recordType = nType;
            // Setup recordset for the record selected - {Actual, Budget, Variance} w. Currnet Year, Current
            // Prior Year, Beginning Period, & Prior Year Current Period and YTD, TOTAL Budget.
            int nActual = (nType == LineType.CurrentYearCurrentPeriodActual ||
                nType == LineType.CurrentYearActual ||
                nType == LineType.PriorYearCurrentPeriodActual ||
                nType == LineType.PriorYearActual ||
                nType == LineType.BeginningPeriodActual) ? 1 : 0;
            // Each of these flags is 1 for exactly one actual LineType and 0 for every other type.
            int nBegActual = (nType == LineType.BeginningPeriodActual) ? 1 : 0;
            int nCurPrdActual = (nType == LineType.CurrentYearCurrentPeriodActual) ? 1 : 0;
            int nCurYrActual = (nType == LineType.CurrentYearActual) ? 1 : 0;
            int nPriorYrCurPrdActual = (nType == LineType.PriorYearCurrentPeriodActual) ? 1 : 0;
            int nPriorYrActual = (nType == LineType.PriorYearActual) ? 1 : 0;
            // 0 for the three original-budget types and -1 for everything else, e.g.
            // YTDOriginalBudget gives 0 while YTDRevisedBudget or any actual type gives -1.
            int nBudget = (nType == LineType.CurrentPeriodOriginalBudget ||
                nType == LineType.YTDOriginalBudget ||
                nType == LineType.TotalOriginalBudget) ? 0 : -1;

            String strConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using SqlConnection sqlConn = new SqlConnection(strConn);
            sqlConn.Open();
            if (sqlConn.State == ConnectionState.Open)
            {
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "spDrillDownREDocument";
                // Fetches the procedure's parameter list from the server over the open connection,
                // so each name set below must exist in the procedure; looking up a name that is
                // not there throws.
                SqlCommandBuilder.DeriveParameters(sqlCmd);

                sqlCmd.Parameters["@sSelectCode"].Value = inputData.dlRawCodes;
                sqlCmd.Parameters["@sSelectCodeGrp"].Value = inputData.dlRawCodesGrp;

                sqlCmd.Parameters["@sSelectIBPUDF"].Value = inputData.ibpUDFCodes;
                sqlCmd.Parameters["@sSelectIBPUDFGrp"].Value = inputData.ibpUDFCodesGrp;

                sqlCmd.Parameters["@sTableJoin"].Value = joinGroupsUDFs;
                sqlCmd.Parameters["@sGrantAdminJoin"].Value = inputData.joinGrantAdmin;

                sqlCmd.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin;
                sqlCmd.Parameters["@sSubSeg"].Value = inputData.segSubCodes;
                sqlCmd.Parameters["@sSubSegTrans"].Value = inputData.segSubTrans;
                sqlCmd.Parameters["@sSubSegSegID"].Value = inputData.segSubSegID;

                sqlCmd.Parameters["@sWhere"].Value = whereClause;
                sqlCmd.Parameters["@sWhereNoGL"].Value = whereClauseNoGL;
                sqlCmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;

                // The boolean options go to the procedure as 1 or 0.
                sqlCmd.Parameters["@nIncludeUnposted"].Value = (inputData.incUnposted ? 1 : 0);
                sqlCmd.Parameters["@nIncludeEncumb"].Value = (inputData.incEncExp ? 1 : 0);
                sqlCmd.Parameters["@nIncludeYEAdjust"].Value = (inputData.incYEAdjust ? 1 : 0);
                sqlCmd.Parameters["@nRounding"].Value = (inputData.roundVal ? 1 : 0);
                sqlCmd.Parameters["@nFBCFSelected"].Value = nFBCFSelected;
                sqlCmd.Parameters["@sSecAcctCat"].Value = secAcctCatg;

                sqlCmd.Parameters["@sFSReport"].Value = inputData.formatType;
                sqlCmd.Parameters["@sFormatName"].Value = inputData.formatName;
                sqlCmd.Parameters["@sReportWhere"].Value = inputData.rptWhere;

                string fromDate = "";
                string toDate = "";
                string curRptYrDate = "";
                // Must run before the date parameters are set; an unmatched LineType leaves all
                // three dates as empty strings.
                GetDates(nType, ref fromDate, ref toDate, ref curRptYrDate);

                // The balance begin date is the same for every LineType.
                sqlCmd.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;
                sqlCmd.Parameters["@dtmCurRptYrBeg"].Value = curRptYrDate;
                sqlCmd.Parameters["@dtmFrom"].Value = fromDate;
                sqlCmd.Parameters["@dtmTo"].Value = toDate;

                sqlCmd.Parameters["@nActual"].Value = nActual;
                sqlCmd.Parameters["@nBegPrdAct"].Value = nBegActual;
                sqlCmd.Parameters["@nCurPrdAct"].Value = nCurPrdActual;
                sqlCmd.Parameters["@nCurYrAct"].Value = nCurYrActual;
                sqlCmd.Parameters["@nPriorYrCurPrdAct"].Value = nPriorYrCurPrdActual;
                sqlCmd.Parameters["@nPriorYrAct"].Value = nPriorYrActual;
                sqlCmd.Parameters["@nBudget"].Value = nBudget; // Revisions or Original Budget

                sqlCmd.Parameters["@sBudgetVersion"].Value = budgetVersion; // Budget Version

                SqlDataAdapter sqlAdap = new SqlDataAdapter();
                sqlAdap.SelectCommand = sqlCmd;
                try
                {
                    // A failure partway through can leave some rows already in the table.
                    sqlAdap.Fill(this.Table);
                }
                catch (SqlException exceptionsql)
                {
                    // SQL errors are shown to the user and traced, and execution then continues
                    // with the connection close and row count check below.
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(exceptionsql.Message);
                    MessageBox.Show(exceptionsql.StackTrace);
                    Trace.WriteLine(exceptionsql.Message);
                    Trace.Unindent();
                }
                catch (Exception exception)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(exception.Message);
                    MessageBox.Show(exception.StackTrace);
                    Trace.WriteLine(exception.Message);
                    Trace.Unindent();
                    // Non-SQL errors leave the method after being shown, keeping their original
                    // stack trace.
                    throw;
                }
                sqlConn.Close();

                // When no rows come back the arrays are left as they were, which is null on a
                // first load, and IsMasterRowEmpty then answers false.
                if (this.Table.Rows.Count > 0)
                {
                    bArrExpanded = new bool[this.Table.Rows.Count];
                    bDetailExists = new bool[this.Table.Rows.Count];
                    this.dvArrDetail = new DataView[this.Table.Rows.Count];

                    for (int i = 0; i < this.Table.Rows.Count; i++)
                    {
                        // Each row starts out presumed to have detail so the grid offers to expand
                        // it; the first expansion records whether detail really exists.
                        bDetailExists[i] = true;
                        bArrExpanded[i] = false;
                    }
                }
            }
            // Marking every column read-only keeps grid edits from changing the loaded rows.
            foreach (DataColumn column in this.Table.Columns)
                column.ReadOnly = true;

            if (this.Table.Rows.Count > 0) return this;
            else return null;
        }

        /// <summary>
        /// Queries the installed module IDs once, trims each one, and caches the collection; if the
        /// connection does not open, the empty collection is cached and returned from then on.
        /// </summary>
        public StringCollection ModuleList
        {
            get
            {
                if (_moduleList == null)
                {
                    _moduleList = new StringCollection();
                    string strConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
                    using SqlConnection sqlConn = new SqlConnection(strConn);
                    sqlConn.Open();
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        SqlCommand sqlCmd = new SqlCommand();
                        sqlCmd.Connection = sqlConn;
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.CommandText = "SELECT sModuleID FROM tblModuleInfo WHERE ysnInstalled = 1";
                        SqlDataReader sqlRdr = sqlCmd.ExecuteReader();
                        while (sqlRdr.Read())
                        {
                            _moduleList.Add(sqlRdr.GetString(0).Trim());
                        }
                        sqlRdr.Close();
                        sqlConn.Close();
                    }
                }
                return _moduleList;
            }
        }

        /// <summary>
        /// The single relation has an empty name.
        /// </summary>
        string IRelationList.GetRelationName(int index, int relationIndex)
        {
            return "";
        }
        /// <summary>
        /// Each row has exactly one detail relation, the SRELevel5 transaction list.
        /// </summary>
        int IRelationList.RelationCount
        {
            get { return 1; }
        }
        /// <summary>
        /// Maps the grid position to its data row through a row handle, then uses that row's
        /// nPosition as the cache slot. The first expansion builds the detail query and stores the
        /// result, null included; later expansions return the stored result without querying again.
        /// </summary>
        IList IRelationList.GetDetailList(int nPos, int relationIndex)
        {
            bool bExpanded = false;
            DataRow row = this.gridView.GetDataRow(this.gridView.GetRowHandle(nPos));
            int recordPos = (int)row["nPosition"];

            if (bArrExpanded != null)
                bExpanded = (bool)bArrExpanded[recordPos];

            if (!bExpanded)
            {
                bArrExpanded[recordPos] = true;
                // Starts from the ordered GL group code list and appends detailDrillCodes after a
                // comma when both lists are non-empty.
                StringBuilder sb = new StringBuilder(inputData.ibpCodesGrpOrd); // using GL Grp Codes list ordered
                if (inputData.detailDrillCodes.Length > 0)
                {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(inputData.detailDrillCodes);
                }

                // Empty tokens, e.g. from a trailing comma, match no branch below and add nothing.
                string[] rgstrCodes = sb.ToString().Split(',');

                StringBuilder sbWhere = new StringBuilder();
                StringBuilder sbJoin = new StringBuilder();
                for (int i = 0; i < rgstrCodes.Length; ++i)
                {
                    string strCode = rgstrCodes[i].Trim();
                    // Only the token's last character is taken as the segment, e.g. Code_3 reads
                    // column sCodeIDf_3 and adds sCodeIDf_3 = '<that value>'.
                    if (strCode.StartsWith("Code_"))
                    {
                        if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                        string gridColumnName = string.Format("sCodeIDf_{0}", strCode[strCode.Length - 1]);
                        // Segment 0 is handled separately because FB rows filter it by account
                        // type instead of by the row's code.
                        if (gridColumnName.ToString().Trim() != "sCodeIDf_0")
                        {
                            sbWhere.AppendFormat("sCodeIDf_{0} = '{1}' ", strCode[strCode.Length - 1], EscapeSqlLiteral(row[gridColumnName].ToString().Trim()));
                        }
                        else if (gridColumnName.ToString().Trim() == "sCodeIDf_0")
                        {
                            // for FB FS, AcctCode 0 should be filter on their specific types
                            if (row["SecAcctCat"].ToString().Trim() != "FB")
                            {
                                sbWhere.AppendFormat("sCodeIDf_{0} = '{1}' ", strCode[strCode.Length - 1], EscapeSqlLiteral(row[gridColumnName].ToString().Trim()));
                            }
                            else
                            {
                                sbWhere.Append("tblAcctCode_0.sType IN ('NAE','REV','EXP','IFT') ");
                            }
                        }
                    }
                    else if (strCode.StartsWith("GrpCode_"))
                    {
                        if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                        // For example GrpCode_2 filters tblGroup_2.sGroupCodeID by the row's
                        // GrpCode_2 value.
                        string colName = string.Format("GrpCode_{0}", strCode[strCode.Length - 1]);
                        sbWhere.AppendFormat("tblGroup_{0}.sGroupCodeID = '{1}' ", strCode[strCode.Length - 1], EscapeSqlLiteral(row[colName].ToString().Trim()));
                    }
                    else if (strCode.StartsWith("_"))
                    {
                        if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                        // Tokens starting with an underscore name UDF columns: every underscore
                        // becomes s and the last two characters are dropped. Trace: _Area_1
                        // becomes sAreas1, then sArea, giving ISNULL(tblAcctCode_1_UDF.sArea_udf,
                        // '') = '<row["_Area_1"]>'.
                        sbWhere.AppendFormat("ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", strCode[strCode.Length - 1], strCode.Replace("_", "s").Remove(strCode.Length - 2), EscapeSqlLiteral(row[strCode].ToString().Trim()));

                        StringBuilder sbTableName = new StringBuilder();
                        sbTableName.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", strCode[strCode.Length - 1]);
                        String sTableName = sbTableName.ToString();
                        // The trailing space in the search text keeps a tblAcctCode_N_UDF join
                        // from counting as a tblAcctCode_N join; the group-set joins are checked
                        // too, so a table already joined there is not joined again.
                        bool joinAlreadyExist = sbJoin.ToString().Contains(sTableName);
                        if (!joinAlreadyExist)
                            joinAlreadyExist = inputData.dlGrpJoin.ToString().Contains(sTableName);

                        StringBuilder sbUDFName = new StringBuilder();
                        sbUDFName.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", strCode[strCode.Length - 1]);
                        string sUDFName = sbUDFName.ToString();
                        // The UDF join is checked only against joins added in this loop, so
                        // several UDF tokens on one segment add it once.
                        bool udfNameAlreadyExist = sbJoin.ToString().Contains(sUDFName);

                        if (!joinAlreadyExist)
                        {
                            // The base table join comes first because the UDF join's ON clause
                            // refers to tblAcctCode_N.
                            sbJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON tblDLTrans.sCodeIDf_{0} = tblAcctCode_{0}.sCodeID ", strCode[strCode.Length - 1]);
                        }
                        if (!udfNameAlreadyExist)
                        {
                            sbJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", strCode[strCode.Length - 1]);
                        }
                    }
                    else if (strCode.Length > 0 && !strCode.StartsWith("_"))
                    {
                        // Any other non-empty token is a grant-management field: names starting
                        // with Stage, AwardNumber, ProjectDirector, AwardType, GrantorID or
                        // Sponsor are mapped to their database columns, others are used as the
                        // column name unchanged, while the value always comes from the row column
                        // named by the original token.
                        if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                        string strCodeVal = strCode.ToString().Trim();
                        if (strCodeVal.StartsWith("Stage"))
                            strCodeVal = "sStage";
                        else if (strCodeVal.StartsWith("AwardNumber"))
                            strCodeVal = "sAcctNumber";
                        else if (strCodeVal.StartsWith("ProjectDirector"))
                            strCodeVal = "sProjectDirector";
                        else if (strCodeVal.StartsWith("AwardType"))
                            strCodeVal = "sAwardType";
                        else if (strCodeVal.StartsWith("GrantorID"))
                            strCodeVal = "sGrantID";
                        else if (strCodeVal.StartsWith("Sponsor"))
                            strCodeVal = "sSponsor";
                        sbWhere.AppendFormat("ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", strCodeVal, EscapeSqlLiteral(row[strCode].ToString().Trim()));
                    }
                }
                // The cast requires nPosted to be an int column in the row; it is passed on to the
                // transaction query.
                int nPosted = (int)row["nPosted"];
                string joinUDF = sbJoin.ToString();

                // When a sub-segment selection exists, the detail is narrowed to the row's
                // sub-segment value as well.
                if (inputData.segSubCodes.Trim().Length > 0)
                {
                    if (inputData.segSubCodes.StartsWith("Code_"))
                    {
                        string rowSegIDCode = string.Format("sCodeIDf_{0}", inputData.segSubSegID);
                        sbWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[rowSegIDCode].ToString().Trim()));
                    }
                    else if (inputData.segSubCodes.StartsWith("GrpCode_"))
                    {
                        // For a group selection both the group code and the row's segment code are
                        // matched, the segment column being picked by the last character of
                        // segSubCodes.
                        sbWhere.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[inputData.segSubCodes].ToString().Trim()));
                        string rowSegIDCode = string.Format("sCodeIDf_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
                        sbWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[rowSegIDCode].ToString().Trim()));
                    }
                }

                // Both checks are substring tests on the clause built so far, so any earlier
                // segment 0 filter or type list counts.
                bool resultAcctCodeZero = sbWhere.ToString().Contains("sCodeIDf_0");
                bool resultForTypesAcctZero = sbWhere.ToString().Contains("sType IN ('NAE','REV','EXP','IFT')");
                // When a GL code is set and segment 0 is not yet filtered, non-FB rows match the
                // row's own segment 0 code and FB rows match the account-type list, unless that
                // list is already there.
                if (glCode.Length > 0 && !resultAcctCodeZero)
                {
                    // for FB FS, AcctCode 0 should be filter on their specific types
                    if (row["SecAcctCat"].ToString().Trim() != "FB")
                    {
                        if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                        sbWhere.AppendFormat("sCodeIDf_0 = '{0}' ", EscapeSqlLiteral(row["sCodeIDf_0"].ToString().Trim()));
                    }
                    else if ((row["SecAcctCat"].ToString().Trim() == "FB") && (!resultForTypesAcctZero))
                    {
                        // for funcional budget FS, AcctCode 0 should be filter on their specific types
                        if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                        sbWhere.Append(" tblAcctCode_0.sType IN ('NAE','REV','EXP','IFT') ");
                    }
                }

                // to handle format name in crystal report
                if (inputData.rptWhere.Length > 0)
                {
                    // replace format name with db field name
                    bool StageResult = inputData.rptWhere.ToString().Contains("Stage");
                    bool AcctNumberResult = inputData.rptWhere.ToString().Contains("AcctNumber");
                    bool ProjectDirectorResult = inputData.rptWhere.ToString().Contains("ProjectDirector");
                    bool AwardTypeResult = inputData.rptWhere.ToString().Contains("AwardType");
                    bool GrantorIDResult = inputData.rptWhere.ToString().Contains("GrantID");
                    bool SponsorResult = inputData.rptWhere.ToString().Contains("Sponsor");

                    // Field names from the report format are rewritten to database column names,
                    // e.g. .Stage becomes .sStage; Stage is only replaced after a dot.
                    string rptWhereResult = inputData.rptWhere.ToString().Trim();
                    if (StageResult)
                        rptWhereResult = rptWhereResult.Replace(".Stage", ".sStage");
                    if (AcctNumberResult)
                        rptWhereResult = rptWhereResult.Replace("AcctNumber", "sAcctNumber");
                    if (ProjectDirectorResult)
                        rptWhereResult = rptWhereResult.Replace("ProjectDirector", "sProjectDirector");
                    if (AwardTypeResult)
                        rptWhereResult = rptWhereResult.Replace("AwardType", "sAwardType");
                    if (GrantorIDResult)
                        rptWhereResult = rptWhereResult.Replace("GrantID", "sGrantID");
                    if (SponsorResult)
                        rptWhereResult = rptWhereResult.Replace("Sponsor", "sSponsor");

                    // The result stays local, so each expansion starts from the report's own text.
                    // This is appended with no connector, so when sbWhere is not empty, rptWhere
                    // must begin with its own AND.
                    sbWhere.AppendFormat(" {0} ", rptWhereResult.ToString().Trim());
                }

                if (sbWhere.Length > 0) sbWhere.AppendFormat(" AND ");
                // "Effective Date" must parse as a date; an empty or DBNull value throws
                // FormatException. The parse uses the current culture; the date goes to the server
                // as yyyyMMdd, which it reads the same whatever its date format.
                DateTime final = Convert.ToDateTime(row["Effective Date"].ToString().Trim());
                sbWhere.AppendFormat(" dtmPostTo = '{0}' ", final.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));

                // FB and LF rows also match their trigger GL or no trigger at all, and refer to
                // the aliases ca and FSGL, so the clause only works inside a query that defines
                // them.
                if (row["SecAcctCat"].ToString().Trim() == "FB" || row["SecAcctCat"].ToString().Trim() == "LF")
                {
                    sbWhere.AppendFormat(" AND (ca.sTriggerGLID = '{0}' OR ca.sTriggerGLID IS NULL) ", EscapeSqlLiteral(row["sCodeIDf_0"].ToString().Trim()));
                    sbWhere.Append(" AND FSGL.sCodeID_0 IS NOT NULL ");
                }

                // Drops the tblGLBLBalance. prefix so the segment columns in the ALS restrictions
                // are left as bare sCodeIDf_N names.
                string strALSWhere = inputData.ALSWhere.Replace("tblGLBLBalance.sCodeIDf_", "sCodeIDf_");
                string sectionwhere = sbWhere.ToString();
                //doc id column added in spDrillDownREDocument
                string v_DocID = row["dDocID"].ToString();
                string sect_acctcat = row["SecAcctCat"].ToString().Trim();
                string fromDate = "";
                string toDate = "";
                string curRptYrDate = "";
                // Uses the LineType saved by LoadData, so the detail dates match this level's.
                GetDates(this.recordType, ref fromDate, ref toDate, ref curRptYrDate);

                // A new SRELevel5 is created per expansion; the view it returns is what the cache
                // holds.
                SRELevel5 vLevel5 = new SRELevel5(inputData);
                dvArrDetail[recordPos] = vLevel5.LoadData(v_DocID, row["sRecordType"].ToString(), fromDate, toDate, sectionwhere, strALSWhere, joinUDF, sect_acctcat, nPosted);

                // A null result marks the row empty, so IsMasterRowEmpty reports it as having no
                // detail.
                if (dvArrDetail[recordPos] != null) bDetailExists[recordPos] = true;
                else bDetailExists[recordPos] = false;

                return dvArrDetail[recordPos];
            }
            else
                return dvArrDetail[recordPos]; // already drilled
        }


        /// <summary>
        /// Returns false before any rows are loaded; afterwards it answers from the row's nPosition
        /// slot, which stays true until that row is expanded.
        /// </summary>
        bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
        {
            DataRow row = this.gridView.GetDataRow(this.gridView.GetRowHandle(nPos));
            int recordPos = (int)row["nPosition"];
            if (bDetailExists != null)
                return !bDetailExists[recordPos];
            else return false;
        }
    }

}
