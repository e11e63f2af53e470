/*
 * Two DataView subclasses fill their Tables from stored procedures and serve a DevExpress grid as
 * master-detail sources through IRelationList. STBNormLevel4 loads document rows with
 * spDrillDownTBNormDocument. When the grid expands one of its rows, it builds a WHERE text from
 * that row's code columns, the report filter, the effective date and the account type, and hands
 * it to a new STBNormLevel5, which loads transaction rows with spDrillDownTBNormTransaction. Both
 * classes share one STBNormInputBalances and keep per-row arrays that LoadData creates. So
 * LoadData must return rows before the grid asks for details, and Level4 also needs LevelGridView
 * set first.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.FinStmt;

namespace DRARIVEL.Acctg.MIPSMO.TBNormLevels;

/// <summary>
/// Upper grid level: one row per document. Each row has one child relation, and the STBNormLevel5
/// view fetched for a row is cached in the slot given by that row's nPosition value.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class STBNormLevel4 : DataView, IRelationList
{
    /// <summary>
    /// Write-only. GetDetailList and IsMasterRowEmpty use this view to turn a grid position into a
    /// DataRow, so it must be set before the grid expands anything.
    /// </summary>
    public GridView LevelGridView { set => gridView = value; }
    /// <summary>
    /// Holds the line type passed to the most recent LoadData call.
    /// </summary>
    private TBNormLineType recordType;
    /// <summary>
    /// The three arrays are created in LoadData with one slot per loaded row and are indexed by
    /// each row's nPosition column. bArrExpanded marks rows already fetched, bDetailExists answers
    /// IsMasterRowEmpty, and dvArrDetail caches the fetched child view, which may be null.
    /// </summary>
    private bool[]  bArrExpanded = null;
    private bool[]  bDetailExists = null;
    private DataView[]  dvArrDetail = null;
    private GridView gridView = null;
    private STBNormInputBalances inputData = null;
    private string glCode = "";
    /// <summary>
    /// Filled on the first read of ModuleList and then reused for the life of this object.
    /// </summary>
    private System.Collections.Specialized.StringCollection _moduleList = null;

    /// <summary>
    /// Keeps the shared input object. The table stays empty until LoadData fills it.
    /// </summary>
    public STBNormLevel4(STBNormInputBalances inputData)
    {
        this.inputData = inputData;
        Table = new DataTable("Level4");
    }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
    /// becomes O''Neil. A null value throws NullReferenceException.
    /// </summary>
    private static string SqlLiteral(string value)
    {
        return value.Replace("'", "''");
    }

    /// <summary>
    /// Each listed line type gets the same range, inputData.beginDate to inputData.endDate. For any
    /// type not listed, both ref arguments keep what the caller passed in; LoadData passes empty
    /// strings.
    /// </summary>
    private void GetDates(TBNormLineType nType, ref string fromDate, ref string toDate)
    {
        if(nType == TBNormLineType.CurEndBal)
        {
            fromDate = inputData.beginDate;
            toDate = inputData.endDate;
        }
        else if(nType == TBNormLineType.BeginningYearBalance)
        {
            fromDate = inputData.beginDate;
            toDate = inputData.endDate;
        }
        else if(nType == TBNormLineType.BeginningPeriodBalance)
        {
            fromDate = inputData.beginDate;
            toDate = inputData.endDate;
        }
        else if(nType == TBNormLineType.CurrentPeriodBalance)
        {
            fromDate = inputData.beginDate;
            toDate = inputData.endDate;
        }
        else if(nType == TBNormLineType.CurrentYear)
        {
            fromDate = inputData.beginDate;
            toDate = inputData.endDate;
        }
        else if(nType == TBNormLineType.PriorYear)
        {
            fromDate = inputData.beginDate;
            toDate = inputData.endDate;
        }
    }


    /// <summary>
    /// Runs spDrillDownTBNormDocument and adds its rows to Table. It returns this when Table has
    /// rows and null when it has none, so a caller can treat null as no detail. SqlDataAdapter.Fill
    /// appends to whatever Table already holds, so a second call on the same object adds rows to
    /// the first set.
    /// </summary>
    public DataView LoadData(TBNormLineType nType, string whereClause, string whereClauseNoGL,
                             string acctType)
    {
        recordType = nType;
        int curEndBal = (nType == TBNormLineType.BeginningYearBalance)   ? 1 : 0;
        int begYrBal  = (nType == TBNormLineType.BeginningPeriodBalance) ? 1 : 0;
        int begPrdBal = (nType == TBNormLineType.CurrentPeriodBalance)   ? 1 : 0;
        int curPrdBal = (nType == TBNormLineType.CurrentYear)            ? 1 : 0;
        int curYrBal  = (nType == TBNormLineType.PriorYear)              ? 1 : 0;
        int priorYrBal = (nType == TBNormLineType.CurEndBal) ? 1 : 0;

        // The using declaration disposes the connection on every way out of the method, including
        // the rethrow below.
        string connStr = Utils.GetConnectionString(this.inputData.ServerName,
                                                   this.inputData.DatabaseName,
                                                   this.inputData.IsClusterModeDatabase);
        using SqlConnection thisConnection = new SqlConnection(connStr);
        thisConnection.Open();
        if (thisConnection.State == ConnectionState.Open)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = thisConnection;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "spDrillDownTBNormDocument";
            // DeriveParameters asks the server for the procedure's parameter list, which costs an
            // extra round trip. Every name set below must be in that list, or the collection
            // indexer throws.
            SqlCommandBuilder.DeriveParameters(cmd);

            cmd.Parameters["@sReportMenu"].Value   = inputData.reportMenu;
            cmd.Parameters["@sSelCodeIBPRB"].Value = inputData.dlRawCodes;
            cmd.Parameters["@sSelCodeIBPRBGrp"].Value = inputData.dlRawCodesGrp;
            cmd.Parameters["@sWhere"].Value       = whereClause;
            cmd.Parameters["@sWhereNoGL"].Value    = whereClauseNoGL;
            cmd.Parameters["@sTableJoin"].Value     = inputData.dlGrpJoin;
            cmd.Parameters["@sReportWherePosted"].Value   = inputData.rptWherePosted;
            cmd.Parameters["@sReportWhereUnposted"].Value = inputData.rptWhereUnposted;
            cmd.Parameters["@sAcctType"].Value      = acctType;
            cmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;
            // Booleans go to the procedure as 1 or 0.
            cmd.Parameters["@nIncludeUnposted"].Value = (inputData.incUnposted) ? 1 : 0;
            cmd.Parameters["@nIncludeYEAdjust"].Value = (inputData.incYEAdjust) ? 1 : 0;
            cmd.Parameters["@dtmAcctBalBeg"].Value  = inputData.balBeginDate;
            cmd.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;

            string fromDate = "";
            string toDate   = "";
            // GetDates fills the range as strings. The server converts them into the dtmFrom and
            // dtmTo parameters.
            GetDates(nType,ref fromDate,ref toDate);
            SqlParameter paramFrom = cmd.Parameters["@dtmFrom"];
            paramFrom.Value = fromDate;
            SqlParameter paramTo   = cmd.Parameters["@dtmTo"];
            paramTo.Value = toDate;

            // These six selector values come from the matching inputData flags, not from nType, so
            // every line type sends the same selection.
            cmd.Parameters["@bCurEndBalSelect"].Value = (inputData.curEndBal) ? 1 : 0;
            cmd.Parameters["@bBegYrBalSelect"].Value  = (inputData.begYrBal) ? 1 : 0;
            cmd.Parameters["@bBegPrdBalSelect"].Value = (inputData.begPrdBal) ? 1 : 0;
            cmd.Parameters["@bCurPrdBalSelect"].Value = (inputData.curPrdBal) ? 1 : 0;
            cmd.Parameters["@bCurYrSelect"].Value    = (inputData.curYrBal) ? 1 : 0;
            cmd.Parameters["@bPriorYrSelect"].Value  = (inputData.priorYrBal) ? 1 : 0;

            SqlDataAdapter adapter = new SqlDataAdapter();
            adapter.SelectCommand = cmd;
            try
            {
                // A SqlException is shown in message boxes and traced, then swallowed, so the
                // method goes on with whatever rows Table holds. Any other exception is reported
                // the same way and then rethrown.
                adapter.Fill(Table);
            }
            catch (SqlException sqle)
            {
                Utils.TraceToConsole();
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                MessageBox.Show(sqle.Message);
                MessageBox.Show(sqle.StackTrace);
                System.Diagnostics.Trace.WriteLine(sqle.Message);
                System.Diagnostics.Trace.Unindent();
            }
            catch (System.Exception e)
            {
                Utils.TraceToConsole();
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);
                System.Diagnostics.Trace.WriteLine(e.Message);
                System.Diagnostics.Trace.Unindent();
                throw;
            }
            thisConnection.Close();

            // With no rows the arrays are not created here, and the method returns null further
            // down.
            if (Table.Rows.Count > 0)
            {
                bArrExpanded = new bool[Table.Rows.Count];
                bDetailExists = new bool[Table.Rows.Count];
                dvArrDetail = new DataView[Table.Rows.Count];

                for (int i = 0; i < Table.Rows.Count; i++)
                {
                    // Every row starts out marked as having detail, so the grid offers an
                    // expander. The real answer is only known once GetDetailList fetches that row.
                    bDetailExists[i] = true;
                    bArrExpanded[i] = false;
                }
            }
        }
        else
        {
            Utils.TraceToConsole();
            System.Diagnostics.Trace.AutoFlush = true;
            System.Diagnostics.Trace.Indent();
            MessageBox.Show("Unable to open the connection");
            System.Diagnostics.Trace.WriteLine("Unable to open the connection");
            System.Diagnostics.Trace.Unindent();
        }

        // Marks every column read-only, even when the connection did not open, so grid edits
        // cannot change loaded values.
        foreach (DataColumn column in Table.Columns)
        {
            column.ReadOnly = true;
        }

        if (Table.Rows.Count > 0)
        {
            return this;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// On the first read, queries the installed modules (ysnInstalled = 1) and stores each trimmed
    /// sModuleID in a StringCollection. Later reads return that cached list without querying. If
    /// the connection is not Open, an empty list is cached and returned.
    /// </summary>
    public System.Collections.Specialized.StringCollection ModuleList
    {
        get
        {
            if (_moduleList == null)
            {
                _moduleList = new System.Collections.Specialized.StringCollection();

                string connStr = Utils.GetConnectionString(this.inputData.ServerName,
                                                   this.inputData.DatabaseName,
                                                   this.inputData.IsClusterModeDatabase);
                using SqlConnection thisConnection = new SqlConnection(connStr);
                thisConnection.Open();
                if (thisConnection.State == ConnectionState.Open)
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = thisConnection;
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT sModuleID FROM tblModuleInfo WHERE ysnInstalled = 1";

                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // GetString throws on a NULL sModuleID.
                        _moduleList.Add(reader.GetString(0).Trim());
                    }
                    reader.Close();
                    thisConnection.Close();
                }
            }
            return _moduleList;
        }
    }

#region IRelationList Members

    string IRelationList.GetRelationName(int index, int relationIndex)
    {
        return "";
    }

    /// <summary>
    /// One relation per row, so every Level4 row can be expanded into its Level5 transactions.
    /// </summary>
    int IRelationList.RelationCount
    {
        get { return 1; }
    }

    /// <summary>
    /// nPos is a position in the grid. The DataRow is found through gridView's row handle, and the
    /// row's nPosition column picks the array slot. This keeps the cache tied to the data row
    /// rather than to its visible place, which changes when the grid is sorted. nPosition must lie
    /// between 0 and the loaded row count minus 1.
    /// </summary>
    System.Collections.IList IRelationList.GetDetailList(int nPos, int relationIndex)
    {
        bool bExpanded = false;
        DataRow drow = gridView.GetDataRow(gridView.GetRowHandle(nPos));
        int nPosition = (int)drow["nPosition"];

        if(bArrExpanded != null)
            bExpanded = bArrExpanded[nPosition];

        // The first call for a row builds the filter and fetches. Later calls return the cached
        // view, even when it is null.
        if(!bExpanded)
        {
            bArrExpanded[nPosition] = true;

            // Group codes not listed in the group should uses the detail drill codes
            StringBuilder localSB = new StringBuilder(this.inputData.ibpCodesGrpOrd);
            // The group-order codes come first and the detail drill codes follow, joined by a
            // comma. "Code_1,GrpCode_2" plus "_Abc_1" splits into three entries.
            if (this.inputData.detailDrillCodes.Length > 0)
            {
                if (localSB.Length > 0)
                    localSB.Append(",");
                localSB.Append(this.inputData.detailDrillCodes);
            }
            string[] detCodes = localSB.ToString().Split(',');

            StringBuilder sb = new StringBuilder();
            StringBuilder sbJoin = new StringBuilder();

            bool bExists = false;
            // Rows are only treated as NAE accounts when the grid has an AcctType column.
            GridColumn col = gridView.Columns.ColumnByFieldName("AcctType");
            if (col != null)
                bExists = true;

            // Each entry adds one AND-joined condition that ties the detail to this row's value.
            // Only the last character of the entry is used as the segment number. Entries that
            // start with none of Code_, GrpCode_ or _ add nothing.
            for (int i = 0; i < detCodes.Length; i++)
            {
                string code = detCodes[i].Trim();
                if(code.StartsWith("Code_"))
                {
                    if (sb.Length > 0)
                        sb.AppendFormat(" AND ");
                    string strCodeIDfx = string.Format("sCodeIDf_{0}", code[code.Length - 1]);
                    // Segments other than 0 always match the row's own sCodeIDf_n value. For
                    // segment 0, an NAE row matches any account whose type is NAE, REV, EXP or IFT
                    // instead of its own code.
                    if (strCodeIDfx.ToString().Trim() != "sCodeIDf_0")
                    {
                        sb.AppendFormat("sCodeIDf_{0} = '{1}' ", code[code.Length - 1], SqlLiteral(drow[strCodeIDfx].ToString().Trim()));
                    }
                    else if (strCodeIDfx.ToString().Trim() == "sCodeIDf_0")
                    {
                        if (bExists == true)
                        {
                            if (drow["AcctType"].ToString().Trim() != "NAE")
                            {
                                sb.AppendFormat("sCodeIDf_{0} = '{1}' ", code[code.Length - 1], SqlLiteral(drow[strCodeIDfx].ToString().Trim()));
                            }
                            else
                            {
                                sb.AppendFormat("tblAcctCode_0.sType IN ('NAE','REV','EXP','IFT') ");
                            }
                        }
                        else
                            sb.AppendFormat("sCodeIDf_{0} = '{1}' ", code[code.Length - 1], SqlLiteral(drow[strCodeIDfx].ToString().Trim()));
                    }
                }
                else if (code.StartsWith("GrpCode_"))
                {
                    if(sb.Length > 0)
                        sb.AppendFormat(" AND ");
                    string strCodeID = string.Format("GrpCode_{0}", code[code.Length-1]);
                    // Matches the group code held in this row's GrpCode_n column.
                    sb.AppendFormat("tblGroup_{0}.sGroupCodeID = '{1}' ", code[code.Length-1], SqlLiteral(drow[strCodeID].ToString().Trim()));
                }
                else if (code.StartsWith("_"))
                {
                    if(sb.Length > 0)
                        sb.AppendFormat(" AND ");
                    // Example: "_Abc_1" gives segment 1, and Replace turns it into "sAbcs1".
                    // Remove(4) cuts that to "sAbc", so the condition is
                    // ISNULL(tblAcctCode_1_UDF.sAbc_udf, '') = the row's "_Abc_1" value.
                    sb.AppendFormat("ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", code[code.Length-1], code.Replace("_","s").Remove(code.Length-2), SqlLiteral(drow[code].ToString().Trim()));

                    StringBuilder sbCode1 = new StringBuilder();
                    sbCode1.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", code[code.Length-1]);
                    string sCode1 = sbCode1.ToString();
                    // A join is added only if it is not already present, so several UDF entries on
                    // one segment do not repeat a table alias. The base-table check text ends in a
                    // space so it does not match the "_UDF" join. The base table is also looked
                    // for in inputData.dlGrpJoin.
                    bool bCode1 = sbJoin.ToString().Contains(sCode1);

                    if( !bCode1 )
                    {
                        bCode1 = this.inputData.dlGrpJoin.ToString().Contains(sCode1);
                    }

                    StringBuilder sbCode2 = new StringBuilder();
                    sbCode2.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", code[code.Length-1]);
                    string sCode2 = sbCode2.ToString();
                    bool bCode2 = sbJoin.ToString().Contains(sCode2);

                    if( !(bCode1) )
                    {
                        sbJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON tblDLTrans.sCodeIDf_{0} = tblAcctCode_{0}.sCodeID ",
                            code[code.Length-1]);
                    }

                    if( !(bCode2) )
                    {
                        sbJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ",
                            code[code.Length-1]);
                    }
                }
            }

            // for documents with the GL account level included
            string fromClause = sbJoin.ToString();
            // Both flags read conditions already in sb, so the segment 0 test and the account-type
            // test are not added twice.
            bool haveSegZero = sb.ToString().Contains("sCodeIDf_0");
            bool haveAcctType = sb.ToString().Contains("sType IN ('NAE','REV','EXP','IFT')");
            if( glCode.Length > 0 && !haveSegZero )
            {
                if (bExists == true)
                {
                    if (drow["AcctType"].ToString().Trim() != "NAE")
                    {
                        if (sb.Length > 0)
                            sb.AppendFormat(" AND ");
                        sb.AppendFormat("sCodeIDf_0 = '{0}' ", SqlLiteral(drow["sCodeIDf_0"].ToString().Trim()));
                    }
                    else if (drow["AcctType"].ToString().Trim() == "NAE" && !haveAcctType)
                    {
                        if (sb.Length > 0)
                            sb.AppendFormat(" AND ");
                        sb.Append(" tblAcctCode_0.sType IN ('NAE','REV','EXP','IFT') ");
                    }
                }
            }
            // Renames report filter columns to their s-prefixed names for this row only; inputData
            // keeps the report's own text for later expansions and loads.
            if (this.inputData.rptWherePosted.Length > 0)
            {
                // Contains and Replace are case-sensitive. Stage is renamed only where a dot comes
                // before it; the others are renamed wherever they appear. "t.Stage = 'X' AND
                // AcctNumber = '5'" becomes "t.sStage = 'X' AND sAcctNumber = '5'".
                bool haveStage = this.inputData.rptWherePosted.ToString().Contains("Stage");
                bool haveAcctNbr = this.inputData.rptWherePosted.ToString().Contains("AcctNumber");
                bool haveProjDir = this.inputData.rptWherePosted.ToString().Contains("ProjectDirector");
                bool haveAwardType = this.inputData.rptWherePosted.ToString().Contains("AwardType");
                bool haveGrantID = this.inputData.rptWherePosted.ToString().Contains("GrantID");
                bool haveSponsor = this.inputData.rptWherePosted.ToString().Contains("Sponsor");

                string strWherePosted = this.inputData.rptWherePosted.ToString().Trim();
                if (haveStage == true)
                    strWherePosted = strWherePosted.Replace(".Stage", ".sStage");
                if (haveAcctNbr == true)
                    strWherePosted = strWherePosted.Replace("AcctNumber", "sAcctNumber");
                if (haveProjDir == true)
                    strWherePosted = strWherePosted.Replace("ProjectDirector", "sProjectDirector");
                if (haveAwardType == true)
                    strWherePosted = strWherePosted.Replace("AwardType", "sAwardType");
                if (haveGrantID == true)
                    strWherePosted = strWherePosted.Replace("GrantID", "sGrantID");
                if (haveSponsor == true)
                    strWherePosted = strWherePosted.Replace("Sponsor", "sSponsor");

                // The filter is appended after the code conditions with no AND between them, so
                // its text has to start with its own connector whenever sb is not empty.
                sb.AppendFormat(" {0} ", strWherePosted.ToString().Trim());
            }
            // An AND is added whenever any condition comes before, so the date condition always
            // joins onto them.
            if( sb.Length > 0 )
                sb.AppendFormat(" AND ");
            // An empty or non-date Effective Date throws here. The date goes to the server as
            // yyyyMMdd, which it reads the same whatever its date format.
            DateTime localEffDate = Convert.ToDateTime(drow["Effective Date"].ToString().Trim());
            sb.AppendFormat(" dtmPostTo = '{0}' ", localEffDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));

            if (bExists == true)
            {
                // An NAE row also requires transactions that close to this row's sCodeIDf_0
                // account and have a segment 0 value.
                if (drow["AcctType"].ToString().Trim() == "NAE")
                {
                    sb.AppendFormat(" AND (ca.sCloseToGLIDf = '{0}') ", SqlLiteral(drow["sCodeIDf_0"].ToString().Trim()));
                    sb.Append(" AND dlt.sCodeIDf_0 IS NOT NULL ");
                }
            }

            // Strips the table prefix from the segment columns, e.g. "tblGLBLBalance.sCodeIDf_2 =
            // 'X'" becomes "sCodeIDf_2 = 'X'". inputData.ALSWhere itself is left as it was.
            string strALSWhere = this.inputData.ALSWhere.Replace("tblGLBLBalance.sCodeIDf_", "sCodeIDf_");

            string whereClause = sb.ToString();
            string docID = drow["dDocID"].ToString();
            // The cast throws if nPosted is DBNull or not an int.
            int    posted = (int)drow["nPosted"];
            // A new Level5 is built for each expanded row and shares inputData. Its view, or null,
            // is cached, and a null marks the row empty so IsMasterRowEmpty hides the expander
            // from then on.
            STBNormLevel5 stbNormLevel5 = new STBNormLevel5(this.inputData);
            dvArrDetail[nPosition] = stbNormLevel5.LoadData(docID,whereClause, strALSWhere, posted);

            if (dvArrDetail[nPosition] != null)
                bDetailExists[nPosition] = true;
            else
                bDetailExists[nPosition] = false;

            return dvArrDetail[nPosition];
        }
        else
            return dvArrDetail[nPosition];
    }

    /// <summary>
    /// Uses the same position-to-nPosition mapping as GetDetailList. Until LoadData has created the
    /// arrays, every row reports that it is not empty.
    /// </summary>
    bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
    {
        DataRow drow = gridView.GetDataRow(gridView.GetRowHandle(nPos));
        int nPosition = (int)drow["nPosition"];

        if(bDetailExists != null)
            return !bDetailExists[nPosition];
        else
            return false;
    }
#endregion
}

/// <summary>
/// Lowest level: the transactions of one document. RelationCount is 0, so the grid offers no
/// further expansion. The per-row arrays exist only to answer IRelationList.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class STBNormLevel5 : DataView, IRelationList
{
    private bool[]  bArrExpanded = null;
    private bool[]  bDetailExists = null;
    private DataView[]  dvArrDetail = null;
    private STBNormInputBalances inputData = null;

    public STBNormLevel5(STBNormInputBalances inputData)
    {
        this.inputData = inputData;
        Table = new DataTable("Level5");
    }

    /// <summary>
    /// Runs spDrillDownTBNormTransaction for one document with the filter text Level4 built and the
    /// ALS filter. It returns this when rows come back and null when none do. If the connection is
    /// not Open, it gives no message and returns null.
    /// </summary>
    public DataView LoadData(string docID, string whereClause, string strALSWhere, int nPosted)
    {
        string connStr = Utils.GetConnectionString(this.inputData.ServerName,
                                                   this.inputData.DatabaseName,
                                                   this.inputData.IsClusterModeDatabase);
        using SqlConnection thisConnection = new SqlConnection(connStr);
        thisConnection.Open();
        if (thisConnection.State == ConnectionState.Open)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = thisConnection;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "spDrillDownTBNormTransaction";
            SqlCommandBuilder.DeriveParameters(cmd);

            cmd.Parameters["@dDocID"].Value        = docID;
            cmd.Parameters["@sSelectTrans"].Value  = whereClause;
            cmd.Parameters["@sGrpJoin"].Value      = inputData.dlGrpJoin;
            cmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;
            cmd.Parameters["@sALSWhere"].Value     = strALSWhere;
            cmd.Parameters["@nPosted"].Value       = nPosted;

            SqlDataAdapter adapter = new SqlDataAdapter();
            adapter.SelectCommand = cmd;
            try
            {
                // Errors are handled as in Level4: a SqlException is shown and swallowed, and any
                // other exception is shown and rethrown.
                adapter.Fill(Table);
            }
            catch (SqlException sqle)
            {
                Utils.TraceToConsole();
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                MessageBox.Show(sqle.Message);
                MessageBox.Show(sqle.StackTrace);
                System.Diagnostics.Trace.WriteLine(sqle.Message);
                System.Diagnostics.Trace.Unindent();
            }
            catch (System.Exception e)
            {
                Utils.TraceToConsole();
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);
                System.Diagnostics.Trace.WriteLine(e.Message);
                System.Diagnostics.Trace.Unindent();
                throw;
            }
            thisConnection.Close();

            // With no rows the arrays are not created, and the method returns null below.
            if(Table.Rows.Count > 0)
            {
                bArrExpanded = new bool[Table.Rows.Count];
                bDetailExists = new bool[Table.Rows.Count];
                dvArrDetail = new DataView[Table.Rows.Count];

                for(int i = 0; i < Table.Rows.Count; i++)
                {
                    bDetailExists[i] = true;
                    bArrExpanded[i] = false;
                }
            }
        }

        // Columns are made read-only so grid edits cannot change loaded values.
        foreach (DataColumn column in Table.Columns)
        {
            column.ReadOnly = true;
        }

        if(Table.Rows.Count > 0)
        {
            return this;
        }
        else
        {
            return null;
        }
    }

#region IRelationList Members

    string IRelationList.GetRelationName(int index, int relationIndex)
    {
        return "";
    }

    int IRelationList.RelationCount
    {
        // No child relation, so rows at this level do not expand.
        get { return 0; }
    }

    /// <summary>
    /// Indexes the arrays straight by index, with no grid lookup. The first call for an index
    /// stores null and marks that row as having no detail, so the method returns null.
    /// </summary>
    System.Collections.IList IRelationList.GetDetailList(int index, int relationIndex)
    {
        bool bExpanded = false;

        if(bArrExpanded != null)
            bExpanded = bArrExpanded[index];

        if(!bExpanded)
        {
            bArrExpanded[index] = true;

            dvArrDetail[index] = null;

            if (dvArrDetail[index] != null)
                bDetailExists[index] = true;
            else
                bDetailExists[index] = false;

            return dvArrDetail[index];
        }
        else
            return dvArrDetail[index];
    }

    /// <summary>
    /// A row reports empty once GetDetailList has run for it. Before that, or before any rows were
    /// loaded, it reports not empty.
    /// </summary>
    bool IRelationList.IsMasterRowEmpty(int index, int relationIndex)
    {
        if(bDetailExists != null)
            return !bDetailExists[index];
        else
            return false;
    }
#endregion
}
