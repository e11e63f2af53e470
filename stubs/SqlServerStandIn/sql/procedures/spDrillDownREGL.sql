-- spDrillDownREGL: level 2: the GL accounts of a report line.
-- @sSelectIBPListGrp NVARCHAR
-- @sSelectNumber NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailSubstSeg NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sSelectDetailGroupCodeTitle NVARCHAR
-- @sSelectDetailGroupCodeTitleGrp NVARCHAR
-- @sSelectDetailGroupCodeTitleRaw NVARCHAR
-- @nGLSelected INT
-- @nPrintDetail INT
-- @sTable NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sSubSeg NVARCHAR
-- @sSubSegTitle NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @sSecAcctCatg NVARCHAR
-- @sLevelGLCode NVARCHAR
-- @sBegPrdActHeading NVARCHAR
-- @sCurPrdActHeading NVARCHAR
-- @sCurYrActHeading NVARCHAR
-- @sPriorYrPrdActHeading NVARCHAR
-- @sPriorYrActHeading NVARCHAR
SELECT sGLTitle AS [GL Account], CAST(SUM(CASE WHEN dtmDocDate BETWEEN dtmFrom AND dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurPrdAct,
       CAST(SUM(CASE WHEN dtmDocDate BETWEEN dtmYearBegin AND dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurYrAct, Code_0, Code_1, SecAcctCat,
       ROW_NUMBER() OVER (ORDER BY Code_0) - 1 AS nPosition
FROM vDLTrans WHERE 1 = 1 /*@sWhere*/ GROUP BY Code_0, Code_1 ORDER BY Code_0;
