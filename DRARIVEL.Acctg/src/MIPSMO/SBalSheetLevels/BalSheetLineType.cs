namespace DRARIVEL.Acctg.MIPSMO.SBalSheetLevels
{
    /// <summary>
    /// The period of a balance sheet line, which sets the dates the next level reads.
    /// </summary>
    public enum BalSheetLineType
    {
        CurrentPeriodBalance,
        BeginningPeriodBalance,
        BeginningYearBalance,
        CurrentYear,
        PriorYear
    }
}
