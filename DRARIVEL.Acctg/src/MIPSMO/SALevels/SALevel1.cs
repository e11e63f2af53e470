/*
 * Loads the first drill-down level of a report into a read-only DataView and, through
 * IRelationList, builds each row's detail list on demand for a DevExpress master-detail grid.
 * LoadData runs a stored procedure whose parameters come from SAInputDetails, can round decimal
 * cells, and sizes three parallel arrays indexed by each row's nPosition value. When the grid
 * expands a row, GetDetailList turns that row's cells into SQL filter and join text and passes it
 * to SALevel2 or SALevel3. It caches the returned view, and IsMasterRowEmpty reports whether that
 * view was null. LoadData must run before the grid asks for details, because the arrays stay null
 * until then.
 */
using System;
using System.Runtime.Versioning;

namespace DRARIVEL.Acctg.MIPSMO.SALevels
{
    using DevExpress.Data;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Grid;
    using DRARIVEL.Acctg.FinStmt;
    using System.Collections;
    using System.Data;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Data.SqlClient;
    using System.Diagnostics;
    using System.Data.Common;

    /// <summary>
    /// Acts as its own grid data source: the DataView over the Level1 table supplies master rows,
    /// and the explicit IRelationList members supply one unnamed detail relation per row.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SALevel1 : DataView, IRelationList
    {
        /// <summary>
        /// Used to map the list index the grid passes into a DataRow; it must be the view bound to
        /// this data source, or lookups land on the wrong row.
        /// </summary>
        private GridView gridView;
        /// <summary>
        /// Write-only, so the grid view can be swapped after construction without rebuilding the
        /// data.
        /// </summary>
        public GridView LevelGridView
        {
            set
            {
                gridView = value;
            }
        }
        /// <summary>
        /// These three arrays run in parallel, one slot per loaded row, addressed by the row's
        /// nPosition column rather than by its grid position. bDetailExists starts true for every
        /// row, so every row looks expandable until a detail load returns null.
        /// </summary>
        bool[] bDetailExists = null;
        bool[] bArrExpanded = null;
        /// <summary>
        /// Caches each row's detail view, so expanding a row again reuses the first query's result.
        /// </summary>
        private DataView[] dvArrDetail = null;
        SAInputDetails inputData = null;


        /// <summary>
        /// Only creates the empty table; no query runs until LoadData is called.
        /// </summary>
        public SALevel1(SAInputDetails inputData, GridView gridView)
        {
            this.inputData = inputData;
            this.gridView = gridView;
            Initialize();
        }

        private void Initialize()
        {
            Table = new DataTable("Level1");
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. A'B becomes
        /// A''B.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns this view when the procedure yields rows and null when it yields none, so
        /// callers must check for null before binding.
        /// </summary>
        public DataView LoadData()
        {
            string sConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using SqlConnection conn = new SqlConnection(sConn);
            conn.Open();
            if (conn.State == ConnectionState.Open)  //0881-001
            {
                SqlCommand com = new SqlCommand();
                com.Connection = conn;
                com.CommandType = CommandType.StoredProcedure;
                com.CommandText = "spDrillDownSADetail";
                // Asks the server for the procedure's parameter list. A name set below that the
                // procedure lacks makes the collection indexer throw.
                SqlCommandBuilder.DeriveParameters(com);

                com.Parameters["@sSelectCrossTab"].Value = inputData.crossTab;
                com.Parameters["@sSelectIBPList"].Value = inputData.ibpCodes;
                com.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrp;
                com.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql;
                com.Parameters["@sSelectDetailList"].Value = inputData.detailCodes;
                com.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;
                com.Parameters["@sSelectDetailListGrpOrd"].Value = inputData.detailCodesGrpOrd;
                com.Parameters["@sSelectDetailNoGL"].Value = inputData.detailCodesGrpNoGL;
                com.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
                com.Parameters["@sTableJoins"].Value = inputData.guidTable;
                com.Parameters["@nFSLevel"].Value = inputData.fsLevel;
                com.Parameters["@sSubSeg"].Value = inputData.segTemp;
                com.Parameters["@sFSReport"].Value = inputData.formatType;
                com.Parameters["@sFormatName"].Value = inputData.formatName;
                com.Parameters["@sReportWhere"].Value = inputData.rptWhere;

                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = com;
                try
                {
                    // A SqlException is shown and traced but not rethrown, so execution continues
                    // with whatever rows were filled. Any other exception is shown and then
                    // rethrown.
                    adapter.Fill(Table);
                }
                catch (SqlException SQLEx)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(SQLEx.Message);
                    MessageBox.Show(SQLEx.StackTrace);
                    Trace.WriteLine(SQLEx.Message);
                    Trace.Unindent();
                }
                catch (Exception e)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                    Trace.WriteLine(e.Message);
                    Trace.Unindent();
                    throw;
                }
                conn.Close();
                if (Table.Rows.Count > 0)
                {
                    // Math.Round with no mode rounds halves to even, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    if (inputData.roundVal)
                    {
                        foreach (DataRow row in Table.Rows)
                        {
                            foreach (DataColumn c in Table.Columns)
                            {
                                if (c.DataType == typeof(decimal) && row[c] != DBNull.Value)
                                {
                                    row[c] = Math.Round(Convert.ToDecimal(row[c]), 0);
                                }
                            }
                        }
                    }

                    // Sized to the row count, so every row's nPosition value must lie between 0
                    // and Count-1 for the index lookups below.
                    dvArrDetail = new DataView[Table.Rows.Count];
                    bDetailExists = new bool[Table.Rows.Count];
                    bArrExpanded = new bool[Table.Rows.Count];
                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        bDetailExists[i] = true;
                        bArrExpanded[i] = false;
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

            // Set after rounding because rounding writes into cells, and a read-only column would
            // reject those writes. This also stops grid edits.
            foreach (DataColumn dc in Table.Columns)
                dc.ReadOnly = true;

            if (Table.Rows.Count > 0)
                return this;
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
        /// <summary>
        /// One detail relation per master row; GetRelationName gives it an empty name.
        /// </summary>
        int IRelationList.RelationCount
        {
            get { return 1; }
        }
        /// <summary>
        /// Builds a row's detail list the first time the grid asks, and returns the cached view on
        /// every later call. The result can be null if the row was never loaded or its load
        /// returned nothing.
        /// </summary>
        IList IRelationList.GetDetailList(int index, int relationIndex)
        {
            bool bExpanded = false;
            bool glRollup = false;
            // The grid passes a list index; GetRowHandle converts it to a handle so GetDataRow can
            // return the underlying DataRow.
            DataRow currentRow = gridView.GetDataRow(gridView.GetRowHandle(index));
            int nPosition = (int)currentRow["nPosition"];
            if (bArrExpanded != null)
                bExpanded = bArrExpanded[nPosition];

            // Rows whose title holds this phrase are treated as already expanded and never query,
            // so they return the cached slot, which stays null.
            bool isTMRow = currentRow["Title"].ToString().Contains("display too many items");

            if (isTMRow)
                bExpanded = true;

            // If the numeric select text lacks this column sum, no detail query runs for any row.
            bool isNumericFields = inputData.numericColumnsSql.Contains("SUM([ACurPrd"); //TFS173167 + TFS174789

            if (!isNumericFields)
                bExpanded = true;

            if (!bExpanded)
            {
                // Marked before the query runs, so a later call returns the cached slot even if
                // this load returns null.
                bArrExpanded[nPosition] = true;

                // Combines group codes with drill codes into one comma list, adding the comma only
                // when both parts are non-empty, e.g. "GrpCode_0" and "Code_0" give
                // "GrpCode_0,Code_0".
                StringBuilder tempStrBuilder = new StringBuilder(inputData.ibpCodesGrp);
                if (inputData.detailDrillCodes.Length > 0)
                {
                    if (tempStrBuilder.Length > 0)
                        tempStrBuilder.Append(",");

                    tempStrBuilder.Append(inputData.detailDrillCodes);
                }

                //TFS234559: Remove 0 balance accounts when '&0' is specified
                bool bExcludeZeroBalance = false;
                // Worked case: glPresent true, CloseYr "0", segSubCodes empty and PrintDetail "1"
                // make the inner test true, so the flag stays false and SALevel3 is used.
                // PrintDetail "0" sets it regardless, sending the row to SALevel2.
                if (!(inputData.glPresent && (currentRow["CloseYr"].ToString() != "1") &&
                       (inputData.segSubCodes.Trim().Length <= 0 || (currentRow["PrintSeg"].ToString().Trim() != "1"))) ||
                      (currentRow["PrintDetail"].ToString().Trim() == "0"))
                    bExcludeZeroBalance = true;

                // Each entry is trimmed and used as a column name on the current row, so every
                // non-empty code must be a column of the Level1 table or the DataRow indexer
                // throws.
                string[] iArrSelectCodes = tempStrBuilder.ToString().Split(',');
                StringBuilder strBuilder = new StringBuilder();
                StringBuilder strBuilderIBP = new StringBuilder();

                StringBuilder strTableJoins = new StringBuilder(inputData.tempTableGuid);
                StringBuilder tableJoins = new StringBuilder();
                StringBuilder sRptJoin = new StringBuilder(inputData.dlGrpJoin);
                StringBuilder sSegSubJoin = new StringBuilder(inputData.segSubJoin);

                // Level 3 filters by FSLevelID as an unquoted number. Level 2 matches the title
                // against LevelTitle1 plus " - " plus LevelTitle2 when the second title is
                // non-empty. Any other level matches LevelTitle1 alone.
                if (inputData.fsLevel == 3)
                {
                    strBuilder.AppendFormat(" AND FSLevelID = {0} ", currentRow["FSLevelID"].ToString());
                    strBuilderIBP.AppendFormat(" AND FSLevelID = {0} ", currentRow["FSLevelID"].ToString());
                }
                else if (inputData.fsLevel == 2)
                {
                    strBuilder.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeSql(currentRow["Title"].ToString()));
                    strBuilderIBP.AppendFormat(" AND ((LevelTitle1 + (CASE WHEN LevelTitle2 <> '' THEN (' - ' + LevelTitle2) ELSE '' END) = '{0}')) ", EscapeSql(currentRow["Title"].ToString())); 
                }
                else
                {
                    strBuilder.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeSql(currentRow["Title"].ToString()));
                    strBuilderIBP.AppendFormat(" AND ((LevelTitle1) = '{0}') ", EscapeSql(currentRow["Title"].ToString()));
                }

                StringBuilder strRebuilding = new StringBuilder();
                StringBuilder strSBIBP = new StringBuilder();
                StringBuilder strGroupClause = new StringBuilder();
                // Each code gets at most one equality filter from the first three checks, which
                // stop once joinTablesAdded is set. A cell holding either marker string never
                // yields a filter.
                for (int idx = 0; idx < iArrSelectCodes.Length; idx++)
                {

                    string temp = iArrSelectCodes[idx].Trim();
                    if (temp == "GrpCode_0") glRollup = true;

                    bool joinTablesAdded = false;

                    if (temp.Length > 0)
                    {
                        // With the flag above set, Code_0 is left to the later checks. Any other
                        // code whose cell holds no marker is filtered here.
                        if ((!bExcludeZeroBalance || (iArrSelectCodes[idx].Trim() != "Code_0")) && currentRow[temp].ToString().Trim() != "þ" && currentRow[temp].ToString().Trim() != "Ã¾")
                        {
                            strBuilder.AppendFormat(" AND {0} = '{1}' ", iArrSelectCodes[idx].Trim(), EscapeSql(currentRow[iArrSelectCodes[idx].Trim()].ToString().Trim()));
                            strBuilderIBP.AppendFormat(" AND {0} = '{1}' ", iArrSelectCodes[idx].Trim(), EscapeSql(currentRow[iArrSelectCodes[idx].Trim()].ToString().Trim()));
                            joinTablesAdded = true;
                        }
                        if (!joinTablesAdded)
                        {
                            // Applies when the row is not a segment row or no subsegment codes
                            // were given.
                            if ((currentRow["PrintSeg"].ToString().Trim() != "1" || inputData.segSubCodes.Trim().Length == 0) && (currentRow[temp].ToString().Trim() != "þ" && currentRow[temp].ToString().Trim() != "Ã¾"))   //0702-004
                            {
                                strBuilder.AppendFormat(" AND {0} = '{1}' ", temp, EscapeSql(currentRow[temp].ToString().Trim()));
                                strBuilderIBP.AppendFormat(" AND {0} = '{1}' ", temp, EscapeSql(currentRow[temp].ToString().Trim()));
                                joinTablesAdded = true;
                            }
                        }
                        // Group codes on a row with PrintDetail "0" are filtered with bracketed
                        // column names, but only when no segment column is set.
                        if (!joinTablesAdded && temp.StartsWith("GrpCode_"))
                        {
                            if (currentRow["PrintDetail"].ToString().Trim() == "0" && currentRow[temp].ToString().Trim() != "þ" && currentRow[temp].ToString().Trim() != "Ã¾")
                            {
                                if (inputData.segTemp.Trim().Length == 0)
                                {
                                    strBuilder.AppendFormat(" AND ([{0}] = '{1}') ", temp, EscapeSql(currentRow[temp].ToString().Trim()));
                                    strBuilderIBP.AppendFormat(" AND ([{0}] = '{1}') ", temp, EscapeSql(currentRow[temp].ToString().Trim()));
                                    joinTablesAdded = true;
                                }
                            }
                        }
                        // This check runs whether or not an earlier check matched, and applies
                        // only when a segment column is set.
                        if (temp == "GrpCode_0" && (currentRow[temp].ToString().Trim() != "þ" && currentRow[temp].ToString().Trim() != "Ã¾"))
                        {
                            if (inputData.segTemp.Trim().Length != 0)
                            {
                                strBuilder.AppendFormat(" AND ([{0}] = '{1}') ", temp, EscapeSql(currentRow[temp].ToString().Trim()));
                                strBuilderIBP.AppendFormat(" AND ([{0}] = '{1}') ", temp, EscapeSql(currentRow[temp].ToString().Trim()));
                                joinTablesAdded = true;
                            }
                        }
                        if (!joinTablesAdded)
                        {
                            // Covers Code_0 on non-segment rows when the first check skipped it.
                            if ((currentRow["PrintSeg"].ToString().Trim() != "1") && ((temp == "Code_0" && (currentRow[temp].ToString().Trim() != "þ" && currentRow[temp].ToString().Trim() != "Ã¾"))) && !joinTablesAdded)
                            {
                                strBuilder.AppendFormat(" AND {0} = '{1}' ", "Code_0", EscapeSql(currentRow["Code_0"].ToString().Trim())); 
                                strBuilderIBP.AppendFormat(" AND {0} = '{1}' ", "Code_0", EscapeSql(currentRow["Code_0"].ToString().Trim()));
                                joinTablesAdded = true;
                            }
                        }
                        if (!joinTablesAdded)
                        {
                            // A code starting with "_" reaches this point only when its cell held
                            // a marker. It then gets no filter, but the account code table and its
                            // UDF table for that segment are joined instead.
                            if (temp.StartsWith("_"))
                            {
                                StringBuilder strTable = new StringBuilder();
                                // The segment number is the code's last character, e.g. "_Dept2"
                                // joins tblAcctCode_2 on F1.Code_2.
                                strTable.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", temp[temp.Length - 1]);
                                string sTable = strTable.ToString();
                                // The trailing space in the search text keeps it from matching the
                                // _UDF join. Checking both the temp-table joins and the joins
                                // built so far means each table is joined at most once.
                                bool bTableExists = strTableJoins.ToString().Contains(sTable);
                                if (!bTableExists)
                                    bTableExists = tableJoins.ToString().Contains(sTable);

                                StringBuilder strUDFTable = new StringBuilder();
                                strUDFTable.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", temp[temp.Length - 1]);
                                string sUDFTable = strUDFTable.ToString();

                                bool bUDFTableExists = strTableJoins.ToString().Contains(sUDFTable);
                                if (!bUDFTableExists)
                                    bUDFTableExists = tableJoins.ToString().Contains(sUDFTable);

                                if (!bTableExists)
                                {
                                    tableJoins.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", temp[temp.Length - 1]);
                                    sRptJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", temp[temp.Length - 1]);
                                }

                                if (!bUDFTableExists)
                                {
                                    tableJoins.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", temp[temp.Length - 1]);
                                    sRptJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", temp[temp.Length - 1]);
                                }

                            }
                        }
                    }
                }
                // Adds an unquoted PrintDetail filter when GL or a group rollup is involved,
                // except for FB section rows.
                if ((inputData.glPresent || glRollup) && currentRow["SecAcctCat"].ToString() != "FB")
                {
                    strBuilder.AppendFormat(" AND PrintDetail = {0} ", currentRow["PrintDetail"].ToString().Trim());  //,,TFS154222
                    strBuilderIBP.AppendFormat(" AND PrintDetail = {0} ", currentRow["PrintDetail"].ToString().Trim());  //,,TFS154222
                }

                string sPrintDetail = currentRow["PrintDetail"].ToString();
                // Throws FormatException if PrintDetail is not a whole number.
                int nPrintDetail = Convert.ToInt32(sPrintDetail);

                StringBuilder sgSubSeg = new StringBuilder();

                // On segment rows the segment column is matched against the row's Code_0 value,
                // and the subsegment code table is joined.
                if (inputData.segTemp.Trim().Length > 0 && currentRow["PrintSeg"].ToString().Trim() == "1")
                {
                    if (inputData.glPresent && !glRollup || (inputData.glPresent && glRollup))
                    {
                        if (inputData.segTemp.StartsWith("Code_") && currentRow["Code_0"].ToString().Trim() != "þ" && currentRow["Code_0"].ToString().Trim() != "Ã¾" && currentRow["SecAcctCat"].ToString() != "FB")
                        {
                            strBuilder.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["Code_0"].ToString().Trim()));
                            strBuilderIBP.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["Code_0"].ToString().Trim()));
                        }
                        if (inputData.segTemp.StartsWith("GrpCode_") && currentRow["Code_0"].ToString().Trim() != "þ" && currentRow["Code_0"].ToString().Trim() != "Ã¾" && currentRow["SecAcctCat"].ToString() != "FB")
                        {
                            strBuilder.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["Code_0"].ToString().Trim()));
                            strBuilderIBP.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["Code_0"].ToString().Trim()));
                        }
                    }
                    // Without GL but with a rollup, a GrpCode_ segment column is matched against
                    // GrpCode_0.
                    if ((!inputData.glPresent && glRollup))
                    {
                        if (inputData.segTemp.StartsWith("Code_") && currentRow["GrpCode_0"].ToString().Trim() != "þ" && currentRow["GrpCode_0"].ToString().Trim() != "Ã¾" && currentRow["SecAcctCat"].ToString() != "FB")
                        {
                            strBuilder.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["Code_0"].ToString().Trim()));
                            strBuilderIBP.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["Code_0"].ToString().Trim()));
                        }
                        if (inputData.segTemp.StartsWith("GrpCode_") && currentRow["GrpCode_0"].ToString().Trim() != "þ" && currentRow["GrpCode_0"].ToString().Trim() != "Ã¾" && currentRow["SecAcctCat"].ToString() != "FB")
                        {
                            strBuilder.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["GrpCode_0"].ToString().Trim()));
                            strBuilderIBP.AppendFormat(" AND PrintSeg = 1 AND {0} = '{1}' ", inputData.segTemp.ToString().Trim(), EscapeSql(currentRow["GrpCode_0"].ToString().Trim()));
                        }
                    }
                    sSegSubJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", inputData.segSubSegID);
                }
                else if (inputData.segTemp.Trim().Length > 0 && currentRow["PrintDetail"].ToString().Trim() == "0") //0702-004
                {
                    sSegSubJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", inputData.segSubSegID);
                }
                else if (inputData.segTemp.Trim().Length > 0 && currentRow["PrintDetail"].ToString().Trim() == "1" && currentRow["PrintSeg"].ToString().Trim() == "0")
                {
                    strBuilder.AppendFormat(" AND PrintSeg = {0} ", currentRow["PrintSeg"].ToString().Trim());
                    strBuilderIBP.AppendFormat(" AND PrintSeg = {0} ", currentRow["PrintSeg"].ToString().Trim());
                }

                int nSeg = Convert.ToInt32(currentRow["PrintSeg"].ToString());
                string sJoin = strRebuilding.ToString().Trim();
                string sGroupClause = strGroupClause.ToString().Trim();
                string detailJoin = tableJoins.ToString();
                string sRptJoins = sRptJoin.ToString();
                string sSegSubJoins = sSegSubJoin.ToString().Trim();
                string sWhere = strBuilder.ToString();
                string sWhereIBP = strBuilderIBP.ToString();
                string sReportWhere = strSBIBP.ToString();
                string sSecType = currentRow["SecAcctCat"].ToString().Trim();

                StringBuilder scodesGrouping = new StringBuilder();

                // The Code_0 value is passed on for grouping only when GL is present; otherwise it
                // is an empty string.
                if (inputData.glPresent)
                {
                    scodesGrouping.AppendFormat("{0}", currentRow["Code_0"].ToString().Trim());
                }
                string sCodesGrouping = scodesGrouping.ToString().Trim();


                // Both loaders receive the same filters. SALevel2 also gets the closing year, the
                // cell named by crossTab and the join strings.
                if (bExcludeZeroBalance)
                {
                    SALevel2 saLevel2 = new SALevel2(inputData);
                    int nClosingYear = Convert.ToInt32(currentRow["CloseYr"].ToString());
                    // crossTab is used as a column name here, so it must name a column of the
                    // Level1 table.
                    string sCrossTab = currentRow[inputData.crossTab].ToString().Trim();
                    dvArrDetail[nPosition] = saLevel2.LoadData(nClosingYear, sWhere, sJoin, sCrossTab, sReportWhere, sSegSubJoins, sWhereIBP, sGroupClause, nSeg, nPrintDetail, sSecType, sCodesGrouping, detailJoin);
                }
                else
                {
                    SALevel3 saLevel3 = new SALevel3("", inputData);
                    int nClosingYear = Convert.ToInt32(currentRow["CloseYr"].ToString());
                    dvArrDetail[nPosition] = saLevel3.LoadData(sWhere, sWhereIBP, nClosingYear, nSeg, nPrintDetail, sSecType, sCodesGrouping, detailJoin);
                }
                // A null result marks the row empty, so IsMasterRowEmpty hides its expand button
                // from then on.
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
        /// Returns false for a missing row or before LoadData has built the arrays. Otherwise it
        /// inverts bDetailExists, so a row reads as empty only after a load for it returned null.
        /// </summary>
        bool IRelationList.IsMasterRowEmpty(int index, int relationIndex)
        {
            DataRow currentRow = gridView.GetDataRow(gridView.GetRowHandle(index));
            if (currentRow == null)
                return false;
            int nPosition = (int)currentRow["nPosition"];

            if (bArrExpanded != null && bDetailExists != null)
                return !bDetailExists[nPosition];
            else
                return false;
        }
        #endregion
    }
}
