/*
 * Loads one drill-down level of balance rows from the spDrillDownBalShtNumeric stored procedure
 * into its own DataTable, and serves that table to a DevExpress master grid as a DataView whose
 * detail rows are loaded on demand through IRelationList. The expected order is: construct with a
 * GL code and the shared input settings, set LevelGridView, then call LoadData. After that, the
 * grid's GetDetailList and IsMasterRowEmpty calls read rows back through that grid view. LoadData
 * sorts the rows by period and sizes three parallel per-row arrays, indexed by each row's
 * nPosition value, that track expansion, detail existence and the cached detail view. Expanding a
 * row builds WHERE filters from that row's code values and passes them to STBNormLevel4.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.Collections;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.FinStmt;

namespace DRARIVEL.Acctg.MIPSMO.TBNormLevels
{
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	public class STBNormLevel3 : DataView, IRelationList
	{
		/// <summary>
		/// Write-only; must be set before the grid asks for details, because GetDetailList and
		/// IsMasterRowEmpty map a grid row handle to a DataRow through this view.
		/// </summary>
		public DevExpress.XtraGrid.Views.Grid.GridView LevelGridView
		{
			set { gridView = value; }
		}

		private STBNormInputBalances inputData = null;
		//Variables for IRelationList details implementation
		private bool[] bArrExpanded = null;
		/// <summary>
		/// Starts true for every row after LoadData, so each row is treated as having detail until
		/// GetDetailList actually loads it and finds nothing.
		/// </summary>
		private bool[] bDetailExists = null;
		private System.Data.DataView[] dvArrDetail = null;
		//Variables for IRelationList details implementation
		private DevExpress.XtraGrid.Views.Grid.GridView gridView = null;
		/// <summary>
		/// When non-empty, LoadData adds Code_0 to the selected detail codes and GetDetailList adds
		/// an sCodeIDf_0 filter with this value.
		/// </summary>
		private String glCode = "";
		private string parentPseudo = "";
		private string parentEncType = "";

		/// <summary>
		/// The table stays empty until LoadData fills it.
		/// </summary>
		public STBNormLevel3(string glCode, STBNormInputBalances inputData)
		{
			this.glCode = glCode;
			this.inputData = inputData;
			this.Table = new DataTable("Level3");
		}

		/// <summary>
		/// Returns this view when the procedure produced at least one row, otherwise null, so
		/// callers can treat null as a level with no data.
		/// </summary>
		public DataView LoadData(string pseudo, string pseudoWhereClause,
			string encType, string whereClause, DataRow dr)
		{
			parentPseudo = pseudo;
			parentEncType = encType;

			// Get the connection string
			string strDsn = Utils.GetConnectionString(
				inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);

			using SqlConnection cn = new SqlConnection(strDsn);
			cn.Open();
			if(cn.State == ConnectionState.Open)
			{
				//Query for SP
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = cn;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "spDrillDownBalShtNumeric";
				// Fills cmd.Parameters from the procedure's definition on the server, so each
				// parameter name assigned below must exist in spDrillDownBalShtNumeric or the
				// indexer throws.
				SqlCommandBuilder.DeriveParameters(cmd);
				cmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrp;
				StringBuilder sb = new StringBuilder();
				sb.Append(inputData.detailCodesGrp);
				if(glCode.Length !=0)
				{
					//if Code_0 is not already part of the detail codes
					//add it to the select and to the group by clauses
					bool bExists=false;
					// Scans the comma-separated detail codes, ignoring surrounding spaces, so that
					// Code_0 is not selected twice; e.g. "Code_1, Code_0" already contains it and
					// nothing is appended.
					string[] arrCodes = inputData.detailCodesGrp.Split(',');
					for (int i = 0; i < arrCodes.Length && !bExists; i++) 
					{
						string code = arrCodes[i].Trim();
						if(code == "Code_0")
							bExists = true;
					}
					if(!bExists)
					{
						if(sb.Length > 0)
							sb.Append(", ");
						sb.Append("Code_0");
					}
				}
			
				// add columns from IBP Cluster table
				// to the select and group by lists
				if (inputData.segSubCodes.Trim().Length >0 &&
					dr["PrintSeg"].ToString().Trim() == "1" &&
					dr["PrintDetail"].ToString().Trim() == "1")
					sb.AppendFormat(",{0}", inputData.segSubCodes);    
			
				// Holds the detail codes, plus Code_0 when a GL code is set, plus the segment
				// sub-codes only when segSubCodes is non-blank and the parent row has PrintSeg and
				// PrintDetail both equal to "1".
				cmd.Parameters["@sSelectDetailWithGL"].Value = sb.ToString();

				cmd.Parameters["@sTable"].Value = inputData.tempTableGuid;
				cmd.Parameters["@sWhere"].Value = whereClause;
				cmd.Parameters["@sEncCode"].Value = encType;

				cmd.Parameters["@sWherePseudo"].Value = pseudoWhereClause;
				cmd.Parameters["@sPseudo"].Value = pseudo;

				cmd.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;
				cmd.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;
				cmd.Parameters["@dtmFrom"].Value = inputData.beginDate;
				cmd.Parameters["@dtmTo"].Value = inputData.endDate;

				StringBuilder sbIbpLines = new StringBuilder();
				StringBuilder sbIbpLines2 = new StringBuilder();
				// For each Code_ or GrpCode_ entry, only its last character is used; e.g. "Code_3,
				// GrpCode_2" gives "sCodeIDf_3 AS [Code_3],sCodeIDf_2 AS [Code_2]" and
				// "sCodeIDf_3,sCodeIDf_2". Entries with other prefixes are skipped.
				string[] arrIbp = inputData.ibpCodesGrp.Split(',');
				for (int i = 0; i < arrIbp.Length; i++) 
				{
					string code = arrIbp[i].Trim();
					if(code.StartsWith("Code_") || code.StartsWith("GrpCode_"))
					{
						char ch = code[code.Length -1];
						if(sbIbpLines.Length > 0)
						{
							sbIbpLines.Append(",");
							sbIbpLines2.Append(",");
						}
						sbIbpLines.AppendFormat("sCodeIDf_{0} AS [Code_{1}]",ch, ch);
						sbIbpLines2.AppendFormat("sCodeIDf_{0}",ch);
					}
				}
				cmd.Parameters["@sSelectIBPListTrans"].Value = sbIbpLines.ToString();
				cmd.Parameters["@sSelectIBPListTrans2"].Value = sbIbpLines2.ToString();
				// Clears both builders so the next list starts empty instead of continuing the IBP
				// list.
				sbIbpLines.Length = sbIbpLines2.Length=0;
				arrIbp = inputData.detailCodesGrp.Split(',');
				for (int i = 0; i < arrIbp.Length; i++) 
				{
					string code = arrIbp[i].Trim();
					if(code.StartsWith("Code_") || code.StartsWith("GrpCode_"))
					{
						char ch = code[code.Length -1];
						if(sbIbpLines.Length > 0)
						{
							sbIbpLines.Append(",");
							sbIbpLines2.Append(",");
						}
						sbIbpLines.AppendFormat("sCodeIDf_{0} AS [Code_{1}]",ch, ch);
						sbIbpLines2.AppendFormat("sCodeIDf_{0}",ch);
					}
				}
				cmd.Parameters["@sSelectDetailListTrans"].Value = sbIbpLines.ToString();
				cmd.Parameters["@sSelectDetailListTrans2"].Value = sbIbpLines2.ToString();
				sbIbpLines.Length = sbIbpLines2.Length=0;
				arrIbp = inputData.segSubCodes.Split(',');
				for (int i = 0; i < arrIbp.Length; i++) 
				{
					string code = arrIbp[i].Trim();
					if(code.StartsWith("Code_") || code.StartsWith("GrpCode_"))
					{
						char ch = code[code.Length -1];
						if(sbIbpLines.Length > 0)
						{
							sbIbpLines.Append(",");
							sbIbpLines2.Append(",");
						}
						sbIbpLines.AppendFormat("sCodeIDf_{0} AS [Code_{1}]",ch, ch);
						sbIbpLines2.AppendFormat("sCodeIDf_{0}",ch);
					}
				}

				// The procedure takes these balance selections as 1 or 0 flags.
				cmd.Parameters["@bBegYrBalSelect"].Value = inputData.begYrBal ? 1 : 0;
				cmd.Parameters["@bBegPrdBalSelect"].Value = inputData.begPrdBal ? 1 : 0;
				cmd.Parameters["@bCurPrdBalSelect"].Value = inputData.curPrdBal ? 1 : 0;
				cmd.Parameters["@bCurYrSelect"].Value = inputData.curYrBal ? 1 : 0;
				cmd.Parameters["@bPriorYrSelect"].Value = inputData.priorYrBal  ? 1 : 0;

				SqlDataAdapter da = new SqlDataAdapter();
				da.SelectCommand = cmd;
				try
				{
					// A SqlException is shown and traced, but not rethrown, so the method carries
					// on with whatever rows were filled. Any other exception is shown and then
					// rethrown.
					da.Fill(this.Table);
				}
				catch (SqlException  err)
				{
					// Write to stdout
					Utils.TraceToConsole();
					// Write and indent and flush every write
					Trace.AutoFlush = true;
					Trace.Indent();
					MessageBox.Show(err.Message);
					MessageBox.Show(err.StackTrace);
					Trace.WriteLine(err.Message);
					Trace.Unindent();
				}
				catch (Exception err)
				{
					// Write to stdout
					Utils.TraceToConsole();
					// Write and indent and flush every write
					Trace.AutoFlush = true;
					Trace.Indent();
					MessageBox.Show(err.Message);
					MessageBox.Show(err.StackTrace);
					Trace.WriteLine(err.Message);
					Trace.Unindent();
					throw;
				}
				cn.Close();
				if(this.Table.Rows.Count >0)
				{
					//Sort the loaded data table
					//so that the rows follow the order of the numeric columns
					string[] arrNumericColumns = inputData.numericColumns.Trim().Split(',');
					// Reorders rows to match the order of numericColumns by their Period value.
					// E.g. with "Prior Year, Current Year" and rows [Current Year, Prior Year],
					// i=0 finds Prior Year at j=1 and moves it to 0, then i=1 finds Current Year
					// already in place. The search starts at j=i so rows already placed are not
					// moved again. Periods that are not listed keep their relative order after the
					// listed ones.
					for (int i = 0; i < arrNumericColumns.Length; i++) 
					{
						string strColumn = arrNumericColumns[i].Trim();
						//Look for the row of this period and move it to position i
						bool bFound = false;
						for (int j = i; j < this.Table.Rows.Count && !bFound; j++) 
						{
							
							if(strColumn == this.Table.Rows[j]["Period"].ToString().Trim())
							{
								if(i != j)
								{
									DataRow dr1 = this.Table.Rows[j];
									// The row's values are copied into a new row, and the old row
									// is removed before the copy is inserted at position i.
									DataRow dr_new = this.Table.NewRow(); 
									//Copy
									for (int k = 0; k < this.Table.Columns.Count; k++) 
										dr_new[k] = dr1[k];  
									this.Table.Rows.RemoveAt(j);
									this.Table.Rows.InsertAt(dr_new, i); 
								}
								bFound = true;
							}							
						}						
					}																		
                
					//Initialize the Array based on number of rows in the master table
					//for when the details arrive
					bArrExpanded = new bool[this.Table.Rows.Count];
					// These arrays are only created when rows exist; with an empty result they
					// stay null.
					bDetailExists = new bool[this.Table.Rows.Count];
					dvArrDetail = new DataView[this.Table.Rows.Count];
					for (int i = 0; i < this.Table.Rows.Count; i++) 
					{
						bDetailExists[i] = true;
						bArrExpanded[i] = false;
					}
				}
			}
			else
			{
				// Write to stdout
				Utils.TraceToConsole();
				// Write and indent and flush every write
				Trace.AutoFlush = true;
				Trace.Indent();
				MessageBox.Show("Unable to open the connection");
				Trace.WriteLine("Unable to open the connection");
				Trace.Unindent();
			}
			//Make all the data columns readonly
			foreach(System.Data.DataColumn dc in this.Table.Columns)
				dc.ReadOnly = true;
			if(this.Table.Rows.Count > 0)
				return this;
			else
				return null;
		}

		/// <summary>
		/// Maps the Period label of a row to its line type; any label not listed, including null,
		/// falls back to CurEndBal.
		/// </summary>
		public TBNormLineType GetPeriodType(string period)
		{
			TBNormLineType tbTyp = TBNormLineType.CurEndBal;
			if (period == "Beginning Year Balance")
				tbTyp = TBNormLineType.BeginningYearBalance;
			else if (period == "Beginning Period Balance")
				tbTyp = TBNormLineType.BeginningPeriodBalance;
			else if (period == "Current Period Balance")
				tbTyp = TBNormLineType.CurrentPeriodBalance;
			else if (period == "Current Year")
				tbTyp = TBNormLineType.CurrentYear;
			else if (period == "Prior Year")
				tbTyp = TBNormLineType.PriorYear;
			return tbTyp;
		}
		#region Implement IRelationList interface for details
		string IRelationList.GetRelationName(int index, int relationIndex)
		{
			return "";
		}
		/// <summary>
		/// Each master row exposes exactly one detail relation, and that relation has an empty
		/// name.
		/// </summary>
		int IRelationList.RelationCount 
		{
			// One relation is supported.
			get { return 1; }
		}
		IList IRelationList.GetDetailList(int nPos, int relationIndex)
		{		
			bool bExpanded = false;
			// nPos is a grid row handle and can differ from the table index after sorting. The
			// per-row arrays are indexed by the row's own nPosition value instead.
			DataRow dr = this.gridView.GetDataRow(nPos);
			int index = (int)dr["nPosition"];
			if(bArrExpanded != null)
				bExpanded = bArrExpanded[index];
			if(!bExpanded)
			{
				// Marked expanded before loading, so later calls for this row return the cached
				// dvArrDetail entry without querying again.
				bArrExpanded[index] = true;
				STBNormLevel4 bs = new STBNormLevel4(inputData);
				StringBuilder sb = new StringBuilder(inputData.ibpCodesGrp);
				if(inputData.detailCodesGrp.Length >0)
				{
					if(sb.Length > 0)
						sb.Append(",");
					sb.Append(inputData.detailCodesGrp);
				}
				string [] arr1 = sb.ToString().Split(',');
				StringBuilder sb1 = new StringBuilder();
				StringBuilder sbGrp = new StringBuilder();
				// Two filters start from dlGrpWhere. sb1 gets every code of the row. sbGrp leaves
				// out Code_0 and GrpCode_0. Each value is trimmed and single quotes are doubled,
				// so Code_1 = "A'B" adds " AND sCodeIDf_1 = 'A''B' ".
				sb1.Append(inputData.dlGrpWhere);
				sbGrp.Append(inputData.dlGrpWhere);
				for (int k = 0; k < arr1.Length; k++) 
				{
					string arr = arr1[k].Trim();
					if(arr.StartsWith("Code_"))
					{
						if( arr.Trim() != "Code_0" )
							sbGrp.AppendFormat(" AND sCodeIDf_{0} = '{1}' "
								, arr[arr.Length-1], dr[arr].ToString().Trim().Replace("'", "''"));
						sb1.AppendFormat(" AND sCodeIDf_{0} = '{1}' "
							, arr[arr.Length-1], dr[arr].ToString().Trim().Replace("'", "''"));
					}
					else if (arr.StartsWith("GrpCode_"))
					{
						if( arr.Trim() != "GrpCode_0" )
							sbGrp.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' "
								, arr[arr.Length-1], dr[arr].ToString().Trim().Replace("'", "''"));
						sb1.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' "
							, arr[arr.Length-1], dr[arr].ToString().Trim().Replace("'", "''"));
					}
				}
				// ALSWhere goes into both filters, but the GL code filter below is added only to
				// strWhere, never to the group filter.
				sb1.Append(inputData.ALSWhere);
				sbGrp.Append(inputData.ALSWhere);
				string strWhereGrp = sbGrp.ToString();

                if (glCode.Length != 0)
					sb1.AppendFormat(" AND sCodeIDf_0 = '{0}' ", glCode.Replace("'", "''"));
				string strWhere = sb1.ToString();

				string period = dr["Period"].ToString().Trim();
				// The row's AcctType value is passed to the detail level as its column list.
				string strcolumns = dr["AcctType"].ToString();
				//Pass the period type of this row to the detail level
				TBNormLineType tbTyp = GetPeriodType(period);
				this.dvArrDetail[index] = bs.LoadData(tbTyp, strWhere, strWhereGrp, strcolumns);
				// A null detail view marks the row empty, so IsMasterRowEmpty then reports it as
				// having no detail.
				if(this.dvArrDetail[index] != null)
					bDetailExists[index]=true;
				else
					bDetailExists[index]=false;
				return this.dvArrDetail[index];
			}
			else
				return this.dvArrDetail[index];
		}

		bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
		{
			// Before LoadData has produced rows, the arrays are null and every row is reported as
			// non-empty.
			DataRow dr = this.gridView.GetDataRow(nPos);
			int index = (int)dr["nPosition"];
			if(bDetailExists != null)
				return !bDetailExists[index];
			else
				return false;
		}
		#endregion
	}
}
