using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DRARIVEL.Acctg.MIPSMO;
using DRARIVEL.Acctg.Mswfin.Common;
using Xunit;

namespace DRARIVEL.Acctg.Tests
{
    public class DrillDownTests : IClassFixture<StandInFixture>
    {
        private readonly StandIn standIn;

        public DrillDownTests(StandInFixture fixture) => standIn = fixture.StandIn;

        public static void Key(GridControl grid, Keys key) =>
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(key) });

        /// <summary>
        /// Opens the window, then goes down with Right from the first data row of each level, as
        /// far as the levels go; returns the tables of the levels reached and their row counts.
        /// </summary>
        private (List<string> Levels, WindowDriver Driver) Drill(ManagedDrillDownType type, string file, Action<Form, GridControl> more = null)
        {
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
                    levels.Add(e.InnerException?.Message ?? e.Message);
                }
                finally
                {
                    w.Close();
                }
            });
            using (driver)
            {
                DrillDownFacade.ShowDrillDown(WindowDriver.SampleAt(file, standIn.Server), IntPtr.Zero, type);
            }
            return (levels, driver);
        }

        private static void Walk(Form w, List<string> levels)
        {
                var grid = WindowDriver.Field<GridControl>(w, "gridControl1");
                for (var depth = 0; depth < 6; depth++)
                {
                    var view = (GridView)grid.FocusedView;
                    var table = (view.DataSource as DataView)?.Table;
                    if (table == null)
                        break;
                    levels.Add(table.TableName + ":" + table.Rows.Count);
                    var handle = 0;
                    for (var i = 0; view.GetVisibleRowHandle(i) != GridControl.InvalidRowHandle; i++)
                    {
                        handle = view.GetVisibleRowHandle(i);
                        if (handle >= 0)
                            break;
                    }
                    view.FocusedRowHandle = handle;
                    Key(grid, Keys.Right);
                    if (grid.FocusedView == view)
                        break;
                }
        }

        [Fact]
        public void RevenueAndExpendituresDrillsDownToTheTransactions()
        {
            var (levels, driver) = Drill(ManagedDrillDownType.RevenueAndExpenditures, "SRE.xml");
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
            Assert.Equal(new[] { "Level1:10", "Level4:3", "Level5:2" }, levels);
        }

        [Fact]
        public void TheActivitiesDrillDownToTheDocuments()
        {
            var (levels, driver) = Drill(ManagedDrillDownType.Activities, "SA.xml");
            Assert.Empty(driver.Messages);
            Assert.Equal(new[] { "Level1:4", "Level2:2", "Level3:3", "Level4:1" }, levels);
        }
    }

    public sealed class StandInFixture : IDisposable
    {
        public StandIn StandIn { get; } = new StandIn();
        public void Dispose() => StandIn.Dispose();
    }
}
