namespace DRARIVEL.Acctg.MIPSMO.SRELevels
{
    /// <summary>
    /// The period and amount kind of a revenue and expenditures line, which sets the dates the
    /// next level reads.
    /// </summary>
    public enum LineType
    {
        CurrentYearCurrentPeriodActual,
        CurrentYearActual,
        BeginningPeriodActual,
        PriorYearCurrentPeriodActual,
        PriorYearActual,
        CurrentPeriodOriginalBudget,
        CurrentPeriodBudgetRevisions,
        CurrentPeriodRevisedBudget,
        YTDOriginalBudget,
        YTDBudgetRevisions,
        YTDRevisedBudget,
        TotalOriginalBudget,
        TotalBudgetRevisions,
        TotalRevisedBudget
    }
}
