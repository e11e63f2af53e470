/*
 * Opens each drill-down type's window against a settings file whose Server points at an unused
 * port. The window still opens, and the failed database connection is reported in a message box.
 * Other tests check how ShowDrillDown treats a missing file or missing elements for each type,
 * that btnClose and Ctrl+L close the window, and which items the column menu keeps for top and
 * detail views. Window state is read inside the modal loop through WindowDriver.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.FinStmt;
using DRARIVEL.Acctg.MIPSMO;
using DRARIVEL.Acctg.Mswfin.Common;
using Xunit;

namespace DRARIVEL.Acctg.Tests
{
    public class WindowTests
    {
        [Theory]
        [InlineData(ManagedDrillDownType.RevenueAndExpenditures, "SRE.xml", typeof(frmSRE), "Statement of Revenues and Expenditures")]
        [InlineData(ManagedDrillDownType.BalSheet, "BalSheet.xml", typeof(frmBalSheet), "Balance Sheet")]
        [InlineData(ManagedDrillDownType.Activities, "SA.xml", typeof(frmSA), "Statement of Activities")]
        [InlineData(ManagedDrillDownType.TBNormal, "TBNorm.xml", typeof(frmTBNorm), "Trial Balance")]
        [InlineData(ManagedDrillDownType.AllocTBNormal, "AllocTBNorm.xml", typeof(frmTBNorm), "Trial Balance (Allocation)")]
        public void EachTypeOpensItsWindowAndReportsAMissingDatabaseItself(ManagedDrillDownType type, string file, Type window, string reportTitle)
        {
            // The defaults are the opposite of the expected values, so an action that never ran
            // fails the assertions.
            int buttons = 0;
            bool colorShown = true, viewShown = false;
            using (var driver = new WindowDriver(w =>
            {
                var toolbar = WindowDriver.Field<ToolStrip>(w, "tbMain");
                buttons = toolbar.Items.Count;
                colorShown = toolbar.Items[4].Visible;
                viewShown = WindowDriver.Field<GridControl>(w, "gridControl1").MainView != null;
                w.Close();
            }))
            {
                // Nothing listens on the port FreePort returns, so the connection fails, yet
                // ShowDrillDown must still return true.
                Assert.True(DrillDownFacade.ShowDrillDown(WindowDriver.SampleAt(file, "127.0.0.1," + WindowDriver.FreePort()), IntPtr.Zero, type));

                Assert.IsType(window, driver.Window);
                // The caption must end with " : " and the report title.
                Assert.EndsWith(" : " + reportTitle, driver.WindowText);
                Assert.Equal(5, buttons);
                // Toolbar item 4 exists but must be hidden.
                Assert.False(colorShown);
                Assert.True(viewShown);
                Assert.Contains(driver.Messages, m => m.Contains("SQL Server"));
            }
        }

        [Fact]
        public void AMissingFileOrElementBehavesAsEachWindowSays()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // For a missing file, Activities returns false while Revenue and Expenditures throws;
            // the test pins both.
            Assert.False(DrillDownFacade.ShowDrillDown(missing, IntPtr.Zero, ManagedDrillDownType.Activities));
            Assert.Throws<FileNotFoundException>(() => DrillDownFacade.ShowDrillDown(missing, IntPtr.Zero, ManagedDrillDownType.RevenueAndExpenditures));

            var partial = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // A file with only a Server element: Activities again returns false, and the balance
            // sheet throws NullReferenceException.
            File.WriteAllText(partial, "<DrillDown><Server>127.0.0.1</Server></DrillDown>");
            Assert.False(DrillDownFacade.ShowDrillDown(partial, IntPtr.Zero, ManagedDrillDownType.Activities));
            Assert.Throws<NullReferenceException>(() => DrillDownFacade.ShowDrillDown(partial, IntPtr.Zero, ManagedDrillDownType.BalSheet));
        }

        [Fact]
        public void TheCloseButtonAndCtrlLCloseTheWindow()
        {
            using (var driver = new WindowDriver(w => WindowDriver.Field<Button>(w, "btnClose").PerformClick()))
            {
                // The sample is used as is, with its own Server value.
                DrillDownFacade.ShowDrillDown(WindowDriver.Sample("SRE.xml"), IntPtr.Zero, ManagedDrillDownType.RevenueAndExpenditures);
                Assert.False(driver.Window.Visible);
            }

            using (var driver = new WindowDriver(w =>
            {
                var grid = WindowDriver.Field<GridControl>(w, "gridControl1");
                // Ctrl+L goes straight to the grid's protected OnKeyDown.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new KeyEventArgs(Keys.Control | Keys.L) });
            }))
            {
                DrillDownFacade.ShowDrillDown(WindowDriver.Sample("TBNorm.xml"), IntPtr.Zero, ManagedDrillDownType.TBNormal);
                Assert.False(driver.Window.Visible);
            }
        }

        [Fact]
        public void TheColumnMenuLeavesOutTheRemovedItems()
        {
            var grid = new GridControl();
            var view = new GridView();
            grid.MainView = view;
            var table = new System.Data.DataTable("Level1");
            table.Columns.Add("Title");
            grid.DataSource = table.DefaultView;
            view.PopulateColumns();

            // true builds the menu for a top-level view and keeps the grouping items; false builds
            // it for a detail view, which keeps only sorting.
            var top = new DRARIVELGridColumnMenu(true, view);
            top.Init(view.Columns["Title"]);
            // Items are read by index so the captions come out in menu order.
            var topItems = Enumerable.Range(0, top.Items.Count).Select(i => top.Items[i].Caption).ToList();
            Assert.Equal(new[] { "Sort Ascending", "Sort Descending", "Group By This Column", "UnGroup" }, topItems);

            var detail = new DRARIVELGridColumnMenu(false, view);
            detail.Init(view.Columns["Title"]);
            Assert.Equal(new[] { "Sort Ascending", "Sort Descending" }, Enumerable.Range(0, detail.Items.Count).Select(i => detail.Items[i].Caption));
        }
    }
}
