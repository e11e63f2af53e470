-- spDrillDownSADocument: level 4 of the statement of activities: the documents behind an amount, in its period.
-- @nAcctBalTypeFB INT
-- @cPL NVARCHAR
-- @sWhereData NVARCHAR
-- @sWhereBal NVARCHAR
-- @sJoins NVARCHAR
-- @sJoinsBal NVARCHAR
-- @sGroupBy NVARCHAR
-- @nPrintSeg INT
-- @sSectionAcctCatg NVARCHAR
-- @sGLCode NVARCHAR
-- @dBeginDate NVARCHAR
-- @dEndDate NVARCHAR
SELECT sDocNum AS [Document Number], dtmDocDate AS [Effective Date], sDescription AS Description, sSource AS [Source/ID],
       CAST(SUM(decAmount) AS REAL) AS [Document Amount], CAST(SUM(decAmount) AS REAL) AS [Applied Amount],
       dDocID, sRecordType, nPosted, SecAcctCat, sCodeIDf_0, sCodeIDf_1,
       ROW_NUMBER() OVER (ORDER BY dtmDocDate, dDocID) - 1 AS nPosition
FROM vDLTrans
WHERE dtmDocDate BETWEEN @dBeginDate AND @dEndDate /*@sWhereData*/
GROUP BY dDocID, sCodeIDf_0, sCodeIDf_1 ORDER BY dtmDocDate, dDocID;
