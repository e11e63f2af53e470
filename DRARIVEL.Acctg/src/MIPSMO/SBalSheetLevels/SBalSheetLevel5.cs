/*
 * Loads the transactions behind one level-4 document with spDrillDownBalShtTransaction into its
 * own table and returns itself as a DataView, or null when nothing matches. Level 4 supplies the
 * document ID, record type, WHERE text, joins, category and posted flag. As the last drill level,
 * it declares no relations, and a detail request always yields null.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using DevExpress.Data;
using System.Collections;
using DRARIVEL.Acctg.FinStmt;

namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels
{
	/*************************************************************
	 *	Strategic Balance Sheet Level Five CLASS
	 *************************************************************/
	public class SBalSheetLevel5 : DataView, IRelationList
	{
		/// <summary>
		/// These arrays are indexed directly by the grid's index argument, not by a row column.
		/// </summary>
		private Boolean[] bArrExpanded = null;      //Detail Expanded
		private Boolean[] bDetailExists = null;

		private DataView[] dvArrDetail = null;   //Drill Down Details
		private SBalSheetInputDetails inputData = null;

	
		/// <summary>
		/// Constructor for level 5
		/// </summary>
		public SBalSheetLevel5(SBalSheetInputDetails inputData)
		{
			this.inputData = inputData;
			this.Table = new DataTable("Level5");
		}



		/// <summary>
		/// Binds the level-4 filter text and joins to the procedure and fills this view's table.
		/// </summary>
		public DataView LoadData(string docID, string recordType, string whereClause, string strALSWhere, string strUDFJoins, string strSectAcctCat, int nPosted)
		{
			string sConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
			using SqlConnection oConn = new SqlConnection(sConn);
			oConn.Open();

			if (oConn.State == ConnectionState.Open)
			{
				SqlCommand oCmd = new SqlCommand();
				oCmd.Connection = oConn;
				oCmd.CommandType = CommandType.StoredProcedure;
				oCmd.CommandText = "spDrillDownBalShtTransaction";

				// Parameters are fetched from the server and set by name. A name the procedure
				// lacks throws.
				SqlCommandBuilder.DeriveParameters(oCmd);

				oCmd.Parameters["@dDocID"].Value = docID;
				oCmd.Parameters["@sRecordType"].Value = recordType;
				oCmd.Parameters["@sSelectTrans"].Value = whereClause;
				oCmd.Parameters["@sALSWhere"].Value = strALSWhere;
				oCmd.Parameters["@sGrpJoin"].Value = inputData.dlGrpJoin;
				oCmd.Parameters["@sUDFJoins"].Value = strUDFJoins;
				oCmd.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin;
				oCmd.Parameters["@sSubSegSet"].Value = inputData.dlGrpWhere;
				oCmd.Parameters["@sFSReport"].Value = inputData.formatType;
				oCmd.Parameters["@sFormatName"].Value = inputData.formatName;
				oCmd.Parameters["@sSecAcctCat"].Value = strSectAcctCat;
				oCmd.Parameters["@nPosted"].Value = nPosted;

				SqlDataAdapter oAdapter = new SqlDataAdapter();
				oAdapter.SelectCommand = oCmd;

				try
				{
					// A SqlException is shown and swallowed. Any other exception is shown and
					// rethrown.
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

				if (this.Table.Rows.Count > 0)
				{
					this.bArrExpanded = new Boolean[this.Table.Rows.Count];
					this.bDetailExists = new Boolean[this.Table.Rows.Count];
					this.dvArrDetail = new DataView[this.Table.Rows.Count];
					for (int i = 0; i < this.Table.Rows.Count; i++)
					{
						this.bDetailExists[i] = true;
						this.bArrExpanded[i] = false;
					}
				}

			}
			foreach (DataColumn col in this.Table.Columns)
				col.ReadOnly = true;
			// Returning null tells level 4 that this document has no transactions.
			if (this.Table.Rows.Count > 0)
				return this;
			else
				return null;
		}



		string IRelationList.GetRelationName(int index, int relationIndex)
		{
			return "";
		}

		int IRelationList.RelationCount
		{
			// Zero relations means the grid offers no further drill-down.
			get { return 0; }
		}



		/// <summary>
		/// The first request marks the row as expanded, stores null and marks the row as having no
		/// detail. Every call therefore returns null.
		/// </summary>
		IList IRelationList.GetDetailList(int index, int relationIndex)
		{
			bool bExpanded = false;
			if (this.bArrExpanded != null)
				bExpanded = this.bArrExpanded[index];
			if (!bExpanded)
			{
				this.bArrExpanded[index] = true;
				this.dvArrDetail[index] = null;
				if (this.dvArrDetail[index] != null)
					this.bDetailExists[index] = true;
				else
					this.bDetailExists[index] = false;
				return this.dvArrDetail[index];
			}
			else
				return this.dvArrDetail[index];
		}


		/// <summary>
		/// Returns false until LoadData has found rows. After a row's detail request, it returns
		/// true.
		/// </summary>
		bool IRelationList.IsMasterRowEmpty(int index, int relationIndex)
		{
			if (this.bDetailExists != null)
				return !this.bDetailExists[index];
			else
				return false;
		}

	}
}
