namespace DRARIVEL.Acctg.MIPSMO.TBNormLevels
{
    /// <summary>
    /// The period of a trial balance line, which sets the dates the next level reads.
    /// </summary>
    public enum TBNormLineType
    {
        CurEndBal,
        CurrentPeriodBalance,
        BeginningPeriodBalance,
        BeginningYearBalance,
        CurrentYear,
        PriorYear
    }
}
