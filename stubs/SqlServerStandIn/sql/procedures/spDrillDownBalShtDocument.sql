-- spDrillDownBalShtDocument: level 4 of the balance sheet: the documents behind a balance (a prior year balance stops
-- the day before the report year begins).
-- @sSelCodeIBPRB NVARCHAR
-- @sSelCodeIBPRBGrp NVARCHAR
-- @sSelectIBPUDF NVARCHAR
-- @sSelectIBPUDFGrp NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @sGrpJoin NVARCHAR
-- @sGrantAdminJoin NVARCHAR
-- @nPrintSeg INT
-- @sSubSegJoin NVARCHAR
-- @sSubSeg NVARCHAR
-- @sSubSegTrans NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sAcctType NVARCHAR
-- @nIncludeEncumb INT
-- @nIncludeYEAdjust INT
-- @nIncludeUnposted INT
-- @sEncCode NVARCHAR
-- @sSecAcctCat NVARCHAR
-- @sFSReport NVARCHAR
-- @sFormatName NVARCHAR
-- @sReportWhere NVARCHAR
-- @dtmAcctBalBeg NVARCHAR
-- @dtmCurRptYrBeg NVARCHAR
-- @dtmFrom NVARCHAR
-- @dtmTo NVARCHAR
-- @sPseudo NVARCHAR
-- @bBegYrBalSelect INT
-- @bBegPrdBalSelect INT
-- @bCurPrdBalSelect INT
-- @bCurYrSelect INT
-- @bPriorYrSelect INT
SELECT sDocNum AS [Document Number], dtmDocDate AS [Effective Date], sDescription AS Description, sSource AS [Source/ID],
       CAST(SUM(decAmount) AS REAL) AS [Document Amount], CAST(SUM(decAmount) AS REAL) AS [Applied Amount],
       dDocID, sRecordType, nPosted, SecAcctCat, sCodeIDf_0, sCodeIDf_1,
       ROW_NUMBER() OVER (ORDER BY dtmDocDate, dDocID) - 1 AS nPosition
FROM vDLTrans
WHERE dtmDocDate <= @dtmTo AND (@bPriorYrSelect = 0 OR dtmDocDate < @dtmCurRptYrBeg) /*@sWhere*/ AND (@nIncludeUnposted = 1 OR nPosted = 1)
GROUP BY dDocID, sCodeIDf_0, sCodeIDf_1 ORDER BY dtmDocDate, dDocID;
