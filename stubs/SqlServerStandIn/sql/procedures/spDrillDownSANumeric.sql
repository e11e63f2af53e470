-- spDrillDownSANumeric: level 3 of the statement of activities: the amounts of a GL account by period.
-- @sSelectCrossTab NVARCHAR
-- @sSelectCode NVARCHAR
-- @sSelectDetailList NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sSubSeg NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sSubSegTrans NVARCHAR
-- @nPrintSeg INT
-- @nPrintDetail INT
-- @sTable NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @nActual INT
-- @nBudget INT
-- @sCrossGroupSet NVARCHAR
-- @nCrossSegIndex INT
-- @nCloseYr INT
-- @sSecAcctCatg NVARCHAR
-- @sLevelGLCode NVARCHAR
-- @dtmAcctBalBeg NVARCHAR
-- @dtmCurRptYrBeg NVARCHAR
-- @dtmOpenBal NVARCHAR
SELECT n.sPeriod AS Period, n.sLabel AS Description, CAST(SUM(CASE WHEN t.dtmDocDate BETWEEN n.dFrom AND n.dTo THEN t.decAmount ELSE 0 END) AS REAL) AS Amount,
       n.sLabel AS NumericType, '' AS BudgetVersion, MIN(t.Code_0) AS Code_0, MIN(t.Code_1) AS Code_1, MIN(t.SecAcctCat) AS SecAcctCat,
       0 AS PrintSeg, 0 AS PrintDetail, 'A' AS nSeq,
       ROW_NUMBER() OVER (ORDER BY n.nOrder) - 1 AS nPosition
FROM vPeriodType n JOIN (SELECT * FROM vDLTrans WHERE 1 = 1 /*@sWhere*/) t
WHERE n.sWindow = 'RE'
GROUP BY n.nOrder ORDER BY n.nOrder;
