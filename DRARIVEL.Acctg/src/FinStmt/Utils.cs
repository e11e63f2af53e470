/*
 * Holds shared Windows helpers for the drill-down forms: a grid column menu that removes items,
 * default column widths, a wrapper that lets a native handle own a dialog, and static database and
 * settings helpers. GetConnectionString builds an SQL login from strings read out of a native
 * library, and DropTable and the drill-down level classes all connect through it. Drill-down
 * colours also come from the native side and are turned into Color values, with two extra levels
 * reusing the first two.
 */
namespace DRARIVEL.Acctg.FinStmt
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Windows.Forms;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Menu;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    /// <summary>
    /// Column header menu that removes sizing, filter, chooser and group-box items after the base
    /// menu builds them, and also removes grouping items unless it was created as top level.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DRARIVELGridColumnMenu : GridViewColumnMenu
    {
        /// <summary>
        /// Set once by the constructor; when false, Init also drops the Group By This Column and
        /// UnGroup items.
        /// </summary>
        bool topLevelMenu = false;

        public DRARIVELGridColumnMenu(bool topLevel, GridView view) : base(view)
        {
            topLevelMenu = topLevel;
        }
        //---------------------------------------------------------
        public override void Init(object info)
        {
            // Info that is not a GridColumn reaches the base as null.
            base.Init(info as GridColumn);
            // Walks backward so each removal leaves the indices still to visit unchanged; the loop
            // stops before index 0, so the first item is never checked or removed.
            for (int itemIndex = this.Items.Count - 1; itemIndex > 0; itemIndex--)
            {
                DXMenuItem menuItem = this.Items[itemIndex];

                // Matching is by exact caption text, so an item whose caption differs in any
                // character stays in the menu.
                if (menuItem.Caption == "Best Fit (all columns)" || menuItem.Caption == "Filter Editor" ||
                    menuItem.Caption == "Best Fit" || menuItem.Caption == "Column Chooser" ||
                    menuItem.Caption == "Group By Box" ||
                (!topLevelMenu && ((menuItem.Caption == "Group By This Column") || (menuItem.Caption == "UnGroup"))))
                {
                    this.Items.Remove(menuItem);
                }



            }
        }
    }
    /// <summary>
    /// Default widths for text and decimal columns; the fields are static and writable, so a change
    /// is seen by every later reader.
    /// </summary>
    class ColumnWidths
    {
        public static int StringWidth = 160;
        public static int DecimalWidth = 110;
    }
    /// <summary>
    /// Lets a native window handle act as the owner of a modal WinForms dialog; the parameterless
    /// constructor leaves Handle at IntPtr.Zero.
    /// </summary>
    public class UnmanagedOwnerWindow :IWin32Window
    {
        private IntPtr m_hwnd;

        public UnmanagedOwnerWindow()
        {
        }

        public UnmanagedOwnerWindow(IntPtr handle)
        {
            m_hwnd = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return m_hwnd;
            }
        }
    }
    [SupportedOSPlatform("windows")]
    class Utils
    {
        /// <summary>
        /// These exports return pointers to ANSI strings that the wrappers below convert; the
        /// pointers are only read here, never freed.
        /// </summary>
        [DllImport("NpsMBase.dll")]
        public static extern IntPtr GetNpsSqlAdminPwdMC();

        [DllImport("NpsMBase.dll")]
        public static extern IntPtr GetNpsSqlAdminUserMC();

        [DllImport("NpsUAput.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDrillDownColorsFromStorage(ref UInt32 ulLevel1, ref UInt32 ulLevel2, ref UInt32 ulLevel3);

        /// <summary>
        /// Returns true only when the HostMode value exists under the LocalMachine key and its text
        /// is exactly "1"; a missing key or value, any other text or a read error gives false.
        /// </summary>
        public static bool IsHostMode()
        {
            String key = @"SOFTWARE\DRARIVEL\NT NonProfit Series\FundAccounting\System";

            Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            Boolean bHostMode = false;

            if (k != null)
            {
                try
                {
                    Object value = k.GetValue("HostMode");
                    if (value != null)
                        bHostMode = (value.ToString() == "1" ? true : false);
                }
                catch (Exception)
                {
                    bHostMode = false;
                }
                finally
                {
                    k.Close();
                }
            }
            return bHostMode;
        }

        /// <summary>
        /// Rejects names that fail IsSafeTableName before connecting, then runs a DROP TABLE built
        /// by concatenating the name; errors from opening or executing are not caught and reach the
        /// caller.
        /// </summary>
        public static bool DropTable(string serverName, string databaseName, bool isClusterModeDatabase, string tableName)
        {
            if (!IsSafeTableName(tableName))
                return false;

            string strConnectionString = GetConnectionString(serverName, databaseName, isClusterModeDatabase);
            using (Microsoft.Data.SqlClient.SqlConnection cn = new Microsoft.Data.SqlClient.SqlConnection(strConnectionString))
            {
                cn.Open();
                if (cn.State == System.Data.ConnectionState.Open)
                {
                    using (Microsoft.Data.SqlClient.SqlCommand Cmd = new Microsoft.Data.SqlClient.SqlCommand(" DROP TABLE " + tableName, cn))
                    {

                        Cmd.ExecuteNonQuery();
                        cn.Close();
                        return true;
                    }
                }
                else
                    return false;

            }
        }

        /// <summary>
        /// Accepts only non-empty names made of letters, digits and the characters _ # . [ ] - @ $;
        /// for example "#tmp_1" and "dbo.[Work]" pass, while "a b" fails on the space.
        /// </summary>
        private static bool IsSafeTableName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                return false;

            foreach (char ch in tableName)
            {
                if (!char.IsLetterOrDigit(ch) && "_#.[]-@$".IndexOf(ch) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends trace output to the console through one named listener, replaced on each call, so
        /// that repeated errors do not add listeners and duplicate the output.
        /// </summary>
        public static void TraceToConsole()
        {
            System.Diagnostics.Trace.Listeners.Remove("DrillDownConsole");
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Out, "DrillDownConsole"));
        }

        //----------------------------------------------
        public static string GetConnectionString(string server, string database, bool isClusterModeDatabase)
        {
            // Uses SQL authentication with the login from the native library; MultiSubnetFailover
            // follows the cluster flag.
            string userPwd = GetNpsSqlAdminPwdFromMFC();
            string userName = GetNpsSqlAdminUserFromMFC();

            Microsoft.Data.SqlClient.SqlConnectionStringBuilder csb = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder();
            csb.DataSource = server;
            csb.InitialCatalog = database;
            csb.UserID = userName;
            csb.Password = userPwd;
            csb.MultiSubnetFailover = isClusterModeDatabase;
            return csb.ConnectionString;
        }

        public static string GetNpsSqlAdminPwdFromMFC()
        {
            IntPtr ptr = GetNpsSqlAdminPwdMC();
            String strPwd = Marshal.PtrToStringAnsi(ptr);
            return strPwd;
        }

        public static string GetNpsSqlAdminUserFromMFC()
        {
            IntPtr ptr = GetNpsSqlAdminUserMC();

            String strUser = Marshal.PtrToStringAnsi(ptr);

            return strUser;
        }
        //--------------------------------------------
        public static bool GetDrillDownColorsFromStorage(ref Color cLevel1, ref Color cLevel2, ref Color cLevel3,
            ref Color cLevel4, ref Color cLevel5)
        {

            bool success = false;

            UInt32 ulLevel1 = 0, ulLevel2 = 0, ulLevel3 = 0, ulLevel4 = 0, ulLevel5 = 0;

            // On failure the ref colours are left unchanged; on success levels 4 and 5 copy the
            // values of levels 1 and 2.
            if (success = GetDrillDownColorsFromStorage(ref ulLevel1, ref ulLevel2, ref ulLevel3))
            {
                ulLevel4 = ulLevel1;
                ulLevel5 = ulLevel2;

                // FromWin32 reads each value as a COLORREF laid out 0x00BBGGRR, so 0x000000FF
                // gives red and 0x00FF0000 gives blue.
                cLevel1 = ColorTranslator.FromWin32((int)ulLevel1);
                cLevel2 = ColorTranslator.FromWin32((int)ulLevel2);
                cLevel3 = ColorTranslator.FromWin32((int)ulLevel3);
                cLevel4 = ColorTranslator.FromWin32((int)ulLevel4);
                cLevel5 = ColorTranslator.FromWin32((int)ulLevel5);
            }
            return success;
        }
    }
} 
