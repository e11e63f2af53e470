using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using DRARIVEL.Acctg.FinStmt;
using DRARIVEL.Acctg.Mswfin.Common;

namespace DRARIVEL.Acctg.MIPSMO
{
    [SupportedOSPlatform("windows")]
    public class DrillDownFacade
    {
        public static bool ShowDrillDown(String strDrillDownFile, IntPtr hWndParent, ManagedDrillDownType ddType)
        {
            bool Success = true;

            string sPath = strDrillDownFile;
            IntPtr hWndPar = hWndParent;

            if (ddType == ManagedDrillDownType.RevenueAndExpenditures)
            {
                using frmSRE sre = new frmSRE(sPath);
                UnmanagedOwnerWindow sre_Uwnd = new UnmanagedOwnerWindow(hWndPar);
                sre.ShowDialog(sre_Uwnd);
            }
            else if (ddType == ManagedDrillDownType.BalSheet)
            {
                using frmBalSheet frmBalSht = new frmBalSheet(sPath);
                UnmanagedOwnerWindow balShtUwnd = new UnmanagedOwnerWindow(hWndPar);
                frmBalSht.ShowDialog(balShtUwnd);
            }
            else if (ddType == ManagedDrillDownType.Activities)
            {
                try
                {
                    using frmSA sa = new frmSA(sPath);
                    UnmanagedOwnerWindow saUWnd = new UnmanagedOwnerWindow(hWndPar);
                    sa.ShowDialog(saUWnd);
                }
                catch (ApplicationException)
                {
                    Success = false;
                }
            }
            else if (ddType == ManagedDrillDownType.TBNormal || ddType == ManagedDrillDownType.AllocTBNormal)
            {
                using frmTBNorm TBNorm = new frmTBNorm(sPath);
                UnmanagedOwnerWindow tbNormUWnd = new UnmanagedOwnerWindow(hWndPar);
                TBNorm.ShowDialog(tbNormUWnd);
            }

            return Success;
        }
    }
}
