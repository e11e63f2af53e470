-- spDrillDownRENumeric: level 3: the amounts of a GL account by period.
-- @sSelectCode NVARCHAR
-- @sSelectDetailList NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sTable NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @sSubSeg NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sSubSegTrans NVARCHAR
-- @sSubSegTrans2 NVARCHAR
-- @nPrintSeg INT
-- @nPrintDetail INT
-- @sSecAcctCatg NVARCHAR
-- @sLevelGLCode NVARCHAR
-- @dtmAcctBalBeg NVARCHAR
-- @dtmCurRptYrBeg NVARCHAR
-- @dtmOpenBal NVARCHAR
-- @sBegPrdActHeading NVARCHAR
-- @sCurPrdActHeading NVARCHAR
-- @sCurYrActHeading NVARCHAR
-- @sPriorYrPrdActHeading NVARCHAR
-- @sPriorYrActHeading NVARCHAR
-- @sBDCCurPrdHeading1 NVARCHAR
-- @sBDCCurPrdHeading2 NVARCHAR
-- @sBDCCurPrdHeading3 NVARCHAR
-- @sBDCCurPrdHeading4 NVARCHAR
-- @sBDCCurPrdHeading5 NVARCHAR
-- @sBDCCurPrdAsName1 NVARCHAR
-- @sBDCCurPrdAsName2 NVARCHAR
-- @sBDCCurPrdAsName3 NVARCHAR
-- @sBDCCurPrdAsName4 NVARCHAR
-- @sBDCCurPrdAsName5 NVARCHAR
-- @sBDCYTDHeading1 NVARCHAR
-- @sBDCYTDHeading2 NVARCHAR
-- @sBDCYTDHeading3 NVARCHAR
-- @sBDCYTDHeading4 NVARCHAR
-- @sBDCYTDHeading5 NVARCHAR
-- @sBDCYTDAsName1 NVARCHAR
-- @sBDCYTDAsName2 NVARCHAR
-- @sBDCYTDAsName3 NVARCHAR
-- @sBDCYTDAsName4 NVARCHAR
-- @sBDCYTDAsName5 NVARCHAR
-- @sBDCTotalHeading1 NVARCHAR
-- @sBDCTotalHeading2 NVARCHAR
-- @sBDCTotalHeading3 NVARCHAR
-- @sBDCTotalHeading4 NVARCHAR
-- @sBDCTotalHeading5 NVARCHAR
-- @sBDCTotalAsName1 NVARCHAR
-- @sBDCTotalAsName2 NVARCHAR
-- @sBDCTotalAsName3 NVARCHAR
-- @sBDCTotalAsName4 NVARCHAR
-- @sBDCTotalAsName5 NVARCHAR
SELECT n.sPeriod AS Period, n.sLabel AS Description, CAST(SUM(CASE WHEN t.dtmDocDate BETWEEN n.dFrom AND n.dTo THEN t.decAmount ELSE 0 END) AS REAL) AS Amount,
       n.sLabel AS NumericType, '' AS BudgetVersion, MIN(t.Code_0) AS Code_0, MIN(t.Code_1) AS Code_1, MIN(t.SecAcctCat) AS SecAcctCat,
       0 AS PrintSeg, 0 AS PrintDetail,
       ROW_NUMBER() OVER (ORDER BY n.nOrder) - 1 AS nPosition
FROM vPeriodType n JOIN (SELECT * FROM vDLTrans WHERE 1 = 1 /*@sWhere*/) t
WHERE n.sWindow = 'RE'
GROUP BY n.nOrder ORDER BY n.nOrder;
