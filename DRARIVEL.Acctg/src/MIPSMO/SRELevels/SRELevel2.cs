/*
 * Loads one drill-down level of a financial statement grid, then builds and caches the next level
 * on request. LoadData runs the spDrillDownREGL stored procedure into the view's table. It also
 * saves the parent filters and the print flags, and sizes per-row state arrays. When the
 * DevExpress grid expands a master row, GetDetailList turns that row's code values into extra join
 * and WHERE text. It passes that text to SRELevel3 and caches the returned view by the row's
 * nPosition. IsMasterRowEmpty reads the flags that GetDetailList sets, so it reports a row as
 * empty only after an expansion returned nothing.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Collections;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data;
using System.Text;
using System.Runtime.Versioning;
using System.Diagnostics;
using DRARIVEL.Acctg.FinStmt;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.XtraGrid.Views;

namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{
    /// <summary>
    /// Acts both as the DataView the grid binds to and as the IRelationList that supplies each
    /// row's detail view, so one instance owns both the rows and their cached children.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SRELevel2 : System.Data.DataView, DevExpress.Data.IRelationList
    {
        /// <summary>
        /// The WHERE text given to LoadData, kept so GetDetailList can append it to every child
        /// filter it builds.
        /// </summary>
        private string parentWhereClause;
        private string parentWhereClauseNoGL;
        /// <summary>
        /// The print flags from LoadData, handed on unchanged to each SRELevel3 load.
        /// </summary>
        private int level2PrintSeg;
        private int level2PrintDetail;
        /// <summary>
        /// Must be assigned before the grid asks for details, because both relation methods use it
        /// to map a visible position to its DataRow.
        /// </summary>
        public GridView LevelGridView
        {
            set
            {
                this.gridView = value;
            }
        }
        private SREInputDetails inputData = null;
        /// <summary>
        /// The three arrays below are allocated only when LoadData returns rows, one slot per row,
        /// and are indexed by each row's nPosition value, not by its grid position.
        /// </summary>
        private bool[] bArrExpanded = null;
        private bool[] bDetailExists = null;
        private DataView[] dvArrDetail = null;
        private GridView gridView = null;
        /// <summary>
        /// The table starts empty and is named Level2; it only gets columns and rows when LoadData
        /// fills it.
        /// </summary>
        public SRELevel2(SREInputDetails inputData)
        {
            this.inputData = inputData;
            this.Table = new DataTable("Level2");
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns this view when the procedure yields rows, otherwise null. Callers treat null as
        /// no level to show.
        /// </summary>
        public DataView LoadData(String whereClause, String whereClauseNoGL, int level1PrintSeg, int level1PrintDetail, String sectionAcctCatg, String levelGLCode, String joinGroupsUDFs, String joinSegSub)
        {
            parentWhereClause = whereClause;
            parentWhereClauseNoGL = whereClauseNoGL;
            level2PrintSeg = level1PrintSeg;
            level2PrintDetail = level1PrintDetail;
            // Server, database and cluster mode all come from the shared input details, so every
            // level connects to the same database.
            String connStr = (DRARIVEL.Acctg.FinStmt.Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase));
            using SqlConnection om_conn = new SqlConnection(connStr);
            // Open connection 
            om_conn.Open();
            // Check whether the connection was made or not. 
            if (om_conn.State == ConnectionState.Open)
            {
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = om_conn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "spDrillDownREGL";

                // Fetches the procedure's parameter list from the server, which costs one extra
                // round trip. Each name set below must exist in that list, or the name indexer
                // throws.
                SqlCommandBuilder.DeriveParameters(sqlCmd); //store proc

                sqlCmd.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrpOrd;
                sqlCmd.Parameters["@sSelectNumber"].Value = inputData.numericColumnsSql;
                sqlCmd.Parameters["@sSelectDetailListGrp"].Value = inputData.detailCodesGrp;
                sqlCmd.Parameters["@sSelectDetailSubstSeg"].Value = inputData.segTemp;
                sqlCmd.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
                sqlCmd.Parameters["@sSelectDetailGroupCodeTitle"].Value = inputData.detailGroupCodeTitle;
                sqlCmd.Parameters["@sSelectDetailGroupCodeTitleGrp"].Value = inputData.detailGroupCodeTitleGrp;
                sqlCmd.Parameters["@sSelectDetailGroupCodeTitleRaw"].Value = inputData.detailGroupCodeTitleRaw;
                // The boolean flag is sent as 1 or 0 because the procedure takes it as a number.
                sqlCmd.Parameters["@nGLSelected"].Value = (inputData.glPresent ? 1 : 0);
                sqlCmd.Parameters["@nPrintDetail"].Value = level2PrintDetail;
                sqlCmd.Parameters["@sTable"].Value = inputData.tblJoinFirst;
                sqlCmd.Parameters["@sGrpJoin"].Value = joinGroupsUDFs;
                sqlCmd.Parameters["@sSubSeg"].Value = inputData.segSubCodes;
                sqlCmd.Parameters["@sSubSegTitle"].Value = inputData.segSubTitle;
                sqlCmd.Parameters["@sSubSegSegID"].Value = inputData.segSubSegID;
                sqlCmd.Parameters["@sSubSegJoin"].Value = (joinSegSub);
                sqlCmd.Parameters["@sWhere"].Value = whereClause;
                sqlCmd.Parameters["@sWhereNoGL"].Value = whereClauseNoGL;
                sqlCmd.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;
                sqlCmd.Parameters["@sSecAcctCatg"].Value = sectionAcctCatg;
                sqlCmd.Parameters["@sLevelGLCode"].Value = levelGLCode;
                sqlCmd.Parameters["@sBegPrdActHeading"].Value = inputData.headingBegPrdAct;
                sqlCmd.Parameters["@sCurPrdActHeading"].Value = inputData.headingCurPrdAct;
                sqlCmd.Parameters["@sCurYrActHeading"].Value = inputData.headingCurYrAct;
                sqlCmd.Parameters["@sPriorYrPrdActHeading"].Value = inputData.headingPriorYrPrdAct;
                sqlCmd.Parameters["@sPriorYrActHeading"].Value = inputData.headingPriorYrAct;



                SqlDataAdapter da = new SqlDataAdapter();
                da.SelectCommand = sqlCmd;

                // A SqlException is shown in message boxes and traced but not rethrown, so
                // execution goes on with whatever rows were filled. Any other exception is shown,
                // traced and rethrown.
                try
                {
                    da.Fill(this.Table);
                }
                catch (SqlException sException)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(sException.Message);
                    MessageBox.Show(sException.StackTrace);
                    Trace.WriteLine(sException.Message);
                    Trace.Unindent();
                }
                catch (Exception exception)
                {
                    Utils.TraceToConsole();
                    Trace.AutoFlush = true;
                    Trace.Indent();
                    MessageBox.Show(exception.Message);
                    MessageBox.Show(exception.StackTrace);
                    Trace.WriteLine(exception.Message);
                    Trace.Unindent();
                    throw;
                }


                // The connection is closed before the arrays are sized, since child levels open
                // their own connections later.
                om_conn.Close();
                if (Table.Rows.Count > 0)
                {
                    bArrExpanded = new bool[Table.Rows.Count];
                    bDetailExists = new bool[Table.Rows.Count];
                    dvArrDetail = new DataView[Table.Rows.Count];
                    for (int i = 0; i < Table.Rows.Count; i++)
                    {
                        // Every row starts as having detail and not yet expanded. Until a load
                        // proves otherwise, the grid therefore shows an expand button on each row.
                        bDetailExists[i] = true;
                        bArrExpanded[i] = false;
                    }
                }
            }

            // Columns are made read-only after the fill, so grid edits cannot change loaded
            // values. This runs even when no rows came back.
            foreach (DataColumn col in this.Table.Columns)
                col.ReadOnly = true;
            if (this.Table.Rows.Count > 0)
                return this;
            else
                return null;
        }

        #region IRelationList interface function
        string IRelationList.GetRelationName(int index, int relationIndex)
        {

            // A single unnamed relation is exposed.
            return (string)"";
        }

        int IRelationList.RelationCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Loads the detail only on a row's first expansion. Later calls return the cached view,
        /// including a cached null, without querying again.
        /// </summary>
        IList IRelationList.GetDetailList(int nPos, int relationIndex)
        {
            bool bExpanded = false;
            DataRow row = gridView.GetDataRow(gridView.GetRowHandle(nPos));

            // nPosition must lie between 0 and Rows.Count - 1, because it indexes arrays sized
            // from the row count in LoadData.
            int posInArray = (int)row["nPosition"];

            if (this.bArrExpanded != null)
                bExpanded = bArrExpanded[posInArray];

            #region decide to expand based on variables
            if (!bExpanded)
            {
                // The row is marked expanded before the load, so even a failed or empty load is
                // not retried on the next call.
                this.bArrExpanded[posInArray] = true;

                //builds DvFinancials sub-where clauses
                StringBuilder sbrWherePeriod = new StringBuilder();
                StringBuilder sbrWherePeriodNoGL = new StringBuilder();
                StringBuilder sbrJoinTable = new StringBuilder();
                StringBuilder sbrDvJoin = new StringBuilder();

                #region sbrDvJoin/sbrJoinTable stuff
                sbrDvJoin.Append(inputData.dlGrpJoin);

                StringBuilder sb = new StringBuilder();
                StringBuilder sbW = new StringBuilder();
                StringBuilder sbFilterSeg = new StringBuilder();

                // Each name in the comma list is checked. Only names starting with an underscore
                // add joins and filters; their last character selects the account code table.
                String[] sa2 = inputData.ibpCodesGrpOrd.ToString().Split(',');

                //from each of the columns, see if it is not a formula(with no _)
                //if it is not, then evaluate the _ sub-table columns for references

                for (int i = 0; i < sa2.Length; i++)
                {
                    String colIbp = sa2[i].Trim();
                    String colIbpNoSpaces = colIbp;
                    if (colIbp.StartsWith("_"))
                    {
                        //used to test existence of similar template string in tblTempRE and in sbrJoinTable
                        //No point on having the same templates, so if alternate select exists use it.

                        StringBuilder sbr1 = new StringBuilder();
                        // The plain join text is probed against the temp-table string and the
                        // joins built so far, so a segment's table is joined at most once.
                        sbr1.AppendFormat(" LEFT JOIN tblAcctCode_{0} ", colIbp[colIbp.Length - 1]);
                        String st1 = sbr1.ToString();

                        bool bExists = false;
                        if (inputData.tempTableGuid.ToString().Contains(st1))
                            bExists = true;
                        if (!bExists)
                            bExists = sbrJoinTable.ToString().Contains(st1);

                        StringBuilder sbr2 = new StringBuilder();
                        sbr2.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF", colIbp[colIbp.Length - 1]);
                        String st2 = sbr2.ToString();

                        bool bExistsUdf = false;
                        if (inputData.tempTableGuid.ToString().Contains(st2))
                            bExistsUdf = true;
                        if (!bExistsUdf)
                            bExistsUdf = sbrJoinTable.ToString().Contains(st2);

                        if (!bExists)
                        {
                            // Both builders get the same joins, but only sbrJoinTable is passed to
                            // the child level.
                            sbrJoinTable.AppendFormat(" LEFT JOIN tblAcctCode_{0} " +
		                    "ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ",
                            colIbp[colIbp.Length - 1]);

                            sbrDvJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0} " +
		                    "ON F1.Code_{0} = tblAcctCode_{0}.sCodeID ",
                            colIbp[colIbp.Length - 1]);
                        }

                        if (!bExistsUdf)
                        {
                            sbrJoinTable.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ",
                            colIbp[colIbp.Length - 1]);
                            sbrDvJoin.AppendFormat(" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ",
                            colIbp[colIbp.Length - 1]);
                        }

                        // Example: for column _Grp_3 the replace gives sGrps3, and Remove(4) keeps
                        // sGrp. That yields ISNULL(tblAcctCode_3_UDF.sGrp_udf, '') = 'value',
                        // where value is the row's trimmed cell with quotes doubled.
                        sb.AppendFormat(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' ",
                        colIbp[colIbp.Length - 1],
                        colIbp.Replace("_", "s").Remove(colIbp.Length - 2),
                        EscapeSqlLiteral(row[colIbp].ToString().Trim()));
                        // sb keeps growing across columns, and after each underscore column its
                        // whole text so far is appended to sbW.
                        sbW.Append(sb.ToString().Trim());
                    }
                }

                //Drill down of sample code for record detail when the row is
                //the bottom level of group levels or subsegment(non-group)
                if (inputData.detailDrillCodes.Length > 0)
                {
                    String[] sa3 = inputData.detailDrillCodes.ToString().Split(',');

                    for (int i = 0; i < sa3.Length; i++)
                    {
                        String colDd = sa3[i].Trim();

                        // Both branches add the same equality filter to both WHERE builders. Cells
                        // equal to either of the two literal strings tested here add no filter.
                        if (colDd.StartsWith("GrpCode_0") && (row[colDd].ToString().Trim() != "þ" && row[colDd].ToString().Trim() != "Ã¾"))
                        {
                            sbrWherePeriod.AppendFormat(" AND {0} = '{1}' ", colDd, EscapeSqlLiteral(row[colDd].ToString().Trim()));
                            sbrWherePeriodNoGL.AppendFormat(" AND {0} = '{1}' ", colDd, EscapeSqlLiteral(row[colDd].ToString().Trim()));
                        }
                        else if (!colDd.StartsWith("GrpCode_0") && (row[colDd].ToString().Trim() != "þ" && row[colDd].ToString().Trim() != "Ã¾"))
                        {
                            sbrWherePeriod.AppendFormat(" AND {0} = '{1}' ", colDd, EscapeSqlLiteral(row[colDd].ToString().Trim()));
                            sbrWherePeriodNoGL.AppendFormat(" AND {0} = '{1}' ", colDd, EscapeSqlLiteral(row[colDd].ToString().Trim()));
                        }
                    }
                }

                //Drill down of sample segid substitution for record detail when the row is
                //the bottom level of group levels or subsegment(non-group)
                if (inputData.segSubCodes.Trim().Length > 0)
                {
                    StringBuilder substSegId = new StringBuilder();

                    // A group-based substitution reads the row's GrpCode_<segSubSegID> column; any
                    // other value is used directly as the column name.
                    if (inputData.segSubCodes.StartsWith("tblGroup_"))
                    {
                        substSegId.AppendFormat("GrpCode_{0}", inputData.segSubSegID);
                    }
                    else
                    {
                        substSegId.AppendFormat("{0}", inputData.segSubCodes);
                    }
                    String substSegIdStr = substSegId.ToString().Trim();
                    // The row cell is read with the column name built above, so that column must
                    // exist in the result of the stored procedure.
                    SRELevel3 detailLvl = new SRELevel3(row[substSegIdStr].ToString().Trim(), inputData);

                    // A Code_ column filters directly on that segment code. The group case below
                    // also pins the group code and the underlying segment code.
                    if (substSegIdStr.StartsWith("Code_"))
                    {
                        sbrWherePeriod.AppendFormat(" AND {0} = '{1}' ", substSegIdStr, EscapeSqlLiteral(row[substSegIdStr].ToString().Trim()));
                        sbrWherePeriodNoGL.AppendFormat(" AND {0} = '{1}' ", substSegIdStr, EscapeSqlLiteral(row[substSegIdStr].ToString().Trim()));
                        sbW.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[substSegIdStr].ToString().Trim()));
                    }
                    else
                    {
                        sbrWherePeriod.AppendFormat(" AND {0} = '{1}' ", substSegIdStr, EscapeSqlLiteral(row[substSegIdStr].ToString().Trim()));
                        sbrWherePeriodNoGL.AppendFormat(" AND {0} = '{1}' ", substSegIdStr, EscapeSqlLiteral(row[substSegIdStr].ToString().Trim()));
                        sbW.AppendFormat(" AND tblGroup_{0}.sGroupCodeID = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[substSegIdStr].ToString().Trim()));
                        // The last character of segSubCodes names the raw code column, e.g.
                        // tblGroup_2 reads Code_2, whose value then filters Code_<segSubSegID>.
                        string substLastSegIdStr = string.Format("Code_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
                        sbrWherePeriod.AppendFormat(" AND Code_{0} = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[substLastSegIdStr].ToString().Trim()));
                        sbrWherePeriodNoGL.AppendFormat(" AND Code_{0} = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[substLastSegIdStr].ToString().Trim()));
                        sbW.AppendFormat(" AND sCodeIDf_{0} = '{1}' ", inputData.segSubSegID, EscapeSqlLiteral(row[substLastSegIdStr].ToString().Trim()));
                    }
                }
                #endregion

                #region sbrWherePeriod/Join/ column titles
                int level1PrintSeg2 = level2PrintSeg;
                int level1PrintDetail2 = level2PrintDetail;
                // The child filter is this row's own conditions, then the parent's WHERE text,
                // then the row's GL code on Code_0. The NoGL variant gets the parent's NoGL text
                // but no Code_0 condition.
                sbrWherePeriod.AppendFormat(" {0} AND Code_0 = '{1}' ", parentWhereClause, EscapeSqlLiteral(row["Code_0"].ToString().Trim()));
                sbrWherePeriodNoGL.AppendFormat(" {0} ", parentWhereClauseNoGL);

                string sbrJoinTable2 = sbrJoinTable.ToString().Trim();
                string sbrWherePeriod2 = sbrWherePeriod.ToString();
                string sbrWherePeriodNoGL2 = sbrWherePeriodNoGL.ToString();
                string sbrWPriorPeriod = sbW.ToString().Trim();
                // The row's account category and GL code become the child's section and level
                // arguments, mirroring what LoadData received from its own parent.
                string sSecAcctCatg = row["SecAcctCat"].ToString().Trim();
                string sLevelGLCode = row["Code_0"].ToString().Trim();
                SRELevel3 dvSetDetail = new SRELevel3(row["Code_0"].ToString().Trim(), inputData);
                // A null result means the child procedure returned no rows; it is cached like any
                // view.
                dvArrDetail[posInArray] = dvSetDetail.LoadData(sbrWherePeriod2, sbrWherePeriodNoGL2, level1PrintSeg2, level1PrintDetail2, sSecAcctCatg, sLevelGLCode, sbrJoinTable2);
                #endregion

                // This flag drives IsMasterRowEmpty, so a row whose expansion yields nothing is
                // then reported as empty.
                if (dvArrDetail[posInArray] != null)
                    bDetailExists[posInArray] = true;
                else
                    bDetailExists[posInArray] = false;
                return dvArrDetail[posInArray];

            }
            else
                return dvArrDetail[posInArray];
            #endregion
        }



        /// <summary>
        /// Maps the grid position to the row's nPosition the same way GetDetailList does.
        /// </summary>
        bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
        {
            DataRow row = gridView.GetDataRow(gridView.GetRowHandle(nPos));
            int posInArray = (int)row["nPosition"];

            //bDetailExists starts as true for every row and is set by GetDetailList:
            //  no detail loaded => bDetailExists is false => IsMasterRowEmpty returns true (MasterRow is empty)

            if (this.bDetailExists != null)
                return !bDetailExists[posInArray]; //returns based on loadData method
            else
                return false;
        }

        #endregion
    }
}
