/*
 * Opens the drill-down form that matches ddType as a modal dialog owned by the native parent
 * window, and disposes it when it closes. Both trial balance types share one form. The result is
 * false only when the activities form raises ApplicationException. Any other type shows nothing
 * and returns true, and other exceptions reach the caller.
 */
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

            if (ddType == ManagedDrillDownType.RevenueAndExpenditures)
            {
                using frmSRE sre = new frmSRE(strDrillDownFile);
                // Wrapping the raw handle lets ShowDialog keep the dialog above the native window.
                UnmanagedOwnerWindow sre_Uwnd = new UnmanagedOwnerWindow(hWndParent);
                sre.ShowDialog(sre_Uwnd);
            }
            else if (ddType == ManagedDrillDownType.BalSheet)
            {
                using frmBalSheet frmBalSht = new frmBalSheet(strDrillDownFile);
                UnmanagedOwnerWindow balShtUwnd = new UnmanagedOwnerWindow(hWndParent);
                frmBalSht.ShowDialog(balShtUwnd);
            }
            else if (ddType == ManagedDrillDownType.Activities)
            {
                // Only this form's ApplicationException is turned into a false result.
                try
                {
                    using frmSA sa = new frmSA(strDrillDownFile);
                    UnmanagedOwnerWindow saUWnd = new UnmanagedOwnerWindow(hWndParent);
                    sa.ShowDialog(saUWnd);
                }
                catch (ApplicationException)
                {
                    Success = false;
                }
            }
            else if (ddType == ManagedDrillDownType.TBNormal || ddType == ManagedDrillDownType.AllocTBNormal)
            {
                using frmTBNorm TBNorm = new frmTBNorm(strDrillDownFile);
                UnmanagedOwnerWindow tbNormUWnd = new UnmanagedOwnerWindow(hWndParent);
                TBNorm.ShowDialog(tbNormUWnd);
            }

            return Success;
        }
    }
}
