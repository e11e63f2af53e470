namespace DRARIVEL.Acctg.Mswfin.Common
{
    /// <summary>
    /// The drill-down window the accounting program asks DrillDownFacade for.
    /// </summary>
    public enum ManagedDrillDownType
    {
        RevenueAndExpenditures,
        BalSheet,
        Activities,
        TBNormal,
        AllocTBNormal
    }
}
