-- spDrillDownSAGL: level 2 of the statement of activities: the GL accounts of a line.
-- @sSelectCrossTab NVARCHAR
-- @sSelectIBPListGrp NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailSubstSeg NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sSelectDetailGroupCodeTitle NVARCHAR
-- @sSelectDetailGroupCodeTitleGrp NVARCHAR
-- @sSelectDetailGroupCodeTitleRaw NVARCHAR
-- @nGLSelected INT
-- @nPrintDetail INT
-- @sTable NVARCHAR
-- @sSubSeg NVARCHAR
-- @sSubSegTitle NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @nActual INT
-- @nBudget INT
-- @sBudgetVersion NVARCHAR
-- @sCrossTabValue NVARCHAR
-- @nCrossSegIndex INT
-- @sSecAcctCatg NVARCHAR
-- @sLevelGLCode NVARCHAR
-- @sGrpJoin NVARCHAR
SELECT sGLTitle AS [GL Account], CAST(SUM(CASE WHEN dtmDocDate BETWEEN dtmFrom AND dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurPrdAct,
       CAST(SUM(CASE WHEN dtmDocDate BETWEEN dtmYearBegin AND dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurYrAct, Code_0, Code_1, SecAcctCat, ROW_NUMBER() OVER (ORDER BY Code_0) - 1 AS nPosition
FROM vDLTrans WHERE 1 = 1 /*@sWhere*/ GROUP BY Code_0, Code_1 ORDER BY Code_0;
