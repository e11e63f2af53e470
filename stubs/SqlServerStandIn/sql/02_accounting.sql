-- Seed data of the accounting drill-down: a small chart of accounts with two funds, and the
-- documents and transactions behind them. The report period is the one the sample drill-down
-- files name (July 2026; the year begins in January).
CREATE TABLE tblReportPeriod (dtmFrom DATETIME, dtmTo DATETIME, dtmYearBegin DATETIME, dtmPriorFrom DATETIME, dtmPriorTo DATETIME);
INSERT INTO tblReportPeriod VALUES ('2026-07-01', '2026-07-31', '2026-01-01', '2025-01-01', '2025-12-31');

CREATE TABLE tblFund (sCodeID NVARCHAR(10) PRIMARY KEY, sTitle NVARCHAR(60));
INSERT INTO tblFund VALUES ('GEN', 'General Fund'), ('GRT', 'Grant Fund');

-- sSectionAccountCatg: REV revenue, EXP expenditure, AST asset, LIA liability, NA net assets.
CREATE TABLE tblGL (sCodeID NVARCHAR(10) PRIMARY KEY, sTitle NVARCHAR(60), LevelTitle1 NVARCHAR(60), LevelTitle2 NVARCHAR(60),
                    sSectionAccountCatg NVARCHAR(3), nOrder INT);
INSERT INTO tblGL VALUES
  ('1000', 'Cash', 'Assets', 'Cash', 'AST', 1),
  ('1200', 'Grants Receivable', 'Assets', 'Receivables', 'AST', 2),
  ('2000', 'Accounts Payable', 'Liabilities', 'Payables', 'LIA', 3),
  ('3000', 'Net Assets', 'Net Assets', '', 'NA', 4),
  ('4000', 'Grant Revenue', 'Revenues', 'Grants', 'REV', 5),
  ('4100', 'Contributions', 'Revenues', 'Contributions', 'REV', 6),
  ('5000', 'Salaries', 'Expenditures', 'Personnel', 'EXP', 7),
  ('5100', 'Rent', 'Expenditures', 'Occupancy', 'EXP', 8);

CREATE TABLE tblModuleInfo (sModuleID NVARCHAR(10), ysnInstalled INT);
INSERT INTO tblModuleInfo VALUES ('GL', 1), ('AP', 1), ('AR', 0), ('PR', 0);

-- One row per document line; decAmount is positive in the account's natural direction.
CREATE TABLE tblDLTrans (nID INTEGER PRIMARY KEY, dDocID INT, sDocNum NVARCHAR(20), sRecordType NVARCHAR(3), sSource NVARCHAR(20),
                         sCodeIDf_0 NVARCHAR(10), sCodeIDf_1 NVARCHAR(10), dtmDocDate DATETIME, sDescription NVARCHAR(60),
                         decAmount DECIMAL(19,2), nPosted INT);
INSERT INTO tblDLTrans (dDocID, sDocNum, sRecordType, sSource, sCodeIDf_0, sCodeIDf_1, dtmDocDate, sDescription, decAmount, nPosted) VALUES
  (1, 'JV-0101', 'JV', 'GL', '3000', 'GEN', '2026-01-01', 'Opening balance', 50000.00, 1),
  (1, 'JV-0101', 'JV', 'GL', '1000', 'GEN', '2026-01-01', 'Opening balance', 50000.00, 1),
  (2, 'CR-0150', 'CR', 'GL', '4100', 'GEN', '2026-03-15', 'Spring appeal', 12500.00, 1),
  (2, 'CR-0150', 'CR', 'GL', '1000', 'GEN', '2026-03-15', 'Spring appeal', 12500.00, 1),
  (3, 'JV-0310', 'JV', 'GL', '4000', 'GRT', '2026-04-01', 'State grant award', 40000.00, 1),
  (3, 'JV-0310', 'JV', 'GL', '1200', 'GRT', '2026-04-01', 'State grant award', 40000.00, 1),
  (4, 'AP-0701', 'AP', 'Vendor 101', '5100', 'GEN', '2026-07-05', 'July rent', 3200.00, 1),
  (4, 'AP-0701', 'AP', 'Vendor 101', '2000', 'GEN', '2026-07-05', 'July rent', 3200.00, 1),
  (5, 'JV-0715', 'JV', 'GL', '5000', 'GRT', '2026-07-15', 'July payroll', 18750.50, 1),
  (5, 'JV-0715', 'JV', 'GL', '1000', 'GRT', '2026-07-15', 'July payroll', -18750.50, 1),
  (6, 'CR-0720', 'CR', 'GL', '4100', 'GEN', '2026-07-20', 'Board gift', 2500.00, 1),
  (6, 'CR-0720', 'CR', 'GL', '1000', 'GEN', '2026-07-20', 'Board gift', 2500.00, 1),
  (7, 'JV-0725', 'JV', 'GL', '4000', 'GRT', '2026-07-25', 'Grant drawdown', 15000.00, 0),
  (7, 'JV-0725', 'JV', 'GL', '1200', 'GRT', '2026-07-25', 'Grant drawdown', 15000.00, 0),
  (8, 'JV-0610', 'JV', 'GL', '5000', 'GEN', '2025-06-10', 'June payroll', 16200.00, 1),
  (8, 'JV-0610', 'JV', 'GL', '1000', 'GEN', '2025-06-10', 'June payroll', -16200.00, 1),
  (9, 'CR-0905', 'CR', 'GL', '4100', 'GEN', '2025-09-05', 'Fall appeal', 9800.00, 1),
  (9, 'CR-0905', 'CR', 'GL', '1000', 'GEN', '2025-09-05', 'Fall appeal', 9800.00, 1),
  (10, 'JV-0512', 'JV', 'GL', '5000', 'GEN', '2026-05-12', 'May payroll, part time', 4100.00, 1),
  (10, 'JV-0512', 'JV', 'GL', '1000', 'GEN', '2026-05-12', 'May payroll, part time', -4100.00, 1);

-- Every name the drill-down filters use: Code_n and sCodeIDf_n for the segments, LevelTitle1 for
-- the report line, SecAcctCat and sSectionAccountCatg for the section.
CREATE VIEW vDLTrans AS
SELECT t.*, t.sCodeIDf_0 AS Code_0, t.sCodeIDf_1 AS Code_1, g.sTitle AS sGLTitle, g.LevelTitle1, g.LevelTitle2,
       g.sSectionAccountCatg, g.sSectionAccountCatg AS SecAcctCat, g.nOrder, f.sTitle AS sFundTitle, 0 AS PrintSeg, 0 AS PrintDetail, 1 AS FSLevelID,
       p.dtmFrom, p.dtmTo, p.dtmYearBegin, p.dtmPriorFrom, p.dtmPriorTo
FROM tblDLTrans t JOIN tblGL g ON g.sCodeID = t.sCodeIDf_0 JOIN tblFund f ON f.sCodeID = t.sCodeIDf_1, tblReportPeriod p;

-- The periods the numeric levels show, by window; their labels are the ones the windows map to
-- the dates of the next level.
CREATE VIEW vPeriodType AS
SELECT 'RE' AS sWindow, 1 AS nOrder, 'CurPrdAct' AS sPeriod, 'Current Period Actual' AS sLabel, dtmFrom AS dFrom, dtmTo AS dTo FROM tblReportPeriod
UNION ALL SELECT 'RE', 2, 'CurYrAct', 'Current Year Actual', dtmYearBegin, dtmTo FROM tblReportPeriod
UNION ALL SELECT 'RE', 3, 'PriorYrAct', 'Prior Year Actual', dtmPriorFrom, dtmPriorTo FROM tblReportPeriod
UNION ALL SELECT 'BS', 1, 'CurYrBal', 'Current Year', '1900-01-01', dtmTo FROM tblReportPeriod
UNION ALL SELECT 'BS', 2, 'PriorYrBal', 'Prior Year', '1900-01-01', dtmPriorTo FROM tblReportPeriod;
