-- spDrillDownBalShtDetail: level 1 of the balance sheet: one row per report line and fund.
-- @sSelectIBPList NVARCHAR
-- @sSelectIBPListGrp NVARCHAR
-- @sSelectIBPListGrpOrd NVARCHAR
-- @sSelectIBPListOrder NVARCHAR
-- @sSelectNumber NVARCHAR
-- @sSelectDetailList NVARCHAR
-- @sSelectDetailListOrder NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailListGrpOrd NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sTableJoins NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @nFSLevel INT
-- @sSubSeg NVARCHAR
-- @sSubSegTrans NVARCHAR
-- @sFSReport NVARCHAR
-- @sFormatName NVARCHAR
-- @sWhereNumSuppZero NVARCHAR
-- @sReportWhere NVARCHAR
-- @IsModern INT
SELECT Fund, Title, CurYrBal, PriorYrBal, Code_1, '' AS Code_0, '' AS GrpCode_0, 0 AS PrintSeg, 0 AS PrintDetail, SecAcctCat,
       SecAcctCat AS SectionType, 1 AS FSLevelID, 0 AS CloseYr, ROW_NUMBER() OVER (ORDER BY nOrder, Code_1) - 1 AS nPosition
FROM (SELECT sFundTitle AS Fund, LevelTitle1 AS Title, Code_1, SecAcctCat, MIN(nOrder) AS nOrder,
       CAST(SUM(CASE WHEN dtmDocDate <= dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurYrBal,
       CAST(SUM(CASE WHEN dtmDocDate <= dtmPriorTo THEN decAmount ELSE 0 END) AS REAL) AS PriorYrBal
      FROM vDLTrans WHERE SecAcctCat IN ('AST', 'LIA', 'NA') /*@sReportWhere*/ GROUP BY LevelTitle1, Code_1)
ORDER BY nPosition;
