-- spDrillDownREDocument: level 4: the documents behind an amount, in its period (year to date for a current year amount,
-- the years before the report year for a prior year amount).
-- @sSelectCode NVARCHAR
-- @sSelectCodeGrp NVARCHAR
-- @sSelectIBPUDF NVARCHAR
-- @sSelectIBPUDFGrp NVARCHAR
-- @sTableJoin NVARCHAR
-- @sGrantAdminJoin NVARCHAR
-- @sSubSegJoin NVARCHAR
-- @sSubSeg NVARCHAR
-- @sSubSegTrans NVARCHAR
-- @sSubSegSegID NVARCHAR
-- @sWhere NVARCHAR
-- @sWhereNoGL NVARCHAR
-- @sWhereGroupSet NVARCHAR
-- @nIncludeUnposted INT
-- @nIncludeEncumb INT
-- @nIncludeYEAdjust INT
-- @nRounding INT
-- @nFBCFSelected INT
-- @sSecAcctCat NVARCHAR
-- @sFSReport NVARCHAR
-- @sFormatName NVARCHAR
-- @sReportWhere NVARCHAR
-- @dtmAcctBalBeg NVARCHAR
-- @dtmCurRptYrBeg NVARCHAR
-- @dtmFrom NVARCHAR
-- @dtmTo NVARCHAR
-- @nActual INT
-- @nBegPrdAct INT
-- @nCurPrdAct INT
-- @nCurYrAct INT
-- @nPriorYrCurPrdAct INT
-- @nPriorYrAct INT
-- @nBudget INT
-- @sBudgetVersion NVARCHAR
SELECT sDocNum AS [Document Number], dtmDocDate AS [Effective Date], sDescription AS Description, sSource AS [Source/ID],
       CAST(SUM(decAmount) AS REAL) AS [Document Amount], CAST(SUM(decAmount) AS REAL) AS [Applied Amount],
       dDocID, sRecordType, nPosted, SecAcctCat, sCodeIDf_0, sCodeIDf_1,
       ROW_NUMBER() OVER (ORDER BY dtmDocDate, dDocID) - 1 AS nPosition
FROM vDLTrans
WHERE dtmDocDate BETWEEN CASE WHEN @nCurYrAct = 1 THEN @dtmCurRptYrBeg ELSE @dtmFrom END AND @dtmTo
  AND (@nPriorYrAct = 0 OR dtmDocDate < @dtmCurRptYrBeg) /*@sWhere*/ AND (@nIncludeUnposted = 1 OR nPosted = 1)
GROUP BY dDocID, sCodeIDf_0, sCodeIDf_1 ORDER BY dtmDocDate, dDocID;
