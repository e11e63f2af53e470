/*
 * Holds the transaction rows for one expanded document row by running spDrillDownRETransaction
 * with the filter, joins and dates built one level up, and shows them to the grid as a read-only
 * DataView. LoadData returns this when rows come back and null otherwise. The class implements the
 * DevExpress master-detail interface but reports no relations, so its rows form the last level and
 * any detail request marks the row as having no detail.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Windows.Forms;

using DevExpress.Data;
using Microsoft.Data.SqlClient;

using DRARIVEL.Acctg.FinStmt;

namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{
    [SupportedOSPlatform("windows")]
    public class SRELevel5 : DataView, IRelationList
    {
        private bool[] bArrExpanded = null;
        private bool[] bDetailExists = null;
        private DataView[] dvArrDetail = null;

        private SREInputDetails inputData = null;

        /// <summary>
        /// The table starts empty and is filled in place by LoadData.
        /// </summary>
        public SRELevel5(SREInputDetails inputData)
        {
            this.inputData = inputData;
            this.Table = new DataTable("Level5");
        }

        /// <summary>
        /// The dates arrive as strings already chosen by the caller's LineType. A SqlException is
        /// shown and traced without being rethrown, so the method still returns based on whatever
        /// rows were loaded; other exceptions are rethrown after being shown.
        /// </summary>
        public DataView LoadData(string docID, string recordType, string fromDate, string toDate, string whereClause, string strALSWhere, string strUDFJoins, string strSectAcctCat, int nPosted)
        {
            String strConn = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
            using SqlConnection sqlConn = new SqlConnection(strConn);
            sqlConn.Open();
            if (sqlConn.State == ConnectionState.Open)
            {
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "spDrillDownRETransaction";
                // Needs the open connection to read the procedure's parameters; any name set below
                // that the procedure lacks throws.
                SqlCommandBuilder.DeriveParameters(sqlCmd);

                sqlCmd.Parameters["@dDocID"].Value = docID;
                sqlCmd.Parameters["@sRecordType"].Value = recordType; // Expenditures or Revenues or Budget
                sqlCmd.Parameters["@dtmFrom"].Value = fromDate;
                sqlCmd.Parameters["@dtmTo"].Value = toDate;

                // The clause holds conditions joined by AND with no leading WHERE keyword.
                sqlCmd.Parameters["@sSelectDetailList"].Value = whereClause; // Rows parsed codes or As Of Date for Transactions
                sqlCmd.Parameters["@sALSWhere"].Value = strALSWhere; // ALS token restrictions
                sqlCmd.Parameters["@sGrpJoin"].Value = inputData.dlGrpJoin; // Levels of Segment Filters joins for groupset selections
                sqlCmd.Parameters["@sUDFJoins"].Value = strUDFJoins;
                sqlCmd.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin; // Levels of Segment Filters joins for sub seg selections
                sqlCmd.Parameters["@sSubSegSet"].Value = inputData.dlGrpWhere; // Where set for ALS Filters - groupsetlist and not codes.

                sqlCmd.Parameters["@sFSReport"].Value = inputData.formatType;
                sqlCmd.Parameters["@sFormatName"].Value = inputData.formatName;

                sqlCmd.Parameters["@sSecAcctCat"].Value = strSectAcctCat;
                // Carries the nPosted value read from the expanded document row.
                sqlCmd.Parameters["@nPosted"].Value = nPosted;

                SqlDataAdapter sqlAdap = new SqlDataAdapter();
                sqlAdap.SelectCommand = sqlCmd;
                try
                {
                    sqlAdap.Fill(this.Table);
                }
                catch (SqlException ex)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(ex.Message);
                    MessageBox.Show(ex.StackTrace);
                    Trace.WriteLine(ex.Message);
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

                sqlConn.Close();

                // The arrays exist only when rows were loaded; IsMasterRowEmpty answers false
                // while they are null.
                if (this.Table.Rows.Count > 0)
                {
                    bArrExpanded = new bool[this.Table.Rows.Count];
                    bDetailExists = new bool[this.Table.Rows.Count];
                    this.dvArrDetail = new DataView[this.Table.Rows.Count];

                    for (int i = 0; i < this.Table.Rows.Count; i++)
                    {
                        bDetailExists[i] = true;
                        bArrExpanded[i] = false;
                    }

                }
            }

            foreach (DataColumn column in this.Table.Columns)
                column.ReadOnly = true;

            if (this.Table.Rows.Count > 0) return this;
            else return null;
        }

        string IRelationList.GetRelationName(int index, int relationIndex)
        {
            return "";
        }
        /// <summary>
        /// Zero relations tell the grid these rows have no further detail level.
        /// </summary>
        int IRelationList.RelationCount
        {
            get { return 0; }
        }
        /// <summary>
        /// Indexes the arrays by the position the grid passes in, not by a row column. The first
        /// request for a position stores null, marks it as having no detail and returns null; later
        /// requests return that stored null.
        /// </summary>
        IList IRelationList.GetDetailList(int index, int relationIndex)
        {
            bool bExpanded = false;

            if (bArrExpanded != null)
                bExpanded = (bool)bArrExpanded[index];

            if (!bExpanded)
            {
                bArrExpanded[index] = true;
                dvArrDetail[index] = null;

                if (dvArrDetail[index] != null) bDetailExists[index] = true;
                else bDetailExists[index] = false;

                return dvArrDetail[index];
            }
            else
                return dvArrDetail[index];
        }
        /// <summary>
        /// Returns false before rows are loaded and for any row not yet requested, and true once
        /// GetDetailList has marked it empty.
        /// </summary>
        bool IRelationList.IsMasterRowEmpty(int index, int relationIndex)
        {
            if (bDetailExists != null)
                return !bDetailExists[index];
            else return false;
        }
    }
}
