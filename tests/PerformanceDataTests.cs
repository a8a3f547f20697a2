/*
 * Checks PerformanceData without any window. Fed pushes tasks through Update as the pipe would,
 * GetModel returns the rows of one level, and Names sorts those rows' names so the assertions do
 * not depend on row order. The theory writes object graphs with an unrestricted BinaryFormatter,
 * then reads them back through PipeServer's non-public binder, which it finds by reflection, to
 * pin down which types the pipe lets through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using PerformanceCommon;
using Xunit;

namespace PerformanceWindow.Tests
{
    /// <summary>
    /// The rules the tree rests on: sums, shares, pruning, and what the pipe accepts.
    /// </summary>
    public class PerformanceDataTests
    {
        private static PerformanceData Fed(params ATData[] tasks)
        {
            PerformanceData data = new PerformanceData();
            foreach (ATData task in tasks)
                data.Update(task);
            return data;
        }

        private static List<string> Names(ArrayList model)
        {
            List<string> names = new List<string>();
            foreach (PerformanceItem item in model)
                names.Add(item.Name);
            names.Sort();
            return names;
        }

        /// <summary>
        /// Window.Task gives each task 100 calls, a max exec time of 20 and the load passed in. A
        /// and B share chart C1, so the chart and D1 get 100 + 50 = 150 calls, a max of 20 + 20 =
        /// 40 and a load of 1 + 3 = 4. Shares are taken of the whole load, 1 + 3 + 4 = 8: D1 and C1
        /// get 4 / 8 = 0.5, and B gets 3 / 8 = 0.375.
        /// </summary>
        [Fact]
        public void ParentsSumTheirChildrenAndSharesAreOfTheWholeLoad()
        {
            ATData b = Window.Task("D1", "W1", "C1", 1, "B", 3);
            b.TotalCalls = 50;
            PerformanceData data = Fed(Window.Task("D1", "W1", "C1", 1, "A", 1), b, Window.Task("D2", "W2", "C2", 2, "C", 4));

            data.GetModel(ViewLevel.Desktop);
            DesktopPerformanceItem d1 = data.GetModel(ViewLevel.Desktop).Cast<DesktopPerformanceItem>().Single(desktop => desktop.Name == "D1");
            AppPerformanceItem chart = (AppPerformanceItem)((WorkspacePerformanceItem)d1.Workspaces[0]).Apps[0];

            Assert.Equal(150, chart.TotalCalls);
            Assert.Equal(150, d1.TotalCalls);
            Assert.Equal(40, d1.MaxExecTime);
            Assert.Equal(4.0, d1.Load);
            Assert.Equal(0.5, d1.Percent);
            Assert.Equal(0.5, chart.Percent);
            Assert.Equal(0.375, chart.Ats.Find(at => at.Name == "B").Percent);
        }

        /// <summary>
        /// A and B sit in different charts under D1/W1, and C is alone under D2/W2/C3. Removing B
        /// empties C2, so that chart leaves the list. Removing C empties C3, W2 and D2, so only W1
        /// and D1 are left.
        /// </summary>
        [Fact]
        public void ARemovedTaskTakesItsEmptyChartWorkspaceAndDesktopWithIt()
        {
            ATData b = Window.Task("D1", "W1", "C2", 2, "B", 1);
            ATData c = Window.Task("D2", "W2", "C3", 3, "C", 1);
            PerformanceData data = Fed(Window.Task("D1", "W1", "C1", 1, "A", 1), b, c);
            data.GetModel(ViewLevel.Desktop);

            data.Update(Window.Removal(b));
            Assert.Equal(new[] { "C1", "C3" }, Names(data.GetModel(ViewLevel.Charting)));

            data.Update(Window.Removal(c));
            Assert.Equal(new[] { "W1" }, Names(data.GetModel(ViewLevel.Workspace)));
            Assert.Equal(new[] { "D1" }, Names(data.GetModel(ViewLevel.Desktop)));
        }

        /// <summary>
        /// The method that the Func&lt;int&gt; case wraps; the binder must refuse the delegate.
        /// </summary>
        private static int Answer()
        {
            return 42;
        }

        public static IEnumerable<object[]> Graphs()
        {
            yield return new object[] { new ATData(), true };
            yield return new object[] { new List<ATData> { new ATData() }, true };
            yield return new object[] { new StringBuilder("System.Text"), false };
            yield return new object[] { new Uri("http://localhost/"), false };
            yield return new object[] { new List<StringBuilder>(), false };
            yield return new object[] { new Func<int>(Answer), false };
        }

        [Theory]
        [MemberData(nameof(Graphs))]
        public void ThePipeTakesOnlyTasksAndMscorlibsSystemTypes(object graph, bool allowed)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, graph);
            // Rewinds the stream so Deserialize reads the graph from its start.
            stream.Position = 0;
            BinaryFormatter formatter = new BinaryFormatter();
            // Creates the binder through its non-public constructor. If ATDataBinder is renamed,
            // moved or made public, GetNestedType returns null and this line throws before any
            // assertion runs.
            formatter.Binder = (SerializationBinder)Activator.CreateInstance(typeof(PipeServer).GetNestedType("ATDataBinder", BindingFlags.NonPublic), true);

            if (allowed)
                Assert.IsType(graph.GetType(), formatter.Deserialize(stream));
            else
                Assert.Throws<SerializationException>(() => formatter.Deserialize(stream));
        }
    }
}
