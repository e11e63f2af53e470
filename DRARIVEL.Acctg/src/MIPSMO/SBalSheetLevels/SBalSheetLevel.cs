/*
 * Loads the first level of a drill-down balance sheet from a stored procedure into a DataView that
 * a DevExpress GridView shows as master rows. When a row is expanded, it builds SQL WHERE and JOIN
 * fragments from that row's values and passes them to SBalSheetLevel2 or SBalSheetLevel3, which
 * return the detail view. SBalSheetInputDetails holds the report options and SQL fragments that
 * every level reads. LoadData must run before the grid asks for details, because it allocates the
 * per-row cache arrays. Those arrays are indexed by each row's nPosition column.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Drawing.Imaging;
using System.Text;
using System.Runtime.Versioning;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using DRARIVEL.Acctg.FinStmt;

namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels
{
#region SBalSheetInputDetails

using System;
    using System.Collections;
    using System.ComponentModel;

    /// <summary>
    /// Holds the report options and prebuilt SQL text fragments for a balance sheet drill-down,
    /// passed to every level loader. Connection settings such as ServerName come from InputBase,
    /// since LoadData reads them but this class does not declare them.
    /// </summary>
    public class SBalSheetInputDetails : InputBase
    {

        public string formatName;
        public string formatType;
        /// <summary>
        /// When false, every expanded row goes to SBalSheetLevel2 and gets a dFSLevelID filter
        /// unless one is already present. It also drops the PrintDetail filter unless GrpCode_0 is
        /// in the drill column list.
        /// </summary>
        public bool glPresent;
        /// <summary>
        /// When true, LoadData rounds every non-null decimal cell to a whole number after the fill.
        /// </summary>
        public bool roundVal;
        public bool supLineZero;
        /// <summary>
        /// When true, GetDetailList reads the row's Code_0 value, and the values RV or EN send the
        /// row to SBalSheetLevel2.
        /// </summary>
        public bool incEncExp;
        public bool begYrBal;
        public bool begPrdBal;
        public bool curPrdBal;
        public bool curYrBal;
        public bool priorYrBal;
        public bool incYEAdjust;
        public bool incUnposted;
        public bool nPrintSeg;
        public bool nPrintDetail;

        /// <summary>
        /// Selects how an expanded row is matched to its level: 3 matches by FSLevelID, 2 by
        /// LevelTitle1 joined to LevelTitle2, and any other value by LevelTitle1 alone.
        /// </summary>
        public int fsLevel;

        public string tempTableGuid;
        public string guidTable;
        /// <summary>
        /// Column name of the sub-segment; when non-blank it changes which GrpCode filters are
        /// added and turns on the segment joins in GetDetailList.
        /// </summary>
        public string segTemp;
        public string segSubGLCodes;
        public string segSubCodes;
        /// <summary>
        /// Select-list text that GetDetailList searches for a column's bracketed alias when the
        /// column is not in the grid under its own name.
        /// </summary>
        public string ibpCodes;
        public string ibpCodesGrp;
        public string detailCodes;
        public string detailCodesGrp;
        public string numericColumns;
        public string numericColumnsSql;
        public string ALSWhere;
        public string ibpUDFCodes;
        public string ibpUDFCodesGrp;
        public string joinGrantAdmin;
        public string detailCodesGrpOrd;
        public string ibpCodesGrpOrd;
        public string ibpUDFCodesOrder;
        public string ibpDrillCodes;
        public string detailCodesOrder;
        public string detailDrillCodes;
        public string detailGroupCodeTitle;
        public string detailGroupCodeTitleGrp;
        public string detailGroupCodeTitleRaw;
        public string segSubTitle;
        public string segSubSegID;
        public string segSubJoin;
        public string segSubTrans;
        public string dlRawCodesGrp;
        public string numericSuppZero;
        public string headingBegYrBal;
        public string headingBegPrdBal;
        public string headingCurPrdBal;
        public string headingCurYrBal;
        public string headingPriorYrBal;
        public string seqBegYrBal;
        public string seqBegPrdBal;
        public string seqCurPrdBal;
        public string seqCurYrBal;
        public string seqPriorYrBal;
        public string tblJoinFirst;
        public string dlGrpJoin;
        public string dlGrpJoinGL;
        public string dlGrpWhere;
        public string dlRawCodes;
        public string beginDate;
        public string endDate;
        public string priorBegYr;
        public string priorEndYr;
        public string throughDate;
        public string currRptYrDate;
        public string balBeginDate;
        public string begQryDate;
        public string fyEndDate;
        public string rptWhere;
        public string rptNoGrpWhere;
        
        /// <summary>
        /// Leaves every string field null, so callers must set segTemp, segSubCodes,
        /// detailDrillCodes and the other fragments first; GetDetailList calls Trim or Length on
        /// them.
        /// </summary>
        public SBalSheetInputDetails()
        {
        }
    }
#endregion SBalSheetInputDetails

    /// <summary>
    /// Marked Windows-only because error paths show WinForms message boxes.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SBalSheetLevel1 : DataView, IRelationList  
    {
        /// <summary>
        /// Grid showing this level; GetDetailList and IsMasterRowEmpty use it to map a list index
        /// to its DataRow.
        /// </summary>
        GridView gridView;

        /// <summary>
        /// Lets the caller replace the grid after construction, for example when the view is
        /// created later than this object.
        /// </summary>
        public GridView LevelGridView
        {
            set
            {
                gridView = value;
            }
        }
        /// <summary>
        /// Parallel per-row arrays indexed by nPosition: whether a loaded detail was non-null,
        /// whether the row was already expanded, and the cached detail view. LoadData allocates
        /// them, and they stay null if no rows came back.
        /// </summary>
        private bool[] bDetailExists = null;
        private bool[] bArrExpanded = null;
        private DataView[] dvArrDetail = null;
        private SBalSheetInputDetails inputData = null;

        public SBalSheetLevel1(
              SBalSheetInputDetails inputData
            , GridView gridView
        )
        {
            this.inputData = inputData;
            this.gridView = gridView;
            this.Initialize();
        }
        private void Initialize()
        {
            // The view wraps an empty table named Level1 until LoadData fills it.
            Table = new DataTable("Level1");
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. A'B becomes
        /// A''B.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value.Replace("'", "''");
        }
        /// <summary>
        /// Fills the table from spDrillDownBalShtDetail and prepares the expansion cache. Returns
        /// this view when at least one row came back and null otherwise, so callers must handle
        /// null.
        /// </summary>
        public DataView LoadData()
        {
            // Builds the connection from the server, database and cluster-mode settings inherited
            // from InputBase; the using declaration disposes the connection when the method exits,
            // including when an exception is rethrown.
            string connStr = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using SqlConnection conn = new SqlConnection(connStr);
            conn.Open();
            if (conn.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spDrillDownBalShtDetail";
                // Asks the server for the procedure's parameter list, which needs the open
                // connection. Each name set below must exist in that list, or the collection
                // indexer throws.
                SqlCommandBuilder.DeriveParameters(cmd);
                cmd.Parameters["@sSelectIBPList"].Value = inputData.ibpCodes;
                cmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrp;
                cmd.Parameters["@sSelectIBPListGrpOrd"].Value = inputData.ibpCodesGrpOrd;
                cmd.Parameters["@sSelectIBPListOrder"].Value = inputData.ibpUDFCodesOrder;
                cmd.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql;
                cmd.Parameters["@sSelectDetailList"].Value = inputData.detailCodes;
                cmd.Parameters["@sSelectDetailListOrder"].Value = inputData.detailCodesOrder;
                cmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;
                cmd.Parameters["@sSelectDetailListGrpOrd"].Value = inputData.detailCodesGrpOrd;
                cmd.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
                cmd.Parameters["@sTableJoins"].Value = inputData.tblJoinFirst;
                cmd.Parameters["@sGrpJoin"].Value = inputData.dlGrpJoin;
                cmd.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin;
                cmd.Parameters["@nFSLevel"].Value = inputData.fsLevel;
                cmd.Parameters["@sSubSeg"].Value = inputData.segTemp;
                cmd.Parameters["@sSubSegTrans"].Value = inputData.segSubTrans;
                cmd.Parameters["@sFSReport"].Value = inputData.formatType;
                cmd.Parameters["@sFormatName"].Value = inputData.formatName;
                cmd.Parameters["@sWhereNumSuppZero"].Value = inputData.numericSuppZero;
                cmd.Parameters["@sReportWhere"].Value = inputData.dlGrpWhere;
                cmd.Parameters["@IsModern"].Value = 0;

                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = cmd;
                try
                {
                    // Fills the table this view wraps, so the rows become visible through the
                    // view.
                    da.Fill(this.Table);
                }
                catch (SqlException sqle)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    System.Windows.Forms.MessageBox.Show(sqle.Message);
                    System.Windows.Forms.MessageBox.Show(sqle.StackTrace);
                    Trace.WriteLine(sqle.Message);
                    Trace.Unindent();
                    throw sqle;
                }
                catch (Exception ex)
                 {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.StackTrace);
                    Trace.WriteLine(ex.Message);
                    Trace.Unindent();
                    throw;
                }
                conn.Close();
                if (Table.Rows.Count > 0)
                {
                    // Decimal.Round with zero places uses banker's rounding, so 2.5 becomes 2 and
                    // 3.5 becomes 4; DBNull cells are left as they are.
                    if (inputData.roundVal)
                    {
                        foreach (DataRow dr in Table.Rows)
                        {
                            foreach (DataColumn dc in Table.Columns)
                            {
                                if (dc.DataType == typeof(decimal) && dr[dc] != DBNull.Value)
                                {
                                    dr[dc] = Decimal.Round(Convert.ToDecimal(dr[dc]), 0);
                                }
                            }
                        }
                    }

                    // One cache slot per row. Every bDetailExists entry starts true, so each row
                    // shows as expandable until its detail actually loads empty.
                    this.dvArrDetail = new DataView[Table.Rows.Count];
                    this.bDetailExists = new bool[Table.Rows.Count];
                    this.bArrExpanded = new bool[Table.Rows.Count];

                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        this.bDetailExists[i] = true;
                        this.bArrExpanded[i] = false;
                    }

                }
            }
            else
            {
                Utils.TraceToConsole();
                System.Diagnostics.Trace.AutoFlush = true;
                System.Diagnostics.Trace.Indent();
                System.Windows.Forms.MessageBox.Show("Unable to open the connection");
                System.Diagnostics.Trace.WriteLine("Unable to open the connection");
                System.Diagnostics.Trace.Unindent();
            }
            // Makes every column read-only so grid edits cannot change the loaded figures; this
            // runs even when no rows came back.
            foreach (DataColumn dc in this.Table.Columns)
                dc.ReadOnly = true;
            if (this.Table.Rows.Count > 0)
                return this;
            else
                return null;
        }

        /// <summary>
        /// The single relation has no name.
        /// </summary>
        string IRelationList.GetRelationName(int index, int relationIndex)
        {
            return "";
        }


        /// <summary>
        /// Each master row has exactly one detail relation.
        /// </summary>
        int IRelationList.RelationCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Builds and caches the detail view for the master row at the given list index. On the
        /// first expansion it turns the row's level, code and segment values into three WHERE
        /// fragments plus extra joins, then calls the next level's loader. Later calls, and rows
        /// whose title says too many items, return the cached slot without querying.
        /// </summary>
        IList IRelationList.GetDetailList(int index, int relationIndex)
        {
            bool isExpanded = false;
            bool isGrpCodeFirst = false;

            // nPosition, not the list index, selects the cache slot, so it must be a valid index
            // into the arrays that LoadData sized.
            DataRow row = gridView.GetDataRow(gridView.GetRowHandle(index));
            int nPosition = (int)row["nPosition"];

            if (bArrExpanded != null)
                isExpanded = bArrExpanded[nPosition];

            // A row whose Title contains "display too many items" is treated as already expanded,
            // so no detail query is built for it.
            bool isSpecialRow = (row["Title"].ToString().Contains("display too many items"));
            if (isSpecialRow)
                isExpanded = true;

            if (!isExpanded)
            {
                // Set flag.
                bArrExpanded[nPosition] = true;

                // The drill columns are the grouped-order IBP list followed by the detail drill
                // codes. For example, "GrpCode_0,Code_1" plus "Code_2" gives
                // "GrpCode_0,Code_1,Code_2".
                StringBuilder ibpCodeString = new StringBuilder(inputData.ibpCodesGrpOrd);
                if (inputData.detailDrillCodes.Length > 0)
                {
                    if (ibpCodeString.Length > 0)
                        ibpCodeString.Append(",");
                    ibpCodeString.Append(inputData.detailDrillCodes);
                }
                bool isSecondLevel = false;
                // Stays empty unless incEncExp is on and the grid has a Code_0 column.
                string savedCode0Value = "";
                if (inputData.incEncExp)
                {
                    GridColumn gridCol = gridView.Columns["Code_0"];
                    if (gridCol != null)
                        savedCode0Value = row["Code_0"].ToString().Trim();
                }

                // Routes to SBalSheetLevel2 when any of these holds: an RV or EN row with
                // incEncExp on, no GL, a CloseYr of 1, a segment-printed row while sub-segment
                // codes exist, or PrintDetail 0. Otherwise SBalSheetLevel3 loads the detail.
                if (((inputData.incEncExp == true) && ((savedCode0Value == "RV") || (savedCode0Value == "EN"))) || (inputData.glPresent == false) || (row["CloseYr"].ToString() == "1")
                        || ((inputData.segSubCodes.Trim().Length > 0) && (row["PrintSeg"].ToString().Trim() == "1"))
                        || (row["PrintDetail"].ToString().Trim() == "0"))
                    isSecondLevel = true;

                // An empty list splits into one empty element, which the Length check below skips.
                string[] codeArr = ibpCodeString.ToString().Split(',');

                // combWhere and allWhere receive the same conditions on report column names.
                // udfWhere receives the matching conditions written with the UDF and grant table
                // names. joinList gathers only joins that are new to this expansion, while
                // grpjoinString and subSegJoin start from the stored group and sub-segment joins.
                StringBuilder combWhere = new StringBuilder();
                StringBuilder allWhere = new StringBuilder();
                StringBuilder udfWhere = new StringBuilder();
                StringBuilder joinString = new StringBuilder(inputData.tblJoinFirst);
                StringBuilder joinList = new StringBuilder();
                StringBuilder grpjoinString = new StringBuilder(inputData.dlGrpJoin);
                StringBuilder subSegJoin = new StringBuilder(inputData.segSubJoin);

                // Level 3 matches on FSLevelID, whose text is inserted unquoted. Level 2 matches
                // the title built as LevelTitle1 + ' - ' + LevelTitle2 when LevelTitle2 is
                // non-empty, e.g. "Assets - Current".
                if (inputData.fsLevel == 3)
                {
                    combWhere.AppendFormat(" AND FSLevelID = {0} ", row["FSLevelID"].ToString());
                    allWhere.AppendFormat(" AND FSLevelID = {0} ", row["FSLevelID"].ToString());
                    udfWhere.AppendFormat(" AND dFSLevelID = {0} ", row["FSLevelID"].ToString());
                }
                else if (inputData.fsLevel == 2)
                {
                    combWhere.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeLiteral(row["Title"].ToString()));
                    allWhere.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeLiteral(row["Title"].ToString()));
                    udfWhere.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeLiteral(row["Title"].ToString()));
                }
                else
                {
                    combWhere.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeLiteral(row["Title"].ToString()));
                    allWhere.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeLiteral(row["Title"].ToString()));
                    udfWhere.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeLiteral(row["Title"].ToString()));
                }

                for (int j = 0; j < codeArr.Length; j++)
                {
                    string colName = codeArr[j].Trim();
                    // colName is the SQL column name and vColName is the name used to read the
                    // grid row; they differ only when an alias is found below.
                    string vColName = colName;

                    if (colName == "GrpCode_0")
                        isGrpCodeFirst = true;
                    if (colName.Length > 0)
                    {
                        GridColumn gridCol = gridView.Columns[colName];
                        if (gridCol == null)
                        {
                            // Finds the column in the IBP select text, then takes the bracketed
                            // name after the next "AS". For example, "Code_1 AS [Fund]" gives
                            // vColName "Fund". A match at position 0 does not start this lookup.
                            int startIndex = inputData.ibpCodes.IndexOf(vColName);
                            if (startIndex > 0)
                            {
                                int asIndex = inputData.ibpCodes.IndexOf("AS", startIndex);
                                int stInd = inputData.ibpCodes.IndexOf("[", asIndex) + 1;
                                int endInd = inputData.ibpCodes.IndexOf("]", stInd);
                                vColName = inputData.ibpCodes.Substring(stInd, endInd - stInd);
                                if (vColName.Length > 0)
                                {
                                    gridCol = gridView.Columns[vColName];
                                }
                            }
                        }
                        // Only columns present in the grid add filters, because the row value is
                        // read through the grid column's name.
                        if (gridCol != null)
                        {
                            // Set once a Code_, GrpCode_ or underscore filter is added, so the
                            // generic equality block below is skipped for that column.
                            bool bUDF = false;

                            // Second-level rows never filter on Code_0 here.
                            if (!(isSecondLevel && (colName == "Code_0")))
                            {
                                // Rows holding either of the two marker values compared here add
                                // no filter. The UDF form renames the column, e.g. Code_2 to
                                // sCodeIDf_2.
                                if (colName.StartsWith("Code_") && row[vColName].ToString().Trim() != "þ" && row[vColName].ToString().Trim() != "Ã¾")
                                {
                                    combWhere.AppendFormat(" AND ISNULL({0}, '') = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    allWhere.AppendFormat(" AND ISNULL({0}, '') = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    udfWhere.AppendFormat(" AND ISNULL({0}, '') = '{1}' ", colName.Replace("Code_", "sCodeIDf_"), EscapeLiteral(row[vColName].ToString().Trim()));
                                    bUDF = true;
                                }

                                // Without a sub-segment every GrpCode column filters; with one,
                                // only GrpCode_0 does. The UDF form uses the last character as the
                                // group table suffix, e.g. GrpCode_1 gives tblGroup_1.
                                if (colName.StartsWith("GrpCode_") && row[vColName].ToString().Trim() != "þ" && row[vColName].ToString().Trim() != "Ã¾" && inputData.segTemp.Trim().Length == 0)
                                {
                                    combWhere.AppendFormat(" AND ([{0}] = '{1}') ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    allWhere.AppendFormat(" AND ([{0}] = '{1}') ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    udfWhere.AppendFormat(" AND ISNULL(tblGroup_{0}.sGroupCodeID, '') = '{1}' ", colName[colName.Length - 1], EscapeLiteral(row[vColName].ToString().Trim()));
                                    bUDF = true;
                                }

                                if (colName == "GrpCode_0" && (row[vColName].ToString().Trim() != "þ") && (row[vColName].ToString().Trim() != "Ã¾") && (inputData.segTemp.Trim().Length != 0))
                                {
                                    combWhere.AppendFormat(" AND ([{0}] = '{1}') ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    allWhere.AppendFormat(" AND ([{0}] = '{1}') ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    udfWhere.AppendFormat(" AND ISNULL(tblGroup_{0}.sGroupCodeID, '') = '{1}' ", colName[colName.Length - 1], EscapeLiteral(row[vColName].ToString().Trim()));
                                    bUDF = true;
                                }
                            }

                            // Underscore columns filter on their own name unless the row's Code_0
                            // is EN or RV, in which case only udfWhere gets a condition, against
                            // the account-code UDF table.
                            if (colName != "Code_0" && colName.StartsWith("_"))
                            {
                                if (colName.StartsWith("_") && savedCode0Value != "EN" && savedCode0Value != "RV")
                                {
                                    combWhere.AppendFormat(" AND ISNULL({0}, '') = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    allWhere.AppendFormat(" AND ISNULL({0}, '') = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    // A trailing digit maps to sCodeIDf_<digit>; any other name is
                                    // prefixed with s.
                                    if (Char.IsNumber(colName[colName.Length - 1]))
                                        udfWhere.AppendFormat(" AND ISNULL(sCodeIDf_{0}, '') = '{1}' ", colName[colName.Length - 1], EscapeLiteral(row[vColName].ToString().Trim()));
                                    else
                                        udfWhere.AppendFormat(" AND ISNULL(s{0}, '') = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    bUDF = true;
                                }
                                else
                                {
                                    // Builds the UDF column from the name, e.g. "_Abc_3" becomes
                                    // "sAbcs3", has its last two characters removed to give
                                    // "sAbc", and yields tblAcctCode_3_UDF.sAbc_udf.
                                    udfWhere.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", colName[colName.Length - 1], colName.Replace("_", "s").Remove(colName.Length - 2), EscapeLiteral(row[vColName].ToString().Trim()));
                                    bUDF = true;
                                }
                            }

                            if (!bUDF)
                            {
                                // The filter is added unless all three hold: the row is a printed
                                // segment or carries a marker, EN or RV value; the column is the
                                // segment, Code_0 or GrpCode_0 column, or the value is one of
                                // those special values; and the column is not one of the five
                                // grant fields. Sponsor columns always get the filter.
                                if (!(((row["PrintSeg"].ToString().Trim() == "1" && inputData.segSubCodes.Trim().Length != 0) || (row[vColName].ToString().Trim() == "þ" || row[vColName].ToString().Trim() == "Ã¾" || row[vColName].ToString().Trim() == "EN" || row[vColName].ToString().Trim() == "RV")) && (colName == inputData.segTemp || colName == "Code_0" || colName == "GrpCode_0" || (row[vColName].ToString().Trim() == "þ" || row[vColName].ToString().Trim() == "Ã¾" || row[vColName].ToString().Trim() == "EN" || row[vColName].ToString().Trim() == "RV")) && (!(vColName.StartsWith("Stage") || vColName.StartsWith("AwardNumber") || vColName.StartsWith("ProjectDirector") || vColName.StartsWith("AwardType") || vColName.StartsWith("GrantorID")))) || (vColName.StartsWith("Sponsor")))
                                {
                                    combWhere.AppendFormat(" AND {0} = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    allWhere.AppendFormat(" AND {0} = '{1}' ", colName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    if (colName.StartsWith("Code_"))
                                    {
                                        udfWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", colName[colName.Length - 1], EscapeLiteral(row[vColName].ToString().Trim()));
                                    }
                                    else if (colName.StartsWith("GrpCode_"))
                                    {
                                        udfWhere.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", colName[colName.Length - 1], EscapeLiteral(row[vColName].ToString().Trim()));
                                    }
                                    else if (!colName.StartsWith("_"))
                                    {
                                        // Grant-field columns map to their tblGAGrantMgmt names by
                                        // prefix; any other name is used as it stands.
                                        string uColName = colName.ToString().Trim();
                                        if (uColName.StartsWith("Stage"))
                                            uColName = "sStage";
                                        else if (uColName.StartsWith("AwardNumber"))
                                            uColName = "sAcctNumber";
                                        else if (uColName.StartsWith("ProjectDirector"))
                                            uColName = "sProjectDirector";
                                        else if (uColName.StartsWith("AwardType"))
                                            uColName = "sAwardType";
                                        else if (uColName.StartsWith("GrantorID"))
                                            uColName = "sGrantID";
                                        else if (uColName.StartsWith("Sponsor"))
                                            uColName = "sSponsor";

                                        udfWhere.AppendFormat(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", uColName, EscapeLiteral(row[vColName].ToString().Trim()));
                                    }
                                }
                            }
                            // Skips the plain Code_0 equality when an ISNULL(Code_0 condition is
                            // already in combWhere, so Code_0 is not filtered twice.
                            bool totNotExists = combWhere.ToString().Contains("ISNULL(Code_0");
                            if (row["PrintSeg"].ToString().Trim() != "1" && colName == "Code_0" && row[vColName].ToString().Trim() != "þ" && row[vColName].ToString().Trim() != "Ã¾" && !totNotExists)
                            {
                                combWhere.AppendFormat(" AND Code_0 = '{0}' ", EscapeLiteral(row["Code_0"].ToString().Trim()));
                                allWhere.AppendFormat(" AND Code_0 = '{0}' ", EscapeLiteral(row["Code_0"].ToString().Trim()));
                            }
                        }
                        // Each underscore column needs tblAcctCode_N and its UDF table joined
                        // exactly once. Both the base joins and the joins gathered so far are
                        // checked before a join is added to joinList and grpjoinString.
                        if (colName.StartsWith("_"))
                        {
                            StringBuilder txtString = new StringBuilder();
                            txtString.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", colName[colName.Length - 1]);
                            string txt = txtString.ToString();
                            bool contains1 = joinString.ToString().Contains(txt);
                            if (!contains1)
                                contains1 = joinList.ToString().Contains(txt);

                            StringBuilder txtUDFString = new StringBuilder();
                            txtUDFString.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", colName[colName.Length - 1]);
                            string txtUDF = txtUDFString.ToString();
                            bool contains2 = joinString.ToString().Contains(txtUDF);
                            if (!contains2)
                                contains2 = joinList.ToString().Contains(txtUDF);

                            if (!contains1)
                            {
                                joinList.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", colName[colName.Length - 1]);
                                grpjoinString.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", colName[colName.Length - 1]);
                            }
                            if (!contains2)
                            {
                                joinList.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", colName[colName.Length - 1]);
                                grpjoinString.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", colName[colName.Length - 1]);
                            }
                        }
                    }
                }

                string[] drillCodeArr = inputData.detailDrillCodes.ToString().Split(',');
                // Filters on the row's PrintDetail when GL is present or GrpCode_0 leads the drill
                // list, except for rows with SecAcctCat FB.
                if (((inputData.glPresent == true) || isGrpCodeFirst) && (row["SecAcctCat"].ToString() != "FB"))
                {
                    combWhere.AppendFormat(" AND PrintDetail = {0} ", row["PrintDetail"].ToString().Trim());
                    allWhere.AppendFormat(" AND PrintDetail = {0} ", row["PrintDetail"].ToString().Trim());
                }
                string nPrintDChar = row["PrintDetail"].ToString();
                // Convert.ToInt32 throws FormatException if PrintDetail is not numeric text.
                int nPrintD = Convert.ToInt32(nPrintDChar);
                // True when udfWhere already has an FSLevelID condition; the substring also
                // matches dFSLevelID, so a level 3 filter is not repeated.
                bool fsLevelNotExists = udfWhere.ToString().Contains("FSLevelID");
                if (inputData.glPresent == false && fsLevelNotExists == false)
                    udfWhere.AppendFormat(" AND dFSLevelID = '{0}'  ", EscapeLiteral(row["FSLevelID"].ToString().Trim()));

                // Segment-printed rows filter the segment column by the row's code: Code_0 when GL
                // is present, and Code_0 or GrpCode_0 when only GrpCode_0 leads. FB rows and rows
                // with a marker code are skipped. The sub-segment account table is joined in
                // either case.
                if ((inputData.segTemp.Trim().Length > 0) && (row["PrintSeg"].ToString().Trim() == "1"))
                {
                    if (inputData.glPresent == true)
                    {
                        if (inputData.segTemp.StartsWith("Code_") && row["Code_0"].ToString().Trim() != "þ" && row["Code_0"].ToString().Trim() != "Ã¾" && row["SecAcctCat"].ToString() != "FB")
                        {

                            combWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                            allWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                            udfWhere.AppendFormat(" AND nPrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                        }

                        if (inputData.segTemp.StartsWith("GrpCode_") && row["Code_0"].ToString().Trim() != "þ" && row["Code_0"].ToString().Trim() != "Ã¾" && row["SecAcctCat"].ToString() != "FB")
                        {
                            combWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                            allWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                            udfWhere.AppendFormat(" AND nPrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                        }


                    }
                    if (((inputData.glPresent == false) && isGrpCodeFirst))
                    {
                        if (inputData.segTemp.StartsWith("Code_") && row["GrpCode_0"].ToString().Trim() != "þ" && row["GrpCode_0"].ToString().Trim() != "Ã¾" && row["SecAcctCat"].ToString() != "FB")
                        {
                            combWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                            allWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                            udfWhere.AppendFormat(" AND nPrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["Code_0"].ToString().Trim()));
                        }
                        if (inputData.segTemp.StartsWith("GrpCode_") && row["GrpCode_0"].ToString().Trim() != "þ" && row["GrpCode_0"].ToString().Trim() != "Ã¾" && row["SecAcctCat"].ToString() != "FB")
                        {
                            combWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["GrpCode_0"].ToString().Trim()));
                            allWhere.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["GrpCode_0"].ToString().Trim()));
                            udfWhere.AppendFormat(" AND nPrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeLiteral(row["GrpCode_0"].ToString().Trim()));
                        }
                    }
                    subSegJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", inputData.segSubSegID);
                }
                else if ((inputData.segTemp.Trim().Length > 0) && row["PrintDetail"].ToString().Trim() == "0")
                {
                    subSegJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", inputData.segSubSegID);
                }
                else if ((inputData.segTemp.Trim().Length > 0) && row["PrintDetail"].ToString().Trim() == "1" && row["PrintSeg"].ToString().Trim() == "0")
                {
                    combWhere.AppendFormat(" AND PrintSeg = {0} ", row["PrintSeg"].ToString().Trim());
                    allWhere.AppendFormat(" AND PrintSeg = {0} ", row["PrintSeg"].ToString().Trim());
                    udfWhere.AppendFormat(" AND nPrintSeg = {0} ", row["PrintSeg"].ToString().Trim());
                }
                int nPrintS = Convert.ToInt32(row["PrintSeg"].ToString());
                // Only the combined fragment is trimmed; the all and UDF fragments keep their
                // leading space.
                string combBaseWhere = combWhere.ToString().Trim();
                string allBaseWhere = allWhere.ToString();
                string udfBaseWhere = udfWhere.ToString();
                string baseJoinAll = joinString.ToString();
                string dlJoin = joinList.ToString();
                string dlGrpJoin = grpjoinString.ToString();
                string subSegJoinString = subSegJoin.ToString().Trim();
                string secAcctCat = row["SecAcctCat"].ToString().Trim();
                StringBuilder code_Str = new StringBuilder();
                // The code indicator is the row's Code_0 only when GL is present and is empty
                // otherwise.
                if (inputData.glPresent)
                {
                    code_Str.AppendFormat("{0}", row["Code_0"].ToString().Trim());
                }
                string allCodeInd = code_Str.ToString().Trim();
                string sectionType = row["SectionType"].ToString().Trim();

                if (isSecondLevel)
                {
                    SBalSheetLevel2 newLevel2 = new SBalSheetLevel2(inputData);
                    string secAcctCat2 = row["SecAcctCat"].ToString().Trim();
                    int closeYrInt = Convert.ToInt32(row["CloseYr"].ToString());
                    // SBalSheetLevel2 gets the base table joins and the new joins separately,
                    // together with the close-year flag and Code_0.
                    dvArrDetail[nPosition] = newLevel2.LoadData(closeYrInt, savedCode0Value, secAcctCat2, udfBaseWhere, combBaseWhere, allBaseWhere, joinString.ToString(), joinList.ToString(), dlGrpJoin, nPrintS, nPrintD, subSegJoinString, secAcctCat, allCodeInd, sectionType);
                }
                else
                {
                    SBalSheetLevel3 level3 = new SBalSheetLevel3("", inputData);
                    // SBalSheetLevel3 gets the full row and only the joins added in this call.
                    dvArrDetail[nPosition] = level3.LoadData("", udfWhere.ToString(), savedCode0Value, combBaseWhere, allBaseWhere, row, joinList.ToString(), dlGrpJoin, nPrintS, nPrintD, secAcctCat, allCodeInd, sectionType);
                }

                // A null detail marks the row as empty, which IsMasterRowEmpty reports to the
                // grid.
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
        /// Tells the grid whether to hide the expand control. An unknown row, or a view with no
        /// loaded rows, counts as not empty. After loading, a row is empty only when its detail
        /// loaded as null.
        /// </summary>
        bool IRelationList.IsMasterRowEmpty(int index, int relationIndex)
        {
            DataRow row = gridView.GetDataRow(gridView.GetRowHandle(index));
            if (row == null)
                return false;
            int nPosition = (int)row["nPosition"];
            if (bArrExpanded != null)
                return !(bDetailExists[nPosition]);
            return false;
        }
    }
}
