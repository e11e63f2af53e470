/*
 * Holds the settings for one report run as public fields, inherited from InputBase: the report's
 * format and option flags, SQL text fragments (column lists, joins, filters, grouping sets) and
 * date values kept as strings. The class has no logic, so whatever builds a report must fill every
 * field it relies on.
 */
namespace DRARIVEL.Acctg.MIPSMO.SALevels
{
    /// <summary>
    /// SA input Details
    /// </summary>
	public class SAInputDetails : InputBase
	{
		#region members

		/// <summary>
		/// Format and option flags. The bools default to false until a caller sets them.
		/// </summary>
		public string formatName;
		public string formatType;
		public bool glPresent;
		public bool roundVal;
		public bool supLineZero;
		public bool incEncExp;
		public bool Actual;
		public bool Budget;
		public bool incYEAdjust;
		public bool incUnposted;

		/// <summary>
		/// The string fields below are SQL fragments or table names. None of them is initialized
		/// here, so each stays null until assigned.
		/// </summary>
		public int fsLevel;
		public string tempTableGuid;
		public string guidTable;
		public string crossTabTable;
		public string segTemp;
		public string segSubGLCodes;
		public string segSubCodes;
		public string crossTab;
		public string ibpCodes;
		public string ibpCodesGrp;
		public string detailCodes;
		public string detailCodesGrpNoGL;
		public string detailCodesGrp;
		public string numericColumns;
		public string numericColumnsSql;
		public string ALSWhere;
		public string crossGrpSet;
		public string ibpUDFCodes;
		public string ibpUDFCodesGrp;
		public string ibpDrillCodes;
		public string detailCodesGrpOrd;
		public string detailCodesOrder;
		public string detailDrillCodes;
		public string detailGroupCodeTitle;
		public string detailGroupCodeTitleGrp;
		public string detailGroupCodeTitleRaw;
		public string segSubTitle;
		public string segSubSegID;
		public string segSubJoin;
		public string segSubTrans;
		public string tblJoinFirst;
		public string dlGrpJoin;
		public string dlGrpWhere;
		public string dlRawCodes;
		public string numericLevelJoin;
		public string dlGrpJoinGL;
		public string dlRawCodesGrp;

		/// <summary>
		/// The dates are held as strings and passed on as text rather than as DateTime values.
		/// </summary>
		public string beginDate;
		public string endDate;
		public string priorBegYr;
		public string priorEndYr;
		public string throughDate;
		public string currRptYrDate;
		public string balBeginDate;
		public string begQryDate;
		public string fyEndDate;
		public string rptWhere;
		public string rptNoGrpWhere;
		public string rptBudgetVersion;

		#endregion members
	}
}
