-- spDrillDownTBNormBalance: level 1 of the trial balance: one row per fund and GL account.
-- @sSelectIBPList NVARCHAR
-- @sSelectIBPListGrp NVARCHAR
-- @sSelectIBPListGrpOrd NVARCHAR
-- @sSelectNumber NVARCHAR
-- @sSelectDetailList NVARCHAR
-- @sSelectDetailListGrp NVARCHAR
-- @sSelectDetailListGrpOrd NVARCHAR
-- @sSelectDetailDrillCodes NVARCHAR
-- @sTableJoins NVARCHAR
-- @sWhereNumSuppZero NVARCHAR
SELECT *, ROW_NUMBER() OVER (ORDER BY Code_1, Code_0) - 1 AS nPosition
FROM (SELECT sFundTitle AS Fund, sGLTitle AS Account, CAST(SUM(CASE WHEN dtmDocDate <= dtmTo THEN decAmount ELSE 0 END) AS REAL) AS CurEndBal,
       Code_0, Code_1, SecAcctCat, SecAcctCat AS AcctType, '' AS [Pseudo Close]
      FROM vDLTrans /*@sTableJoins*/ GROUP BY Code_1, Code_0)
WHERE 1 = 1 /*@sWhereNumSuppZero*/ ORDER BY nPosition;
