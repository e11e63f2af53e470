-- spDrillDownTBNormDocument: level 4 of the trial balance: the documents behind an ending balance. The @b...Select
-- flags say which balance columns the report shows; they do not change the documents.
-- @sReportMenu NVARCHAR
-- @sSelCodeIBPRB NVARCHAR
-- @sSelCodeIBPRBGrp NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sTableJoin NVARCHAR
-- @sReportWherePosted NVARCHAR
-- @sReportWhereUnposted NVARCHAR
-- @sAcctType NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @nIncludeUnposted INT
-- @nIncludeYEAdjust INT
-- @dtmAcctBalBeg NVARCHAR
-- @dtmCurRptYrBeg NVARCHAR
-- @dtmFrom NVARCHAR
-- @dtmTo NVARCHAR
-- @bCurEndBalSelect INT
-- @bBegYrBalSelect INT
-- @bBegPrdBalSelect INT
-- @bCurPrdBalSelect INT
-- @bCurYrSelect INT
-- @bPriorYrSelect INT
SELECT sDocNum AS [Document Number], dtmDocDate AS [Effective Date], sDescription AS Description, sSource AS [Source/ID],
       CAST(SUM(decAmount) AS REAL) AS [Document Amount], CAST(SUM(decAmount) AS REAL) AS [Applied Amount],
       dDocID, sRecordType, nPosted, SecAcctCat, sCodeIDf_0, sCodeIDf_1, SecAcctCat AS AcctType,
       ROW_NUMBER() OVER (ORDER BY dtmDocDate, dDocID) - 1 AS nPosition
FROM vDLTrans
WHERE dtmDocDate <= @dtmTo /*@sWhere*/ AND (@nIncludeUnposted = 1 OR nPosted = 1)
GROUP BY dDocID, sCodeIDf_0, sCodeIDf_1 ORDER BY dtmDocDate, dDocID;
