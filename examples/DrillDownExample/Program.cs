// Does the accounting program's part for the drill-down windows: hands DrillDownFacade a
// drill-down file and its type. Usage (under Mono):
//   mono DrillDownExample.exe <RevenueAndExpenditures|BalSheet|Activities|TBNormal|AllocTBNormal> <file.xml>
using System;
using DRARIVEL.Acctg.MIPSMO;
using DRARIVEL.Acctg.Mswfin.Common;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: DrillDownExample <RevenueAndExpenditures|BalSheet|Activities|TBNormal|AllocTBNormal> <file.xml>");
            return 1;
        }

        var type = (ManagedDrillDownType)Enum.Parse(typeof(ManagedDrillDownType), args[0]);
        var shown = DrillDownFacade.ShowDrillDown(args[1], IntPtr.Zero, type);
        Console.WriteLine("ShowDrillDown returned " + shown);
        return shown ? 0 : 2;
    }
}
