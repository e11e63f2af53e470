/*
 * Loads one drill-down level of account figures from a stored procedure into a read-only table
 * that the class exposes as its own DataView, and acts as the master list for a DevExpress grid
 * through IRelationList. LoadData fills the table and sizes per-row arrays that record whether
 * each row was expanded and whether it produced detail. When the grid asks for a row's detail,
 * GetDetailList builds SQL filter, join and ordering text from that row's column values and hands
 * it to an SALevel4 view, caching the result under the row's nPosition value. LevelGridView must
 * be set before the grid calls either relation member, since both resolve rows through it.
 */
using DevExpress.Data;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.FinStmt;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text;
using System.Windows.Forms;

namespace DRARIVEL.Acctg.MIPSMO.SALevels
{
	[SupportedOSPlatform("windows")]
	public class SALevel3 : DataView, IRelationList
	{

		#region ------------ Variable Declarations ------------

		SAInputDetails inputData = null;
		/// <summary>
		/// Indexed by each row's nPosition value; true once that row's detail was requested, so a
		/// repeat request returns the cached view instead of querying again.
		/// </summary>
		bool[] bArrExpanded = null;
		/// <summary>
		/// Same index; false means the SALevel4 load returned null, which IsMasterRowEmpty reports
		/// as an empty master row.
		/// </summary>
		bool[] bDetailExists = null;
		/// <summary>
		/// Cached detail views per master row, filled by GetDetailList.
		/// </summary>
		DataView[] dvArrDetail = null;
		/// <summary>
		/// Grid used to turn a visible position into a data row; supplied through LevelGridView.
		/// </summary>
		GridView gridView = null;
		/// <summary>
		/// Passed to SALevel4 and, when non-empty, added as an sCodeIDf_0 filter on the detail data
		/// only, not on balances.
		/// </summary>
		string glCode = "";
		/// <summary>
		/// Print flags copied from LoadData's arguments and reused when GetDetailList decides
		/// whether to filter by sub-segment.
		/// </summary>
		int level3PrintSeg = 0;
		int level3PrintDetail = 0;

		public GridView LevelGridView {
			set { gridView = value; }
		}
		#endregion

		#region ------------ Constructor ------------

		public SALevel3(string glCode, SAInputDetails inputData)
		{
			this.glCode = glCode;
			this.inputData = inputData;
			// The table starts empty; the view has no rows until LoadData fills it.
			this.Table = new DataTable("Level3");
		}

		#endregion

		#region ------------ Load methods to load level 3 data ------------

		/*
		 * Load method loads all level 3 data here.
		 * * */

		public DataView LoadData(string whereClause, string whereClauseNoGL, int nCloseYear, int level1PrintSeg, int level1PrintDetail, string sectionAcctCatg,
			string levelGLCode, string joinGroupsUDFs)
		{

			// Connect to DB and start filling the gridview
			string connStr = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
			using SqlConnection conn = new SqlConnection(connStr);
			// Stored before the query so later detail requests see the same flags;
			// level3PrintDetail is also what is sent as @nPrintDetail.
			level3PrintSeg = level1PrintSeg;
			level3PrintDetail = level1PrintDetail;
			conn.Open();

			if (conn.State == ConnectionState.Open)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = conn;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "spDrillDownSANumeric";
				// DeriveParameters fetches the procedure's parameter list from the server, so each
				// name set below must exist there, or the name indexer throws.
				SqlCommandBuilder.DeriveParameters(cmd);

				cmd.Parameters["@sSelectCrossTab"].Value = inputData.crossTab;
				cmd.Parameters["@sSelectCode"].Value = inputData.ibpCodesGrp;
				cmd.Parameters["@sSelectDetailList"].Value = inputData.detailCodesGrp;
				cmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrpOrd;
				cmd.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
				cmd.Parameters["@sSubSeg"].Value = inputData.segSubCodes;
				cmd.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin;
				cmd.Parameters["@sSubSegSegID"].Value = inputData.segSubSegID;
				cmd.Parameters["@sSubSegTrans"].Value = inputData.segSubCodes;
				cmd.Parameters["@nPrintSeg"].Value = level1PrintSeg;
				cmd.Parameters["@nPrintDetail"].Value = level3PrintDetail;
				cmd.Parameters["@sTable"].Value = inputData.numericLevelJoin;
				cmd.Parameters["@sGrpJoin"].Value = joinGroupsUDFs;
				cmd.Parameters["@sWhere"].Value = whereClause;
				cmd.Parameters["@sWhereNoGL"].Value = whereClauseNoGL;
				cmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;
				cmd.Parameters["@nActual"].Value = inputData.Actual ? 1 : 0;
				cmd.Parameters["@nBudget"].Value = inputData.Budget ? 1 : 0;
				cmd.Parameters["@sCrossGroupSet"].Value = inputData.crossGrpSet;
				// The cross-tab column name has its prefix stripped to leave the segment index:
				// "Code_3" gives "3", "GrpCode_2" gives "2"; text with neither prefix passes
				// through unchanged.
				string sCross1 = inputData.crossTab.Trim();
				string nCross1;

				if (sCross1.StartsWith("Code_"))
					nCross1 = sCross1.Replace("Code_", "");
				else
					nCross1 = sCross1.Replace("GrpCode_", "");

				cmd.Parameters["@nCrossSegIndex"].Value = nCross1;
				cmd.Parameters["@nCloseYr"].Value = nCloseYear;

				SqlDataAdapter da = new SqlDataAdapter();
				da.SelectCommand = cmd;

				cmd.Parameters["@sSecAcctCatg"].Value = sectionAcctCatg;
				cmd.Parameters["@sLevelGLCode"].Value = levelGLCode;

				cmd.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;
				cmd.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;
				cmd.Parameters["@dtmOpenBal"].Value = inputData.beginDate;

				// On a SQL error the message and stack trace are shown and traced, then execution
				// goes on with whatever rows were filled, so an empty result ends in a null
				// return.
				try
				{
					da.Fill(this.Table);
				}
				catch(SqlException ex)
				{
					Utils.TraceToConsole();
					Trace.AutoFlush = true;
					Trace.Indent();
					MessageBox.Show(ex.Message);
					MessageBox.Show(ex.StackTrace);
					Trace.WriteLine(ex.Message);
					Trace.Unindent();
				}
				conn.Close();

				// The arrays are sized only when rows came back; otherwise they stay null, which
				// the relation members test for.
				if (this.Table.Rows.Count > 0)
				{
					bArrExpanded = new bool[this.Table.Rows.Count];
					bDetailExists = new bool[this.Table.Rows.Count];
					dvArrDetail = new DataView[this.Table.Rows.Count];

					for (int i = 0; i < this.Table.Rows.Count; i++)
					{
						// Every row starts as having detail, so the grid offers expansion until a
						// load proves otherwise.
						bDetailExists[i] = true;
						bArrExpanded[i] = false;
					}
				}
			}

			// Columns are locked so the grid cannot edit the loaded figures; this runs even when
			// the connection did not open.
			foreach (DataColumn dc in Table.Columns)
				dc.ReadOnly = true;

			// Null tells the caller that this level has nothing to show.
			if (this.Table.Rows.Count > 0)
				return this;
			else
				return null;
		}

		#endregion

		#region ------------ MIPSMO.SALevels.SALevel3: IRelationList members ------------

		/// <summary>
		/// Only one relation exists (RelationCount is 1), and it has an empty name.
		/// </summary>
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
		/// Doubles single quotes so a value stays inside one SQL string literal: it's becomes
		/// it''s.
		/// </summary>
		private static string SqlQuote(string value)
		{
			return value.Replace("'", "''");
		}

		IList IRelationList.GetDetailList(int nPos, int relationIndex)
		{
			// find actual position
			bool bExpand = false;
			// nPos is a visible position; it is mapped to a row handle and then a data row, and
			// that row's nPosition value indexes the arrays, so sorting the grid does not break
			// the mapping.
			DataRow dr = gridView.GetDataRow(gridView.GetRowHandle(nPos));
			int nMasterRowPos = (int)dr["nPosition"];

			// bArrExpanded is null if no rows were loaded
			if (bArrExpanded != null)
				bExpand = bArrExpanded[nMasterRowPos];

			// don't allow double expansion
			if (bExpand == false)
			{
				// Marked before loading so a second request for the same row returns the cached
				// view rather than querying again.
				bArrExpanded[nMasterRowPos] = true;

				SALevel4 lvl4_View = new SALevel4(glCode, inputData, dr["NumericType"].ToString().Trim());
				// Collects the column names that identify the row, comma separated: group codes,
				// then detail drill codes, cross-tab and sub-segment; e.g. "Code_0,Code_1" plus
				// "GrpCode_2" gives "Code_0,Code_1, GrpCode_2", and each entry is trimmed after
				// the split.
				StringBuilder level4Codes = new StringBuilder(inputData.ibpCodesGrp);

				if (inputData.detailDrillCodes.Length > 0)
				{
					if (level4Codes.Length > 0)
						level4Codes.Append(",");

					level4Codes.Append(inputData.detailDrillCodes);
				}

				if (inputData.crossTab.Length > 0)
				{
					if (level4Codes.Length > 0)
						level4Codes.Append(", ");

					level4Codes.Append(inputData.crossTab);
				}
				if (inputData.segSubCodes.Length > 0)
				{
					if (level4Codes.Length > 0)
						level4Codes.Append(", ");

					level4Codes.Append(inputData.segSubCodes);
				}

				string[] level3Codes = level4Codes.ToString().Split(',');
				StringBuilder whereClauseData = new StringBuilder();
				StringBuilder whereClauseBal = new StringBuilder();
				StringBuilder joinClause = new StringBuilder();
				StringBuilder orderBy = new StringBuilder();

				whereClauseData.Append(inputData.dlGrpWhere);
				whereClauseBal.Append(inputData.dlGrpWhere);
				joinClause.Append(inputData.dlGrpJoin);

				// Each column name becomes a filter on this row's value for it, with the name's
				// last character as the segment digit: "Code_2" with value 100 adds sCodeIDf_2 =
				// '100'.
				for (int lnCtr = 0; lnCtr < level3Codes.Length; lnCtr++)
				{
					string level3Code = level3Codes[lnCtr].Trim();
					if (level3Code.StartsWith("Code_"))
					{
						whereClauseData.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", level3Code[level3Code.Length - 1], SqlQuote(dr[level3Code].ToString().Trim()));

						// Code_0 filters the data only; for other codes, FB and CF rows add the
						// balance filter only when the row's value is non-empty, while all other
						// rows always add it.
						if (level3Code.Trim() != "Code_0")
						{
							if (dr["SecAcctCat"].ToString().Trim() != "FB" && dr["SecAcctCat"].ToString().Trim() != "CF")
							{
								whereClauseBal.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", level3Code[level3Code.Length - 1], SqlQuote(dr[level3Code].ToString().Trim()));
							}
							else if ((dr["SecAcctCat"].ToString().Trim() == "FB" || dr["SecAcctCat"].ToString().Trim() == "CF") && dr[level3Code].ToString().Trim() != "")
							{
								whereClauseBal.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", level3Code[level3Code.Length - 1], SqlQuote(dr[level3Code].ToString().Trim()));
							}
						}
					}
					else if (level3Code.StartsWith("GrpCode_"))
					{
						if (level3Code.Trim() != "GrpCode_0")
						{
							whereClauseData.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", level3Code[level3Code.Length - 1],
								SqlQuote(dr[level3Code].ToString().Trim()));

							whereClauseBal.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", level3Code[level3Code.Length - 1],
								SqlQuote(dr[level3Code].ToString().Trim()));
						}
						// GrpCode_0 is filtered only when the row's PrintSeg is "0" and its value
						// matches neither of the two literals tested here.
						if (level3Code.Trim() == "GrpCode_0" && dr["PrintSeg"].ToString().Trim() == "0" && dr[level3Code].ToString().Trim() != "þ" &&
							dr[level3Code].ToString().Trim() != "Ã¾")
						{
							whereClauseData.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", level3Code[level3Code.Length - 1],
								SqlQuote(dr[level3Code].ToString().Trim()));

							whereClauseBal.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", level3Code[level3Code.Length - 1],
								SqlQuote(dr[level3Code].ToString().Trim()));
						}
					}
						else if (level3Code.StartsWith("_"))
					{
						// Names starting with an underscore filter a UDF column: "_Color_1"
						// becomes "sColors1", is cut to "sColor" (original length 8 minus 2), and
						// compares tblAcctCode_1_UDF.sColor_udf.
						whereClauseData.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", level3Code[level3Code.Length - 1],
							level3Code.Replace("_", "s").Remove(level3Code.Length - 2), SqlQuote(dr[level3Code].ToString().Trim()));

						whereClauseBal.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", level3Code[level3Code.Length - 1],
							level3Code.Replace("_", "s").Remove(level3Code.Length - 2), SqlQuote(dr[level3Code].ToString().Trim()));

						// The code table and its UDF table are joined only if that join text is
						// not already present, so repeated UDF columns on one segment join each
						// table once.
						StringBuilder joinCheck0 = new StringBuilder();
						joinCheck0.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", level3Code[level3Code.Length - 1]);
						string sJoinCheck0 = joinCheck0.ToString();
						bool UDFJoinCheck0 = joinClause.ToString().Contains(sJoinCheck0);
						if (!UDFJoinCheck0)
							UDFJoinCheck0 = inputData.dlGrpJoin.ToString().Contains(sJoinCheck0);

						StringBuilder joinCheck1 = new StringBuilder();
						joinCheck1.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", level3Code[level3Code.Length - 1]);
						string sJoinCheck1 = joinCheck1.ToString();
						bool UDFJoinCheck1 = joinClause.ToString().Contains(sJoinCheck1);

						if (!UDFJoinCheck0)
						{
							joinClause.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON tblDLTrans.sCodeIDf_{0} = tblAcctCode_{0}.sCodeID ",
								level3Code[level3Code.Length - 1]);
						}

						if (!UDFJoinCheck1)
						{
							joinClause.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ",
								level3Code[level3Code.Length - 1]);
						}
					}
					else if (level3Code.Length > 0 && !level3Code.StartsWith("_"))
					{
						// Other non-empty names map to grant management columns, e.g.
						// "AwardNumber" to sAcctNumber; a name matching no prefix is used as the
						// column name unchanged.
						string sFld = level3Code.ToString().Trim();
						if (sFld.StartsWith("Stage"))
							sFld = "sStage";
						else if (sFld.StartsWith("AwardNumber"))
							sFld = "sAcctNumber";
						else if (sFld.StartsWith("ProjectDirector"))
							sFld = "sProjectDirector";
						else if (sFld.StartsWith("AwardType"))
							sFld = "sAwardType";
						else if (sFld.StartsWith("GrantorID"))
							sFld = "sGrantID";
						else if (sFld.StartsWith("Sponsor"))
							sFld = "sSponsor";
						whereClauseData.AppendFormat(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", sFld, SqlQuote(dr[level3Code].ToString().Trim()));
						whereClauseBal.AppendFormat(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", sFld, SqlQuote(dr[level3Code].ToString().Trim()));
					}
				}
				whereClauseBal.Append(inputData.ALSWhere);
				whereClauseData.Append(inputData.ALSWhere);
				string level3SectionCat = dr["SecAcctCat"].ToString();
				string level3SectionCatData = level3SectionCat;
				int AcctBalTypeFB = 0;
				// FB and CF sections set the balance-type flag to 1, filter both clauses by the
				// section category, and limit balances to the close-to GL taken from the row's
				// Code_0.
				if (level3SectionCat == "FB" || level3SectionCat == "CF")
				{
					AcctBalTypeFB = 1;
					whereClauseData.AppendFormat(" AND FSGL.sSectionAccountCatg = '{0}' ", level3SectionCat);
					whereClauseBal.AppendFormat(" AND FSGL.sSectionAccountCatg = '{0}' ", level3SectionCat);
					whereClauseBal.AppendFormat(" AND ca.sCloseToGLIDf = '{0}' ", SqlQuote(dr["Code_0"].ToString().Trim()));
				}
				else
					AcctBalTypeFB = 0;
				// Add detail sub segments
				if ((inputData.segSubCodes.Trim().Length > 0 && level3PrintSeg.ToString().Trim() == "1") || dr["PrintDetail"].ToString().Trim() == "0" || level3PrintDetail == 0)
				{
					if (inputData.segSubCodes.StartsWith("Code_"))
					{
						whereClauseData.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, SqlQuote(dr[inputData.segSubCodes].ToString().Trim()));
						whereClauseBal.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, SqlQuote(dr[inputData.segSubCodes].ToString().Trim()));
						orderBy.AppendFormat(", {0} ", inputData.segSubCodes.Replace("Code_", "sCodeIDf_"));
					}
					// A group sub-segment filters on both the group and its underlying code:
					// "GrpCode_4" also reads the row's Code_4 column.
					if (inputData.segSubCodes.StartsWith("GrpCode_"))
					{
						whereClauseData.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID,
							SqlQuote(dr[inputData.segSubCodes].ToString().Trim()));
						whereClauseBal.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID,
							SqlQuote(dr[inputData.segSubCodes].ToString().Trim()));
						orderBy.AppendFormat(", tblGroup_{0}.sGroupCodeID ", inputData.segSubSegID);

						string dataCategory = string.Format("Code_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);

						whereClauseData.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID,
							SqlQuote(dr[dataCategory].ToString().Trim()));
						whereClauseBal.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID,
							SqlQuote(dr[dataCategory].ToString().Trim()));
						orderBy.AppendFormat(", sCodeIDf_{0} ", inputData.segSubSegID);
					}
				}

				// The ordering text is passed to SALevel4 as its grouping argument, and the same
				// join text serves both data and balance queries.
				int nPrintSeg = level3PrintSeg;
				string sJoins = joinClause.ToString();
				string groupBy = orderBy.ToString();
				string sJoinsBal = joinClause.ToString();

				if (glCode.Length != 0)
					whereClauseData.AppendFormat(" AND sCodeIDf_0 = '{0}' ", SqlQuote(glCode));

				string sWhereData = whereClauseData.ToString();
				string sWhereBal = whereClauseBal.ToString();
				string nSeq = dr["nSeq"].ToString().Trim();
				// An nSeq of "A" passes 'A'; any other value, including empty, passes 'B'.
				char nPL = (nSeq == "A" ? 'A' : 'B');
				dvArrDetail[nMasterRowPos] = lvl4_View.LoadData(AcctBalTypeFB, nPL, sWhereData, sWhereBal,
					sJoins, groupBy, nPrintSeg, level3SectionCatData, sJoinsBal);

				// A null detail marks the row empty, which IsMasterRowEmpty then reports.
				if (dvArrDetail[nMasterRowPos] != null)
					bDetailExists[nMasterRowPos] = true;
				else
					bDetailExists[nMasterRowPos] = false;

				return dvArrDetail[nMasterRowPos];
			}
			else // return fake result (will not be shown)
				return dvArrDetail[nMasterRowPos];
		}

		/// <summary>
		/// True only after a detail load for the row returned null; before any load, or when no
		/// rows were loaded, the row counts as not empty.
		/// </summary>
		bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
		{
			DataRow dr = gridView.GetDataRow(gridView.GetRowHandle(nPos));
			int nMasterRowPos = (int)dr["nPosition"];

			// only if rows were loaded
			if (bDetailExists != null)
				return !bDetailExists[nMasterRowPos];
			else return false;
		}
		#endregion
	}
}
