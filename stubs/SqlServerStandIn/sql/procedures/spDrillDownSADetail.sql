-- spDrillDownSADetail: level 1 of the statement of activities: one row per report line and fund.
-- @sSelectCrossTab NVARCHAR
-- @sSelectIBPList NVARCHAR
-- @sSelectIBPListGrp NVARCHAR
-- @sSelectNumber NVARCHAR
-- @sSelectDetailList NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailListGrpOrd NVARCHAR
-- @sSelectDetailNoGL NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sTableJoins NVARCHAR
-- @nFSLevel INT
-- @sSubSeg NVARCHAR
-- @sFSReport NVARCHAR
-- @sFormatName NVARCHAR
-- @sReportWhere NVARCHAR
SELECT Fund, Title, CurPrdAct, CurYrAct, Code_1, '' AS Code_0, '' AS GrpCode_0, 0 AS PrintSeg, 0 AS PrintDetail, SecAcctCat, 0 AS CloseYr,
       1 AS FSLevelID, ROW_NUMBER() OVER (ORDER BY nOrder, Code_1) - 1 AS nPosition
FROM (SELECT sFundTitle AS Fund, LevelTitle1 AS Title, Code_1, SecAcctCat, MIN(nOrder) AS nOrder,
       CAST(SUM(CASE WHEN dtmDocDate BETWEEN dtmFrom AND dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurPrdAct,
       CAST(SUM(CASE WHEN dtmDocDate BETWEEN dtmYearBegin AND dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurYrAct
      FROM vDLTrans WHERE SecAcctCat IN ('REV', 'EXP') /*@sReportWhere*/ GROUP BY LevelTitle1, Code_1)
ORDER BY nPosition;
