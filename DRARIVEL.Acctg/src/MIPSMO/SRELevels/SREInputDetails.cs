/*
 * A data holder derived from InputBase: public fields with no methods beyond an empty constructor,
 * which other code fills and reads directly. The bool flags start false, fsLevel starts at 0, and
 * every string field starts null until a caller assigns it.
 */
using System.Windows.Forms;
namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{
    /// <summary>
    /// Only adds fields to InputBase. It overrides nothing and keeps no rules between fields, so
    /// any mix of values can be set.
    /// </summary>
    public class SREInputDetails : InputBase
    {
        public string formatName;
        public string formatType;
        /// <summary>
        /// Each of these flags defaults to false, so a new instance has every option off until a
        /// caller turns it on.
        /// </summary>
        public bool glPresent = false;
        public bool roundVal = false;
        public bool supLineZero = false;
        public bool incEncExp = false;
        public bool incUnposted = false;
        public bool incYEAdjust = false;
        /// <summary>
        /// Starts at 0; nothing in this class limits its range.
        /// </summary>
        public int fsLevel = 0;

        /// <summary>
        /// No string field has an initializer, so each is null until assigned; reading Length or
        /// calling a method on one before then throws NullReferenceException.
        /// </summary>
        public string tempTableGuid;
        public string guidTable;
        public string segTemp;
        public string segSubGLCodes;
        public string segSubCodes;
        public string ibpCodes;
        public string ibpCodesGrp;
        public string detailCodes;
        public string detailCodesGrp;
        public string detailCodesGrpNoGL;
        public string numericColumns;
        public string numericColumnsSql;
        public string ALSWhere;
        public string numericSuppZero;
        public string joinGrantAdmin;
        public string ibpCodesGrpOrd;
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
        public string dlGrpJoinGL;
        public string dlRawCodesGrp;
        public string headingBegPrdAct;
        public string headingCurPrdAct;
        public string headingCurYrAct;
        public string headingPriorYrPrdAct;
        public string headingPriorYrAct;
        public string headingsBDCCurPrd;
        public string headingsBDCYTD;
        public string headingsBDCTotal;
        public string asNamesBDCCurPrd;
        public string asNamesBDCYTD;
        public string asNamesBDCTotal;
        public string beginDate;
        public string endDate;
        public string priorBegYr;
        public string priorEndYr;
        public string throughDate;
        public string currRptYrDate;
        public string balBeginDate;
        public string budgetBeginDate;
        public string budgetEndDate;
        public string begQryDate;
        public string fyEndDate;
        public string rptWhere;
        public string rptNoGrpWhere;

        /// <summary>
        /// Sets nothing beyond the field initializers above.
        /// </summary>
        public SREInputDetails() { }
    }
}
