-- spDrillDownTBNormTransaction: level 5 of the trial balance: the lines of a document.
-- @dDocID NVARCHAR
-- @sSelectTrans NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @sALSWhere NVARCHAR
-- @nPosted INT
SELECT sDocNum AS [Document Number], sGLTitle AS Account, sCodeIDf_0 AS GL, sFundTitle AS Fund, sDescription AS Description,
       CAST(CASE WHEN decAmount >= 0 THEN decAmount ELSE 0 END AS REAL) AS Debit,
       CAST(CASE WHEN decAmount < 0 THEN -decAmount ELSE 0 END AS REAL) AS Credit,
       ROW_NUMBER() OVER (ORDER BY nID) - 1 AS nPosition
FROM vDLTrans WHERE dDocID = @dDocID ORDER BY nID;
