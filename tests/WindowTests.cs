/*
 * Drives one shared MainForm through the Window fixture. Tasks go over elum_pipe, and Until polls
 * every 100 ms, for at most 15 s, until the timer's tick shows them. Rows are read back as
 * header-to-text dictionaries, and the real pointer is moved with xdotool. UI objects are touched
 * only inside Run, which invokes on the form's thread. The form and its data outlive each test, so
 * each test that sends tasks removes them in a finally block and uses desktop names of its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrightIdeasSoftware;
using PerformanceCommon;
using Xunit;

namespace PerformanceWindow.Tests
{
    /// <summary>
    /// What the window does, through a real MainForm, tasks sent over elum_pipe and the
    /// timer's ticks. Each test leaves the level, the menus and the data as it found them.
    /// </summary>
    [Collection("Window")]
    public class WindowTests
    {
        private readonly Window _window;

        public WindowTests(Window window)
        {
            _window = window;
        }

        /// <summary>
        /// Returns one cell of the row whose Desktop column holds the name. It gives null while
        /// that row is absent, so Until can poll before the task has arrived.
        /// </summary>
        private string Cell(string desktop, string column)
        {
            Dictionary<string, string> row = _window.Row("Desktop", desktop);
            return (row == null) ? null : row[column];
        }

        /// <summary>
        /// Gets the screen rectangle of the first row with that name. The row must already be
        /// shown: a missing row gives index -1, and GetItemRect throws on it.
        /// </summary>
        private Rectangle RowBounds(string column, string name)
        {
            int index = _window.Rows().FindIndex(row => row[column] == name);
            return _window.Run(() => _window.Tree.GetItemRect(index));
        }

        /// <summary>
        /// Despite the name, this is not the centre: the point is 40 pixels in from the left edge
        /// and halfway down.
        /// </summary>
        private static Point Middle(Rectangle bounds)
        {
            return new Point(bounds.X + 40, bounds.Y + bounds.Height / 2);
        }

        [Fact]
        public void StartShowsTheLevelsAndTheDesktopColumnsAndTellsTheHost()
        {
            List<string> levels = _window.Run(() =>
            {
                List<string> texts = new List<string>();
                for (int i = 0; i < _window.Levels.Items.Count; i++)
                    texts.Add(_window.Levels.Items[i].Text);
                return texts;
            });

            Assert.Equal(new[] { "Desktop", "Workspace", "Chart Analysis", "Analysis Technique" }, levels);
            Assert.Equal(0, _window.Run(() => _window.Levels.SelectedIndex));
            Assert.Equal(new[] { "Desktop", "Calc Distribution", "Avg Exec Time (microsec)", "Max Exec Time (microsec)", "Total Exec Time", "Avg Calls (per sec)", "Max Calls (per sec)", "Total Calls" }, _window.Headers());
            // The host's line is read from the fixture's captured standard output.
            Assert.Contains("host: the performance window runs", _window.HostLog);
        }

        [Fact]
        public void TasksFromThePipeAreAddedReplacedAndRemoved()
        {
            // Window.Task gives every task 100 calls, and all three share one desktop, so Total
            // Calls is their sum. It reads 200 for first and second, then 250 once first comes
            // again with the same Key and 150 calls, because an update replaces rather than adds.
            // It drops to 150 after second is removed and reaches 157 when third arrives over a
            // second connection.
            ATData first = Window.Task("Pipe desktop", "W", "C", 1, "A", 1);
            ATData second = Window.Task("Pipe desktop", "W", "C", 1, "B", 1);
            ATData third = Window.Task("Pipe desktop", "W", "C", 1, "C", 1);
            try
            {
                _window.Send(first, second);
                _window.Until(() => Cell("Pipe desktop", "Total Calls") == "200");

                first.TotalCalls = 150;
                _window.Send(first);
                _window.Until(() => Cell("Pipe desktop", "Total Calls") == "250");

                _window.Remove(second);
                _window.Until(() => Cell("Pipe desktop", "Total Calls") == "150");

                // A second host connection while the first stays open.
                third.TotalCalls = 7;
                _window.Send(_window.Connect(), third);
                _window.Until(() => Cell("Pipe desktop", "Total Calls") == "157");
            }
            finally
            {
                // Removes all three tasks whichever step failed.
                _window.Remove(first, second, third);
            }
        }

        [Fact]
        public void TheTreeSumsFormatsColoursAndKeepsOpenRowsAndTheSelection()
        {
            // Loads of 3 + 1 on Tree one and 12 on Tree two give a total of 16, so the shares are
            // 4 / 16 = 25% and 12 / 16 = 75%. The two exec-time totals add up to 3,723,004,000,
            // which the desktop shows as 1:2:3:4: 1 h 2 min 3 s 4 ms, counted in microseconds.
            ATData a = Window.Task("Tree one", "Tree first", "C1", 1, "A", 3);
            ATData b = Window.Task("Tree one", "Tree second", "C2", 2, "B", 1);
            ATData c = Window.Task("Tree two", "Tree third", "C3", 3, "C", 12);
            a.TotalExecTime = 3600000000;
            b.TotalExecTime = 123004000;
            try
            {
                _window.Send(a, b, c);
                _window.Until(() => Cell("Tree two", "Total Calls") == "100" && Cell("Tree one", "Total Calls") == "200");

                Dictionary<string, string> one = _window.Row("Desktop", "Tree one");
                // Each task's Avg Exec Time is 10, and the desktop shows the sum of its two tasks,
                // 20.
                Assert.Equal("20", one["Avg Exec Time (microsec)"]);
                Assert.Equal("1:2:3:4", one["Total Exec Time"]);
                // The expected text uses the current culture's P format rather than a literal,
                // because separators and spacing differ by culture.
                Assert.Equal(String.Format("{0:P}", 0.25), one["Calc Distribution"]);
                Assert.Equal(String.Format("{0:P}", 0.75), Cell("Tree two", "Calc Distribution"));

                // The user opens the desktop with a double click, which also selects it.
                _window.Pointer(_window.Tree, Middle(RowBounds("Desktop", "Tree one")), "click --repeat 2 1");
                _window.Until(() => _window.Row("Desktop", "Tree first") != null);
                int workspace = _window.Rows().FindIndex(row => row["Desktop"] == "Tree second");
                Assert.Equal(Color.FromArgb(200, 200, 200), _window.Run(() => _window.Tree.Items[workspace].BackColor));
                int desktop = _window.Rows().FindIndex(row => row["Desktop"] == "Tree one");
                Assert.Equal(Color.FromArgb(40, 40, 40), _window.Run(() => _window.Tree.Items[desktop].BackColor));

                // Raising a to 500 calls gives Tree one 500 + 100 = 600. After the rebuild, Tree
                // one must still be open, with Tree second shown, and still selected.
                a.TotalCalls = 500;
                _window.Send(a);
                _window.Until(() => Cell("Tree one", "Total Calls") == "600");
                Assert.NotNull(_window.Row("Desktop", "Tree second"));
                Assert.Equal("Tree one", _window.Run(() => ((PerformanceItem)_window.Tree.GetSelectedObject()).Name));
            }
            finally
            {
                _window.Remove(a, b, c);
            }
        }

        [Fact]
        public void ClickingWorkspaceMakesTheWorkspacesTheRoots()
        {
            ATData task = Window.Task("Levels desktop", "Levels workspace", "C", 1, "A", 1);
            try
            {
                _window.Send(task);
                _window.Until(() => _window.Row("Desktop", "Levels desktop") != null);

                // Item 1 of the left list is the Workspace level. A real click on it makes
                // workspaces the roots and moves Desktop to the second column.
                Rectangle workspace = _window.Run(() => _window.Levels.GetItemRect(1));
                _window.Pointer(_window.Levels, Middle(workspace), "click 1");
                _window.Until(() => _window.Headers()[0] == "Workspace");

                Assert.Equal("Desktop", _window.Headers()[1]);
                Assert.Equal("Levels desktop", _window.Row("Workspace", "Levels workspace")["Desktop"]);
            }
            finally
            {
                // Returns to the Desktop level, which the other tests expect, before removing the
                // task.
                _window.SetLevel(ViewLevel.Desktop, "Desktop");
                _window.Remove(task);
            }
        }

        [Fact]
        public void TheColumnsMenuHidesAndShowsColumns()
        {
            ToolStripMenuItem avgCalls = _window.Run(() => _window.MenuItem("Columns", "Avg Calls (per sec)"));
            try
            {
                // A right click at a fixed point of the tree opens its context menu. The test
                // waits for the menu to appear before toggling the item twice: the first click
                // hides Avg Calls and the second shows it again.
                _window.Pointer(_window.Tree, new Point(300, 300), "click 3");
                _window.Until(() => _window.Run(() => _window.Tree.ContextMenuStrip.Visible));
                _window.Run(() => avgCalls.PerformClick());
                _window.Until(() => !_window.Headers().Contains("Avg Calls (per sec)"));
                _window.Run(() => avgCalls.PerformClick());
                _window.Until(() => _window.Headers().Contains("Avg Calls (per sec)"));

                // At the Desktop level neither the Desktop nor the Workspace item is offered. At
                // the Workspace level the Desktop column can be chosen, but the Workspace one
                // still cannot.
                Assert.False(_window.Run(() => _window.MenuItem("Columns", "Desktop").Available));
                Assert.False(_window.Run(() => _window.MenuItem("Columns", "Workspace").Available));
                _window.SetLevel(ViewLevel.Workspace, "Workspace");
                Assert.True(_window.Run(() => _window.MenuItem("Columns", "Desktop").Available));
                Assert.False(_window.Run(() => _window.MenuItem("Columns", "Workspace").Available));
            }
            finally
            {
                _window.Run(() => _window.Tree.ContextMenuStrip.Close());
                // Checks the item again in case the test stopped between its two clicks.
                _window.Run(() => avgCalls.Checked = true);
                _window.SetLevel(ViewLevel.Desktop, "Desktop");
            }
        }

        [Fact]
        public void AlwaysOnTopTogglesTopMost()
        {
            ToolStripMenuItem onTop = _window.Run(() => _window.MenuItem("Preferences", "Always on top"));
            // The window starts on top with the item checked. One click turns both off, and a
            // second click puts TopMost back for later tests.
            Assert.True(_window.Run(() => onTop.Checked && _window.Form.TopMost));

            _window.Run(() => onTop.PerformClick());
            Assert.False(_window.Run(() => onTop.Checked || _window.Form.TopMost));
            _window.Run(() => onTop.PerformClick());
            Assert.True(_window.Run(() => _window.Form.TopMost));
        }

        [Fact]
        public void ExpandAllOpensEveryRowAndCollapseAllClosesThem()
        {
            ATData task = Window.Task("Expand desktop", "Expand workspace", "Expand chart", 1, "Expand task", 1);
            ToolStripMenuItem item = _window.Run(() => _window.MenuItem("Expand all"));
            try
            {
                _window.Send(task);
                _window.Until(() => _window.Row("Desktop", "Expand desktop") != null);

                // Asserted at once, without Until, because the menu click must change the rows
                // before Run returns. Expanding shows the chart and task rows and relabels the
                // item Collapse all.
                _window.Run(() => item.PerformClick());
                Assert.NotNull(_window.Row("Desktop", "Expand task"));
                Assert.NotNull(_window.Row("Desktop", "Expand chart"));
                Assert.Equal("Collapse all", _window.Run(() => item.Text));

                _window.Run(() => item.PerformClick());
                Assert.Null(_window.Row("Desktop", "Expand workspace"));
                Assert.NotNull(_window.Row("Desktop", "Expand desktop"));
                Assert.Equal("Expand all", _window.Run(() => item.Text));
            }
            finally
            {
                // Clicks once more only if the item still reads Collapse all, so the tree ends
                // collapsed.
                if (_window.Run(() => item.Text) != "Expand all")
                    _window.Run(() => item.PerformClick());
                _window.Remove(task);
            }
        }

        [Fact]
        public void HoveringShowsATasksStrategiesAndAColumnsDescription()
        {
            ATData task = Window.Task("Tooltip desktop", "W", "C", 1, "Tooltip task", 1);
            ToolTipShowingEventArgs cell = null;
            ToolTipShowingEventArgs header = null;
            EventHandler<ToolTipShowingEventArgs> onCell = (sender, e) => cell = e;
            EventHandler<ToolTipShowingEventArgs> onHeader = (sender, e) => header = e;
            _window.Run(() => _window.Tree.CellToolTipShowing += onCell);
            _window.Run(() => _window.Tree.HeaderToolTipShowing += onHeader);
            try
            {
                _window.Send(task);
                _window.SetLevel(ViewLevel.AnalysisTechnique, "Analysis Technique");
                _window.Until(() => _window.Row("Analysis Technique", "Tooltip task") != null);

                // An empty xdotool command only moves the pointer. Hovering over the task row must
                // raise a cell tooltip whose text is the task's strategy names and whose model is
                // an ATPerformanceItem.
                _window.Pointer(_window.Tree, Middle(RowBounds("Analysis Technique", "Tooltip task")), "");
                _window.Until(() => cell != null && cell.Text == task.StrategyNames);
                Assert.IsType<ATPerformanceItem>(cell.Model);

                // Adds up the widths of the columns shown left of Calc Distribution, which gives
                // that column's left edge. The pointer then goes 20 pixels in and 5 down, onto its
                // header.
                int left = _window.Run(() =>
                {
                    int x = 0;
                    foreach (ColumnHeader column in _window.Tree.Columns)
                    {
                        if (column.DisplayIndex < _window.Headers().IndexOf("Calc Distribution"))
                            x += column.Width;
                    }
                    return x;
                });
                _window.Pointer(_window.Tree, new Point(left + 20, 5), "");
                _window.Until(() => header != null && header.Text.StartsWith("Percentage of the total"));
                // The header tooltip stays up for 30 seconds, not the 5000 ms that the event
                // arguments start with.
                Assert.Equal(30000, header.AutoPopDelay);
            }
            finally
            {
                // Unhooks the handlers so later tests' tooltips no longer write into this test's
                // variables.
                _window.Run(() => _window.Tree.CellToolTipShowing -= onCell);
                _window.Run(() => _window.Tree.HeaderToolTipShowing -= onHeader);
                _window.SetLevel(ViewLevel.Desktop, "Desktop");
                _window.Remove(task);
            }
        }

        [Fact]
        public void F1AsksTheHostForHelpTopic151055()
        {
            // Clicks the tree to give it focus, then presses F1. The request must reach the host
            // log with that topic and command 0.
            _window.Pointer(_window.Tree, new Point(300, 300), "click 1 key F1");
            _window.Until(() => _window.HostLog.Contains("host: show help topic 151055, command 0"));
        }
    }
}
