using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using BrightIdeasSoftware;
using PerformanceCommon;
using Xunit;

namespace PerformanceWindow.Tests
{
    [CollectionDefinition("Window")]
    public class WindowCollection : ICollectionFixture<Window>
    {
    }

    /// <summary>
    /// One MainForm for all the window's tests, run on a thread of its own as Program.Main runs
    /// it, since every form's pipe server stays on elum_pipe. The host stand-in's lines go to a
    /// file. Tasks are sent over one connection, so a test's removals reach the window before
    /// the next test's tasks.
    /// </summary>
    public class Window : IDisposable
    {
        [DllImport("libc")]
        private static extern int dup2(int oldfd, int newfd);

        private readonly string _hostLogPath = Path.GetTempFileName();
        private readonly FileStream _hostLog;
        private readonly List<NamedPipeClientStream> _clients = new List<NamedPipeClientStream>();
        private NamedPipeClientStream _client;

        public MainForm Form;
        public TreeListView Tree;
        public ObjectListView Levels;

        public Window()
        {
            _hostLog = new FileStream(_hostLogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            dup2(_hostLog.SafeFileHandle.DangerousGetHandle().ToInt32(), 1);

            ManualResetEvent shown = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                Form = new MainForm();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.WaitOne(30000));
            Tree = (TreeListView)Form.Controls.Find("treeView", true)[0];
            Levels = (ObjectListView)Form.Controls.Find("ListViewLevels", true)[0];
        }

        public void Dispose()
        {
            Run(() => Form.Close());
        }

        public T Run<T>(Func<T> function)
        {
            return (T)Form.Invoke(function);
        }

        public void Run(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// Waits, through the timer's ticks, until the condition holds.
        /// </summary>
        public void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 15000, "timed out");
                Thread.Sleep(100);
            }
        }

        public string HostLog
        {
            get
            {
                using (StreamReader reader = new StreamReader(new FileStream(_hostLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A new client of elum_pipe. It stays connected: under Mono the server's loop goes on
        /// after a client leaves.
        /// </summary>
        public NamedPipeClientStream Connect()
        {
            NamedPipeClientStream client = new NamedPipeClientStream(".", "elum_pipe", PipeDirection.Out);
            client.Connect(10000);
            _clients.Add(client);
            return client;
        }

        public void Send(NamedPipeClientStream client, params ATData[] tasks)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            foreach (ATData task in tasks)
                formatter.Serialize(client, task);
            client.Flush();
        }

        public void Send(params ATData[] tasks)
        {
            if (_client == null)
                _client = Connect();
            Send(_client, tasks);
        }

        public static ATData Removal(ATData task)
        {
            ATData removal = new ATData();
            removal.Key = task.Key;
            removal.Reason = Reason.RemoveAt;
            return removal;
        }

        public void Remove(params ATData[] tasks)
        {
            foreach (ATData task in tasks)
                Send(Removal(task));
        }

        public static ATData Task(string desktop, string workspace, string chart, int chartId, string name, double load)
        {
            ATData task = new ATData();
            task.Key = Guid.NewGuid();
            task.Desktop = desktop;
            task.Workspace = workspace;
            task.App = chart;
            task.AppIdentifier = chartId;
            task.Name = name;
            task.StrategyNames = name + " LE, " + name + " SE";
            task.AvgExecTime = 10;
            task.MaxExecTime = 20;
            task.TotalExecTime = 1000;
            task.AvgCalls = 1;
            task.MaxCalls = 2;
            task.TotalCalls = 100;
            task.Load = load;
            return task;
        }

        /// <summary>
        /// The tree's rows as it shows them: each row's cells by column header.
        /// </summary>
        public List<Dictionary<string, string>> Rows()
        {
            return Run(() =>
            {
                List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
                for (int i = 0; i < Tree.Items.Count; i++)
                {
                    Dictionary<string, string> cells = new Dictionary<string, string>();
                    for (int column = 0; column < Tree.Columns.Count; column++)
                        cells[Tree.Columns[column].Text] = Tree.Items[i].SubItems[column].Text;
                    rows.Add(cells);
                }
                return rows;
            });
        }

        /// <summary>
        /// The tree's column headers, from left to right.
        /// </summary>
        public List<string> Headers()
        {
            return Run(() =>
            {
                string[] headers = new string[Tree.Columns.Count];
                foreach (ColumnHeader column in Tree.Columns)
                    headers[column.DisplayIndex] = column.Text;
                return new List<string>(headers);
            });
        }

        public Dictionary<string, string> Row(string column, string name)
        {
            return Rows().Find(row => row[column] == name);
        }

        /// <summary>
        /// Chooses a level in the left list and waits for the tick that shows it.
        /// </summary>
        public void SetLevel(ViewLevel level, string nameHeader)
        {
            Run(() => Levels.SelectedIndex = (int)level);
            Until(() => Run(() => Tree.Columns[0].Text) == nameHeader);
        }

        public ToolStripMenuItem MenuItem(params string[] path)
        {
            ToolStripItemCollection items = Tree.ContextMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                foreach (ToolStripItem candidate in items)
                {
                    if (candidate.Text == text)
                        item = (ToolStripMenuItem)candidate;
                }
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// Moves the real pointer to a point of the control, then does what xdotool is told.
        /// </summary>
        public void Pointer(Control control, Point point, string then)
        {
            Point screen = Run(() => control.PointToScreen(point));
            ProcessStartInfo start = new ProcessStartInfo("xdotool", "mousemove 0 0 mousemove " + screen.X + " " + screen.Y + " " + then);
            start.UseShellExecute = false;
            Process.Start(start).WaitForExit();
        }
    }
}
