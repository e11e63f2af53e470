using DRARIVEL.Acctg.FinStmt;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace DRARIVEL.Acctg.MIPSMO.SALevels
{
	/// <summary>
	/// Level 4 rows for the activities grid: the documents behind a numeric line, in that line's period. It is the
	/// last level, so it has no detail lists.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public class SALevel4 : DataView
	{
		SAInputDetails inputData = null;
		string glCode = "";
		string period = "";

		/// <summary>
		/// The period is the NumericType of the level 3 row being expanded.
		/// </summary>
		public SALevel4(string glCode, SAInputDetails inputData, string period)
		{
			this.glCode = glCode;
			this.inputData = inputData;
			this.period = period;
			this.Table = new DataTable("Level4");
		}

		/// <summary>
		/// Fills Table from spDrillDownSADocument. Returns this when rows came back and null when
		/// the table is empty.
		/// </summary>
		public DataView LoadData(int acctBalTypeFB, char nPL, string whereData, string whereBal, string joins, string groupBy,
			int printSeg, string sectionAcctCatg, string joinsBal)
		{
			string connStr = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
			using (SqlConnection conn = new SqlConnection(connStr))
			{
				conn.Open();
				SqlCommand cmd = new SqlCommand("spDrillDownSADocument", conn);
				cmd.CommandType = CommandType.StoredProcedure;
				SqlCommandBuilder.DeriveParameters(cmd);

				cmd.Parameters["@nAcctBalTypeFB"].Value = acctBalTypeFB;
				cmd.Parameters["@cPL"].Value = nPL.ToString();
				cmd.Parameters["@sWhereData"].Value = whereData;
				cmd.Parameters["@sWhereBal"].Value = whereBal;
				cmd.Parameters["@sJoins"].Value = joins;
				cmd.Parameters["@sJoinsBal"].Value = joinsBal;
				cmd.Parameters["@sGroupBy"].Value = groupBy;
				cmd.Parameters["@nPrintSeg"].Value = printSeg;
				cmd.Parameters["@sSectionAcctCatg"].Value = sectionAcctCatg;
				cmd.Parameters["@sGLCode"].Value = glCode;

				// As in SRELevel3.GetPeriodType, any other period is the current period.
				string beginDate = inputData.beginDate;
				string endDate = inputData.endDate;
				if (period == "Current Year Actual")
					beginDate = inputData.currRptYrDate;
				else if (period == "Prior Year Actual")
				{
					beginDate = inputData.priorBegYr;
					endDate = inputData.priorEndYr;
				}
				cmd.Parameters["@dBeginDate"].Value = beginDate;
				cmd.Parameters["@dEndDate"].Value = endDate;

				try
				{
					new SqlDataAdapter(cmd).Fill(Table);
				}
				catch (SqlException sqlException)
				{
					// As in the other levels, a server error is shown and the level stays empty.
					Trace.WriteLine(sqlException.Message);
					MessageBox.Show(sqlException.Message);
				}
			}

			foreach (DataColumn column in Table.Columns)
				column.ReadOnly = true;

			return Table.Rows.Count > 0 ? this : null;
		}
	}
}
