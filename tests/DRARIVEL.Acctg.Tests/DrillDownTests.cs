/*
 * Opens each drill-down window against the StandIn database and walks or inspects its grid from
 * inside the modal loop through WindowDriver. Drill copies a sample settings file pointed at the
 * server and opens the window. Once the window is up, Drill runs Walk and then the test's own
 * action, and closes the window. Walk records each level's table name and row count as it goes
 * down with the Right key, so the tests compare those lists and the messages the driver caught.
 * Click and Key call protected ToolStrip and Control handlers through reflection, so no real input
 * is needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.MIPSMO;
using DRARIVEL.Acctg.Mswfin.Common;
using Xunit;

namespace DRARIVEL.Acctg.Tests
{
    /// <summary>
    /// xUnit builds one StandInFixture for this class, so every test here shares one server
    /// process.
    /// </summary>
    public class DrillDownTests : IClassFixture<StandInFixture>
    {
        private readonly StandIn standIn;

        public DrillDownTests(StandInFixture fixture) => standIn = fixture.StandIn;

        /// <summary>A click on a toolbar button, as the ToolStrip reports it.</summary>
        public static void Click(ToolStrip toolbar, int index) =>
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(toolbar, new object[] { new ToolStripItemClickedEventArgs(toolbar.Items[index]) });

        /// <summary>
        /// Calls the protected Control.OnKeyDown through reflection, so the grid's KeyDown handling
        /// runs as it would for a real key press.
        /// </summary>
        public static void Key(GridControl grid, Keys key) =>
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(key) });

        /// <summary>
        /// Opens the window, then goes down with Right from the first data row of each level that
        /// has a level below it, as far as the levels go; returns the tables of the levels reached
        /// and their row counts.
        /// </summary>
        private (List<string> Levels, WindowDriver Driver) Drill(ManagedDrillDownType type, string file, Action<Form, GridControl> more = null, string element = null, string value = null)
        {
            // Filled from inside the window's action; the window is modal, so the list is complete
            // by the time ShowDrillDown returns.
            var levels = new List<string>();
            var driver = new WindowDriver(w =>
            {
                try
                {
                    Walk(w, levels);
                    more?.Invoke(w, WindowDriver.Field<GridControl>(w, "gridControl1"));
                }
                catch (Exception e)
                {
                    // An error is recorded as a level entry, so a failing walk shows up in the
                    // level assertion. The inner exception is preferred because reflection calls
                    // such as Key wrap handler exceptions.
                    levels.Add(e.InnerException?.Message ?? e.Message);
                }
                finally
                {
                    // Closing in finally ends the modal loop, so ShowDrillDown returns even when
                    // the walk or the action failed.
                    w.Close();
                }
            });
            // Disposing stops the driver's timer once ShowDrillDown has returned.
            using (driver)
            {
                DrillDownFacade.ShowDrillDown(WindowDriver.SampleAt(file, standIn.Server, element, value), IntPtr.Zero, type);
            }
            // The driver comes back disposed, but its Messages, Previews and Window can still be
            // read.
            return (levels, driver);
        }

        private static void Walk(Form w, List<string> levels)
        {
            var grid = WindowDriver.Field<GridControl>(w, "gridControl1");
            // Six levels at most, so a view that keeps opening detail views cannot loop forever.
            for (var depth = 0; depth < 6; depth++)
            {
                var view = (GridView)grid.FocusedView;
                // The walk ends at a focused view that is not bound to a DataView.
                var table = (view.DataSource as DataView)?.Table;
                if (table == null)
                    break;
                levels.Add(table.TableName + ":" + table.Rows.Count);
                // Rows are tried in order until Right moves the focus into a detail view; a row
                // without children leaves FocusedView as it is, and the next row is tried. For
                // example, if the first two data rows have no children and the third has, Right is
                // pressed three times.
                for (var i = 0; grid.FocusedView == view && view.GetVisibleRowHandle(i) != GridControl.InvalidRowHandle; i++)
                {
                    // Negative handles are group rows, which are skipped so that only data rows
                    // are pressed.
                    if (view.GetVisibleRowHandle(i) < 0)
                        continue;
                    view.FocusedRowHandle = view.GetVisibleRowHandle(i);
                    Key(grid, Keys.Right);
                }
                // No row opened a detail view, so this is the deepest level.
                if (grid.FocusedView == view)
                    break;
            }
        }

        [Fact]
        public void RevenueAndExpendituresDrillsDownToTheTransactions()
        {
            var (levels, driver) = Drill(ManagedDrillDownType.RevenueAndExpenditures, "SRE.xml");
            // Messages lists every message box or exception dialog the driver closed, so it must
            // be empty for a clean run.
            Assert.Empty(driver.Messages);
            Assert.Equal(new[] { "Level1:4", "Level2:2", "Level3:3", "Level4:1", "Level5:2" }, levels);
        }

        [Fact]
        public void TheBalanceSheetDrillsDownToTheTransactions()
        {
            var (levels, driver) = Drill(ManagedDrillDownType.BalSheet, "BalSheet.xml");
            Assert.Empty(driver.Messages);
            Assert.Equal(new[] { "Level1:4", "Level2:1", "Level3:2", "Level4:6", "Level5:2" }, levels);
        }

        [Theory]
        [InlineData(ManagedDrillDownType.TBNormal, "TBNorm.xml")]
        [InlineData(ManagedDrillDownType.AllocTBNormal, "AllocTBNorm.xml")]
        public void TheTrialBalanceDrillsDownToTheTransactions(ManagedDrillDownType type, string file)
        {
            var (levels, driver) = Drill(type, file);
            Assert.Empty(driver.Messages);
            // The trial balance goes from Level1 straight to Level4, so only three levels are
            // recorded.
            Assert.Equal(new[] { "Level1:10", "Level4:6", "Level5:2" }, levels);
        }

        [Fact]
        public void ASegmentListWithAnEmptyPieceStillDrillsDown()
        {
            // The trailing comma leaves an empty last piece in the code list; the levels must
            // still match the plain balance sheet run.
            var (levels, driver) = Drill(ManagedDrillDownType.BalSheet, "BalSheet.xml", element: "TempTblCode", value: "Code_1,");
            Assert.Empty(driver.Messages);
            Assert.Equal(new[] { "Level1:4", "Level2:1", "Level3:2", "Level4:6", "Level5:2" }, levels);
        }

        [Fact]
        public void TheActivitiesDrillDownToTheDocuments()
        {
            var (levels, driver) = Drill(ManagedDrillDownType.Activities, "SA.xml");
            Assert.Empty(driver.Messages);
            Assert.Equal(new[] { "Level1:4", "Level2:2", "Level3:3", "Level4:1" }, levels);
        }

        /// <summary>
        /// Expands every row of every level: the documents that a row of the level above them opens
        /// add up to that row's amount, whatever its period.
        /// </summary>
        [Theory]
        [InlineData(ManagedDrillDownType.RevenueAndExpenditures, "SRE.xml", "Level3", "Amount")]
        [InlineData(ManagedDrillDownType.BalSheet, "BalSheet.xml", "Level3", "Amount")]
        [InlineData(ManagedDrillDownType.Activities, "SA.xml", "Level3", "Amount")]
        [InlineData(ManagedDrillDownType.TBNormal, "TBNorm.xml", "Level1", "CurEndBal")]
        public void TheDocumentsOfEveryRowAddUpToItsAmount(ManagedDrillDownType type, string file, string documentParent, string amountColumn)
        {
            // Each pair holds a row of the documentParent level and the summed Applied Amount of
            // its documents; a row without a detail view counts as 0.
            var pairs = new List<(decimal Amount, decimal Documents)>();
            void Open(GridView view)
            {
                var table = ((DataView)view.DataSource).Table;
                for (var handle = 0; handle < table.Rows.Count; handle++)
                {
                    view.SetMasterRowExpanded(handle, true);
                    var detail = view.GetDetailView(handle, 0) as GridView;
                    // Only the named level is compared; levels above it are opened recursively, so
                    // every row at every depth is reached.
                    if (table.TableName == documentParent)
                        pairs.Add((Convert.ToDecimal(view.GetDataRow(handle)[amountColumn]),
                            detail == null ? 0m : ((DataView)detail.DataSource).Table.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["Applied Amount"]))));
                    else if (detail != null)
                        Open(detail);
                }
            }

            var (_, driver) = Drill(type, file, (w, grid) => Open((GridView)grid.MainView));
            Assert.Empty(driver.Messages);
            // At least one row must have documents, so the test cannot pass on pairs that are all
            // 0 against 0.
            Assert.Contains(pairs, p => p.Documents != 0);
            Assert.All(pairs, p => Assert.Equal(p.Amount, p.Documents));
        }

        [Fact]
        public void ResetCollapseAndPrintWorkOnTheDrilledGrid()
        {
            object before = null, after = null;
            bool expandedAfterCollapse = true, groupAfterCollapse = true, groupAfterReset = false;
            var (levels, driver) = Drill(ManagedDrillDownType.RevenueAndExpenditures, "SRE.xml", (w, grid) =>
            {
                var toolbar = WindowDriver.Field<ToolStrip>(w, "tbMain");
                var view = (GridView)grid.MainView;
                // Toolbar item 3 collapses: afterwards none of the first four master rows may be
                // expanded, and neither may group row handle -1.
                Click(toolbar, 3);
                expandedAfterCollapse = Enumerable.Range(0, 4).Any(view.GetMasterRowExpanded);
                groupAfterCollapse = view.GetRowExpanded(-1);
                before = grid.DataSource;
                // Item 1 resets: the grid must get a new DataView with four rows, and group row -1
                // must be expanded again.
                Click(toolbar, 1);
                after = grid.DataSource;
                groupAfterReset = view.GetRowExpanded(-1);
                // Item 0 prints; the driver closes the preview and counts it in Previews.
                Click(toolbar, 0);
            });
            Assert.Equal(5, levels.Count);
            Assert.False(expandedAfterCollapse);
            Assert.False(groupAfterCollapse);
            Assert.NotSame(before, after);
            Assert.Equal(4, ((DataView)after).Count);
            Assert.True(groupAfterReset);
            Assert.Equal(1, driver.Previews);
        }

        [Fact]
        public void AProcedureErrorIsShownAndTheWindowStaysUsable()
        {
            // The added condition names a column that the procedure cannot find, so an error box
            // must appear and no level is recorded.
            var (levels, driver) = Drill(ManagedDrillDownType.BalSheet, "BalSheet.xml", element: "DLGrpWhere", value: " AND sUnknownColumn = 1");
            Assert.Contains(driver.Messages, m => m.Contains("no such column: sUnknownColumn"));
            Assert.Empty(levels);
            Assert.False(driver.Window.Visible);
        }

        [Fact]
        public void LevelOneRoundsWhenAskedAndHidesTheDrillColumns()
        {
            DataView data = null;
            GridView shown = null;
            Drill(ManagedDrillDownType.RevenueAndExpenditures, "SRE.xml", (w, grid) =>
            {
                data = (DataView)grid.DataSource;
                shown = (GridView)grid.MainView;
            }, "RoundVal", "1");
            // With RoundVal set to 1, the Grant Fund expenditures row must hold the rounded 18750
            // in CurPrdAct.
            var grantExpenditures = data.Cast<DataRowView>().Single(r => (string)r["Fund"] == "Grant Fund" && (string)r["Title"] == "Expenditures");
            Assert.Equal(18750m, grantExpenditures["CurPrdAct"]);
            Assert.Equal("N0", shown.Columns["CurPrdAct"].DisplayFormat.FormatString);
            // Only these four columns stay visible, in this order; Fund and Title are also
            // grouped, Fund first.
            Assert.Equal(new[] { "Fund", "Title", "CurPrdAct", "CurYrAct" }, shown.Columns.Where(c => c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).Select(c => c.FieldName));
            Assert.Equal(0, shown.Columns["Fund"].GroupIndex);
            Assert.Equal(1, shown.Columns["Title"].GroupIndex);
        }

        [Fact]
        public void TheTrialBalanceShowsWholeNumbersWhenRounding()
        {
            GridView shown = null;
            Drill(ManagedDrillDownType.TBNormal, "TBNorm.xml", (w, grid) => shown = (GridView)grid.MainView, "RoundVal", "1");
            Assert.Equal("N0", shown.Columns["CurEndBal"].DisplayFormat.FormatString);
        }
    }

    /// <summary>
    /// Starts one StandIn for a test class and kills its process when the class is done.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public StandIn StandIn { get; } = new StandIn();
        public void Dispose() => StandIn.Dispose();
    }
}
