/*
 * Loads the second drill-down level of an SA report from the spDrillDownSAGL stored procedure and
 * serves it to a DevExpress grid as master rows, each with one detail relation. LoadData must run
 * first: it stores the parent filters and print flags, fills the table and sizes per-row arrays
 * for expansion state, detail existence and cached detail views. LevelGridView must be set before
 * the grid asks for detail, because GetDetailList and IsMasterRowEmpty read rows through it. On a
 * row's first expansion, GetDetailList builds join and filter SQL from that row's values and loads
 * a SALevel3 view, and later expansions return the cached view.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using System.Diagnostics;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.FinStmt;
using System.Runtime.Versioning;

namespace DRARIVEL.Acctg.MIPSMO.SALevels
{
	/// <summary>
	/// The view is the grid's data source through its own Table and also the IRelationList that
	/// supplies each master row's detail list.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public class SALevel2 : System.Data.DataView, DevExpress.Data.IRelationList
	{
		/// <summary>
		/// Where clauses from LoadData, kept so GetDetailList can append the expanded row's own
		/// conditions to them.
		/// </summary>
		private string parentWhereClause;
		private string parentWhereClauseNoGL;

		/// <summary>
		/// Print settings received from level 1 and passed unchanged to every SALevel3 load.
		/// </summary>
		private int level2PrintSeg;
		private int level2PrintDetail;

		/// <summary>
		/// Must be assigned before the grid requests detail, since row lookups in the relation
		/// methods go through this view.
		/// </summary>
		public GridView LevelGridView
		{
			set
			{
				this.gridView = value;
			}
		}

		private SAInputDetails inputData = null;

		/// <summary>
		/// Parallel arrays indexed by a row's nPosition value, sized to the row count in LoadData;
		/// they stay null when the procedure returns no rows.
		/// </summary>
		private Boolean[] bArrExpanded = null;
		private Boolean[] bDetailExists = null;

		/// <summary>
		/// Holds each row's detail view so that repeated expansion reuses the first SALevel3
		/// result.
		/// </summary>
		private DataView[] dvArrDetail = null;
		private GridView gridView = null;

		public SALevel2(SAInputDetails inputData)
		{
			this.inputData = inputData;
			// LoadData fills this named table in place, so the view shows whatever the last load
			// produced.
			this.Table = new DataTable("Level2");
		}


		/// <summary>
		/// Returns this view when rows were loaded and null when none were, so a caller can treat
		/// null as having no detail.
		/// </summary>
		public DataView LoadData(int nCloseYear, 
		string whereClause, string detailCodesGrpAsName, string crossTabValue, string detailCodesGrp, string joinSegSub, string whereClauseNoGL, string whereGroupsClause, int level1PrintSeg, int level1PrintDetail, string sectionAcctCatg, string levelGLCode, string joinGroupsUDFs)
		{
			this.parentWhereClause = whereClause;
			this.parentWhereClauseNoGL = whereClauseNoGL;

			this.level2PrintSeg = level1PrintSeg;
			this.level2PrintDetail = level1PrintDetail;

			string GETCON = Utils.GetConnectionString(this.inputData.ServerName, this.inputData.DatabaseName, this.inputData.IsClusterModeDatabase);

            using SqlConnection conn = new SqlConnection(GETCON);

			conn.Open();

			if (conn.State == ConnectionState.Open)
			{
				SqlCommand sqlcomm = new SqlCommand();

				sqlcomm.Connection = conn;
				sqlcomm.CommandType = CommandType.StoredProcedure;
                sqlcomm.CommandText = "spDrillDownSAGL";

				// DeriveParameters asks the server for the procedure's parameter list, so each
				// name set below must exist in spDrillDownSAGL or the indexer throws.
				SqlCommandBuilder.DeriveParameters(sqlcomm);

				sqlcomm.Parameters["@sSelectCrossTab"].Value    = this.inputData.crossTab;

				sqlcomm.Parameters["@sSelectIBPListGrp"].Value       = this.inputData.ibpCodesGrp;
				sqlcomm.Parameters["@sSelectDetailListGrp"].Value    = this.inputData.detailCodesGrp;

				sqlcomm.Parameters["@sSelectDetailSubstSeg"].Value   = this.inputData.segTemp;
				sqlcomm.Parameters["@sSelectDetailDrillCodes"].Value = this.inputData.detailDrillCodes;

				sqlcomm.Parameters["@sSelectDetailGroupCodeTitle"].Value    = this.inputData.detailGroupCodeTitle;
				sqlcomm.Parameters["@sSelectDetailGroupCodeTitleGrp"].Value = this.inputData.detailGroupCodeTitleGrp;
				sqlcomm.Parameters["@sSelectDetailGroupCodeTitleRaw"].Value = this.inputData.detailGroupCodeTitleRaw;

				// Flags are sent as 1 or 0.
				sqlcomm.Parameters["@nGLSelected"].Value             = this.inputData.glPresent ? 1 : 0;
				sqlcomm.Parameters["@nPrintDetail"].Value            = this.level2PrintDetail; 

			
				sqlcomm.Parameters["@sTable"].Value  = this.inputData.numericLevelJoin;
				sqlcomm.Parameters ["@sGrpJoin"].Value  = joinGroupsUDFs;

				sqlcomm.Parameters["@sSubSeg"].Value      = this.inputData.segSubCodes;
				sqlcomm.Parameters["@sSubSegTitle"].Value = this.inputData.segSubTitle;
				sqlcomm.Parameters["@sSubSegSegID"].Value = this.inputData.segSubSegID;


				sqlcomm.Parameters["@sSubSegJoin"].Value  = joinSegSub;

			
				sqlcomm.Parameters["@sWhere"].Value      = whereClause;
				sqlcomm.Parameters["@sWhereNoGL"].Value  = whereClauseNoGL;
				sqlcomm.Parameters["@sWhereGroupSet"].Value = this.inputData.dlGrpWhere;
		
				sqlcomm.Parameters["@nActual"].Value = this.inputData.Actual ? 1 : 0;
				sqlcomm.Parameters["@nBudget"].Value = this.inputData.Budget ? 1 : 0;
				// The table name is swapped for the alias gl, so 'tblGLBLBalance.nAmt' is sent as
				// 'gl.nAmt'.
				sqlcomm.Parameters["@sBudgetVersion"].Value = this.inputData.rptBudgetVersion.Replace("tblGLBLBalance", "gl");


				sqlcomm.Parameters["@sCrossTabValue"].Value = crossTabValue;
				
				string strTemp ;
				// The segment index is taken from the cross-tab column name and sent as text:
				// 'Code_3' gives '3', and 'GrpCode_3' also gives '3'.
				strTemp = this.inputData.crossTab.Trim();
				string nCrossIndex;
				if (strTemp.StartsWith("Code_"))
					nCrossIndex = strTemp.Replace("Code_", "");
				else
					nCrossIndex = strTemp.Replace("GrpCode_", "");
				sqlcomm.Parameters["@nCrossSegIndex"].Value = nCrossIndex;

				sqlcomm.Parameters["@sSecAcctCatg"].Value= sectionAcctCatg;
				sqlcomm.Parameters["@sLevelGLCode"].Value= levelGLCode;

				SqlDataAdapter adapter = new SqlDataAdapter();

				adapter.SelectCommand = sqlcomm;
				try
				{
					// A SQL error is shown and traced, then the code continues with whatever rows
					// were filled, possibly none.
					adapter.Fill(this.Table);
				}
				catch (SqlException e)
				{
					Utils.TraceToConsole();
					Trace.AutoFlush = true;
					Trace.Indent();
					MessageBox.Show(e.Message);
					MessageBox.Show(e.StackTrace);
					Trace.WriteLine(e.Message);
					Trace.Unindent();
				}
				conn.Close();
				// Every row starts collapsed and is assumed to have detail until its level 3 load
				// shows otherwise.
				if (this.Table.Rows.Count > 0)
				{
					this.bArrExpanded = new Boolean[this.Table.Rows.Count];
					this.bDetailExists = new Boolean[this.Table.Rows.Count];
					this.dvArrDetail = new DataView[this.Table.Rows.Count];


					for (int i = 0 ; i < this.Table.Rows.Count; i++)
					{
						this.bDetailExists[i] = true;
						this.bArrExpanded[i] = false;
					}//for
				}//if
			}//if

			// Columns are marked read-only even when no rows came back.
			foreach(DataColumn c in this.Table.Columns)
				c.ReadOnly = true;
			if (this.Table.Rows.Count > 0)
				return this;
			else
			{
				return null;
			}
		}//LoadData

		#region IRelationList Members

		/// <summary>
		/// Gets the name of a relation at the specified position.
		/// </summary>
		/// <param name="index">The level at which a relation is being processed.</param>
		/// <param name="relationIndex">A numeric position of a relation at a specified level.</param>
		/// <returns>The name of a relation at the specified position.</returns>
		string DevExpress.Data.IRelationList.GetRelationName(int index, int relationIndex)
		{
			return "";
		}//GetRelationName

		/// <summary>
		/// Each master row has exactly one relation, the level 3 detail view.
		/// </summary>
		int DevExpress.Data.IRelationList.RelationCount
		{
			get
			{
				return 1;
			}
		}
		/// <summary>
		/// nPos is a grid position; it becomes a row handle and then the row's stored nPosition,
		/// which is the index used for all three arrays.
		/// </summary>
		IList DevExpress.Data.IRelationList.GetDetailList(int nPos, int relationIndex)
		{
			Boolean	bArgExpand = false;
			DataRow dr = this.gridView.GetDataRow(this.gridView.GetRowHandle(nPos));
			Int32 nPosition = (Int32)dr["nPosition"];
			if (this.bArrExpanded != null)
				bArgExpand = this.bArrExpanded[nPosition];

			// The first expansion builds the SQL and loads level 3. Later calls return the cached
			// result, including a cached null.
			if (!bArgExpand)
			{
				this.bArrExpanded[nPosition] = true;

				SALevel3 level3 = new SALevel3(dr["Code_0"].ToString().Trim(), this.inputData);

				StringBuilder sbDrillFilter = new StringBuilder();
				StringBuilder detailTally = new StringBuilder();
				StringBuilder drillSubJoin = new StringBuilder();

				StringBuilder joinTable = new StringBuilder();
				StringBuilder appendAssocCode = new StringBuilder();

				// detailDrillCodes is a comma-separated list of column names read from this row.
				String[] strTokens = this.inputData.detailDrillCodes.ToString().Split(',');

				//filter the join table based on the drill down segmens
				for (int i=0; i<strTokens.Length; i++)
				{
					var tempseg = strTokens[i].Trim();

					// An underscore token names an associated-code column, and its last character
					// is the segment. For '_Reg_3' this gives a join to tblAcctCode_3 and its UDF
					// table, plus the condition ISNULL(tblAcctCode_3_UDF.sReg_udf, '') equal to
					// the row's _Reg_3 value.
					if (tempseg.StartsWith("_"))
					{
						var joinTablePart = new StringBuilder();
						joinTablePart.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", tempseg[tempseg.Length - 1]);

						var joinTableCheck = joinTablePart.ToString(); 
						
						// A join is added only if neither builder already holds it, so two tokens
						// on the same segment produce a single join.
						bool found = joinTable.ToString().Contains(joinTableCheck);

						if (!found)
							found = drillSubJoin.ToString().Contains(joinTableCheck);

						var joinUDFTablePart = new StringBuilder();
						joinUDFTablePart.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", tempseg[tempseg.Length - 1]);

						var joinUDFCheck = joinUDFTablePart.ToString();

						bool udfFound = joinTable.ToString().Contains(joinUDFCheck);

						if (!udfFound)
							udfFound = drillSubJoin.ToString().Contains(joinUDFCheck);

						if (!found)
						{
							joinTable.AppendFormat(" LEFT JOIN tblAcctCode_{0} ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ", tempseg[tempseg.Length - 1]);
						}

						if (!udfFound)
						{
							joinTable.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", tempseg[tempseg.Length - 1]);
						}

						//append the asoociated code into where clause
						appendAssocCode.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ", tempseg[tempseg.Length - 1], tempseg.Replace("_", "s").Remove(tempseg.Length - 2), EscapeSqlValue(dr[tempseg].ToString().Trim()));

						drillSubJoin.Append(appendAssocCode.ToString().Trim());
					}//startswith
				}//for


				// Each drill column adds an equality on this row's value to both filters. A column
				// whose value is one of the two marker strings 'þ' or 'Ã¾' adds no condition.
				if (this.inputData.detailDrillCodes.Length > 0)
				{
					strTokens = this.inputData.detailDrillCodes.ToString().Split(',');
					for (int i=0; i<strTokens.Length; i++)
					{
						string temp = strTokens[i].Trim();
						if (temp.StartsWith("GrpCode_0") && dr[temp].ToString().Trim() != "þ" && dr[temp].ToString().Trim() != "Ã¾") //check for Ã¾ incompatibility issue
						{
							sbDrillFilter.AppendFormat(" AND {0} = '{1}' ", temp, EscapeSqlValue(dr[temp].ToString().Trim()));
							detailTally.AppendFormat(" AND {0} = '{1}' ", temp, EscapeSqlValue(dr[temp].ToString().Trim()));
						}
						else if (!temp.StartsWith("GrpCode_0") && dr[temp].ToString().Trim() != "þ" && dr[temp].ToString().Trim() != "Ã¾") //check for Ã¾ incompatibility issue
						{
							sbDrillFilter.AppendFormat(" AND {0} = '{1}' ", temp, EscapeSqlValue(dr[temp].ToString().Trim()));
							detailTally.AppendFormat(" AND {0} = '{1}' ", temp, EscapeSqlValue(dr[temp].ToString().Trim()));
						}
					}
				}//if

				// With a substitute segment configured, the row is also limited to its value. Take
				// segSubCodes 'tblGroup_2' with segSubSegID 2: this gives GrpCode_2 equal to the
				// row's GrpCode_2, and Code_2 equal to the row's Code_2.
				if (this.inputData.segSubCodes.Trim().Length > 0)
				{
					StringBuilder sbtemp = new StringBuilder();
					if (this.inputData.segSubCodes.StartsWith("tblGroup_"))
					{
						sbtemp.AppendFormat("GrpCode_{0}", this.inputData.segSubSegID);
					}
					else
					{
						sbtemp.AppendFormat("{0}", this.inputData.segSubCodes);
					}

					string strTempIndex = sbtemp.ToString().Trim();
					SALevel3 level3Drill = new SALevel3(dr[strTempIndex].ToString().Trim(),this.inputData);

					if (strTempIndex.StartsWith("Code_"))
					{
						sbDrillFilter.AppendFormat(" AND {0} = '{1}' ", strTempIndex, EscapeSqlValue(dr[strTempIndex].ToString().Trim()));
						detailTally.AppendFormat(" AND {0} = '{1}' ", strTempIndex, EscapeSqlValue(dr[strTempIndex].ToString().Trim()));
						drillSubJoin.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", this.inputData.segSubSegID, EscapeSqlValue(dr[strTempIndex].ToString().Trim()));
					}
					else
					{
						sbDrillFilter.AppendFormat(" AND {0} = '{1}' ", strTempIndex, EscapeSqlValue(dr[strTempIndex].ToString().Trim()));
						detailTally.AppendFormat(" AND {0} = '{1}' ", strTempIndex, EscapeSqlValue(dr[strTempIndex].ToString().Trim()));
						drillSubJoin.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", this.inputData.segSubSegID, EscapeSqlValue(dr[strTempIndex].ToString().Trim()));
						string drillCodeTemp = string.Format("Code_{0}", this.inputData.segSubCodes[this.inputData.segSubCodes.Length -1]);
						sbDrillFilter.AppendFormat(" AND Code_{0} = '{1}' ", this.inputData.segSubSegID, EscapeSqlValue(dr[drillCodeTemp].ToString().Trim()));
						detailTally.AppendFormat(" AND Code_{0} = '{1}' ", this.inputData.segSubSegID, EscapeSqlValue(dr[drillCodeTemp].ToString().Trim()));
						drillSubJoin.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", this.inputData.segSubSegID, EscapeSqlValue(dr[drillCodeTemp].ToString().Trim()));
					}
				}//if
				
				int nPrintSeg = this.level2PrintSeg;
				int nPrintDetail = this.level2PrintDetail;
				
				// The accumulated LEFT JOIN text is passed to level 3 as its outer clause.
				string sWhereOuter = joinTable.ToString().Trim();

				// Narrows the parent filter to this row's GL code and cross-tab value. A parent
				// 'X' with Code_0 '1000' and crossTab 'Code_3' valued 'A1' gives "X AND Code_0 =
				// '1000' AND Code_3 = 'A1'", followed by the drill conditions.
				string sWhere   = string.Format("{0} AND Code_0 = '{1}' AND {2} = '{3}' {4} ", this.parentWhereClause, EscapeSqlValue(dr["Code_0"].ToString().Trim()), this.inputData.crossTab, EscapeSqlValue(dr[this.inputData.crossTab.Trim()].ToString().Trim()), sbDrillFilter.ToString().Trim());
				// The NoGL filter leaves out the Code_0 condition and uses detailTally, which
				// holds the same conditions as sbDrillFilter.
				string sWhereNoGL = string.Format("{0} AND {1} = '{2}' {3} ", this.parentWhereClauseNoGL, this.inputData.crossTab, EscapeSqlValue(dr[this.inputData.crossTab.Trim()].ToString().Trim()), detailTally.ToString().Trim());

				// Level 3 is always called with a close year of zero.
				int nCloseYear = 0;

				string parentCode = dr["SecAcctCat"].ToString().Trim();
				string levelGLCode = dr["Code_0"].ToString().Trim();

				// A null result marks the row as empty, which IsMasterRowEmpty then reports to the
				// grid.
				dvArrDetail[nPosition] = level3.LoadData(sWhere, sWhereNoGL, nCloseYear,
					 nPrintSeg, nPrintDetail, parentCode, levelGLCode, sWhereOuter);

				if (dvArrDetail[nPosition] != null) 
					this.bDetailExists[nPosition] = true;
				else
					this.bDetailExists[nPosition] = false;
				return dvArrDetail[nPosition];
			}//if
			else
				return this.dvArrDetail[nPosition];
		}
		/// <summary>
		/// Before a row is expanded its flag is still true from LoadData, so it reports not empty.
		/// It also reports not empty when no arrays exist.
		/// </summary>
		bool DevExpress.Data.IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
		{
			DataRow dr = this.gridView.GetDataRow(this.gridView.GetRowHandle(nPos));
			Int32 nPosition = (Int32)dr["nPosition"];
			if (this.bDetailExists != null)
				return  !this.bDetailExists[nPosition];
			else
				return false;
		}
		#endregion

		/// <summary>
		/// Doubles single quotes so that a value can sit inside a quoted SQL literal; for example,
		/// don't becomes don''t.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			return value.Replace("'", "''");
		}

	}
}
