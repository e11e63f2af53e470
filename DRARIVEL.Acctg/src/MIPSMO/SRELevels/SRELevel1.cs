/*
 * Loads the top-level rows of a drill-down grid from the stored procedure spDrillDownREDetail into
 * its own DataTable, and serves as the DevExpress IRelationList that lets each master row expand
 * into a detail list. LoadData must run first. It fills the table, optionally rounds decimal
 * cells, and sizes three per-row arrays that GetDetailList and IsMasterRowEmpty index by each
 * row's nPosition value. On a row's first expansion, GetDetailList builds two WHERE fragments and
 * join strings from that row's cells and inputData. It hands them to SRELevel2 or SRELevel3,
 * caches the returned view and records whether it was null. Later expansions return the cached
 * view, and IsMasterRowEmpty reports rows whose detail load came back null.
 */
using DRARIVEL.Acctg.FinStmt;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Data;
using System.Collections;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{
    /// <summary>
    /// Acts both as the DataView the grid binds to and as the relation source the grid asks for
    /// detail rows, with exactly one relation per master row.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SRELevel1 : System.Data.DataView, DevExpress.Data.IRelationList
    {
        #region | Private Member Variables |

        /// <summary>
        /// Used to turn a visible row index into its DataRow; the setter lets the caller replace it
        /// after construction.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        public GridView LevelGridView { set { this.gridView = value; } }
        /// <summary>
        /// One slot per loaded row, indexed by the row's nPosition value, so nPosition must lie
        /// between 0 and Rows.Count - 1. A slot stays true until that row's detail load returns
        /// null.
        /// </summary>
        private bool[] bDetailExists = null;
        /// <summary>
        /// Records whether GetDetailList has already built a row's detail; stays null until
        /// LoadData finds at least one row.
        /// </summary>
        private bool[] bArrExpanded = null;
        /// <summary>
        /// Cached detail views per row; an entry stays null when the detail load found nothing or
        /// the row was never expanded.
        /// </summary>
        private DataView[] dvArrDetail = null;
        /// <summary>
        /// Shared with the detail levels and changed here: LoadData rewrites rptWhere and
        /// GetDetailList can clear glPresent, so those changes are seen by every later user of the
        /// same object.
        /// </summary>
        SREInputDetails inputData = null;

        #endregion					// #region Private Member Variables Ends

        public SRELevel1(SREInputDetails inputData, GridView gridView)
        {
            this.inputData = inputData;
            this.gridView = gridView;
            Initialize();
        }

        void Initialize()
        {
            // Assigning Table makes this DataView present the rows that LoadData fills into the
            // table named Level1.
            Table = new DataTable("Level1");
        }

        /// <summary>
        /// Doubles each single quote so a cell value can sit inside a quoted T-SQL literal, e.g.
        /// O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns this view when the procedure yields at least one row, otherwise null. The
        /// per-row arrays are allocated only in the non-empty case.
        /// </summary>
        public DataView LoadData()
        {
            string conString = DRARIVEL.Acctg.FinStmt.Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using SqlConnection conn = new SqlConnection(conString);
            conn.Open();
            if (conn.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spDrillDownREDetail";
                // DeriveParameters asks the server for the procedure's parameter list, so every
                // name set below must exist there, or the collection indexer throws.
                SqlCommandBuilder.DeriveParameters(cmd);

                cmd.Parameters["@sSelectIBPList"].Value = inputData.ibpCodes;
                cmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrp;
                cmd.Parameters["@sSelectIBPListGrpOrd"].Value = inputData.ibpCodesGrpOrd;
                cmd.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql;
                cmd.Parameters["@sSelectDetailList"].Value = inputData.detailCodes;
                cmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;    // drill down grouping
                cmd.Parameters["@sSelectDetailListGrpOrd"].Value = inputData.detailCodesGrpOrd;    // drill down grouping

                // drill down grouping of accts which has FSAccountLevel = "D" but do not have GL balance.
                cmd.Parameters["@sSelectDetailNoGL"].Value = inputData.detailCodesGrpNoGL;
                cmd.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;  // string for multiple codes

                cmd.Parameters["@sTableJoins"].Value = inputData.tblJoinFirst;
                cmd.Parameters["@nFSLevel"].Value = inputData.fsLevel;
                cmd.Parameters["@sSubSeg"].Value = inputData.segTemp;
                cmd.Parameters["@IsModern"].Value = 0;
                cmd.Parameters["@sWhereNumSuppZero"].Value = inputData.numericSuppZero;

                //Query the DB by passing the reportWhere in stored procedure
                if (inputData.rptWhere.Length > 0)
                {
                    bool stageSearch;

                    bool acctNoSearch;
                    bool projectDirSearch;
                    bool awardTypeSearch;
                    bool grantIDSearch;
                    bool sponsorSearch;

                    // The flags are read from rptNoGrpWhere but the renames are applied to
                    // rptWhere. For example, "F1.Stage = 'A'" becomes "F1.sStage = 'A'" when
                    // rptNoGrpWhere mentions Stage. Only Stage is matched with its leading dot;
                    // the other names are plain substring replacements.
                    stageSearch = inputData.rptNoGrpWhere.ToString().Contains("Stage");

                    acctNoSearch = inputData.rptNoGrpWhere.ToString().Contains("AcctNumber");
                    projectDirSearch = inputData.rptNoGrpWhere.ToString().Contains("ProjectDirector");
                    awardTypeSearch = inputData.rptNoGrpWhere.ToString().Contains("AwardType");
                    grantIDSearch = inputData.rptNoGrpWhere.ToString().Contains("GrantID");
                    sponsorSearch = inputData.rptNoGrpWhere.ToString().Contains("Sponsor");

                    string subValue;
                    subValue = inputData.rptWhere.ToString().Trim();

                    if (stageSearch)
                        subValue = subValue.Replace(".Stage", ".sStage");

                    if (acctNoSearch)
                        subValue = subValue.Replace("AcctNumber", "sAcctNumber");

                    if (projectDirSearch)
                        subValue = subValue.Replace("ProjectDirector", "sProjectDirector");

                    if (awardTypeSearch)
                        subValue = subValue.Replace("AwardType", "sAwardType");

                    if (grantIDSearch)
                        subValue = subValue.Replace("GrantID", "sGrantID");

                    if (sponsorSearch)
                        subValue = subValue.Replace("Sponsor", "sSponsor");

                    // Written back to the shared inputData, so the renamed clause persists after
                    // this call and is the value passed as @sReportWhere.
                    inputData.rptWhere = subValue.ToString().Trim();
                }

                cmd.Parameters["@sReportWhere"].Value = inputData.rptWhere;

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                try
                {
                    // Fill creates the columns from the result set and appends the rows to Table.
                    da.Fill(Table);
                }
                catch (SqlException sqlError)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(sqlError.Message);
                    MessageBox.Show(sqlError.StackTrace);
                    Trace.WriteLine(sqlError.Message);
                    Trace.Unindent();
                }
                catch (Exception exp)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(exp.Message);
                    MessageBox.Show(exp.StackTrace);
                    Trace.WriteLine(exp.Message);
                    Trace.Unindent();
                    throw;
                }
                conn.Close();

                //Round the decimal values when rounding is requested
                if (Table.Rows.Count > 0)
                {
                    // decimal.Round to 0 places rounds midpoints to even, so 2.5 becomes 2 and 3.5
                    // becomes 4. Null decimal cells stay null.
                    if (inputData.roundVal)
                    {
                        // Every decimal column in every row is rounded in place before the columns
                        // are made read-only further down.
                        foreach (DataRow dr in Table.Rows)
                        {
                            foreach (DataColumn dc in Table.Columns)
                            {
                                    if (dc.DataType == typeof(decimal) && dr[dc] != DBNull.Value)
                                    {
                                        dr[dc] = decimal.Round(Convert.ToDecimal(dr[dc]), 0);
                                    }
                            }
                        }
                    }
                    // All three arrays have one slot per row, matching the range that nPosition is
                    // expected to cover.
                    dvArrDetail = new DataView[Table.Rows.Count];
                    bDetailExists = new bool[Table.Rows.Count];
                    bArrExpanded = new bool[Table.Rows.Count];
                    for (Int32 cnt = 0; cnt < Table.Rows.Count; cnt++)
                    {
                        // Starting true means IsMasterRowEmpty reports every row as expandable
                        // until its detail has actually been tried.
                        bDetailExists[cnt] = true;  //set all details true initially
                        bArrExpanded[cnt] = false;  //set all group status as unexpanded
                    }
                }
            }
            else
            {
                Utils.TraceToConsole();
                Trace.AutoFlush = true;
                Trace.Indent();
                MessageBox.Show("Unable to open the connection");
                Trace.WriteLine("Unable to open the connection");
                Trace.Unindent();
            }
            // Runs even when the connection did not open, in which case Table has no columns yet.
            foreach (DataColumn dc in Table.Columns)
                dc.ReadOnly = true;

            if (Table.Rows.Count > 0)
                return this;
            else
                return null;
        }

        /// <summary>
        /// An empty name is returned for every row and relation.
        /// </summary>
        string DevExpress.Data.IRelationList.GetRelationName(int index, int relationIndex)
        {
            return "";
        }

        /// <summary>
        /// Each master row exposes a single detail relation.
        /// </summary>
        int DevExpress.Data.IRelationList.RelationCount
        {
            get
            {
                return 1;
            }
        }


        /// <summary>
        /// The grid's index is mapped through a row handle to the DataRow, and nPosition picks the
        /// array slot. The first call for a slot builds and caches the detail; later calls return
        /// the cache. It depends on LoadData having allocated the arrays, since bArrExpanded is
        /// written below without a null check.
        /// </summary>
        IList DevExpress.Data.IRelationList.GetDetailList(int index, int relationIndex)
        {
            bool bExpanded = false;
            bool bGroupCode = false;
            DataRow dr = gridView.GetDataRow(gridView.GetRowHandle(index));
            Int32 count = (int)dr["nPosition"];
            if (bArrExpanded != null)
                bExpanded = bArrExpanded[count];
            // Rows whose Title contains "display too many items" are treated as already expanded,
            // so no query is built and the cached slot, normally null, is returned.
            bool bLV = dr["Title"].ToString().Contains("display too many items");
            if (bLV)
                bExpanded = true;
            if (bExpanded == false)
            {
                // When the result set has no Code_0 column, glPresent is cleared on the shared
                // inputData, which changes this and every later expansion.
                if (inputData.glPresent)
                {
                    if (!Table.Columns.Contains("Code_0"))
                        inputData.glPresent = false;
                }
                // The slot is marked expanded before the load, so if the load throws, later
                // expansions return the cached entry without retrying.
                bArrExpanded[count] = true;
                // The filter columns are ibpCodesGrpOrd followed by detailDrillCodes. For example,
                // "Code_1,GrpCode_0" plus "_3" gives "Code_1,GrpCode_0,_3".
                StringBuilder ibpCodes = new StringBuilder(inputData.ibpCodesGrpOrd);
                if (inputData.detailDrillCodes.Length > 0)
                {
                    if (ibpCodes.Length > 0)
                        ibpCodes.Append(",");
                    ibpCodes.Append(inputData.detailDrillCodes);
                }
                //Added for 'Not Printing details but when GL data is present' issue.
                //This will also affect FB accouts whose details need not be printed
                bool bAddCode = false;

                // bAddCode is true whenever PrintDetail is "0". Otherwise it is false only when
                // glPresent is true and either segSubCodes is blank or PrintSeg is not "1".
                // Example: glPresent true, segSubCodes blank and PrintDetail "1" give false, so
                // SRELevel3 loads the detail.
                if (!((inputData.glPresent == true) && ((inputData.segSubCodes.Trim().Length == 0) || ((dr["PrintSeg"].ToString().Trim()) != "1"))) || ((dr["PrintDetail"].ToString().Trim()) == "0"))
                    bAddCode = true;

                // Empty entries from the split, such as those left by a trailing comma, are
                // skipped by the length check inside the loop.
                string[] codes = ibpCodes.ToString().Split(',');
                // sbWhere and sbWhere1 receive identical text at every step and are passed on as
                // two separate WHERE strings.
                StringBuilder sbWhere = new StringBuilder();
                StringBuilder sbWhere1 = new StringBuilder();
                // Seeded from tempTableGuid and used only to check whether a LEFT JOIN text is
                // already present.
                StringBuilder sbTempTable = new StringBuilder(inputData.tempTableGuid);
                StringBuilder sbTblJoin = new StringBuilder();
                StringBuilder sbGLJoin = new StringBuilder(inputData.dlGrpJoin);
                StringBuilder sbSubSegJoin = new StringBuilder(inputData.segSubJoin);

                // The row is first pinned to its title group. fsLevel 3 compares the unquoted
                // FSLevelID, and fsLevel 2 compares LevelTitle1 joined by " - " to a non-empty
                // LevelTitle2 (e.g. "Revenue - Grants"). Every other level compares LevelTitle1
                // alone.
                if (inputData.fsLevel == 3)
                {
                    sbWhere.AppendFormat(" AND FSLevelID = {0} ", dr["FSLevelID"].ToString());
                    sbWhere1.AppendFormat(" AND FSLevelID = {0} ", dr["FSLevelID"].ToString());
                }
                else if (inputData.fsLevel == 2)
                {
                    sbWhere.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeSqlLiteral(dr["Title"].ToString()));
                    sbWhere1.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeSqlLiteral(dr["Title"].ToString()));
                }
                else
                {
                    sbWhere.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeSqlLiteral(dr["Title"].ToString()));
                    sbWhere1.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeSqlLiteral(dr["Title"].ToString()));
                }

                for (Int32 i = 0; i < codes.Length; i++)
                {
                    string code = codes[i].Trim();
                    string colName = code;
                    bool bCodeAdded = false;
                    // Records whether GrpCode_0 is among the columns; this steers the PrintDetail
                    // and segment filters after the loop.
                    if (code == "GrpCode_0") bGroupCode = true;

                    if (code.Length > 0)
                    {
                        // Adds an equality filter for plain code columns. It skips GrpCode_
                        // columns, skips Code_0 when bAddCode is set, and skips cells equal to
                        // either marker string.
                        if ((!bAddCode || codes[i].Trim() != "Code_0") && (dr[colName].ToString().Trim() != "þ") && (dr[colName].ToString().Trim() != "Ã¾") && (!code.StartsWith("GrpCode_")))
                        {
                            sbWhere.AppendFormat(" AND {0} = '{1}' ", codes[i].Trim(), EscapeSqlLiteral(dr[codes[i].Trim()].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND {0} = '{1}' ", codes[i].Trim(), EscapeSqlLiteral(dr[codes[i].Trim()].ToString().Trim()));
                            bCodeAdded = true;
                        }
                        // Fallback for columns the first test skipped, i.e. Code_0 under bAddCode
                        // and GrpCode_ columns. The filter is added when PrintSeg is not "1".
                        if (!bCodeAdded && (dr["PrintSeg"].ToString().Trim() != "1") && (dr[colName].ToString().Trim() != "þ") && (dr[colName].ToString().Trim() != "Ã¾"))
                        {
                            sbWhere.AppendFormat(" AND {0} = '{1}' ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND {0} = '{1}' ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                        }
                        else if (!bCodeAdded && (dr["PrintSeg"].ToString().Trim() == "1") && ((inputData.segSubCodes.Trim().Length == 0)) && (dr[colName].ToString().Trim() != "þ") && (dr[colName].ToString().Trim() != "Ã¾"))
                        {
                            sbWhere.AppendFormat(" AND {0} = '{1}' ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND {0} = '{1}' ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                        }
                        // With segTemp blank, every GrpCode_ column gets a bracketed filter; with
                        // segTemp set, the next test limits this to GrpCode_0.
                        if (code.StartsWith("GrpCode_") && (dr[colName].ToString().Trim() != "þ") && (dr[colName].ToString().Trim() != "Ã¾") && (inputData.segTemp.Trim().Length == 0))
                        {
                            sbWhere.AppendFormat(" AND ([{0}] = '{1}') ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND ([{0}] = '{1}') ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                            bCodeAdded = true;
                        }
                        if ((code == "GrpCode_0") && (dr[colName].ToString().Trim() != "þ") && (dr[colName].ToString().Trim() != "Ã¾") && (inputData.segTemp.Trim().Length != 0))
                        {
                            sbWhere.AppendFormat(" AND ([{0}] = '{1}') ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND ([{0}] = '{1}') ", code, EscapeSqlLiteral(dr[colName].ToString().Trim()));
                            bCodeAdded = true;
                        }
                        // Adds a Code_0 filter for rows with PrintSeg other than "1" when no
                        // earlier test in this pass set bCodeAdded.
                        if ((dr["PrintSeg"].ToString().Trim() != "1") && (code == "Code_0") && (dr[colName].ToString().Trim() != "þ") && (dr[colName].ToString().Trim() != "Ã¾") && (!bCodeAdded))
                        {
                            sbWhere.AppendFormat(" AND Code_0 = '{0}' ", EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND Code_0 = '{0}' ", EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                        }

                        // Codes starting with an underscore need account-code tables joined. Only
                        // the last character picks the table, so "_3" adds joins for tblAcctCode_3
                        // and tblAcctCode_3_UDF. Each join is skipped when its text already
                        // appears in tempTableGuid or in the joins built so far.
                        if (code.StartsWith("_"))
                        {
                            StringBuilder sbTemp = new StringBuilder();
                            sbTemp.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", code[code.Length - 1]);
                            string sChkTblAcctCode = sbTemp.ToString();
                            bool bCheckTblAcctCode = sbTempTable.ToString().Contains(sChkTblAcctCode);
                            if (!bCheckTblAcctCode)
                                bCheckTblAcctCode = sbTblJoin.ToString().Contains(sChkTblAcctCode);

                            sbTemp = new StringBuilder();
                            sbTemp.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", code[code.Length - 1]);
                            string sChkTblAcctCodeUDF = sbTemp.ToString();
                            bool bCheckTblAcctCodeUDF = sbTempTable.ToString().Contains(sChkTblAcctCodeUDF);
                            if (!bCheckTblAcctCodeUDF)
                                bCheckTblAcctCodeUDF = sbTblJoin.ToString().Contains(sChkTblAcctCodeUDF);

                            if (!bCheckTblAcctCode)
                            {
                                sbTblJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", code[code.Length - 1]);
                                sbGLJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", code[code.Length - 1]);
                            }

                            // The UDF join refers to tblAcctCode_{n}, so it relies on that table
                            // being joined earlier in the string or in tempTableGuid.
                            if (!bCheckTblAcctCodeUDF)
                            {
                                sbTblJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", code[code.Length - 1]);
                                sbGLJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", code[code.Length - 1]);
                            }
                        }
                    }
                }

                // PrintSeg and PrintDetail are parsed with Convert.ToInt32, which throws a
                // FormatException if the cell text is not numeric.
                Int32 intPrintSeg = Convert.ToInt32(dr["PrintSeg"].ToString());
                // The PrintDetail filter is added when GL data or group codes are present, except
                // for rows whose SecAcctCat is FB.
                if (((inputData.glPresent == true) || (bGroupCode == true)) && (dr["SecAcctCat"].ToString() != "FB"))
                {
                    sbWhere.AppendFormat(" AND PrintDetail = {0} ", dr["PrintDetail"].ToString().Trim());
                    sbWhere1.AppendFormat(" AND PrintDetail = {0} ", dr["PrintDetail"].ToString().Trim());
                }
                string sPrintDetail = dr["PrintDetail"].ToString();
                Int32 nPrintDetail = Convert.ToInt32(sPrintDetail);

                // For segmented rows (segTemp set and PrintSeg "1"), the segTemp column is
                // filtered by the row's Code_0 value. The exception is when glPresent is false
                // with group codes and segTemp starts with GrpCode_; then GrpCode_0 is used. The
                // sub-segment table segSubSegID is joined either way.
                if (inputData.segTemp.Trim().Length > 0 && (dr["PrintSeg"].ToString().Trim()) == "1")
                {
                    if ((inputData.glPresent == true && bGroupCode == false) || (((inputData.glPresent == true && bGroupCode == true))))
                    {
                        if (inputData.segTemp.StartsWith("Code_") && dr["Code_0"].ToString().Trim() != "þ" && dr["Code_0"].ToString().Trim() != "Ã¾" && dr["SecAcctCat"].ToString() != "FB")
                        {
                            sbWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                        }
                        if (inputData.segTemp.StartsWith("GrpCode_") && dr["Code_0"].ToString().Trim() != "þ" && dr["Code_0"].ToString().Trim() != "Ã¾" && dr["SecAcctCat"].ToString() != "FB")
                        {
                            sbWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                        }
                    }
                    if (inputData.glPresent == false && bGroupCode == true)
                    {
                        if (inputData.segTemp.StartsWith("Code_") && dr["GrpCode_0"].ToString().Trim() != "þ" && dr["GrpCode_0"].ToString().Trim() != "Ã¾" && dr["SecAcctCat"].ToString() != "FB")
                        {
                            sbWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["Code_0"].ToString().Trim()));
                        }
                        if (inputData.segTemp.StartsWith("GrpCode_") && dr["GrpCode_0"].ToString().Trim() != "þ" && dr["GrpCode_0"].ToString().Trim() != "Ã¾" && dr["SecAcctCat"].ToString() != "FB")
                        {
                            sbWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["GrpCode_0"].ToString().Trim()));
                            sbWhere1.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSqlLiteral(dr["GrpCode_0"].ToString().Trim()));
                        }
                    }
                    sbSubSegJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", inputData.segSubSegID);
                }
                else if (inputData.segTemp.Trim().Length > 0 && ((dr["PrintDetail"].ToString().Trim()) == "0"))
                {
                    sbSubSegJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", inputData.segSubSegID);
                }
                else if (inputData.segTemp.Trim().Length > 0 && ((dr["PrintDetail"].ToString().Trim()) == "1") && ((dr["PrintSeg"].ToString().Trim()) == "0"))
                {
                    sbWhere.AppendFormat(" AND PrintSeg = {0} ", dr["PrintSeg"].ToString().Trim());
                    sbWhere1.AppendFormat(" AND PrintSeg = {0} ", dr["PrintSeg"].ToString().Trim());
                }
                string sTempTablejoins = sbTblJoin.ToString();
                string sGLJoin = sbGLJoin.ToString();
                string sSubSegJoin = sbSubSegJoin.ToString().Trim();
                string sWhereClause = sbWhere.ToString();
                string sWhereClauseBal = sbWhere1.ToString();
                string sSecAcctCat = dr["SecAcctCat"].ToString().Trim();

                // sCode carries the row's Code_0 value only when GL data is present; otherwise it
                // is empty.
                StringBuilder sbCode = new StringBuilder();
                if (inputData.glPresent == true)
                {
                    sbCode.AppendFormat("{0}", dr["Code_0"].ToString().Trim());
                }
                string sCode = sbCode.ToString().Trim();

                // bAddCode chooses the loader: SRELevel2 also receives the sub-segment join, while
                // SRELevel3 gets no sub-segment join.
                if (bAddCode)
                {
                    SRELevel2 level2 = new SRELevel2(inputData);
                    dvArrDetail[count] = level2.LoadData(sWhereClause, sWhereClauseBal, intPrintSeg, nPrintDetail, sSecAcctCat, sCode, sTempTablejoins, sSubSegJoin);
                }
                else
                {
                    SRELevel3 level3 = new SRELevel3("", inputData);
                    dvArrDetail[count] = level3.LoadData(sWhereClause, sWhereClauseBal, intPrintSeg, nPrintDetail, sSecAcctCat, sCode, sTempTablejoins);
                }

                // A null result marks the row empty, which IsMasterRowEmpty then reports to the
                // grid.
                if (dvArrDetail[count] != null)
                    bDetailExists[count] = true;
                else
                    bDetailExists[count] = false;
                return dvArrDetail[count];
            }
            else
                return dvArrDetail[count];
        }

        /// <summary>
        /// Returns false for a missing row or before LoadData has allocated the arrays. Otherwise a
        /// row counts as empty only after its detail load has returned null.
        /// </summary>
        bool DevExpress.Data.IRelationList.IsMasterRowEmpty(int index, int relationIndex)
        {
            DataRow dr = gridView.GetDataRow(gridView.GetRowHandle(index));
            if (dr == null)
                return false;
            Int32 count = (int)dr["nPosition"];
            if (bArrExpanded != null)
            {
                return !bDetailExists[count];
            }
            else
                return false;
        }
    }
}
