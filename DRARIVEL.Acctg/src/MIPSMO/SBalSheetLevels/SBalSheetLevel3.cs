/*
 * Loads the third level of a balance-sheet drill-down by running a stored procedure into this
 * view's own table. It also acts as the grid's relation source, loading fourth-level detail for a
 * row when that row is expanded. LoadData must run first: it keeps the parent pseudo and encoding
 * values and the print flags, builds column lists from the input settings, fills Table, reorders
 * rows by period and sizes the per-row arrays. LevelGridView must also be set before the grid asks
 * for details, because GetDetailList and IsMasterRowEmpty map a visible row to its nPosition value
 * through gridView. On first expansion GetDetailList turns the row's code values into two WHERE
 * strings and a join string, calls SBalSheetLevel4.LoadData and caches the result by position, so
 * later expansions of that row reuse the cached view.
 */
using System;
using System.Runtime.Versioning;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using DevExpress.Data;
using DevExpress.XtraGrid.Views.Grid;

using DRARIVEL.Acctg.MIPSMO.SBalSheetLevels;
using DRARIVEL.Acctg.FinStmt;


namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels {
		/// <summary>
		/// A DataView over the Level3 table that also implements IRelationList, so the grid asks it
		/// for one detail view per row; it is limited to Windows because it shows WinForms message
		/// boxes.
		/// </summary>
		[SupportedOSPlatform("windows")]
        public class SBalSheetLevel3 : DataView, IRelationList
		{
				/// <summary>
				/// Write-only; GetDetailList and IsMasterRowEmpty both dereference gridView, so it
				/// has to be assigned before the grid expands or paints any master row.
				/// </summary>
				public GridView LevelGridView 
				{
						set
						{
								gridView = value;
						}
				}
				//so that it can be accessed by the next level
				private SBalSheetInputDetails inputData = null;
				/// <summary>
				/// Per-position flag that becomes true once that row's detail has been requested;
				/// it stays null until LoadData returns at least one row.
				/// </summary>
				private bool[] bArrExpanded = null;
				/// <summary>
				/// Starts true for every row so the grid offers an expand arrow before any detail
				/// query has run; set to false once level 4 returns null for that row.
				/// </summary>
				private bool[] bDetailExists = null;
				/// <summary>
				/// Cached level-4 views, indexed by the row's nPosition column value rather than by
				/// grid row handle or visible index.
				/// </summary>
				private DataView[] dvArrDetail = null;
				private GridView gridView = null;
				/// <summary>
				/// When non-empty, LoadData adds Code_0 to the detail select list, and an expansion
				/// adds an sCodeIDf_0 filter unless one is already present.
				/// </summary>
				private string glCode = "";
				/// <summary>
				/// Copied in LoadData and passed on unchanged to every level-4 load; the same holds
				/// for parentEncType.
				/// </summary>
				private string parentPseudo = "";
				private string parentEncType = "";
				/// <summary>
				/// Taken from the level-1 print arguments; both are sent to the stored procedure
				/// and also steer which filters an expansion adds.
				/// </summary>
				private int level3PrintSeg = 0;
				private int level3PrintDetail = 0;
				
				//constructor
				public SBalSheetLevel3(string glCode, SBalSheetInputDetails inputData)
				{
						//get data set ready with default values
						this.glCode = glCode;
						this.inputData = inputData;
						// The table is created once here; LoadData fills this same instance so the
						// view stays bound to it.
						Table = new System.Data.DataTable("Level3");
				}

				//quotes a value for use inside a string literal of a where clause
				private static string SqlLiteral (object value)
				{
						// Trims the value and doubles each single quote so it can sit between
						// quotes in a text WHERE fragment, e.g. " A'B " becomes "A''B".
						return value.ToString().Trim().Replace("'", "''");
				}

				//use this method to load levels from the next one
				//this method is supposed to be called only form a level 2 record
				public DataView LoadData(string pseudo, string pseudoWhereClause, string encType, 
						string whereClause, string whereClauseNoGL, DataRow dr,
						string joinGroupsUDFs, string joinGroupsUDFsFull,
						int level1PrintSeg, int level1PrintDetail,
						string sectionAcctCatg, string levelGLCode, string sectionType)
				{
						// Kept in fields because GetDetailList runs later, from grid callbacks,
						// and needs these values for level 4.
						parentPseudo = pseudo;
						parentEncType = encType;
						level3PrintSeg = level1PrintSeg;
						level3PrintDetail = level1PrintDetail;

						
						// The using declaration disposes the connection at method exit, including
						// when the rethrow in the catch block below leaves early.
						string connectionString = Utils.GetConnectionString(inputData.ServerName, inputData.DatabaseName, inputData.IsClusterModeDatabase);
						using SqlConnection connection = new SqlConnection(connectionString);
						connection.Open();

						// All querying, reordering and array setup happen only inside this block;
						// if the connection is not open, the table stays empty and the method
						// returns null.
						if(connection.State == ConnectionState.Open)
						{
								SqlCommand command = new SqlCommand ();
								command.Connection = connection;
								command.CommandType = CommandType.StoredProcedure;
								command.CommandText = "spDrillDownBalShtNumeric";
								// Asks the server for the procedure's parameter list so every
								// parameter below can be set by name; indexing a name the
								// procedure does not declare throws.
								SqlCommandBuilder.DeriveParameters (command);
								command.Parameters["@sSelectIBPListGrp"].Value = inputData.ibpCodesGrpOrd;
								command.Parameters["@sSelectDetailRaw"].Value = inputData.detailCodesGrp;
								command.Parameters["@sSelectDetailRawGrp"].Value = inputData.detailCodesGrpOrd;
								StringBuilder stbSelectDetailWithGL = new StringBuilder ();
								stbSelectDetailWithGL.Append (inputData.detailCodesGrp.ToString ());
								// With a GL code, Code_0 is appended unless a trimmed entry
								// already equals it; e.g. "Code_1, Code_2" becomes "Code_1,
								// Code_2, Code_0", while " Code_0 ,Code_1" is left as is.
								if(glCode.Length > 0)
								{
										bool bFound = false;
										string[] arrTemp = inputData.detailCodesGrp.Split (new char [] {','});
										for (int i=0; i<arrTemp.Length && bFound==false; i++)
										{
												string strTemp = (arrTemp[i]).Trim ();
												if (strTemp == "Code_0")
														bFound = true;
										}
										if (!bFound)
										{
												if (stbSelectDetailWithGL.Length > 0)
														stbSelectDetailWithGL.Append (", ");
												stbSelectDetailWithGL.Append ("Code_0");
										}
								}
								command.Parameters["@sSelectDetailWithGL"].Value = stbSelectDetailWithGL.ToString ();
								command.Parameters["@sSelectDetailDrillCodes"].Value = inputData.detailDrillCodes;
								command.Parameters["@sTable"].Value = inputData.tempTableGuid;
								command.Parameters["@sGrpJoin"].Value = joinGroupsUDFs;
								command.Parameters["@sGrpJoinFull"].Value = joinGroupsUDFsFull;
								command.Parameters["@sSubSegJoin"].Value = inputData.segSubJoin;
								command.Parameters["@sSubSegSegID"].Value = inputData.segSubSegID;
								command.Parameters["@sWhere"].Value = whereClause;
								command.Parameters["@sWhereNoGL"].Value = whereClauseNoGL;
								command.Parameters["@sWherePseudo"].Value = pseudoWhereClause;
								command.Parameters["@sWhereGroupSet"].Value = inputData.dlGrpWhere;
								command.Parameters["@sEncCode"].Value = encType;
								command.Parameters["@sPseudo"].Value = pseudo;
								command.Parameters["@dtmAcctBalBeg"].Value = inputData.balBeginDate;
								command.Parameters["@dtmCurRptYrBeg"].Value = inputData.currRptYrDate;
								command.Parameters["@dtmFrom"].Value = inputData.beginDate;
								command.Parameters["@dtmTo"].Value = inputData.endDate;
						      
								// stbTemp collects aliased select expressions and stbTemp2 the
								// same expressions without aliases. The last character of each
								// token gives the segment digit: "Code_3" yields "sCodeIDf_3 AS
								// [Code_3]" and "sCodeIDf_3", and "GrpCode_2" yields
								// "tblGroup_2.sGroupCodeID AS [GrpCode_2]". Tokens with none of
								// the three prefixes are dropped.
								StringBuilder stbTemp = new StringBuilder ();
								StringBuilder stbTemp2 = new StringBuilder ();
								StringBuilder objTemp = new StringBuilder (inputData.dlGrpJoin);
								string [] arrValues1 = inputData.ibpCodesGrpOrd.Split (new char [] {','});
								for (int i=0; i<arrValues1.Length; i++)
								{
										string strTemp1 = (arrValues1[i]).Trim ();
										if (strTemp1.StartsWith ("Code_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (",");
														stbTemp2.Append (",");
												}
												stbTemp.AppendFormat ("sCodeIDf_{0} AS [Code_{1}]", chrTemp, chrTemp);
												stbTemp2.AppendFormat ("sCodeIDf_{0}", chrTemp);
										}
										else if (strTemp1.StartsWith ("GrpCode_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (", ");
														stbTemp2.Append (", ");
												}
												stbTemp.AppendFormat ("tblGroup_{0}.sGroupCodeID AS [GrpCode_{0}]", chrTemp);
												stbTemp2.AppendFormat ("tblGroup_{0}.sGroupCodeID", chrTemp);
										}
										//user defined field
										else if (strTemp1.StartsWith ("_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (", ");
														stbTemp2.Append (", ");
												}
												// The UDF column name replaces every underscore with
												// "s" and then cuts the last two characters; e.g.
												// "_Ab_3" becomes "sAbs3", then "sAb", giving
												// "ISNULL(tblAcctCode_3_UDF.sAb_udf,'') AS [_Ab_3]".
												// Remove can use the original length because the
												// replacement keeps the length the same.
												stbTemp.AppendFormat ("ISNULL(tblAcctCode_{0}_UDF.{1}_udf,'') AS [{2}]", chrTemp, strTemp1.Replace ("_", "s").Remove (strTemp1.Length - 2), strTemp1);
												stbTemp2.AppendFormat ("ISNULL(tblAcctCode_{0}_UDF.{1}_udf,'')", chrTemp, strTemp1.Replace ("_", "s").Remove (strTemp1.Length - 2));
										}
								}
								command.Parameters["@sSelectIBPListTrans"].Value = stbTemp.ToString ();
								command.Parameters["@sSelectIBPListTrans2"].Value = stbTemp2.ToString ();
						      
								// Clears both builders so they can be reused for the drill-code
								// lists; only Code_ and GrpCode_ tokens are turned into
								// expressions here.
								stbTemp.Length = stbTemp2.Length = 0;
								// Drill code
								arrValues1 = inputData.detailDrillCodes.Split (new char []{','});
								for (int i=0; i<arrValues1.Length; i++)
								{
										string strTemp1 = (arrValues1[i]).Trim ();
										if (strTemp1.StartsWith ("Code_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (",");
														stbTemp2.Append (",");
												}
												stbTemp.AppendFormat ("sCodeIDf_{0} AS [Code_{1}]", chrTemp, chrTemp);
												stbTemp2.AppendFormat ("sCodeIDf_{0}", chrTemp);
										}
										else if (strTemp1.StartsWith ("GrpCode_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (",");
														stbTemp2.Append (",");
												}
												stbTemp.AppendFormat ("tblGroup_{0}.sGroupCodeID AS [GrpCode_{0}]", chrTemp);
												stbTemp2.AppendFormat ("tblGroup_{0}.sGroupCodeID", chrTemp);
										}
								}
								command.Parameters["@sSelectDetailListTrans"].Value = stbTemp.ToString ();
								command.Parameters["@sSelectDetailListTrans2"].Value = stbTemp2.ToString ();

								//segment/ subsegment
								stbTemp.Length = stbTemp2.Length = 0;
								// Same expansion for the segment/subsegment codes; the raw,
								// unexpanded list is also sent separately as @sSubSeg.
								arrValues1 = inputData.segSubCodes.Split (new char []{','});
								for (int i=0; i<arrValues1.Length; i++)
								{
										string strTemp1 = (arrValues1[i]).Trim ();
										if (strTemp1.StartsWith ("Code_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (",");
														stbTemp2.Append (",");
												}
												stbTemp.AppendFormat ("sCodeIDf_{0} AS [Code_{1}]", chrTemp, chrTemp);
												stbTemp2.AppendFormat ("sCodeIDf_{0}", chrTemp);
										}
										else if (strTemp1.StartsWith ("GrpCode_"))
										{
												char chrTemp = strTemp1[strTemp1.Length - 1];
												if (stbTemp.Length > 0)
												{
														stbTemp.Append (",");
														stbTemp2.Append (",");
												}
												stbTemp.AppendFormat ("tblGroup_{0}.sGroupCodeID AS [GrpCode_{0}]", chrTemp);
												stbTemp2.AppendFormat ("tblGroup_{0}.sGroupCodeID", chrTemp);
										}
								}
								command.Parameters["@sSubSegTrans"].Value = stbTemp.ToString ();
								command.Parameters["@sSubSegTrans2"].Value = stbTemp2.ToString ();
								command.Parameters["@sSubSeg"].Value = inputData.segSubCodes;

								//check if this is kept to print segment or not
								command.Parameters["@nPrintSeg"].Value = level3PrintSeg;
								command.Parameters["@nPrintDetail"].Value = level3PrintDetail;
								command.Parameters["@sSecAcctCatg"].Value = sectionAcctCatg;
								command.Parameters["@sLevelGLCode"].Value = levelGLCode;
								command.Parameters["@sSectionType"].Value = sectionType.ToString ();

								//for end of period selections
								command.Parameters["@bBegYrBalSelect"].Value = inputData.begYrBal ? 1 : 0;
								command.Parameters["@bBegPrdBalSelect"].Value = inputData.begPrdBal ? 1 : 0;
								command.Parameters["@bCurPrdBalSelect"].Value = inputData.curPrdBal ? 1 : 0;
								command.Parameters["@bCurYrSelect"].Value = inputData.curYrBal ? 1 : 0;
								command.Parameters["@bPriorYrSelect"].Value = inputData.priorYrBal ? 1 : 0;
								command.Parameters["@sBegYrBalHeading"].Value = inputData.headingBegYrBal;
								command.Parameters["@sBegPrdBalHeading"].Value = inputData.headingBegPrdBal;
								command.Parameters["@sCurPrdBalHeading"].Value = inputData.headingCurPrdBal;
								command.Parameters["@sCurYrBalHeading"].Value = inputData.headingCurYrBal;
								command.Parameters["@sPriorYrBalHeading"].Value = inputData.headingPriorYrBal;
								command.Parameters["@sBegYrBalSeq"].Value = inputData.seqBegYrBal.Trim ();
								command.Parameters["@sBegPrdBalSeq"].Value = inputData.seqBegPrdBal.Trim ();
								command.Parameters["@sCurPrdBalSeq"].Value = inputData.seqCurPrdBal.Trim ();
								command.Parameters["@sCurYrBalSeq"].Value = inputData.seqCurYrBal.Trim ();
					  command.Parameters["@sPriorYrBalSeq"].Value = inputData.seqPriorYrBal.Trim();

								command.Parameters["@sFSReport"].Value = inputData.formatType;
																	command.Parameters["@sFormatName"].Value = inputData.formatName;

							
								SqlDataAdapter da = new SqlDataAdapter();
								//cannot use the = thing since then the table is a new one
								//need the same table to populate
								da.SelectCommand = command;
								// A SqlException is shown and traced, and then loading continues
								// with whatever rows Fill added; any other exception is shown,
								// traced and rethrown to the caller.
								try
								{
										da.Fill (Table);
								}
								catch (SqlException exception)
								{
										Utils.TraceToConsole();
										Trace.AutoFlush  = true;
										Trace.Indent ();
										MessageBox.Show (exception.Message);
										MessageBox.Show (exception.StackTrace);
										Trace.WriteLine(exception.Message);
										Trace.Unindent();
								}
								catch (Exception exception)
								{
										Utils.TraceToConsole();
										Trace.AutoFlush  = true;
										Trace.Indent ();
										MessageBox.Show (exception.Message);
										MessageBox.Show (exception.StackTrace);
										Trace.WriteLine(exception.Message);
										Trace.Unindent();
										throw;
								}

								connection.Close();

								// For each period name at index i in numericColumns, the first row
								// at or after i whose Period matches is moved to index i by
								// copying its values into a new row, removing the old row and
								// inserting the copy. E.g. with "A,B" and rows in the order B,A,
								// step 0 moves A to index 0 and step 1 finds B already at index 1.
								// Periods with no matching row leave the rows where they are.
								if (Table.Rows.Count > 0)
								{
										//not sure if we will have a case in which we have even 2
										//but 3 may happen if we have 1 answer set per period
										//this should work
										string [] arrPeriods = (inputData.numericColumns.Trim()).Split(new char []{','});
										for(int i=0; i<arrPeriods.Length; i++)
										{
												string strPeriod = (arrPeriods[i]).Trim ();
												bool bFound = false;
												//search for period starting at i
												for(int j=i; j<Table.Rows.Count && !bFound; j++)
												{
														if (strPeriod == (Table.Rows[j]).ItemArray[Table.Columns["Period"].Ordinal].ToString().Trim())
														{
																if (i != j)
																{
																		DataRow drTemp = Table.Rows[j];
																		DataRow drNew = Table.NewRow();
																		for (int col=0; col<Table.Columns.Count; col++)
																				drNew[col] = drTemp[col];
																		Table.Rows.RemoveAt (j);
																		Table.Rows.InsertAt (drNew, i);
																}
																//even if i = j, we have our starting period
																bFound = true;
														}
												}
										}
										// Sized to the final row count; GetDetailList indexes
										// these arrays by each row's nPosition value, so those
										// values must fall between 0 and the row count minus one.
										bArrExpanded = new bool[Table.Rows.Count];
										bDetailExists = new bool[Table.Rows.Count];
										dvArrDetail = new DataView[Table.Rows.Count];

										//explicitly initialized since we have value types
										for(int i=0; i<Table.Rows.Count; i++)
										{
												bDetailExists[i] = true;
												bArrExpanded[i] = false;
										}
								}
						}

						// Columns are made read-only on every call, including when no rows were
						// returned.
						foreach (DataColumn dc in Table.Columns)
								dc.ReadOnly = true;

						// A non-empty result returns this view so the caller can show it as its
						// own detail list; null means there is nothing to show.
						if ( Table.Rows.Count > 0 )
								return this;
						else
								return null;
				}

				/// <summary>
				/// Maps the period text shown in a row to a line type; any other text, including an
				/// empty string, falls back to BeginningYearBalance.
				/// </summary>
				public BalSheetLineType GetPeriodType (string period)
				{
						BalSheetLineType blLineType = BalSheetLineType.BeginningYearBalance;
						if (period == "Beginning Year Balance")
								blLineType = BalSheetLineType.BeginningYearBalance;
						else if (period == "Beginning Period Balance")
								blLineType = BalSheetLineType.BeginningPeriodBalance;
						else if (period == "Current Period Balance")
								blLineType = BalSheetLineType.CurrentPeriodBalance;
						else if (period == "Current Year")
								blLineType = BalSheetLineType.CurrentYear;
						else if (period == "Prior Year")
								blLineType = BalSheetLineType.PriorYear;

						return blLineType;
				}
				/// <summary>
				/// Reports a single unnamed relation, so the grid asks every master row for exactly
				/// one detail list.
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
				/// nPos is a visible row index; it is turned into a row handle and then a DataRow,
				/// and that row's nPosition indexes the arrays. Only the first call for a position
				/// builds and runs the level-4 query; later calls return the cached view, which may
				/// be null.
				/// </summary>
				IList	IRelationList.GetDetailList(int nPos, int relationIndex)
				{
						bool bExpanded = false;
						//need this since posiblyy not expanded when we scroll
						//also expands sometimes d/c clicking on arrow a diffeerent row is considered
						//sums up the errorr by 2 or 3 rows
						DataRow dr = gridView.GetDataRow (gridView.GetRowHandle (nPos));
						int pos = (int) dr["nPosition"];
						if (bArrExpanded != null)
								bExpanded = bArrExpanded[pos];

				
						if (!bExpanded)
						{
								// Marked before querying, so every later call for this position
								// returns dvArrDetail[pos] instead of querying again.
								bArrExpanded[pos] = true;
								SBalSheetLevel4 level4 = new SBalSheetLevel4 (glCode, inputData);
								// The reporting fields are the grouped IBP codes followed by the
								// drill codes, joined with commas; each name is also the column
								// read from this row.
								StringBuilder stbReportingFields = new StringBuilder (inputData.ibpCodesGrpOrd);
								if (inputData.detailDrillCodes.Length > 0)
								{
										if (stbReportingFields.Length > 0)
												stbReportingFields.Append (",");
										stbReportingFields.Append (inputData.detailDrillCodes);
								}
								string [] arrValues = (stbReportingFields.ToString ()).Split(new char []{','});
								StringBuilder stbWhere = new StringBuilder();
								StringBuilder stbWherePseudo = new StringBuilder();
								StringBuilder stbLevel3TableJoin = new StringBuilder(inputData.dlGrpJoin);
								//there is a seg subsubgl where clause
								//need to treat it differently d/c it is a group on fs glseg
								//and not on detail so cannot include here
								//query in sp_executesql checks whether to include that subwhere or not
								for(int col=0; col<arrValues.Length; col++)
								{
										string colName = (arrValues[col]).Trim ();
										// Code_ columns always filter the main WHERE. The pseudo
										// WHERE skips Code_0, and for rows whose SecAcctCat is FB
										// or CF it also skips a column whose value is blank.
										if (colName.StartsWith ("Code_"))
										{
												//match the code itself 1 leve up
												stbWhere.AppendFormat 
														(" AND {0} = '{1}' "
														, "sCodeIDf_" + colName[colName.Length-1]
														, SqlLiteral (dr[colName]));
												if (colName.Trim() != "Code_0")
												{
														if ((((dr["SecAcctCat"]).ToString().Trim() != "FB") && ((dr["SecAcctCat"]).ToString().Trim() != "CF")) || (((dr["SecAcctCat"]).ToString().Trim() == "FB" || (dr["SecAcctCat"]).ToString().Trim() == "CF") && ((dr[colName]).ToString().Trim() != "")))
														{
																stbWherePseudo.AppendFormat 
																		(" AND {0} = '{1}' "
																		, "sCodeIDf_" + colName[colName.Length-1]
																		, SqlLiteral (dr[colName]));
														}
												}
										}
										else if (colName.StartsWith ("GrpCode_"))
										{
												// Group codes other than GrpCode_0 always filter
												// both WHERE strings; GrpCode_0 does so only when
												// the row's PrintSeg is "0" and its value is neither
												// of the two fixed marker strings tested below.
												if (colName.Trim() != "GrpCode_0")
												{
														//match the code itself 1 level up
														stbWhere.AppendFormat
																(" AND {0} = '{1}' "
																, "tblGroup_" + colName[colName.Length-1] + ".sGroupCodeID" 
																, SqlLiteral (dr[colName]));
														stbWherePseudo.AppendFormat
																(" AND {0} = '{1}' "
																, "tblGroup_" + colName[colName.Length-1] + ".sGroupCodeID"
																, SqlLiteral (dr[colName]));
												}
												if (colName.Trim () == "GrpCode_0"
														&& ((dr["PrintSeg"]).ToString().Trim() == "0")
														&& (dr[colName]).ToString().Trim() != "þ"
														&& (dr[colName]).ToString().Trim() != "Ã¾"               )
												{
														stbWhere.AppendFormat
																(" AND {0} = '{1}' "
																, "tblGroup_" + colName[colName.Length-1] + ".sGroupCodeID" 
																, SqlLiteral (dr[colName]));
														stbWherePseudo.AppendFormat
																(" AND {0} = '{1}' "
																, "tblGroup_" + colName[colName.Length-1] + ".sGroupCodeID"
																, SqlLiteral (dr[colName]));
												}
										}
										//user defined field
										else if (colName.StartsWith ("_"))
										{
												// Same UDF column name derivation as the select list
												// built in LoadData, e.g. "_Ab_3" gives
												// tblAcctCode_3_UDF.sAb_udf.
												stbWhere.AppendFormat
														(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' "
														, colName[colName.Length - 1]
														, colName.Replace ("_", "s").Remove (colName.Length - 2)
														, SqlLiteral (dr[colName]));
												stbWherePseudo.AppendFormat
														(" AND ISNULL(tblAcctCode_{0}_UDF.{1}_udf, '') = '{2}' "
														, colName[colName.Length - 1]
														, colName.Replace ("_", "s").Remove (colName.Length - 2)
														, SqlLiteral (dr[colName]));
												
												//for drill through U/Fs
												//check if join already ok
												StringBuilder stbUDF1Join = new StringBuilder ();
												// The trailing space keeps " LEFT JOIN tblAcctCode_3
												// " from matching the UDF join text " LEFT JOIN
												// tblAcctCode_3_UDF". The base-table join is added
												// only if neither the level join nor dlGrpJoin holds
												// it, and the UDF join only if the level join lacks
												// it.
												stbUDF1Join.AppendFormat (" LEFT JOIN tblAcctCode_{0} ", colName[colName.Length - 1]);
												string strUDF1Join = stbUDF1Join.ToString ();
												bool bFound = stbLevel3TableJoin.ToString ().Contains (strUDF1Join);
												if (!bFound)
														bFound = (inputData.dlGrpJoin.ToString ()).Contains (strUDF1Join);
												StringBuilder stbUDF2Join = new StringBuilder ();
												stbUDF2Join.AppendFormat (" LEFT JOIN tblAcctCode_{0}_UDF", colName[colName.Length - 1]);
												string strUDF2Join = stbUDF2Join.ToString ();
												bool strUDF2Found = stbLevel3TableJoin.ToString().Contains (strUDF2Join);

												if (!bFound)
														stbLevel3TableJoin.AppendFormat (" LEFT JOIN tblAcctCode_{0} ON dlt.sCodeIDf_{0} = tblAcctCode_{0}.sCodeID ", colName[colName.Length - 1]);
												if(!strUDF2Found)
														stbLevel3TableJoin.AppendFormat (" LEFT JOIN tblAcctCode_{0}_UDF ON tblAcctCode_{0}.sCodeID = tblAcctCode_{0}_UDF.sCodeIDf ", colName[colName.Length - 1]);
										}
										//FM
										else if (colName.Length > 0 && !colName.StartsWith ("_"))
										{
												//only those fields this report has
												//will suppress incase of SubSeg3Name, UserDefine1
												//department for FM currently
												string tempColName = (colName.ToString().Trim());
												// Other non-empty names are mapped by prefix to a
												// tblGAGrantMgmt column, e.g. "Sponsor2" becomes
												// sSponsor; unmatched names are used unchanged. The
												// value is still read from the row under the
												// original name.
												if (tempColName.StartsWith("Stage"))
														tempColName = "sStage";
												else if (tempColName.StartsWith ("AwardNumber"))
														tempColName = "sAcctNumber";
												else if (tempColName.StartsWith ("ProjectDirector"))
														tempColName = "sProjectDirector";
												else if (tempColName.StartsWith ("AwardType"))
														tempColName = "sAwardType";
												else if (tempColName.StartsWith("GrantorID"))
														tempColName = "sGrantID";
												else if (tempColName.StartsWith ("Sponsor"))
														tempColName = "sSponsor";
												stbWhere.AppendFormat
														(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' "
														, tempColName, SqlLiteral (dr[colName]));
												stbWherePseudo.AppendFormat
														(" AND ISNULL(tblGAGrantMgmt.{0}, '') = '{1}' "
														, tempColName, SqlLiteral (dr[colName]));
										}
								}

								//Additional selection
								stbWherePseudo.Append (inputData.ALSWhere.ToString ());
								// The additional-selection text is appended to both strings
								// exactly as given.
								stbWhere.Append (inputData.ALSWhere.ToString ());

								//previously we hardcode it out from select as Global(NetBalance)!!
								//this is direct connection between this and SBalSheetRep object
								string lineType = (dr["SecAcctCat"]).ToString().Trim();
								// FB and CF rows filter both strings on the section account
								// category; the pseudo string is also limited to accounts that
								// close to this row's Code_0.
								if (lineType == "FB"
										|| lineType == "CF")
								{
										stbWhere.AppendFormat
												(" AND FSGL.sSectionAccountCatg = '{0}' "
												, lineType);
										stbWherePseudo.AppendFormat
												(" AND FSGL.sSectionAccountCatg = '{0}' "
												, lineType);
										stbWherePseudo.AppendFormat
												(" AND ca.sCloseToGLIDf = '{0}' "
												, SqlLiteral (dr["Code_0"]));
								}
								//check if code_max is already in the where clause
								bool bHasGLFlagMax = (stbWhere.ToString ()).Contains ("sCodeIDf_0");	
								//inputData.pseudoClosingWhereClause already has the where clause
								//so appended only if not the chart type report
								if (glCode.Length > 0 && !bHasGLFlagMax)
										stbWhere.AppendFormat
												(" AND sCodeIDf_0 = '{0}' "
												, SqlLiteral (glCode));

								//for GL reports where the same account appears as a subseg under several GL accounts (but the
								//trial balance amount must be shown only under one).  Added 7/9/03
								//9/4/03 - for subsub to be shown in segment mode
								//have the WHERE of the last call
								if ((inputData.segSubCodes.Trim().Length > 0) 
										&& (dr["PrintSeg"]).ToString().Trim() == "1"
										|| (dr["PrintDetail"]).ToString().Trim() == "0"
										|| level3PrintDetail == 0)
								{
										// An sCodeIDf_0 = glCode term has already been added to
										// the main WHERE if glCode is set and no sCodeIDf_0 term
										// was present. In the test just above, && binds before ||,
										// so a row PrintDetail of "0" or a level detail flag of 0
										// enters this block even with no subsegment codes; an
										// empty segSubCodes then matches neither prefix below.
										if(inputData.segSubCodes.StartsWith ("Code_"))
										{
												stbWhere.AppendFormat
														(" AND {0} = '{1}' "
														, "sCodeIDf_" + inputData.segSubSegID
														, SqlLiteral (dr[inputData.segSubCodes]));
												stbWherePseudo.AppendFormat
														(" AND {0} = '{1}' "
														, "sCodeIDf_" + inputData.segSubSegID
														, SqlLiteral (dr[inputData.segSubCodes]));
										}
										else if(inputData.segSubCodes.StartsWith ("GrpCode_"))
										{
												//The group condition is placed because of the seg/sub seg connection
												stbWhere.AppendFormat
														(" AND {0} = '{1}' "
														, "tblGroup_" + inputData.segSubSegID + ".sGroupCodeID"
														, SqlLiteral (dr[inputData.segSubCodes]));
												stbWherePseudo.AppendFormat
														(" AND {0} = '{1}' "
														, "tblGroup_" + inputData.segSubSegID + ".sGroupCodeID"
														, SqlLiteral (dr[inputData.segSubCodes]));
							
												//also add condition on the code related to that group since it should be
												//atleast a detail like GL level
												//this is nothing but the modified version of Inconsitent Report
												string branchingCode = string.Format ("Code_{0}", inputData.segSubCodes[inputData.segSubCodes.Length - 1]);
												// For a group subsegment the related code is
												// filtered as well, e.g. segSubCodes "GrpCode_4"
												// reads the row's Code_4 value and compares it with
												// sCodeIDf_ followed by segSubSegID.
												stbWhere.AppendFormat
														(" AND {0} = '{1}' "
														, "sCodeIDf_" + inputData.segSubSegID
														, SqlLiteral (dr[branchingCode]));
												stbWherePseudo.AppendFormat
														(" AND {0} = '{1}' "
														, "sCodeIDf_" + inputData.segSubSegID
														, SqlLiteral (dr[branchingCode]));
										}
								}

								/****Problem came for close asset fund code once for segment total we had selected Code_02
								But it was found that there was no Code_02 present in Delete cause of code_02 and so it did not
								print anything. Hence checking if for Unrestricted Funds, we have SectionAccountCatgFundCode=Ø6.
								If so No need to pass segment on select.OP-152
								******/
								int levelPrint = level3PrintSeg;
								// Rows whose category starts with this character add sCodeIDf_0
								// equal to the category to the main WHERE only; the pseudo WHERE
								// is not changed.
								if ((dr["SecAcctCat"]).ToString().StartsWith ("Ø"))
								{
										stbWhere.AppendFormat
												(" AND {0} = '{1}'"
												, "sCodeIDf_0"
												, SqlLiteral (dr["SecAcctCat"]));
								}

								//added to remove spaces
								string strWhere = stbWhere.ToString ().Trim ();
								
								string strWherePseudo = stbWherePseudo.ToString ().Trim ();
								
								//added to accomodate end of period selections - 2/10/2004
								string strLevel3TableJoin = stbLevel3TableJoin.ToString ().Trim ();

								// The Numeric column holds the period text that GetPeriodType
								// maps; AcctType is sent to level 4 as the row's own pseudo value.
								string displayed = (dr["Numeric"]).ToString().Trim();
								string pseudo = (dr["AcctType"]).ToString ();
								BalSheetLineType balSheetLineType = GetPeriodType (displayed);

								// Level 4 receives both WHERE strings, the combined join text and
								// the level's segment print flag together with the parent values
								// saved in LoadData.
								dvArrDetail[pos] = level4.LoadData 
										( balSheetLineType
										, lineType
										, pseudo
										, parentPseudo
										, parentEncType
										, strWhere
										, strWherePseudo
										, strLevel3TableJoin
										, levelPrint
										);
								// Recording a null result lets IsMasterRowEmpty report the row as
								// having no detail the next time the grid asks.
								if (dvArrDetail[pos] != null)
										bDetailExists[pos] = true;
								else
										bDetailExists[pos] = false;
								return dvArrDetail[pos];
						}
						else
								return dvArrDetail[pos];
				}

				/// <summary>
				/// Uses the same mapping from visible index to nPosition as GetDetailList. Before
				/// LoadData has sized the arrays it returns false; before an expansion the initial
				/// true flag keeps the row shown as non-empty.
				/// </summary>
				bool IRelationList.IsMasterRowEmpty(int nPos, int relationIndex)
				{
						DataRow dr = gridView.GetDataRow (gridView.GetRowHandle (nPos));
						int pos = (int) dr["nPosition"];
						if (bDetailExists != null)
								return !bDetailExists[pos];
						return false;
				}
		} //class SBalSheetLevel3
} //namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels
