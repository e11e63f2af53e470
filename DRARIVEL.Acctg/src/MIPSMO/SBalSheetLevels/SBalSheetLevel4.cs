/*
 * Loads the documents behind one balance-sheet line and serves them as a DataView over its own
 * table, so a DevExpress grid can show them as a drill-down level. LoadData must run first: it
 * fills the table from spDrillDownBalShtDocument and sizes the per-row expansion, existence and
 * detail arrays. GetDetailList and IsMasterRowEmpty index those arrays by each row's nPosition
 * column. They find rows through the grid view given by LevelGridView, so that view must be set
 * before the grid expands anything. On a row's first expansion, GetDetailList builds a WHERE
 * clause from that row's values and has SBalSheetLevel5 load the transactions. The result is
 * cached, so later expansions reuse it.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using DevExpress.Data;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.FinStmt;
using System.Collections;

namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels
{
	/*************************************************************
	 *	Strategic Balance Sheet Level Four CLASS
	 *************************************************************/
	public class SBalSheetLevel4 : DataView, IRelationList
	{
		/// <summary>
		/// One flag per loaded row, indexed by nPosition, set once that row's detail has been
		/// requested. It stays null when LoadData returned no rows.
		/// </summary>
		private bool[] bArrExpanded = null;      //Detail Expanded
		/// <summary>
		/// Set to true for every row at load time so the grid offers an expander, then replaced by
		/// the real outcome after the first expansion.
		/// </summary>
		private bool[] bDetailExists = null;

		/// <summary>
		/// Cached level-5 views indexed by nPosition. An entry stays null when its level-5 load
		/// found no transactions.
		/// </summary>
		private DataView[] dvArrDetail = null;   //Drill Down Details
		private GridView gridView = null;
		private SBalSheetInputDetails inputData = null;
		/// <summary>
		/// A non-empty value makes GetDetailList add an account-segment (sCodeIDf_0) filter when
		/// none is present yet.
		/// </summary>
		private string glCode = "";
	
		/// <summary>
		/// Filled on first read of ModuleList and reused afterwards.
		/// </summary>
		private StringCollection _moduleList = null;
		private BalSheetLineType recordType;
	
		/// <summary>
		/// Write-only. GetDetailList and IsMasterRowEmpty dereference this view to turn a grid
		/// position into a DataRow.
		/// </summary>
		public GridView LevelGridView
		{
			set
			{
				this.gridView = value;
			}
		}

		/// <summary>
		/// Constructor for level 4
		/// </summary>
		public SBalSheetLevel4(string glCode, SBalSheetInputDetails inputData)
		{
			this.glCode = glCode;
			this.inputData = inputData;

			// The view is bound to this table, so rows that LoadData fills into it appear in the
			// view directly.
			this.Table = new DataTable("Level4");

		}

		/// <summary>
		/// Every line type listed here currently yields the same beginDate to endDate range. Any
		/// other type leaves fromDate and toDate as passed in, which are empty strings when called
		/// from LoadData.
		/// </summary>
		void GetDates(BalSheetLineType nType, ref string fromDate, ref string toDate)
		{
			if (nType == BalSheetLineType.BeginningYearBalance)
			{
				fromDate = inputData.beginDate;
				toDate = inputData.endDate;
			}
			else if (nType == BalSheetLineType.BeginningPeriodBalance)
			{
				fromDate = inputData.beginDate;
				toDate = inputData.endDate;
			}
			else if (nType == BalSheetLineType.CurrentPeriodBalance)
			{
				fromDate = inputData.beginDate;
				toDate = inputData.endDate;
			}
			else if (nType == BalSheetLineType.CurrentYear)
			{
				fromDate = inputData.beginDate;
				toDate = inputData.endDate;
			}
			else if (nType == BalSheetLineType.PriorYear)
			{
				fromDate = inputData.beginDate;
				toDate = inputData.endDate;
			}

		}


		/// <summary>
		/// Runs spDrillDownBalShtDocument with the line's filters and fills this view's table. It
		/// returns this view, or null when no rows came back.
		/// </summary>
		public DataView LoadData(BalSheetLineType nType, string strSectAcctCat, string acctType, string pseudo, string encType, string whereClause,
			string whereClauseNoGL, string joinGroupsUDFs, int level1PrintSeg)
		{
			this.recordType = nType;

			int nPrintSeg = level1PrintSeg;
			// Only the flag matching nType is 1. For a type outside these five, all five flags are
			// 0.
			int bBegYrBalSelect = (nType == BalSheetLineType.BeginningYearBalance ? 1 : 0);
			int bBegPrdBalSelect = (nType == BalSheetLineType.BeginningPeriodBalance ? 1 : 0);
			int bCurPrdBalSelect = (nType == BalSheetLineType.CurrentPeriodBalance ? 1 : 0);
			int bCurYrSelect = (nType == BalSheetLineType.CurrentYear ? 1 : 0);
			int bPriorYrSelect = (nType == BalSheetLineType.PriorYear ? 1 : 0);

			string sConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
			using SqlConnection oConn = new SqlConnection(sConn);;
			oConn.Open();

			if (oConn.State == ConnectionState.Open)
			{
				SqlCommand oCmd = new SqlCommand();;
				oCmd.Connection = oConn;
				oCmd.CommandType = CommandType.StoredProcedure;
				oCmd.CommandText = "spDrillDownBalShtDocument";

				// Asks the server for the procedure's parameter list so each parameter can be set
				// by name. Indexing a name the procedure does not declare throws.
				SqlCommandBuilder.DeriveParameters(oCmd);

				oCmd.Parameters["@sSelCodeIBPRB"].Value = inputData.dlRawCodes;
				oCmd.Parameters["@sSelCodeIBPRBGrp"].Value = inputData.dlRawCodesGrp;
				oCmd.Parameters["@sSelectIBPUDF"].Value = inputData.ibpUDFCodes;
				oCmd.Parameters["@sSelectIBPUDFGrp"].Value = inputData.ibpUDFCodesGrp;
				oCmd.Parameters["@sWhere"].Value = whereClause;
				oCmd.Parameters["@sWhereNoGL"].Value = whereClauseNoGL;
				oCmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;
				oCmd.Parameters["@sGrpJoin"].Value = joinGroupsUDFs;
				oCmd.Parameters["@sGrantAdminJoin"].Value = inputData.joinGrantAdmin;
				oCmd.Parameters["@nPrintSeg"].Value = nPrintSeg;
				oCmd.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin;
				oCmd.Parameters["@sSubSeg"].Value = inputData.segSubCodes;
				oCmd.Parameters["@sSubSegTrans"].Value = inputData.segSubTrans;
				oCmd.Parameters["@sSubSegSegID"].Value = inputData.segSubSegID;
				oCmd.Parameters["@sAcctType"].Value = acctType;
				// Option bools are sent as 0 or 1.
				oCmd.Parameters["@nIncludeEncumb"].Value = (inputData.incEncExp ? 1 : 0);
				oCmd.Parameters["@nIncludeYEAdjust"].Value = (inputData.incYEAdjust ? 1 : 0);
				oCmd.Parameters["@nIncludeUnposted"].Value = (inputData.incUnposted ? 1 : 0);
				oCmd.Parameters["@sEncCode"].Value = encType;
				oCmd.Parameters["@sSecAcctCat"].Value = strSectAcctCat;
				oCmd.Parameters["@sFSReport"].Value = inputData.formatType;
				oCmd.Parameters["@sFormatName"].Value = inputData.formatName;
				

				// The renamed filter stays local: the shared input keeps the report's own names.
				string reportWhere = inputData.rptWhere;
				// Which renames apply is decided by what rptNoGrpWhere contains, but the renames
				// are applied to rptWhere. For example, when rptNoGrpWhere mentions Sponsor,
				// "x.Sponsor = 'A'" in rptWhere becomes "x.sSponsor = 'A'". Stage is renamed only
				// where it follows a dot, as ".Stage".
				if (inputData.rptWhere.Length > 0)
				{
					bool blnStage = inputData.rptNoGrpWhere.ToString().Contains("Stage");
					bool blnAcctNumber = inputData.rptNoGrpWhere.ToString().Contains("AcctNumber");
					bool blnPD = inputData.rptNoGrpWhere.ToString().Contains("ProjectDirector");
					bool blnAwardType = inputData.rptNoGrpWhere.ToString().Contains("AwardType");
					bool blnGrantID = inputData.rptNoGrpWhere.ToString().Contains("GrantID");
					bool blnSponsor = inputData.rptNoGrpWhere.ToString().Contains("Sponsor");

					// Replace phrase if necessary
					string newString = inputData.rptWhere.ToString().Trim();
					if (blnStage) newString = newString.Replace(".Stage", ".sStage");
					if (blnAcctNumber) newString = newString.Replace("AcctNumber", "sAcctNumber");
					if (blnPD) newString = newString.Replace("ProjectDirector", "sProjectDirector");
					if (blnAwardType) newString = newString.Replace("AwardType", "sAwardType");
					if (blnGrantID) newString = newString.Replace("GrantID", "sGrantID");
					if (blnSponsor) newString = newString.Replace("Sponsor", "sSponsor");
					reportWhere = newString.ToString().Trim();
				}
				oCmd.Parameters["@sReportWhere"].Value = reportWhere;
				oCmd.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;
				oCmd.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;


				string fromDate = "";
				string toDate = "";

				// Both dates are set by the line type before they are bound to @dtmFrom and
				// @dtmTo.
				GetDates(nType, ref fromDate, ref toDate);
				SqlParameter from = oCmd.Parameters["@dtmFrom"];
				from.Value = fromDate;
				SqlParameter to = oCmd.Parameters["@dtmTo"];
				to.Value = toDate;

				oCmd.Parameters["@sPseudo"].Value = pseudo;
				oCmd.Parameters["@bBegYrBalSelect"].Value = bBegYrBalSelect;
				oCmd.Parameters["@bBegPrdBalSelect"].Value = bBegPrdBalSelect;
				oCmd.Parameters["@bCurPrdBalSelect"].Value = bCurPrdBalSelect;
				oCmd.Parameters["@bCurYrSelect"].Value = bCurYrSelect;
				oCmd.Parameters["@bPriorYrSelect"].Value = bPriorYrSelect;

				SqlDataAdapter oAdapter = new SqlDataAdapter();
				oAdapter.SelectCommand = oCmd;

				try
				{
					// A SqlException is shown and traced, then swallowed, so the method goes on
					// with whatever rows were filled. Any other exception is shown and traced,
					// then rethrown.
					oAdapter.Fill(this.Table);
				}
				catch (SqlException oSqlException)
				{
					Utils.TraceToConsole();
					Trace.AutoFlush = true;
					Trace.Indent();
					System.Windows.Forms.MessageBox.Show(oSqlException.Message);
					System.Windows.Forms.MessageBox.Show(oSqlException.StackTrace);
					Trace.WriteLine(oSqlException.Message);
					Trace.Unindent();
				}
				catch (Exception oException)
				{
					Utils.TraceToConsole();
					Trace.AutoFlush = true;
					Trace.Indent();
					System.Windows.Forms.MessageBox.Show(oException.Message);
					System.Windows.Forms.MessageBox.Show(oException.StackTrace);
					Trace.WriteLine(oException.Message);
					Trace.Unindent();
					throw;
				}
				oConn.Close();

				// The arrays hold one slot per row and are indexed later by each row's nPosition
				// value. Those values must therefore fall between 0 and the row count minus one.
				if (this.Table.Rows.Count > 0)
				{
					this.bArrExpanded = new Boolean[this.Table.Rows.Count];
					this.bDetailExists = new Boolean[this.Table.Rows.Count];
					this.dvArrDetail = new DataView[this.Table.Rows.Count];
					for (int i = 0; i < this.Table.Rows.Count; i++)
					{
						// Every row starts as expandable and not yet expanded.
						bDetailExists[i] = true;
						this.bArrExpanded[i] = false;
					}
				}

			}

			// Columns are locked against edits even when the table is empty.
			foreach (DataColumn col in this.Table.Columns)
				col.ReadOnly = true;

			// A null result tells the caller this line has no document rows.
			if (this.Table.Rows.Count > 0)
				return this;
			else
				return null;
		}



		/// <summary>
		/// Loads the trimmed IDs of installed modules on first access and caches them. If the
		/// connection is not open after Open, an empty collection is cached and returned from then
		/// on.
		/// </summary>
		public StringCollection ModuleList
		{
			get
            {
                if (_moduleList == null)
                {
                    _moduleList = new StringCollection();
					string sConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
					using SqlConnection oConn = new SqlConnection(sConn);
					oConn.Open();
                    if (oConn.State == ConnectionState.Open)
                    {
                        SqlCommand oCmd = new SqlCommand();
                        oCmd.Connection = oConn;
                        oCmd.CommandType = CommandType.Text;
                        oCmd.CommandText = "SELECT sModuleID FROM tblModuleInfo WHERE ysnInstalled = 1";
                        SqlDataReader oReader = oCmd.ExecuteReader();
                        while (oReader.Read())
                        {
                            _moduleList.Add(oReader.GetString(0).Trim());
                        }

                        oReader.Close();
                        oConn.Close();
                    }
                }
                return _moduleList;
			}
		}

		/// <summary>
		/// The single relation has no caption.
		/// </summary>
		string IRelationList.GetRelationName(int index, int relationIndex)
		{
			return "";
		}

		/// <summary>
		/// Each document row has one detail relation: its level-5 transactions.
		/// </summary>
		int IRelationList.RelationCount
		{
			get { return 1; }
		}



		/// <summary>
		/// Turns the visible position nPos into a grid row handle and then a DataRow. It reads
		/// nPosition from that row, so the arrays stay aligned with the loaded rows even when the
		/// grid reorders its display. The first request builds the filter and loads level 5; later
		/// requests return the cached view.
		/// </summary>
		IList IRelationList.GetDetailList(int nPos, int relationIndex)
		{
			bool bExpanded = false;

			DataRow row = gridView.GetDataRow(gridView.GetRowHandle(nPos));
			int nPosition = (int)row["nPosition"];
			if (this.bArrExpanded != null)
				bExpanded = this.bArrExpanded[nPosition];

			if (!bExpanded)
			{
				this.bArrExpanded[nPosition] = true;

                #region SQL statement for DL codes

                StringBuilder strIBPWhere = new StringBuilder();
				StringBuilder strDLJoins = new StringBuilder();

                // The drill list is the grouped IBP codes followed by the detail drill codes,
                // joined by a comma only when both are non-empty.
                string drillCodesGrpOrdStrings = inputData.ibpCodesGrpOrd;
                if (inputData.detailDrillCodes.Length > 0)
                {
                    if (drillCodesGrpOrdStrings.Length > 0)
                        drillCodesGrpOrdStrings += ",";
                    drillCodesGrpOrdStrings += inputData.detailDrillCodes;
                }

                string[] drillCodesGrpord = drillCodesGrpOrdStrings.Split(',');
				for (int i = 0; i < drillCodesGrpord.Length; i++)
				{
					string codes = drillCodesGrpord[i].Trim();
					// The segment number is the entry's last character, so "Code_2" becomes
					// "sCodeIDf_2 = '<row value>'". Single quotes in row values are doubled before
					// insertion.
					if (codes.StartsWith("Code_"))
					{
						if (strIBPWhere.Length > 0)
							strIBPWhere.AppendFormat(" AND ");

						string strTmp = String.Format("sCodeIDf_{0}", codes[codes.Length - 1]);
						if (strTmp.ToString().Trim() != "sCodeIDf_0")
						{
							strIBPWhere.AppendFormat("sCodeIDf_{0} = '{1}' ", codes[codes.Length - 1], row[strTmp].ToString().Trim().Replace("'", "''"));
						}
						else if (strTmp.ToString().Trim() == "sCodeIDf_0")
						{
							// On an FB row the account-segment filter is replaced by a filter on
							// account type.
							if (row["SecAcctCat"].ToString().Trim() != "FB")
							{
								strIBPWhere.AppendFormat("sCodeIDf_{0} = '{1}' ", codes[codes.Length - 1], row[strTmp].ToString().Trim().Replace("'", "''"));
							}
							else
							{
								strIBPWhere.Append("tblAcctCode_0.sType IN ('NAE','REV','EXP','IFT') ");
							}
						}
					}
					else if (codes.StartsWith("GrpCode_"))
					{
						// "GrpCode_3" filters tblGroup_3.sGroupCodeID by the row's GrpCode_3
						// value.
						if (strIBPWhere.Length > 0)
							strIBPWhere.AppendFormat(" AND ");

						string strTmp = String.Format("GrpCode_{0}", codes[codes.Length - 1]);
						strIBPWhere.AppendFormat("tblGroup_{0}.sGroupCodeID = '{1}' ", codes[codes.Length - 1], row[strTmp].ToString().Trim().Replace("'", "''"));
					}
					else if (codes.StartsWith("_"))
					{
						if (strIBPWhere.Length > 0)
							strIBPWhere.AppendFormat(" AND ");
						// The UDF column name comes from the entry itself. For "_Color_3",
						// replacing underscores gives "sColors3" and dropping the last two
						// characters gives "sColor". That yields
						// "ISNULL(tblAcctCode_3_UDF.sColor_udf, '') = '<row value>'".
						strIBPWhere.AppendFormat("ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ",
							codes[codes.Length - 1], codes.Replace("_", "s").Remove(codes.Length - 2), row[codes].ToString().Trim().Replace("'", "''"));

						StringBuilder joinTablePart = new StringBuilder();
						joinTablePart.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", codes[codes.Length - 1]);
						string tableCheck1 = joinTablePart.ToString();
						// The code-table join is added only if neither this list nor dlGrpJoin
						// already contains it. The UDF join is checked only against this list.
						// This keeps a table alias from being joined twice.
						bool isDLExists = strDLJoins.ToString().Contains(tableCheck1);
						if (!isDLExists)
							isDLExists = inputData.dlGrpJoin.ToString().Contains(tableCheck1);

						StringBuilder joinUDFTablePart = new StringBuilder();
						joinUDFTablePart.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", codes[codes.Length - 1]);
						string tableCheck2 = joinUDFTablePart.ToString();
						bool isUDFExists = strDLJoins.ToString().Contains(tableCheck2);

						if (!isDLExists)
						{
							strDLJoins.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON tblDLTrans.sCodeIDf_{0} = tblAcctCode_{0}.sCodeID ",
								codes[codes.Length - 1]);
						}
						if (!isUDFExists)
						{
							strDLJoins.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", codes[codes.Length - 1]);
						}
					}
					// Filter on raw code
					else if((codes.Length > 0) && (!codes.StartsWith("_")))
					{
								
						if (strIBPWhere.Length > 0)
							strIBPWhere.AppendFormat(" AND ");
						string aString = codes.ToString().Trim();
						if (aString.StartsWith("Stage")) aString = "sStage";
						else if (aString.StartsWith("AwardNumber")) aString = "sAcctNumber";
						else if (aString.StartsWith("ProjectDirector")) aString = "sProjectDirector";
						else if (aString.StartsWith("AwardType")) aString = "sAwardType";
						else if (aString.StartsWith("GrantorID")) aString = "sGrantID";
						else if (aString.StartsWith("Sponsor")) aString = "sSponsor";
						
						strIBPWhere.AppendFormat("ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' ", aString, row[codes].ToString().Trim().Replace("'", "''"));
					}
				}
                #endregion SQL statement for DL codes

                // The row's posted status is handed on to level 5 unchanged.
                int bPosted = (int)row["nPosted"];



                #region SQL statement for segment selection
                string segJoin = strDLJoins.ToString();

				// Adds the subtotal segment's filter. For a GrpCode_ subtotal this adds both a
				// group filter and a segment-code filter. The segment-code value is read from the
				// column named by the last character of segSubCodes.
				if (inputData.segSubCodes.Trim().Length > 0)
				{
					if (inputData.segSubCodes.StartsWith("Code_"))
					{
						string strSeg = String.Format("sCodeIDf_{0}", inputData.segSubSegID);
						strIBPWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, row[strSeg].ToString().Trim().Replace("'", "''"));
					}
					else if (inputData.segSubCodes.StartsWith("GrpCode_"))
					{
						strIBPWhere.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID, row[inputData.segSubCodes].ToString().Trim().Replace("'", "''"));

						string strSeg = String.Format("sCodeIDf_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
						strIBPWhere.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, row[strSeg].ToString().Trim().Replace("'", "''"));
					}
				}
				#endregion SQL statement for segment selection


				// These checks let the account-code block below skip a filter that the drill codes
				// already added.
				bool isAccountCodeExists = strIBPWhere.ToString().Contains("sCodeIDf_0");
				bool isNAEExists = strIBPWhere.ToString().Contains("sType IN ('NAE','REV','EXP','IFT')");
				#region SQL statement for account code 0

				if (this.glCode.Length > 0)
				{
					if (!isAccountCodeExists)
					{
						if (row["SecAcctCat"].ToString().Trim() != "FB")
						{
							if (strIBPWhere.Length > 0)
								strIBPWhere.AppendFormat(" AND ");
							strIBPWhere.AppendFormat("sCodeIDf_0 = '{0}' ", row["sCodeIDf_0"].ToString().Trim().Replace("'", "''"));
						}
						else if (row["SecAcctCat"].ToString().Trim() == "FB" && !isNAEExists)
						{
							if (strIBPWhere.Length > 0)
								strIBPWhere.AppendFormat(" AND ");
							strIBPWhere.Append(" tblAcctCode_0.sType IN ('NAE','REV','EXP','IFT') ");
						}
					}
				}
				#endregion SQL statement for account code 0

				#region SQL statement for user defined
				// Uses the same renames as LoadData, but here each rename is chosen by what
				// rptWhere itself contains. The text is appended as it stands, so it must carry
				// its own leading connective.
				if (inputData.rptWhere.Length > 0)
				{
					bool blnStage = inputData.rptWhere.ToString().Contains("Stage");
					bool blnAcctNumber = inputData.rptWhere.ToString().Contains("AcctNumber");
					bool blnPD = inputData.rptWhere.ToString().Contains("ProjectDirector");
					bool blnAwardType = inputData.rptWhere.ToString().Contains("AwardType");
					bool blnGrantID = inputData.rptWhere.ToString().Contains("GrantID");
					bool blnSponsor = inputData.rptWhere.ToString().Contains("Sponsor");

					// Replace phrase if necessary
					string newString = inputData.rptWhere.ToString().Trim();
					if (blnStage) newString = newString.Replace(".Stage", ".sStage");
					if (blnAcctNumber) newString = newString.Replace("AcctNumber", "sAcctNumber");
					if (blnPD) newString = newString.Replace("ProjectDirector", "sProjectDirector");
					if (blnAwardType) newString = newString.Replace("AwardType", "sAwardType");
					if (blnGrantID) newString = newString.Replace("GrantID", "sGrantID");
					if (blnSponsor) newString = newString.Replace("Sponsor", "sSponsor");

					strIBPWhere.AppendFormat(" {0} ", newString.ToString().Trim());

				}
				#endregion SQL statement for user defined

				#region SQL statement for transaction date
				// The row's Effective Date is parsed and written in yyyyMMdd form, which matches
				// one posting date exactly.
				if (strIBPWhere.Length > 0)
					strIBPWhere.AppendFormat(" AND ");
				DateTime dtmFromDate = Convert.ToDateTime(row["Effective Date"].ToString().Trim());
				strIBPWhere.AppendFormat(" dtmPostTo = '{0}' ", dtmFromDate.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
				#endregion SQL statement for transaction date

				// FB and LF rows also require a matching or null trigger GL and a non-null FSGL
				// account.
				if (row["SecAcctCat"].ToString().Trim() == "FB" || row["SecAcctCat"].ToString().Trim() == "LF")
				{
					strIBPWhere.AppendFormat(" AND (ca.sTriggerGLID = '{0}' OR ca.sTriggerGLID IS NULL) ", row["sCodeIDf_0"].ToString().Trim().Replace("'", "''"));
					strIBPWhere.Append(" AND FSGL.sCodeID_0 IS NOT NULL ");
				}

				// Drops the tblGLBLBalance qualifier, so "tblGLBLBalance.sCodeIDf_2 = 'X'" becomes
				// "sCodeIDf_2 = 'X'".
				string strALSWhere = this.inputData.ALSWhere.Replace("tblGLBLBalance.sCodeIDf_", "sCodeIDf_");




				string strUDFJoins = segJoin.ToString();
				string strWhere = strIBPWhere.ToString();
				string strDocID = row["dDocID"].ToString();
				string strSectAcctCat = row["SecAcctCat"].ToString().Trim();
				SBalSheetLevel5 lineLevel = new SBalSheetLevel5(inputData);
				dvArrDetail[nPosition] = lineLevel.LoadData(strDocID, row["sRecordType"].ToString(), strWhere,
					strALSWhere, strUDFJoins, strSectAcctCat, bPosted);


				// Recording the outcome lets IsMasterRowEmpty hide the expander for rows whose
				// level-5 load came back empty.
				if (dvArrDetail[nPosition] != null)
					bDetailExists[nPosition] = true;
				else
					bDetailExists[nPosition] = false;


				return dvArrDetail[nPosition];
			}
			else
			{
				// Already expanded: returns the cached view, which may be null.
				return this.dvArrDetail[nPosition];
			}
		}


		/// <summary>
		/// Finds the row the same way GetDetailList does. It reports a row as empty only after that
		/// row's detail load found nothing. Before LoadData has found rows, it returns false.
		/// </summary>
		bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
		{
			DataRow row = gridView.GetDataRow(gridView.GetRowHandle(nPos));
			int nPosition = (int)row["nPosition"];
			if (this.bDetailExists != null)
				return !this.bDetailExists[nPosition];
			else
				return false;
		}
	}
}
