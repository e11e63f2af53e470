/*
 * Loads trial balance drill-down levels for a master-detail grid. STBNormInputBalances carries
 * report options and prebuilt SQL fragments. Each level class fills its own table through a stored
 * procedure and, as an IRelationList, lets the grid ask for a row's detail. When a row is first
 * expanded, its code values become WHERE fragments that feed the next level's LoadData, and the
 * result is cached per row. Per-row arrays are indexed by each row's nPosition value and created
 * by LoadData, so LoadData must run, and the grid view must be set, before the grid asks for
 * details.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using DRARIVEL.Acctg.MIPSMO;
using DRARIVEL.Acctg.FinStmt;
using Microsoft.Data.SqlClient;
using DevExpress.Data;
using System.Diagnostics;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace DRARIVEL.Acctg.MIPSMO.TBNormLevels
{
    /// <summary>
    /// Plain bag of options and SQL text handed to each level; the Boolean flags are sent to the
    /// procedures as 1 or 0, the date fields as strings, and the code lists are comma-separated
    /// column names such as Code_0 or GrpCode_1.
    /// </summary>
    public class STBNormInputBalances : InputBase
    {
        public String reportMenu;
        public Boolean glPresent;
        public Boolean roundVal;
        public Boolean supLineZero;
        public Boolean incEncExp;
        public Boolean begYrBal;
        public Boolean begPrdBal;
        public Boolean curPrdBal;
        public Boolean curYrBal;
        public Boolean curEndBal;
        public Boolean priorYrBal;
        public Boolean incUnposted;
        public Boolean incYEAdjust;


        public String tempTableGuid;
        public String guidTable;

        public String segTemp;
        public String segSubGLCodes;
        public String segSubCodes;

        public String ibpCodes;
        /// <summary>
        /// Comma-separated grouping column names; the level classes split them on commas and take
        /// each name's last character as the code index.
        /// </summary>
        public String ibpCodesGrp;
        public String ibpCodesGrpOrd;

        public String detailCodes;
        public String detailCodesGrp;
        public String detailCodesGrpOrd;
        public String detailDrillCodes;

        public String numericColumns;
        public String numericColumnsSql;

        public String ALSWhere;

        public String tblJoinFirst;
        public String dlGrpJoin;
        public String dlGrpWhere;
        public String dlRawCodes;
        public String dlRawCodesGrp;

        public String whereNumSuppZero;
        public String beginDate;
        public String endDate;
        public String priorBegYr;
        public String priorEndYr;
        public String throughDate;
        public String currRptYrDate;
        public String balBeginDate;
        public String begQryDate;
        public String fyEndDate;
        public String rptWherePosted;
        public String rptWhereUnposted;
        public String rptNoGrpWhere;
    }

    /// <summary>
    /// Top level: one row per grouping of the report codes from spDrillDownTBNormBalance; expanding
    /// a row loads STBNormLevel4 detail filtered by that row's codes.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class STBNormLevel1 : DataView, IRelationList
    {
        public GridView LevelGridView
        {
            set { gridView = value; }
        }
        private GridView gridView = null; //parent grid view

        private bool[] bDetailExists = null; //whether the detail exists for this row
        private bool[] bArrExpanded = null; //flag maintains whether sub-row is expanded or not
        /// <summary>
        /// All three arrays share one length, the row count of the last load that returned rows,
        /// and are indexed by each row's nPosition value.
        /// </summary>
        private DataView[] dvArrDetail = null; //detail data view

        STBNormInputBalances inputData = null;

        public STBNormLevel1(STBNormInputBalances inputData, GridView gridView)
        {
            this.inputData = inputData;
            this.gridView = gridView;
            this.Initialize();
        }

        private void Initialize()
        {
            // The view is bound to this table from the start, and LoadData fills it in place.
            Table = new DataTable("Level1");
        }

        public DataView LoadData()
        {

            // Each load opens its own connection; the using declaration disposes it when the
            // method ends, even if Fill throws.
            string strConnectionString = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using var connection = new Microsoft.Data.SqlClient.SqlConnection(strConnectionString);
            connection.Open();

            if (connection.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spDrillDownTBNormBalance";
                // DeriveParameters asks the server for the procedure's parameter list, so each
                // name set below must match a declared parameter or the indexer throws.
                SqlCommandBuilder.DeriveParameters(cmd);

                cmd.Parameters["@sSelectIBPList"].Value = inputData.ibpCodes; //"sFundDescr, sDeptDescr, sProgDescr, sAcctDescr"
                cmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrp; //"Code_0, Code_1, Code_2, Code_3"
                cmd.Parameters["@sSelectIBPListGrpOrd"].Value = inputData.ibpCodesGrpOrd; //"a.sFundDescr, b.sDeptDescr, c.sProgDescr, d.sAcctDescr"

                cmd.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql; //"SUM( curendbal ) AS \"Avg\", SUM( curendbal ) AS \"Total\""

                cmd.Parameters["@sSelectDetailList"].Value = inputData.detailCodes;
                cmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;
                cmd.Parameters["@sSelectDetailListGrpOrd"].Value = inputData.detailCodesGrpOrd;
                cmd.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;

                cmd.Parameters["@sTableJoins"].Value = inputData.tblJoinFirst; //"LEFT OUTER JOIN...."
                cmd.Parameters["@sWhereNumSuppZero"].Value = inputData.whereNumSuppZero;
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = cmd;
                try
                {
                    dataAdapter.Fill(Table);

                }
                catch (SqlException se)
                {
                    // A SQL error is shown and traced but not rethrown, so the method carries on
                    // with whatever rows were loaded and returns null if there are none.
                    Utils.TraceToConsole(); //Add a listener to write our messages to the console		
                    Trace.AutoFlush = true; //Turn on flush so that we won't have to call close to ensure the messages are written.
                    Trace.Indent();//Note that we can indent our results to help readability
                    MessageBox.Show(se.Message);
                    MessageBox.Show(se.StackTrace);
                    Trace.WriteLine(se.Message);
                    Trace.Unindent();

                }
                catch (Exception e)
                {
                    // Any other error is shown and traced, then rethrown.
                    Utils.TraceToConsole(); //Add a listener to write our messages to the console		
                    Trace.AutoFlush = true; //Turn on flush so that we won't have to call close to ensure the messages are written.
                    Trace.Indent();//Note that we can indent our results to help readability
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                    Trace.WriteLine(e.Message);
                    Trace.Unindent();
                    throw;
                }
                connection.Close();

                if (Table.Rows.Count > 0)
                {
                    // Rounding must come before the columns become read-only below, because writes
                    // to read-only columns are rejected. Decimal.Round uses banker's rounding, so
                    // 2.5 becomes 2 and 3.5 becomes 4; null cells are skipped.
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

                    // The arrays are created only when rows came back; each row starts with detail
                    // assumed present, so the grid shows an expand button, and as not yet
                    // expanded.
                    dvArrDetail = new DataView[Table.Rows.Count]; //create array of data views
                    bDetailExists = new bool[Table.Rows.Count];
                    bArrExpanded = new bool[Table.Rows.Count];

                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        bDetailExists[i] = true; //set whether detail exists to true for all columns initially
                        bArrExpanded[i] = false; //set expanded to false for all columns initially
                    }
                }
            }
            else
            {
                Utils.TraceToConsole(); //Add a listener to write our messages to the console		
                Trace.AutoFlush = true; //Turn on flush so that we won't have to call close to ensure the messages are written.
                Trace.Indent();//Note that we can indent our results to help readability
                MessageBox.Show("Unable to open the connection");
                Trace.WriteLine("Unable to open the connection");
                Trace.Unindent();
            }
            // Columns are made read-only on every path, including when no rows came back.
            foreach (DataColumn column in Table.Columns)
                column.ReadOnly = true;

            // Returning null on an empty result lets callers treat null as no detail.
            if (Table.Rows.Count > 0)
                return this;

            return null;
        }

        string IRelationList.GetRelationName(int index, int relationIndex)
        {
            return "";
        }

        /// <summary>
        /// The grid sees a single unnamed relation for each row.
        /// </summary>
        int IRelationList.RelationCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Maps a column caption to a line type; "Balance" and any unmatched text yield CurEndBal.
        /// </summary>
        public TBNormLineType GetPeriodType(String period)
        {
            TBNormLineType period_type = TBNormLineType.CurEndBal;

            if (period == "Balance")
                period_type = TBNormLineType.CurEndBal;
            else if (period == "Beginning Year Balance")
                period_type = TBNormLineType.BeginningYearBalance;
            else if (period == "Beginning Period Balance")
                period_type = TBNormLineType.BeginningPeriodBalance;
            else if (period == "Current Period Balance")
                period_type = TBNormLineType.CurrentPeriodBalance;
            else if (period == "Current Year Balance")
                period_type = TBNormLineType.CurrentYear;
            else if (period == "Prior Year Balance")
                period_type = TBNormLineType.PriorYear;

            return period_type;
        }
        //------------------------------------------
        System.Collections.IList IRelationList.GetDetailList(int index, int relationIndex)
        {
            bool bExpanded = false;

            // index is the grid's row handle; the row's nPosition column, which must hold an
            // Int32, picks the slot in the per-row arrays.
            DataRow dr = gridView.GetDataRow(index);
            int nPos = (int)dr["nPosition"];

            if (bArrExpanded != null)
                bExpanded = bArrExpanded[nPos];

            // Detail is loaded once per row; later calls return the cached view, even a null one.
            if (!bExpanded)
            {
                bArrExpanded[nPos] = true;

                // Joins the report's grouping columns with the detail grouping columns, e.g.
                // "Code_0, Code_1" and "GrpCode_2" give "Code_0, Code_1,GrpCode_2".
                StringBuilder builder = new StringBuilder(inputData.ibpCodesGrp);
                if (inputData.detailCodesGrp.Length > 0)
                {
                    if (builder.Length > 0)
                        builder.Append(",");

                    builder.Append(inputData.detailCodesGrp);
                }

                Boolean bFoundFirstAccCode = false;
                string[] arrCols = builder.ToString().Split(',');

                StringBuilder sbwhere = new StringBuilder();
                StringBuilder trans_sbwhere = new StringBuilder();

                // Each name reads its value from the row, trims it and doubles single quotes, so
                // O'Neil is written as 'O''Neil'.
                foreach (string s in arrCols)
                {
                    string trimmed = s.Trim();
                    if (trimmed.Length > 0)
                    {
                        // Code_ names filter on sCodeIDf_ plus the name's last character; sbwhere
                        // takes each such name, while trans_sbwhere leaves out Code_0. For Code_0
                        // = 100 and Code_1 = 20, sbwhere gets both conditions and trans_sbwhere
                        // only " AND sCodeIDf_1 = '20' ".
                        if (trimmed.StartsWith("Code_"))
                        {
                            if (!bFoundFirstAccCode || trimmed.Trim() != "Code_0")
                                sbwhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", trimmed[trimmed.Length - 1], dr[trimmed].ToString().Trim().Replace("'", "''"));

                            if (trimmed.Trim() != "Code_0")
                                trans_sbwhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", trimmed[trimmed.Length - 1], dr[trimmed].ToString().Trim().Replace("'", "''"));
                        }
                        else if (trimmed.StartsWith("GrpCode_"))
                        {
                            // Group codes filter the joined tblGroup_N table and go into both
                            // clauses alike; GrpCode_2 = X gives " AND tblGroup_2.sGroupCodeID =
                            // 'X' ".
                            sbwhere.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ",
                                trimmed[trimmed.Length - 1], dr[trimmed].ToString().Trim().Replace("'", "''"));

                            trans_sbwhere.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ",
                                trimmed[trimmed.Length - 1], dr[trimmed].ToString().Trim().Replace("'", "''"));
                        }
                    }
                }

                string sWhereClause = sbwhere.ToString();

                string accType = "";
                // AcctType is read from the row only when the grid has a column bound to that
                // field; otherwise an empty type is passed on.
                GridColumn gc = gridView.Columns.ColumnByFieldName("AcctType"); ;

                if (gc != null)
                    accType = dr["AcctType"].ToString().Trim();

                STBNormLevel4 tbNormLevel4 = new STBNormLevel4(inputData);
                string sWhereTrans = trans_sbwhere.ToString();
                // The top level always asks the next level for the plain balance line.
                TBNormLineType type = GetPeriodType("Balance");
                dvArrDetail[nPos] = tbNormLevel4.LoadData(type, sWhereClause, sWhereTrans, accType);
                // A null view marks the row as empty, and IsMasterRowEmpty then reports that to
                // the grid.
                if (dvArrDetail[nPos] != null)
                    bDetailExists[nPos] = true;
                else
                    bDetailExists[nPos] = false;
                return dvArrDetail[nPos];
            }
            return dvArrDetail[nPos];
        }

        bool IRelationList.IsMasterRowEmpty(int index,
            int relationIndex)
        {

            // A row handle with no data row reports as not empty, and so does any row before
            // LoadData has created the arrays.
            DataRow DR = gridView.GetDataRow(index);
            if (DR == null)
                return false;

            int nPos = (int)DR["nPosition"];

            // Rows start as not empty and turn empty only after an expansion found no detail.
            if (bArrExpanded != null)
                return !bDetailExists[nPos];

            return false;
        }

    }

    /// <summary>
    /// Second level: rows from spDrillDownBalShtGL under a parent row; LoadData keeps the parent's
    /// filters so each expansion can narrow them by the row's Code_0 and load STBNormLevel3.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class STBNormLevel2 : DataView, IRelationList
    {

        /// <summary>
        /// Filters received from the parent level, kept so GetDetailList can append this row's code
        /// to them.
        /// </summary>
        private string parentWhereClause;
        private string parentWhereTrans;
        private string parentEncType;
        /// <summary>
        /// Must be assigned before the grid asks for detail, because the constructor leaves the
        /// view null.
        /// </summary>
        public GridView LevelGridView
        {
            set { gridView = value; }
        }

        STBNormInputBalances inputData = null;
        private bool[] bArrExpanded = null; //flag maintains whether sub-row is expanded or not
        private bool[] bDetailExists = null; //whether the detail exists for this row
        private DataView[] dvArrDetail = null; //detail data view - whether the detail exists for this row
        private GridView gridView = null;

        public STBNormLevel2(STBNormInputBalances inputData)
        {
            this.inputData = inputData;
            Table = new DataTable("Level2");
        }
        //--------------------------------------
        public DataView LoadData(
            Int32 nNAEAcct, string encType, string secAcctCatg,
            string whereTrans, string whereClause)
        {
            // The filters and encumbrance code are saved before any query so GetDetailList can
            // pass them down.
            this.parentWhereClause = whereClause;
            this.parentWhereTrans = whereTrans;
            this.parentEncType = encType;

            string strConnectionString = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using var connection = new Microsoft.Data.SqlClient.SqlConnection(strConnectionString);
            connection.Open();

            if (connection.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "spDrillDownBalShtGL";

                SqlCommandBuilder.DeriveParameters(cmd);

                cmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrp;
                cmd.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql;
                cmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;
                cmd.Parameters["@nIncludeEncumb"].Value = (inputData.incEncExp ? 1 : 0);
                cmd.Parameters["@sEncCode"].Value = encType;
                cmd.Parameters["@nGLSelected"].Value = (inputData.glPresent) ? 1 : 0;
                cmd.Parameters["@nNAEAcct"].Value = nNAEAcct;
                cmd.Parameters["@sTable"].Value = inputData.tempTableGuid;
                cmd.Parameters["@sWhere"].Value = whereClause;
                cmd.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;
                cmd.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;
                cmd.Parameters["@dtmFrom"].Value = inputData.beginDate;
                cmd.Parameters["@dtmTo"].Value = inputData.endDate;

                StringBuilder selectcols = new StringBuilder();
                StringBuilder selectcols2 = new StringBuilder();

                // Builds two select lists from the grouping names, where Code_ and GrpCode_ both
                // map to sCodeIDf_ with the last character as index: "Code_0, GrpCode_1" gives
                // "sCodeIDf_0 AS [Code_0],sCodeIDf_1 AS [Code_1]" and "sCodeIDf_0,sCodeIDf_1".
                // Other names are skipped.
                string[] arrCols = inputData.ibpCodesGrp.Split(',');

                foreach (string s in arrCols)
                {
                    string trimmed = s.Trim();
                    if (trimmed.StartsWith("Code_") || trimmed.StartsWith("GrpCode_"))
                    {
                        char chNumber = trimmed[trimmed.Length - 1];

                        // The separator goes in only after the first entry, so neither list starts
                        // with a comma.
                        if (selectcols.Length > 0)
                        {
                            selectcols.Append(",");
                            selectcols2.Append(",");
                        }

                        selectcols.AppendFormat("sCodeIDf_{0} AS [Code_{1}]",
                            chNumber,
                            chNumber);

                        selectcols2.AppendFormat("sCodeIDf_{0}", chNumber);
                    }
                }
                cmd.Parameters["@sSelectIBPListTrans"].Value = selectcols.ToString();
                cmd.Parameters["@sSelectIBPListTrans2"].Value = selectcols2.ToString();

                // Clears both builders so the detail lists start empty.
                selectcols.Length = selectcols2.Length = 0;

                // Same conversion for the detail grouping names.
                arrCols = inputData.detailCodesGrp.Split(',');

                foreach (string s in arrCols)
                {
                    string trimmed = s.Trim();
                    if (trimmed.StartsWith("Code_") || trimmed.StartsWith("GrpCode_"))
                    {
                        char chNumber = trimmed[trimmed.Length - 1];

                        if (selectcols.Length > 0)
                        {
                            selectcols.Append(",");
                            selectcols2.Append(",");
                        }

                        selectcols.AppendFormat("sCodeIDf_{0} AS [Code_{1}]",
                            chNumber,
                            chNumber);

                        selectcols2.AppendFormat("sCodeIDf_{0}", chNumber);
                    }
                }
                cmd.Parameters["@sSelectDetailListTrans"].Value = selectcols.ToString();
                cmd.Parameters["@sSelectDetailListTrans2"].Value = selectcols2.ToString();

                selectcols.Length = selectcols2.Length = 0;

                arrCols = inputData.segSubCodes.Split(',');

                foreach (string s in arrCols)
                {
                    string trimmed = s.Trim();
                    if (trimmed.StartsWith("Code_") || trimmed.StartsWith("GrpCode_"))
                    {
                        char chNumber = trimmed[trimmed.Length - 1];

                        if (selectcols.Length > 0)
                        {
                            selectcols.Append(",");
                            selectcols2.Append(",");
                        }

                        selectcols.AppendFormat("sCodeIDf_{0} AS [Code_{1}]",
                            chNumber,
                            chNumber);

                        selectcols2.AppendFormat("sCodeIDf_{0}", chNumber);
                    }
                }

                cmd.Parameters["@sWhereTrans"].Value = whereTrans;
                cmd.Parameters["@bBegYrBalSelect"].Value = (inputData.begYrBal ? 1 : 0);
                cmd.Parameters["@bBegPrdBalSelect"].Value = (inputData.begPrdBal ? 1 : 0);
                cmd.Parameters["@bCurPrdBalSelect"].Value = (inputData.curPrdBal ? 1 : 0);
                cmd.Parameters["@bCurYrSelect"].Value = (inputData.curYrBal ? 1 : 0);
                cmd.Parameters["@bPriorYrSelect"].Value = (inputData.priorYrBal ? 1 : 0);
                cmd.Parameters["@bCurEndBalSelect"].Value = (inputData.curEndBal ? 1 : 0);


                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = cmd;
                try
                {
                    dataAdapter.Fill(Table);
                }
                catch (SqlException se)
                {
                    // As at the first level, a SQL error is reported without rethrowing, while
                    // other errors are rethrown.
                    Utils.TraceToConsole(); //Add a listener to write our messages to the console		
                    Trace.AutoFlush = true; //Turn on flush so that we won't have to call close to ensure the messages are written.
                    Trace.Indent();//Note that we can indent our results to help readability
                    MessageBox.Show(se.Message);
                    MessageBox.Show(se.StackTrace);
                    Trace.WriteLine(se.Message);
                    Trace.Unindent();
                }
                catch (Exception e)
                {
                    Utils.TraceToConsole(); //Add a listener to write our messages to the console		
                    Trace.AutoFlush = true; //Turn on flush so that we won't have to call close to ensure the messages are written.
                    Trace.Indent();//Note that we can indent our results to help readability
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                    Trace.WriteLine(e.Message);
                    Trace.Unindent();
                    throw;
                }
                connection.Close();
                if (Table.Rows.Count > 0)
                {
                    // Per-row arrays are sized to the row count, and each row starts with detail
                    // assumed present and not expanded.
                    bArrExpanded = new bool[Table.Rows.Count]; //create array of data views
                    bDetailExists = new bool[Table.Rows.Count];
                    dvArrDetail = new DataView[Table.Rows.Count];

                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        bDetailExists[i] = true; //set whether detail exists to true for all columns initially
                        bArrExpanded[i] = false; //set expanded to false for all columns initially
                    }
                }
            }
            else
            {
                Utils.TraceToConsole(); //Add a listener to write our messages to the console	
                Trace.AutoFlush = true; //Turn on flush so that we won't have to call close to ensure the messages are written.
                Trace.Indent();//Note that we can indent our results to help readability
                MessageBox.Show("Unable to open the connection");
                Trace.WriteLine("Unable to open the connection");
                Trace.Unindent();
            }

            // Columns are made read-only on every path, including an empty result.
            foreach (DataColumn column in Table.Columns)
                column.ReadOnly = true;

            if (Table.Rows.Count > 0)
                return this;

            return null;
        }

        string IRelationList.GetRelationName(int index, int relationIndex)
        {
            return "";
        }

        int IRelationList.RelationCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Here nPos is the grid row handle and index is the row's nPosition, the reverse of the
        /// names used in STBNormLevel1.
        /// </summary>
        System.Collections.IList IRelationList.GetDetailList(int nPos, int relationIndex)
        {
            bool bExpanded = false;

            DataRow dr = gridView.GetDataRow(nPos);
            int index = (int)dr["nPosition"];
            if (bArrExpanded != null)
                bExpanded = bArrExpanded[index];

            if (!bExpanded)
            {
                bArrExpanded[index] = true;
                // The row's Code_0 is trimmed, its quotes are doubled, and it is appended to both
                // saved filters: Code_0 = 10 adds " AND Code_0 = '10' " to the saved clause and "
                // AND sCodeIDf_0 = '10' " to the saved transaction filter.
                STBNormLevel3 tbNormLevel3 = new STBNormLevel3(dr["Code_0"].ToString().Trim(), inputData);
                string newWhereClause = String.Format("{0} AND Code_0 = '{1}' ",
                     this.parentWhereClause, dr["Code_0"].ToString().Trim().Replace("'", "''"));

                String whereTrans = String.Format("{0} AND sCodeIDf_0 = '{1}' ",
                    this.parentWhereTrans, dr["Code_0"].ToString().Trim().Replace("'", "''"));

                // The row must carry Pseudo Close and Code_0 columns; the Pseudo Close text, both
                // filters, the encumbrance code and the row itself go to the third level.
                String pseudoClose = dr["Pseudo Close"].ToString().Trim();

                dvArrDetail[index] = tbNormLevel3.LoadData(pseudoClose, whereTrans, parentEncType, newWhereClause, dr);

                // A null view marks this row as empty for IsMasterRowEmpty.
                if (dvArrDetail[index] != null)
                    bDetailExists[index] = true;
                else
                    bDetailExists[index] = false;

                return dvArrDetail[index];
            }

            // Later expansions reuse the cached view.
            return dvArrDetail[index];

        }

        bool IRelationList.IsMasterRowEmpty(int nPos,
            int relationIndex)
        {

            // Reports empty only after an expansion found no detail; before LoadData has created
            // the arrays, it reports not empty.
            DataRow DR = gridView.GetDataRow(nPos);

            int index = (int)DR["nPosition"];
            if (bDetailExists != null)
                return !bDetailExists[index];

            return false;

        }
    }
}
