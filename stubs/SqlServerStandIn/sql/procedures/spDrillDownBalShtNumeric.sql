-- spDrillDownBalShtNumeric: level 3 of the balance sheet and the trial balance: the balances of a GL account.
-- @sSelectIBPListGrp NVARCHAR
-- @sSelectDetailRaw NVARCHAR
-- @sSelectDetailRawGrp NVARCHAR
-- @sSelectDetailWithGL NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sTable NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sGrpJoinFull NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWherePseudo NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @sEncCode NVARCHAR
-- @sPseudo NVARCHAR
-- @dtmAcctBalBeg NVARCHAR
-- @dtmCurRptYrBeg NVARCHAR
-- @dtmFrom NVARCHAR
-- @dtmTo NVARCHAR
-- @sSelectIBPListTrans NVARCHAR
-- @sSelectIBPListTrans2 NVARCHAR
-- @sSelectDetailListTrans NVARCHAR
-- @sSelectDetailListTrans2 NVARCHAR
-- @sSubSegTrans NVARCHAR
-- @sSubSegTrans2 NVARCHAR
-- @sSubSeg NVARCHAR
-- @nPrintSeg INT
-- @nPrintDetail INT
-- @sSecAcctCatg NVARCHAR
-- @sLevelGLCode NVARCHAR
-- @sSectionType NVARCHAR
-- @bBegYrBalSelect INT
-- @bBegPrdBalSelect INT
-- @bCurPrdBalSelect INT
-- @bCurYrSelect INT
-- @bPriorYrSelect INT
-- @sBegYrBalHeading NVARCHAR
-- @sBegPrdBalHeading NVARCHAR
-- @sCurPrdBalHeading NVARCHAR
-- @sCurYrBalHeading NVARCHAR
-- @sPriorYrBalHeading NVARCHAR
-- @sBegYrBalSeq NVARCHAR
-- @sBegPrdBalSeq NVARCHAR
-- @sCurPrdBalSeq NVARCHAR
-- @sCurYrBalSeq NVARCHAR
-- @sPriorYrBalSeq NVARCHAR
-- @sFSReport NVARCHAR
-- @sFormatName NVARCHAR
SELECT n.sLabel AS Period, n.sLabel AS Description, CAST(SUM(CASE WHEN t.dtmDocDate BETWEEN n.dFrom AND n.dTo THEN t.decAmount ELSE 0 END) AS REAL) AS Amount,
       MIN(t.Code_0) AS Code_0, MIN(t.Code_1) AS Code_1, MIN(t.SecAcctCat) AS SecAcctCat,
       0 AS PrintSeg, 0 AS PrintDetail, n.sLabel AS Numeric, MIN(t.SecAcctCat) AS AcctType,
       ROW_NUMBER() OVER (ORDER BY n.nOrder) - 1 AS nPosition
FROM vPeriodType n JOIN (SELECT * FROM vDLTrans WHERE 1 = 1 /*@sWhere*/) t
WHERE n.sWindow = 'BS'
GROUP BY n.nOrder ORDER BY n.nOrder;
