/*
 * Backs the third level of a drill-down grid with a DataView over its own table. LoadData calls
 * the stored procedure spDrillDownRENumeric with values from the shared SREInputDetails and the
 * caller's where clauses. It fills the table, moves rows to follow the numericColumns order, and
 * sets up per-row state arrays. Through DevExpress IRelationList, expanding a row calls
 * GetDetailList, which builds filter clauses from that row's values and loads an SRELevel4 view,
 * cached per row by the nPosition column. LevelGridView must be set, and LoadData must have
 * returned rows, before the grid asks for detail or emptiness.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using DRARIVEL.Acctg.FinStmt;
using DevExpress.XtraGrid.Views.Grid;

using Microsoft.Data.SqlClient;


namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{


	// ***************************************
	//	Level 3
	// ***************************************
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	public class SRELevel3: DataView, DevExpress.Data.IRelationList 
	{
		/// <summary>
		/// Write-only. The stored GridView turns the grid's position argument into a DataRow in
		/// GetDetailList and IsMasterRowEmpty, so it must be assigned before the grid queries
		/// relations.
		/// </summary>
		public DevExpress.XtraGrid.Views.Grid.GridView LevelGridView
		{
			set
			{
				gridView = value;
			}
		}

		/// <summary>
		/// Shared settings object; the same instance is passed on to each SRELevel4 created on
		/// expansion.
		/// </summary>
		private SREInputDetails inputData = null;
		/// <summary>
		/// Per-row flag, indexed by the row's nPosition value, set once that row's detail has been
		/// requested so later expansions reuse dvArrDetail.
		/// </summary>
		private Boolean[] 		bArrExpanded = null;
		/// <summary>
		/// Per-row flag read by IsMasterRowEmpty; LoadData sets every entry true, and GetDetailList
		/// clears it when the detail load returns null.
		/// </summary>
		private Boolean[] 		bDetailExists = null;
		/// <summary>
		/// Per-row cache of the detail views returned by SRELevel4.LoadData, indexed like the flag
		/// arrays.
		/// </summary>
		private DataView[] 		dvArrDetail = null;
		private GridView		gridView = null;

		/// <summary>
		/// When non-empty, GetDetailList adds it as a sCodeIDf_0 filter to the with-GL where clause
		/// only, not to the no-GL one.
		/// </summary>
		private string			glCode = "";
		/// <summary>
		/// Copied from LoadData's level1PrintSeg; GetDetailList uses it both to decide on segment
		/// filters and as the print value passed to level 4.
		/// </summary>
		private int				level3PrintSeg = 0;
		/// <summary>
		/// Copied from LoadData's level1PrintDetail; a value of 0 forces the segment filters in
		/// GetDetailList.
		/// </summary>
		private int				level3PrintDetail = 0;


		/// <summary>
		/// Starts with an empty table named "Level3"; columns and rows come only from LoadData.
		/// </summary>
		public SRELevel3(string glCode, SREInputDetails inputData)
		{
			this.glCode			= glCode;
			this.inputData		= inputData;
			this.Table			= new DataTable("Level3");
		}


		/// <summary>
		/// Doubles each single quote so a value can sit inside a single-quoted SQL literal, e.g.
		/// O'Neil becomes O''Neil. Callers pass ToString results, so the argument is not null.
		/// </summary>
		private static string SqlQuote(string value)
		{
			return value.Replace("'", "''");
		}


        /// <summary>
        /// Returns this view when the procedure produced rows and null otherwise, so callers can
        /// tell an empty drill-down from a populated one.
        /// </summary>
        public DataView LoadData(string whereClause, string whereClauseNoGL, 
                                 int level1PrintSeg, int level1PrintDetail,
                                 string sectionAcctCatg, string levelGLCode,
                                 string joinGroupsUDFs)
        {
            // Server, database and cluster mode all come from the shared input object, not from
            // the arguments.
            string connectionString = Utils.GetConnectionString(inputData.ServerName,inputData.DatabaseName, inputData.IsClusterModeDatabase);

            using SqlConnection conn = new SqlConnection(connectionString);

            // Stored before querying because GetDetailList reads these later, when a row is
            // expanded.
            level3PrintSeg	 = level1PrintSeg;  
            level3PrintDetail  = level1PrintDetail;  

            // Open throws on failure; the state check below skips all querying if the connection
            // is somehow not open.
            conn.Open();


            if (conn.State == System.Data.ConnectionState.Open)
            {
                SqlCommand command = new SqlCommand();
                command.Connection = conn;
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "spDrillDownRENumeric";
                // Asks the server for the procedure's parameter list, so each name set below must
                // exist on the procedure, or the collection indexer throws.
                SqlCommandBuilder.DeriveParameters(command);

                command.Parameters["@sSelectCode"].Value		= inputData.ibpCodesGrpOrd;
                command.Parameters["@sSelectDetailList"].Value	= inputData.detailCodesGrp;
                command.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrpOrd;
                command.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
                command.Parameters["@sTable"].Value				= inputData.tempTableGuid;
                command.Parameters["@sGrpJoin"].Value			= joinGroupsUDFs;
                command.Parameters["@sWhere"].Value				= whereClause;
                command.Parameters["@sWhereNoGL"].Value			= whereClauseNoGL;
                command.Parameters["@sWhereGroupSet"].Value		= inputData.dlGrpWhere;
                command.Parameters["@sSubSeg"].Value			= inputData.segSubCodes;
                command.Parameters["@sSubSegJoin"].Value		= inputData.segSubJoin;
                command.Parameters["@sSubSegSegID"].Value		= inputData.segSubSegID;

                // The initial content is discarded by the Length reset below; both builders start
                // empty.
                StringBuilder stbT = new StringBuilder(inputData.ibpCodesGrpOrd);
                StringBuilder stbT2 = new StringBuilder();
                stbT.Length = 0;
                stbT2.Length = 0;
                // Turns each Code_ or GrpCode_ entry into a select expression. The suffix is only
                // the last character, so "Code_3" gives "sCodeIDf_3 AS Code_3" and "GrpCode_2"
                // gives "tblGroup_2.sGroupCodeID AS [GrpCode_2]". Entries with neither prefix are
                // skipped.
                string[] arrStrT = inputData.segSubCodes.Split(',');
                for (int i = 0; i < arrStrT.Length; i++)
                {
                    string sT = arrStrT[i].Trim();
                    if (sT.StartsWith("Code_"))
                    {
                        char ch = sT[sT.Length - 1];
                        // Only the aliased list gets comma separators; stbT2 receives the bare
                        // expressions.
                        if (stbT.Length > 0) stbT.Append(",");
                        stbT.AppendFormat("sCodeIDf_{0} AS Code_{0}", ch);
                        stbT2.AppendFormat("sCodeIDf_{0}", ch);
                    }
                    else if (sT.StartsWith("GrpCode_"))
                    {
                        char ch = sT[sT.Length - 1];
                        if (stbT.Length > 0) stbT.Append(",");
                        stbT.AppendFormat("tblGroup_{0}.sGroupCodeID AS [GrpCode_{0}]", ch);
                        stbT2.AppendFormat("tblGroup_{0}.sGroupCodeID", ch);
                    }
                }
                command.Parameters["@sSubSegTrans"].Value		= stbT.ToString();
                command.Parameters["@sSubSegTrans2"].Value		= stbT2.ToString();

                // The print values equal level3PrintSeg and level3PrintDetail, which were just set
                // from the same arguments.
                command.Parameters["@nPrintSeg"].Value = level1PrintSeg;
                command.Parameters["@nPrintDetail"].Value = level3PrintDetail;
                command.Parameters["@sSecAcctCatg"].Value = sectionAcctCatg;
                command.Parameters["@sLevelGLCode"].Value = levelGLCode;

                command.Parameters["@dtmAcctBalBeg"].Value		= inputData.balBeginDate;
                command.Parameters["@dtmCurRptYrBeg"].Value		= inputData.currRptYrDate;
                command.Parameters["@dtmOpenBal"].Value			= inputData.beginDate;
                command.Parameters["@sBegPrdActHeading"].Value	= inputData.headingBegPrdAct;
                command.Parameters["@sCurPrdActHeading"].Value	= inputData.headingCurPrdAct;
                command.Parameters["@sCurYrActHeading"].Value	= inputData.headingCurYrAct;
                command.Parameters["@sPriorYrPrdActHeading"].Value	= inputData.headingPriorYrPrdAct;
                command.Parameters["@sPriorYrActHeading"].Value	= inputData.headingPriorYrAct;




                // Six pipe-separated lists are each spread over five numbered slots, one builder
                // per slot. Entries past the fifth are ignored, and missing slots stay empty. For
                // example "A|B" fills slot 1 with A and slot 2 with B, and slots 3 to 5 send empty
                // strings.
                int i1 = 0;
                StringBuilder stb11 = new StringBuilder();
                StringBuilder stb12 = new StringBuilder();
                StringBuilder stb13 = new StringBuilder();
                StringBuilder stb14 = new StringBuilder();
                StringBuilder stb15 = new StringBuilder();
                StringBuilder stb21 = new StringBuilder();
                StringBuilder stb22 = new StringBuilder();
                StringBuilder stb23 = new StringBuilder();
                StringBuilder stb24 = new StringBuilder();
                StringBuilder stb25 = new StringBuilder();
                StringBuilder stb31 = new StringBuilder();
                StringBuilder stb32 = new StringBuilder();
                StringBuilder stb33 = new StringBuilder();
                StringBuilder stb34 = new StringBuilder();
                StringBuilder stb35 = new StringBuilder();
                StringBuilder stb41 = new StringBuilder();
                StringBuilder stb42 = new StringBuilder();
                StringBuilder stb43 = new StringBuilder();
                StringBuilder stb44 = new StringBuilder();
                StringBuilder stb45 = new StringBuilder();
                StringBuilder stb51 = new StringBuilder();
                StringBuilder stb52 = new StringBuilder();
                StringBuilder stb53 = new StringBuilder();
                StringBuilder stb54 = new StringBuilder();
                StringBuilder stb55 = new StringBuilder();
                StringBuilder stb61 = new StringBuilder();
                StringBuilder stb62 = new StringBuilder();
                StringBuilder stb63 = new StringBuilder();
                StringBuilder stb64 = new StringBuilder();
                StringBuilder stb65 = new StringBuilder();
                // Lists 1 to 3 hold the as-names and lists 4 to 6 the headings, for current
                // period, YTD and total in that order; the builder's tens digit matches the list
                // number.
                string[] arrStr1 = inputData.asNamesBDCCurPrd.ToString().Split('|');
                string[] arrStr2 = inputData.asNamesBDCYTD.ToString().Split('|');
                string[] arrStr3 = inputData.asNamesBDCTotal.ToString().Split('|');
                string[] arrStr4 = inputData.headingsBDCCurPrd.ToString().Split('|');
                string[] arrStr5 = inputData.headingsBDCYTD.ToString().Split('|');
                string[] arrStr6 = inputData.headingsBDCTotal.ToString().Split('|');
                // i1 is the 1-based slot number and is reset before each list.
                i1 = 1;
                for (int i = 0; i < arrStr1.Length; i++)
                {
                    string str = arrStr1[i].Trim();
                    if (i1 == 1)
                    {
                        stb11.Append(str.ToString().Trim());
                    }
                    else if (i1 == 2)
                    {
                        stb12.Append(str.ToString().Trim());
                    }
                    else if (i1 == 3)
                    {
                        stb13.Append(str.ToString().Trim());
                    }
                    else if (i1 == 4)
                    {
                        stb14.Append(str.ToString().Trim());
                    }
                    else if (i1 == 5)
                    {
                        stb15.Append(str.ToString().Trim());
                    }
                    i1 = i1 + 1;
                }
                i1 = 1;
                for (int i = 0; i < arrStr4.Length; i++)
                {
                    string str = arrStr4[i].Trim();
                    if (i1 == 1)
                    {
                        stb31.Append(str.ToString().Trim());
                    }
                    else if (i1 == 2)
                    {
                        stb32.Append(str.ToString().Trim());
                    }
                    else if (i1 == 3)
                    {
                        stb33.Append(str.ToString().Trim());
                    }
                    else if (i1 == 4)
                    {
                        stb34.Append(str.ToString().Trim());
                    }
                    else if (i1 == 5)
                    {
                        stb35.Append(str.ToString().Trim());
                    }
                    i1 = i1 + 1;
                }
                i1 = 1;
                for (int i = 0; i < arrStr2.Length; i++)
                {
                    string str = arrStr2[i].Trim();
                    if (i1 == 1)
                    {
                        stb21.Append(str.ToString().Trim());
                    }
                    else if (i1 == 2)
                    {
                        stb22.Append(str.ToString().Trim());
                    }
                    else if (i1 == 3)
                    {
                        stb23.Append(str.ToString().Trim());
                    }
                    else if (i1 == 4)
                    {
                        stb24.Append(str.ToString().Trim());
                    }
                    else if (i1 == 5)
                    {
                        stb25.Append(str.ToString().Trim());
                    }
                    i1 = i1 + 1;
                }
                i1 = 1;
                for (int i = 0; i < arrStr5.Length; i++)
                {
                    string str = arrStr5[i].Trim();
                    if (i1 == 1)
                    {
                        stb41.Append(str.ToString().Trim());
                    }
                    else if (i1 == 2)
                    {
                        stb42.Append(str.ToString().Trim());
                    }
                    else if (i1 == 3)
                    {
                        stb43.Append(str.ToString().Trim());
                    }
                    else if (i1 == 4)
                    {
                        stb44.Append(str.ToString().Trim());
                    }
                    else if (i1 == 5)
                    {
                        stb45.Append(str.ToString().Trim());
                    }
                    i1 = i1 + 1;
                }
                i1 = 1;
                for (int i = 0; i < arrStr3.Length; i++)
                {
                    string str = arrStr3[i].Trim();
                    if (i1 == 1)
                    {
                        stb51.Append(str.ToString().Trim());
                    }
                    else if (i1 == 2)
                    {
                        stb52.Append(str.ToString().Trim());
                    }
                    else if (i1 == 3)
                    {
                        stb53.Append(str.ToString().Trim());
                    }
                    else if (i1 == 4)
                    {
                        stb54.Append(str.ToString().Trim());
                    }
                    else if (i1 == 5)
                    {
                        stb55.Append(str.ToString().Trim());
                    }
                    i1 = i1 + 1;
                }
                i1 = 1;
                for (int i = 0; i < arrStr6.Length; i++)
                {
                    string str = arrStr6[i].Trim();
                    if (i1 == 1)
                    {
                        stb61.Append(str.ToString().Trim());
                    }
                    else if (i1 == 2)
                    {
                        stb62.Append(str.ToString().Trim());
                    }
                    else if (i1 == 3)
                    {
                        stb63.Append(str.ToString().Trim());
                    }
                    else if (i1 == 4)
                    {
                        stb64.Append(str.ToString().Trim());
                    }
                    else if (i1 == 5)
                    {
                        stb65.Append(str.ToString().Trim());
                    }
                    i1 = i1 + 1;
                }
                // Each procedure slot pairs a heading with the as-name in the same position, e.g.
                // CurPrdHeading1 with CurPrdAsName1.
                command.Parameters["@sBDCCurPrdHeading1"].Value = stb31.ToString().Trim();
                command.Parameters["@sBDCCurPrdHeading2"].Value = stb32.ToString().Trim();
                command.Parameters["@sBDCCurPrdHeading3"].Value = stb33.ToString().Trim();
                command.Parameters["@sBDCCurPrdHeading4"].Value = stb34.ToString().Trim();
                command.Parameters["@sBDCCurPrdHeading5"].Value = stb35.ToString().Trim();
                command.Parameters["@sBDCCurPrdAsName1"].Value = stb11.ToString().Trim();
                command.Parameters["@sBDCCurPrdAsName2"].Value = stb12.ToString().Trim();
                command.Parameters["@sBDCCurPrdAsName3"].Value = stb13.ToString().Trim();
                command.Parameters["@sBDCCurPrdAsName4"].Value = stb14.ToString().Trim();
                command.Parameters["@sBDCCurPrdAsName5"].Value = stb15.ToString().Trim();
                command.Parameters["@sBDCYTDHeading1"].Value = stb41.ToString().Trim();
                command.Parameters["@sBDCYTDHeading2"].Value = stb42.ToString().Trim();
                command.Parameters["@sBDCYTDHeading3"].Value = stb43.ToString().Trim();
                command.Parameters["@sBDCYTDHeading4"].Value = stb44.ToString().Trim();
                command.Parameters["@sBDCYTDHeading5"].Value = stb45.ToString().Trim();
                command.Parameters["@sBDCYTDAsName1"].Value = stb21.ToString().Trim();
                command.Parameters["@sBDCYTDAsName2"].Value = stb22.ToString().Trim();
                command.Parameters["@sBDCYTDAsName3"].Value = stb23.ToString().Trim();
                command.Parameters["@sBDCYTDAsName4"].Value = stb24.ToString().Trim();
                command.Parameters["@sBDCYTDAsName5"].Value = stb25.ToString().Trim();
                command.Parameters["@sBDCTotalHeading1"].Value = stb61.ToString().Trim();
                command.Parameters["@sBDCTotalHeading2"].Value = stb62.ToString().Trim();
                command.Parameters["@sBDCTotalHeading3"].Value = stb63.ToString().Trim();
                command.Parameters["@sBDCTotalHeading4"].Value = stb64.ToString().Trim();
                command.Parameters["@sBDCTotalHeading5"].Value = stb65.ToString().Trim();
                command.Parameters["@sBDCTotalAsName1"].Value = stb51.ToString().Trim();
                command.Parameters["@sBDCTotalAsName2"].Value = stb52.ToString().Trim();
                command.Parameters["@sBDCTotalAsName3"].Value = stb53.ToString().Trim();
                command.Parameters["@sBDCTotalAsName4"].Value = stb54.ToString().Trim();
                command.Parameters["@sBDCTotalAsName5"].Value = stb55.ToString().Trim();
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                try
                {
                    // Fill adds the procedure's result columns and rows to this view's table.
                    adapter.Fill(Table);
                }
                catch (SqlException eSql)
                {
                    Utils.TraceToConsole();
                    System.Diagnostics.Trace.AutoFlush = true;
                    System.Diagnostics.Trace.Indent();
                    MessageBox.Show(eSql.Message);
                    MessageBox.Show(eSql.StackTrace);
                    System.Diagnostics.Trace.WriteLine(eSql.Message);
                    System.Diagnostics.Trace.Unindent();
                }
                catch (System.Exception ex)
                {
                    Utils.TraceToConsole();
                    System.Diagnostics.Trace.AutoFlush = true;
                    System.Diagnostics.Trace.Indent();
                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    System.Diagnostics.Trace.Unindent();
                    throw;
                }
                conn.Close();

                // Sort this Table according to numericColumns so that FTE appears first or XX_RE_Budget_ver id has FTE as first in str XX
                if (Table.Rows.Count > 0)
                {
                    // For each name in numericColumns, in order, the first row at or after index i
                    // whose Period matches is moved to index i. For example, with numericColumns
                    // "A,B" and Periods [B, A, C], A moves from 1 to 0 giving [A, B, C], and B is
                    // already at 1. A name with no match leaves its slot unchanged.
                    string[] arrLst = inputData.numericColumns.Trim().Split(',');
                    for (int i = 0; i < arrLst.Length; i++)
                    {
                        string str = arrLst[i].Trim();
                        bool fnd = false;
                        // Searching from i onward leaves the rows already placed untouched.
                        for (int j = i; j < Table.Rows.Count && !fnd; j++)
                        {
                            if (str == Table.Rows[j]["Period"].ToString().Trim())
                            {
                                if (i != j)
                                {
                                    // The values are copied into a new row, then the old row is
                                    // removed and the new one inserted at the target index.
                                    System.Data.DataRow oldrow = Table.Rows[j];
                                    System.Data.DataRow newrow = Table.NewRow();
                                    for (int k = 0; k < Table.Columns.Count; k++)
                                        newrow[k] = oldrow[k];
                                    Table.Rows.RemoveAt(j);
                                    Table.Rows.InsertAt(newrow, i);
                                }
                                fnd = true;
                            }
                        }
                    }

                    // Initialize the arrays
                    this.bArrExpanded = new Boolean[Table.Rows.Count];
                    this.bDetailExists = new Boolean[Table.Rows.Count];
                    this.dvArrDetail = new System.Data.DataView[Table.Rows.Count];
                    for (int j = 0; j < Table.Rows.Count; j++)
                    {
                        // Starting true means every row shows an expander until an expansion finds
                        // no detail.
                        this.bDetailExists[j] = true;
                        this.bArrExpanded[j] = false;
                    }
                }
            }
            // Runs even when nothing was loaded; it makes every column non-editable in the grid.
            foreach (System.Data.DataColumn dc in Table.Columns)
            {
                dc.ReadOnly = true;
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
        /// Maps a row's NumericType text to a LineType by exact, case-sensitive match. The budget
        /// texts map to the original-budget types, e.g. "YTD Budget" gives YTDOriginalBudget. Any
        /// other text, including null, falls back to CurrentYearCurrentPeriodActual, the same as
        /// "Current Period Actual".
        /// </summary>
        public LineType GetPeriodType(string period)
        {
            LineType ret = LineType.CurrentYearCurrentPeriodActual;
            if (period == "Current Period Actual")
                ret = LineType.CurrentYearCurrentPeriodActual;
            else if (period == "Current Year Actual")
                ret = LineType.CurrentYearActual;
            else if (period == "Beginning Period Actual")
                ret = LineType.BeginningPeriodActual;
            else if (period == "Prior Year Current Period Actual")
                ret = LineType.PriorYearCurrentPeriodActual;
            else if (period == "Prior Year Actual")
                ret = LineType.PriorYearActual;
            else if (period == "Current Period Budget")
                ret = LineType.CurrentPeriodOriginalBudget;
            else if (period == "YTD Budget")
                ret = LineType.YTDOriginalBudget;
            else if (period == "Total Budget")
                ret = LineType.TotalOriginalBudget;
            return ret;
        }



        //=======================================================
        // DevExpress.Data.IRelationList Members Begin
        // Simply, when the handle is expanded, Detail List is loaded
        //===================================================================
		#region Interface - DevExpress.Data.IRelationList
		string DevExpress.Data.IRelationList.GetRelationName(int index, int relationIndex) {
			// Every row's single relation has an empty name.
			return "";
		}

		/// <summary>
		/// One detail relation per master row, so relationIndex is ignored by the other members.
		/// </summary>
		int DevExpress.Data.IRelationList.RelationCount {
			get {
				return 1;
			}
		}

		/// <summary>
		/// Loads a row's level 4 detail on its first request and returns the cached view after
		/// that. It builds two filters from the row's values: stb1 keeps the GL code conditions and
		/// stb2 leaves out Code_0, plus the join text and the select list. It then hands them to
		/// SRELevel4.LoadData.
		/// </summary>
		System.Collections.IList DevExpress.Data.IRelationList.GetDetailList(int nPos, int relationIndex) 
		{
			bool fnd = false;
			// nPos is a grid position; it becomes a row handle and then a DataRow, whose nPosition
			// column gives the array index.
			System.Data.DataRow curRow = gridView.GetDataRow(gridView.GetRowHandle(nPos));
			int rowPos = ((int) curRow["nPosition"]);
			if (this.bArrExpanded != null)
				fnd = this.bArrExpanded[rowPos];

			if (fnd == false)
			{
				// The flag is set before loading, so a row loads only once; if the load returns
				// null, later expansions return that cached null.
				bArrExpanded[rowPos]	= true;
				SRELevel4 newDetailLevel4	= new SRELevel4(glCode, inputData);

				// This table's ibpCodes + second level detail ibpCodes 
				StringBuilder stb = new StringBuilder(inputData.ibpCodesGrpOrd);
				if (inputData.detailDrillCodes.Length > 0)
				{
					if (stb.Length > 0) stb.Append(",");
					stb.Append(inputData.detailDrillCodes);
				}

				string[] arrStr = stb.ToString().Split(',');
				StringBuilder stb1 = new StringBuilder();
				StringBuilder stb2 = new StringBuilder();
				StringBuilder stb3 = new StringBuilder();
				// The join text starts from dlGrpJoin, and UDF branches below append further joins
				// to it.
				stb3.Append(inputData.dlGrpJoin);
				for (int i = 0; i < arrStr.Length; i++)
				{
					string str = arrStr[i].Trim();
					if (str.StartsWith("Code_"))
					{
						// A Code_ column always filters stb1. Code_0 never filters stb2, and for
						// FB or CF rows an empty value is left out of stb2. For example, an FB row
						// with an empty Code_2 adds " AND sCodeIDf_2 = '' " to stb1 only.
						stb1.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
						if (str.Trim() != "Code_0")
						{
							if (curRow["SecAcctCat"].ToString().Trim() != "FB" && curRow["SecAcctCat"].ToString().Trim() != "CF") // FB and CF are not drilled for Code1
							{
								stb2.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
							}
							else if (curRow["SecAcctCat"].ToString().Trim() == "FB" || curRow["SecAcctCat"].ToString().Trim() == "CF" )
							{
								if (curRow[str].ToString().Trim() != "") // Not empty - FOR Code 2/3
								{
									stb2.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
								}	
							}
						}
					}
					else if (str.StartsWith("GrpCode_"))
					{
						// Nonzero group columns filter both clauses.
						if (str.Trim() != "GrpCode_0")
						{
							stb1.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
							stb2.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
						}
						// GrpCode_0 filters only when the row's PrintSeg is "0" and its value is
						// neither of the two marker strings.
						if (str.Trim() == "GrpCode_0" && curRow["PrintSeg"].ToString().Trim() == "0" && curRow[str].ToString().Trim() != "þ" && curRow[str].ToString().Trim() != "Ã¾") 
						{
							stb1.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
							stb2.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", str[str.Length-1], SqlQuote(curRow[str].ToString().Trim()));
						}
					}
					else if (str.StartsWith("_"))
					{
						// where parameter
						stb1.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", str[str.Length-1], str.Replace("_", "s").Remove(str.Length-2), SqlQuote(curRow[str].ToString().Trim()));
						stb2.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", str[str.Length-1], str.Replace("_", "s").Remove(str.Length-2), SqlQuote(curRow[str].ToString().Trim()));
						// Join to acctcode and UDf tables
						StringBuilder detailLevelJoin = new StringBuilder();
						detailLevelJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", str[str.Length-1]);
						string strToCheck1 = detailLevelJoin.ToString();
						// Each join is added only when its text is not already present, so several
						// UDF columns on one suffix share one join. SQL Server rejects a table
						// joined twice under the same name.
						bool nAdd = stb3.ToString().Contains(strToCheck1);
						if (nAdd == false) nAdd = inputData.dlGrpJoin.ToString().Contains(strToCheck1);

						StringBuilder stb_accUDF = new StringBuilder();
						stb_accUDF.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", str[str.Length-1]);
						string strToCheck2 = stb_accUDF.ToString();
						bool nAdd_AccUDF = stb3.ToString().Contains(strToCheck2);
						if (nAdd == false)
						{
							stb3.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON tblDLTrans.sCodeIDf_{0} = tblAcctCode_{0}.sCodeID ", str[str.Length-1]);
						}
						if (nAdd_AccUDF == false)
						{
							stb3.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", str[str.Length-1]);
						}
					}
					else if (str.Length > 0 && !str.StartsWith("_"))
					{
						// Known grant field names, matched by prefix, map to tblGAGrantMgmt
						// columns, e.g. "AwardNumber" gives sAcctNumber. Any other name is used as
						// the column name unchanged.
						string strT = str.ToString().Trim();
						if (strT.StartsWith("Stage")) strT = "sStage";
						else if (strT.StartsWith("AwardNumber")) strT = "sAcctNumber";
						else if (strT.StartsWith("ProjectDirector")) strT = "sProjectDirector";
						else if (strT.StartsWith("AwardType")) strT = "sAwardType";
						else if (strT.StartsWith("GrantorID")) strT = "sGrantID";	
						else if (strT.StartsWith("Sponsor")) strT = "sSponsor";
						stb1.AppendFormat(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", strT, SqlQuote(curRow[str].ToString().Trim()));
						stb2.AppendFormat(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", strT, SqlQuote(curRow[str].ToString().Trim()));
					}
				}

				// The same extra condition text ends both filters.
				stb1.Append(inputData.ALSWhere);
				stb2.Append(inputData.ALSWhere);
				string secAcctCatg = curRow["SecAcctCat"].ToString();
				// Follow FB fold bills
				string secAcctCatgPass = secAcctCatg; 
				int hasFBCF = 0;
				// FB and CF rows set the flag passed to level 4 and filter both clauses by section
				// category. The no-GL clause also filters on the row's Code_0 as the close-to GL.
				if (secAcctCatg == "FB" || secAcctCatg == "CF")
				{
					hasFBCF = 1;
					stb1.AppendFormat(" AND FSGL.sSectionAccountCatg = '{0}' ", secAcctCatg);
					stb2.AppendFormat(" AND FSGL.sSectionAccountCatg = '{0}' ", secAcctCatg);
					stb2.AppendFormat(" AND ca.sCloseToGLIDf = '{0}' ", SqlQuote(curRow["Code_0"].ToString().Trim())); //To show FB closing accts
				}
				else hasFBCF = 0;

				// The level's own GL code narrows only the with-GL clause.
				if (glCode.Length != 0) 
					stb1.AppendFormat(" AND sCodeIDf_0 = '{0}' ", SqlQuote(glCode));
				// Adding segment code to selectlist
				StringBuilder stb4 = new StringBuilder(inputData.dlRawCodes);
				// Segment filters apply when a segment is configured and level3PrintSeg is 1, when
				// the row's PrintDetail is "0", or when level3PrintDetail is 0.
				if ((inputData.segSubCodes.Trim().Length > 0 && level3PrintSeg.ToString().Trim() == "1") || curRow["PrintDetail"].ToString().Trim() == "0"
					|| (this.level3PrintDetail == 0))
				{
					// The whole segSubCodes string is used as the row's column name. Both clauses
					// filter on sCodeIDf_ with segSubSegID as the suffix.
					if (inputData.segSubCodes.StartsWith("Code_"))
					{	
						stb1.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, SqlQuote(curRow[inputData.segSubCodes].ToString().Trim()));
						stb2.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, SqlQuote(curRow[inputData.segSubCodes].ToString().Trim()));
						stb4.AppendFormat(", {0} ", inputData.segSubCodes.Replace("Code_", "sCodeIDf_")); // Show sCode always
					}
					else if (inputData.segSubCodes.StartsWith("GrpCode_"))
					{
						stb1.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID, SqlQuote(curRow[inputData.segSubCodes].ToString().Trim()));
						stb2.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID, SqlQuote(curRow[inputData.segSubCodes].ToString().Trim()));
						stb4.AppendFormat(", tblGroup_{0}.sGroupCodeID ", inputData.segSubSegID); // Show sGroup always

						// Where clause is based on codes and not groups
						string strCT12 = string.Format("Code_{0}",inputData.segSubCodes[inputData.segSubCodes.Length-1]);
						stb1.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, SqlQuote(curRow[strCT12].ToString().Trim()));
						stb2.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, SqlQuote(curRow[strCT12].ToString().Trim()));
						stb4.AppendFormat(", sCodeIDf_{0} ", inputData.segSubSegID); // Show sCode always
					}
				}

				// Level 4 receives this level's segment print flag rather than a per-row value.
				int nPrint = level3PrintSeg;
				string strWhere = stb1.ToString(); // Used
				string strWhereNoGL = stb2.ToString(); //Used
				string strDLJoin = stb3.ToString(); //Used
				string strDLCodes = stb4.ToString(); //Used
				string budgetVer = curRow["BudgetVersion"].ToString().Trim();
				string periodType = curRow["NumericType"].ToString().Trim();
				// The row's NumericType text chooses which balance type level 4 loads.
				LineType lineType = GetPeriodType(periodType);
				dvArrDetail[rowPos] = newDetailLevel4.LoadData(lineType, hasFBCF,
													  strWhere, strWhereNoGL, strDLJoin, 
													  strDLCodes, nPrint, 
													  budgetVer, secAcctCatgPass);
				// Recording whether detail came back lets IsMasterRowEmpty hide the expander for
				// rows without detail.
				if (dvArrDetail[rowPos] != null)
					bDetailExists[rowPos] = true;
				else
					bDetailExists[rowPos] = false;
				return dvArrDetail[rowPos];
			}
			else
				return dvArrDetail[rowPos];
		}


		/// <summary>
		/// Reports a row as empty only after its expansion returned no detail. Before LoadData
		/// creates the arrays, every row reports not empty.
		/// </summary>
		bool DevExpress.Data.IRelationList.IsMasterRowEmpty(int nPos, int relationIndex) {
			System.Data.DataRow curRow = gridView.GetDataRow(gridView.GetRowHandle(nPos));
			int rowPos = ((int) curRow["nPosition"]);
			if (this.bDetailExists != null)
				return !bDetailExists[rowPos];
			else
				return false;
		}

		#endregion
		// DevExpress.Data.IRelationList Members End


	} //Level3



} // namespace
