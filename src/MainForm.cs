/*
 * Shows live performance statistics as a tree of desktops, workspaces, charts and analysis
 * techniques, read from a shared PerformanceData that a PipeServer fills. A one-second timer asks
 * that data for the model at the current view level, makes it the tree's roots, refreshes each
 * node and rebuilds the list, keeping expanded rows and the selection. The left list sets
 * _viewLevel and raises _viewLevelChanged. Context-menu column toggles also raise that flag.
 * UpdateTreeListColumns acts on the flag at the next tick: it relabels the Name column, shows or
 * hides the Desktop, Workspace and Chart columns, and fixes their display order. Pressing F1 opens
 * native help.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using BrightIdeasSoftware;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PerformanceWindow
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Help map id passed to ClientDisplayHelpURL when F1 is pressed.
		/// </summary>
		private const uint ID_HELP = 151055;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer readDataTimer;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private BrightIdeasSoftware.TreeListView treeView;
		private BrightIdeasSoftware.OLVColumn cName;
		private BrightIdeasSoftware.OLVColumn cAvgExecTime;
		private BrightIdeasSoftware.OLVColumn cMaxExecTime;
		private BrightIdeasSoftware.OLVColumn cTotalExecTime;
		private BrightIdeasSoftware.OLVColumn cAvgCalls;
		private BrightIdeasSoftware.OLVColumn cMaxCalls;
		private BrightIdeasSoftware.OLVColumn cTotalCalls;
		private BrightIdeasSoftware.OLVColumn cWorkspace;
		private BrightIdeasSoftware.OLVColumn cCharting;
		private BrightIdeasSoftware.OLVColumn cLoad;
		private BrightIdeasSoftware.OLVColumn cDesktop;
		private BrightIdeasSoftware.OLVColumn cPercent;

		private PerformanceData _data;
		private PipeServer _pipe;
		/// <summary>
		/// Set from the level list's selected index, so its enum values must match the order in
		/// which InitializeLevels adds the levels: Desktop, Workspace, Charting, AnalysisTechnique.
		/// </summary>
		private ViewLevel _viewLevel;
		/// <summary>
		/// Raised by a level change or a column toggle, and cleared only by UpdateTreeListColumns
		/// after it re-lays out the columns. Starting false means no layout happens until
		/// InitializeLevels raises it.
		/// </summary>
		private bool _viewLevelChanged = false;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem columnsToolStripMenuItem;
		private BrightIdeasSoftware.ObjectListView ListViewLevels;
		private BrightIdeasSoftware.OLVColumn cLevel;
		private ToolStripMenuItem preferencesToolStripMenuItem;
		private ToolStripMenuItem alwaysOnTopToolStripMenuItem;
		private ToolStripMenuItem expandAllToolStripMenuItem;

		/// <summary>
		/// Native export called once, after the pipe server exists. Its result is ignored.
		/// </summary>
		[DllImport("orlib20.dll")]
		private static extern bool NotifyPerformanceWindowRunning();

		[DllImport("PerformanceMonitor.dll")]
		private static extern void ClientDisplayHelpURL(uint nMapid, int nCmd);

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The timer starts enabled at 1000 ms. cLoad is in AllColumns but not in Columns, and
		/// IsVisible is false, so it starts hidden. The tree runs in virtual mode, so its rows come
		/// from Roots and the getters set in InitializeTreeList.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.readDataTimer = new System.Windows.Forms.Timer(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.ListViewLevels = new BrightIdeasSoftware.ObjectListView();
			this.cLevel = new BrightIdeasSoftware.OLVColumn();
			this.panel2 = new System.Windows.Forms.Panel();
			this.treeView = new BrightIdeasSoftware.TreeListView();
			this.cName = new BrightIdeasSoftware.OLVColumn();
			this.cDesktop = new BrightIdeasSoftware.OLVColumn();
			this.cWorkspace = new BrightIdeasSoftware.OLVColumn();
			this.cCharting = new BrightIdeasSoftware.OLVColumn();
			this.cPercent = new BrightIdeasSoftware.OLVColumn();
			this.cLoad = new BrightIdeasSoftware.OLVColumn();
			this.cAvgExecTime = new BrightIdeasSoftware.OLVColumn();
			this.cMaxExecTime = new BrightIdeasSoftware.OLVColumn();
			this.cTotalExecTime = new BrightIdeasSoftware.OLVColumn();
			this.cAvgCalls = new BrightIdeasSoftware.OLVColumn();
			this.cMaxCalls = new BrightIdeasSoftware.OLVColumn();
			this.cTotalCalls = new BrightIdeasSoftware.OLVColumn();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.columnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.alwaysOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ListViewLevels)).BeginInit();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.treeView)).BeginInit();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// readDataTimer
			// 
			this.readDataTimer.Enabled = true;
			this.readDataTimer.Interval = 1000;
			this.readDataTimer.Tick += new System.EventHandler(this.readDataTimer_Tick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.ListViewLevels);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(112, 419);
			this.panel1.TabIndex = 4;
			// 
			// ListViewLevels
			// 
			this.ListViewLevels.AllColumns.Add(this.cLevel);
			this.ListViewLevels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.cLevel});
			this.ListViewLevels.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ListViewLevels.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.ListViewLevels.HideSelection = false;
			this.ListViewLevels.HighlightBackgroundColor = System.Drawing.SystemColors.Window;
			this.ListViewLevels.HighlightForegroundColor = System.Drawing.SystemColors.WindowText;
			this.ListViewLevels.Location = new System.Drawing.Point(0, 0);
			this.ListViewLevels.MultiSelect = false;
			this.ListViewLevels.Name = "ListViewLevels";
			this.ListViewLevels.OwnerDraw = true;
			this.ListViewLevels.OwnerDrawnHeader = true;
			this.ListViewLevels.Scrollable = false;
			this.ListViewLevels.ShowGroups = false;
			this.ListViewLevels.ShowSortIndicators = false;
			this.ListViewLevels.Size = new System.Drawing.Size(112, 419);
			this.ListViewLevels.SortGroupItemsByPrimaryColumn = false;
			this.ListViewLevels.TabIndex = 0;
			this.ListViewLevels.UseCompatibleStateImageBehavior = false;
			this.ListViewLevels.View = System.Windows.Forms.View.Details;
			this.ListViewLevels.SelectedIndexChanged += new System.EventHandler(this.ListViewLevels_SelectedIndexChanged);
			// 
			// cLevel
			// 
			this.cLevel.AspectName = "Level";
			this.cLevel.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cLevel.IsEditable = false;
			this.cLevel.MaximumWidth = 105;
			this.cLevel.MinimumWidth = 105;
			this.cLevel.Text = "            View";
			this.cLevel.Width = 105;
			this.cLevel.WordWrap = true;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.treeView);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(112, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(750, 419);
			this.panel2.TabIndex = 4;
			// 
			// treeView
			// 
			this.treeView.AllColumns.Add(this.cName);
			this.treeView.AllColumns.Add(this.cDesktop);
			this.treeView.AllColumns.Add(this.cWorkspace);
			this.treeView.AllColumns.Add(this.cCharting);
			this.treeView.AllColumns.Add(this.cPercent);
			this.treeView.AllColumns.Add(this.cLoad);
			this.treeView.AllColumns.Add(this.cAvgExecTime);
			this.treeView.AllColumns.Add(this.cMaxExecTime);
			this.treeView.AllColumns.Add(this.cTotalExecTime);
			this.treeView.AllColumns.Add(this.cAvgCalls);
			this.treeView.AllColumns.Add(this.cMaxCalls);
			this.treeView.AllColumns.Add(this.cTotalCalls);
			this.treeView.AllowColumnReorder = true;
			this.treeView.AlternateRowBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
			this.treeView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.cName,
            this.cDesktop,
            this.cWorkspace,
            this.cCharting,
            this.cPercent,
            this.cAvgExecTime,
            this.cMaxExecTime,
            this.cTotalExecTime,
            this.cAvgCalls,
            this.cMaxCalls,
            this.cTotalCalls});
			this.treeView.ContextMenuStrip = this.contextMenu;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.FullRowSelect = true;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.OwnerDraw = true;
			this.treeView.OwnerDrawnHeader = true;
			this.treeView.SelectColumnsMenuStaysOpen = false;
			this.treeView.SelectColumnsOnRightClick = false;
			this.treeView.ShowGroups = false;
			this.treeView.Size = new System.Drawing.Size(750, 419);
			this.treeView.TabIndex = 4;
			this.treeView.UseCompatibleStateImageBehavior = false;
			this.treeView.View = System.Windows.Forms.View.Details;
			this.treeView.VirtualMode = true;
			this.treeView.CellToolTipShowing += new System.EventHandler<BrightIdeasSoftware.ToolTipShowingEventArgs>(this.treeView_CellToolTipShowing);
			this.treeView.FormatRow += new System.EventHandler<BrightIdeasSoftware.FormatRowEventArgs>(this.treeView_FormatRow);
			this.treeView.HeaderToolTipShowing += new System.EventHandler<BrightIdeasSoftware.ToolTipShowingEventArgs>(this.treeView_HeaderToolTipShowing);
			// 
			// cName
			// 
			this.cName.AspectName = "Name";
			this.cName.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cName.IsEditable = false;
			this.cName.Text = "Name";
			this.cName.Width = 120;
			// 
			// cDesktop
			// 
			this.cDesktop.AspectName = "Desktop";
			this.cDesktop.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cDesktop.IsEditable = false;
			this.cDesktop.Text = "Desktop";
			this.cDesktop.Width = 100;
			// 
			// cWorkspace
			// 
			this.cWorkspace.AspectName = "Workspace";
			this.cWorkspace.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cWorkspace.IsEditable = false;
			this.cWorkspace.Text = "Workspace";
			this.cWorkspace.Width = 100;
			// 
			// cCharting
			// 
			this.cCharting.AspectName = "App";
			this.cCharting.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cCharting.IsEditable = false;
			this.cCharting.Text = "Chart";
			this.cCharting.Width = 100;
			// 
			// cPercent
			// 
			this.cPercent.AspectName = "Percent";
			this.cPercent.AspectToStringFormat = "{0:P}";
			this.cPercent.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cPercent.IsEditable = false;
			this.cPercent.Text = "Calc Distribution";
			this.cPercent.Width = 100;
			// 
			// cLoad
			// 
			this.cLoad.AspectName = "Load";
			this.cLoad.AspectToStringFormat = "{0:P}";
			this.cLoad.DisplayIndex = 5;
			this.cLoad.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cLoad.IsEditable = false;
			this.cLoad.IsVisible = false;
			this.cLoad.Text = "Load";
			// 
			// cAvgExecTime
			// 
			this.cAvgExecTime.AspectName = "AvgExecTime";
			this.cAvgExecTime.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cAvgExecTime.IsEditable = false;
			this.cAvgExecTime.Text = "Avg Exec Time (microsec)";
			this.cAvgExecTime.Width = 100;
			// 
			// cMaxExecTime
			// 
			this.cMaxExecTime.AspectName = "MaxExecTime";
			this.cMaxExecTime.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cMaxExecTime.IsEditable = false;
			this.cMaxExecTime.Text = "Max Exec Time (microsec)";
			this.cMaxExecTime.Width = 100;
			// 
			// cTotalExecTime
			// 
			this.cTotalExecTime.AspectName = "TotalExecTime";
			this.cTotalExecTime.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cTotalExecTime.IsEditable = false;
			this.cTotalExecTime.Text = "Total Exec Time";
			this.cTotalExecTime.Width = 100;
			// 
			// cAvgCalls
			// 
			this.cAvgCalls.AspectName = "AvgCalls";
			this.cAvgCalls.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cAvgCalls.IsEditable = false;
			this.cAvgCalls.Text = "Avg Calls (per sec)";
			this.cAvgCalls.Width = 70;
			// 
			// cMaxCalls
			// 
			this.cMaxCalls.AspectName = "MaxCalls";
			this.cMaxCalls.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cMaxCalls.IsEditable = false;
			this.cMaxCalls.Text = "Max Calls (per sec)";
			this.cMaxCalls.Width = 70;
			// 
			// cTotalCalls
			// 
			this.cTotalCalls.AspectName = "TotalCalls";
			this.cTotalCalls.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.cTotalCalls.IsEditable = false;
			this.cTotalCalls.Text = "Total Calls";
			this.cTotalCalls.Width = 70;
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.columnsToolStripMenuItem,
            this.preferencesToolStripMenuItem,
            this.expandAllToolStripMenuItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(153, 92);
			// 
			// columnsToolStripMenuItem
			// 
			this.columnsToolStripMenuItem.Name = "columnsToolStripMenuItem";
			this.columnsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.columnsToolStripMenuItem.Text = "Columns";
			// 
			// preferencesToolStripMenuItem
			// 
			this.preferencesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alwaysOnTopToolStripMenuItem});
			this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
			this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.preferencesToolStripMenuItem.Text = "Preferences";
			// 
			// expandAllToolStripMenuItem
			// 
			this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
			this.expandAllToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.expandAllToolStripMenuItem.Tag = "1";
			this.expandAllToolStripMenuItem.Text = "Expand all";
			this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.expandAllToolStripMenuItem_Click);
			// 
			// alwaysOnTopToolStripMenuItem
			// 
			this.alwaysOnTopToolStripMenuItem.Checked = true;
			this.alwaysOnTopToolStripMenuItem.CheckOnClick = true;
			this.alwaysOnTopToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.alwaysOnTopToolStripMenuItem.Name = "alwaysOnTopToolStripMenuItem";
			this.alwaysOnTopToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.alwaysOnTopToolStripMenuItem.Text = "Always on top";
			this.alwaysOnTopToolStripMenuItem.CheckedChanged += new System.EventHandler(this.alwaysOnTopToolStripMenuItem_CheckedChanged);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(862, 419);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "QuadaRo EasyLanguage Utilization Monitor";
			this.TopMost = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ListViewLevels)).EndInit();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.treeView)).EndInit();
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The order of these calls matters. InitializeLevels raises _viewLevelChanged so the first
		/// UpdateTreeListColumns applies the Desktop layout. That layout indexes column menu items
		/// 0 and 1, which InitializeTreeListStripMenu must create first.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
			InitializeLevels();
			InitializeTreeList();
			InitializeTreeListStripMenu();
			UpdateTreeListColumns();
			InitializePipeServer();
		}

		private void InitializeLevels()
		{
			List<DisplayLevel> levels = new List<DisplayLevel>();

			_viewLevel = ViewLevel.Desktop;

			DisplayLevel level = new DisplayLevel(ViewLevel.Desktop);
			levels.Add(level);

			level = new DisplayLevel(ViewLevel.Workspace);
			levels.Add(level);

			level = new DisplayLevel(ViewLevel.Charting);
			levels.Add(level);

			level = new DisplayLevel(ViewLevel.AnalysisTechnique);
			levels.Add(level);

			ListViewLevels.SetObjects(levels);
			// Assumes the enum value equals the list position. Desktop becomes index 0.
			ListViewLevels.SelectedIndex = (int)_viewLevel;
			_viewLevelChanged = true;

			// cosmetic touch-ups
			ListViewLevels.HighlightForegroundColor = Color.White;
			ListViewLevels.HighlightBackgroundColor = Color.FromArgb(0, 0, 128);
			ListViewLevels.UnfocusedHighlightForegroundColor = Color.White;
			ListViewLevels.UnfocusedHighlightBackgroundColor = Color.FromArgb(0, 0, 128);
			ListViewLevels.FullRowSelect = true;
		}

		public void InitializeTreeList()
		{
			treeView.CanExpandGetter = delegate(object x)
			{
				// Analysis technique rows are leaves. The other three item types can expand.
				return (x is DesktopPerformanceItem || x is WorkspacePerformanceItem || x is AppPerformanceItem);
			};

			// Each level returns its own child collection. Anything else, null included, gets
			// null, which means no children.
			treeView.ChildrenGetter = delegate(object x)
			{
				if ((x != null) && (x is DesktopPerformanceItem))
				{
					DesktopPerformanceItem parent = (DesktopPerformanceItem)x;
					return parent.Workspaces;
				}
				if ((x != null) && (x is WorkspacePerformanceItem))
				{
					WorkspacePerformanceItem parent = (WorkspacePerformanceItem)x;
					return parent.Apps;
				}
				if ((x != null) && (x is AppPerformanceItem))
				{
					AppPerformanceItem parent = (AppPerformanceItem)x;
					return parent.Ats;
				}
				return null;
			};

			cTotalExecTime.AspectToStringConverter = delegate(object x)
			{
				long l = (long)x;
				// The value is taken as microseconds: TimeSpan counts 100 ns ticks, so each
				// microsecond is 10 ticks. For example, 1,500,000 µs becomes 15,000,000 ticks,
				// which is 1.5 s and shows as "0:0:1:500". Fields are not zero-padded, and whole
				// days count in the hours, so a total of 25 h shows as 25 h.
				TimeSpan span = new TimeSpan(l * 10);
				return String.Format("{0}:{1}:{2}:{3}", (long)span.TotalHours, span.Minutes, span.Seconds, span.Milliseconds);
			};

			cPercent.ToolTipText = "Percentage of the total EasyLanguage resources currently being used to\ncarry-out real-time calculations.";
			cAvgExecTime.ToolTipText = "Average time (in microseconds) that Chart Analysis has spent executing\ncalls to EasyLanguage, over the last 10 seconds.";
			cMaxExecTime.ToolTipText = "Longest time (in microseconds) that Chart Analysis spent executing calls\nto EasyLanguage, since the analysis technique has been running.";
			cTotalExecTime.ToolTipText = "Total time spent by Chart Analysis executing calls to EasyLanguage, since\nthe analysis technique has been running (HH:MM:SS:mm).";
			cAvgCalls.ToolTipText = "Average number of times per second that EasyLanguage is being called by\nChart Analysis, over the last 10 seconds.";
			cMaxCalls.ToolTipText = "Maximum number of calls to EasyLanguage that Chart Analysis has made\nin one second, since the analysis technique has been running.";
			cTotalCalls.ToolTipText = "Total number of calls to EasyLanguage that Chart Analysis has made since\nthe analysis technique has been running.";

			treeView.HighlightForegroundColor = Color.White;
			treeView.HighlightBackgroundColor = Color.FromArgb(0, 0, 128);
		}

		private void InitializePipeServer()
		{
			// The pipe server gets the same PerformanceData instance that readDataTimer_Tick reads
			// from. That shared instance is the only link between incoming data and the display.
			_data = new PerformanceData();
			_pipe = new PipeServer(_data);

			NotifyPerformanceWindowRunning();
		}

		private void treeView_HeaderToolTipShowing(object sender, ToolTipShowingEventArgs e)
		{
			// Override the default popup delay to give users more time to read
			// the header tooltips.
			e.AutoPopDelay = 30000;
		}

		/// <summary>
		/// Clears IsFirstBranch on the model's branch. It is called for every row below the roots,
		/// so only root rows can keep the flag. Models without a branch are skipped.
		/// </summary>
		private void RemoveIsFirst(Object model)
		{
			TreeListView.Branch branch = treeView.TreeModel.GetBranch(model);
			if (null != branch)
				branch.IsFirstBranch = false;

		}

		/// <summary>
		/// Each item in the model is cast to the root type of the current level. A mismatch, or any
		/// other exception, ends the walk silently, and the rows not yet visited stay unrefreshed
		/// until the next tick.
		/// </summary>
		private void RefreshObjects(ArrayList model)
		{
			try
			{
				switch (_viewLevel)
				{
					case ViewLevel.Desktop:
						// At Desktop level the whole hierarchy is visited. Each workspace and
						// chart is refreshed, and at the analysis technique level only the
						// first-branch flag is cleared.
						foreach (DesktopPerformanceItem desktop in model)
						{
							treeView.RefreshObject(desktop);
							foreach (WorkspacePerformanceItem workspace in desktop.Workspaces)
							{
                                RemoveIsFirst(workspace);
								treeView.RefreshObject(workspace);
								foreach (AppPerformanceItem chart in workspace.Apps)
								{
                                    RemoveIsFirst(chart);
									treeView.RefreshObject(chart);
									foreach (ATPerformanceItem at in chart.Ats)
									{
                                        RemoveIsFirst(at);
									}
								}
							}
						}
						break;
					case ViewLevel.Workspace:
						foreach (WorkspacePerformanceItem workspace in model)
						{
							treeView.RefreshObject(workspace);
							foreach (AppPerformanceItem chart in workspace.Apps)
							{
                                RemoveIsFirst(chart);
								treeView.RefreshObject(chart);
								foreach (ATPerformanceItem at in chart.Ats)
								{
                                    RemoveIsFirst(at);
								}
							}
						}
						break;
					case ViewLevel.Charting:
						foreach (AppPerformanceItem chart in model)
						{
							treeView.RefreshObject(chart);
							foreach (ATPerformanceItem at in chart.Ats)
							{
                                RemoveIsFirst(at);
							}
						}
						break;
					case ViewLevel.AnalysisTechnique:
						// These rows are leaves, so there are no descendants to visit.
						foreach (ATPerformanceItem at in model)
						{
							treeView.RefreshObject(at);
						}
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs every second. Any exception is swallowed, and the next tick simply tries again.
		/// </summary>
		private void readDataTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (_data != null)
				{
					ArrayList model = _data.GetModel(_viewLevel);
					if (model != null)
					{
						// EndUpdate sits in the finally block so the tree redraws even when a step
						// inside throws.
						treeView.BeginUpdate();

						try
						{
							// The selection is captured before Roots is replaced, because the new
							// roots discard the old row state.
							Object selectedObject = treeView.GetSelectedObject();
							treeView.Roots = model;
							// Cheap when nothing changed, because it returns at once unless
							// _viewLevelChanged is set.
							UpdateTreeListColumns();
							RefreshObjects(model);

							// Rebuilding the tree collapses rows that have been expanded. this is why BuildList
							// is called with the most recent state.
							treeView.BuildList(true);

							treeView.SelectObject(selectedObject);
						}
						finally
						{
							treeView.EndUpdate();
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void ListViewLevels_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clicking empty space gives -1. That case is ignored, so the current level stays in
			// place.
			if (-1 != ListViewLevels.SelectedIndex)
			{
				_viewLevel = (ViewLevel)ListViewLevels.SelectedIndex;
				_viewLevelChanged = true;
			}
		}

		#region TreeList column visibility

        /// <summary>
        /// A null bChecked hides the column but leaves its menu item checked. Later, when Workspace
        /// or a deeper level is chosen, GetStripMenuItemState then reports true and the column
        /// appears. Checked is set before the handler is attached, so creating the item does not
        /// fire columnsStripMenuItem_CheckedChanged.
        /// </summary>
        private ToolStripMenuItem CreateMenuItemFromColumn(OLVColumn column, bool? bChecked)
		{
			column.IsVisible = bChecked.HasValue ? bChecked.Value : false;

            ToolStripMenuItem item = new ToolStripMenuItem(column.Text);
			item.Checked = bChecked.HasValue ? bChecked.Value : true;
			item.CheckOnClick = true;
			item.CheckedChanged += new EventHandler(columnsStripMenuItem_CheckedChanged);
			item.Tag = column;
			return item;
		}

		public void InitializeTreeListStripMenu()
		{
			// Menu positions 0 and 1 must stay cDesktop and cWorkspace, because
			// UpdateTreeListColumns refers to them by those indexes.
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cDesktop, null));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cWorkspace, null));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cPercent, true));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cAvgExecTime, true));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cMaxExecTime, true));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cTotalExecTime, true));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cAvgCalls, true));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cMaxCalls, true));
			columnsToolStripMenuItem.DropDownItems.Add(CreateMenuItemFromColumn(this.cTotalCalls, true));
		}

		private void UpdateStripMenuItem(int index, bool bVisible)
		{
			ToolStripMenuItem item = columnsToolStripMenuItem.DropDownItems[index] as ToolStripMenuItem;
			if (item != null)
			{
				item.Visible = bVisible;
			}
		}

		private bool GetStripMenuItemState(int index)
		{
			ToolStripMenuItem item = columnsToolStripMenuItem.DropDownItems[index] as ToolStripMenuItem;
			// A dropdown entry that is not a ToolStripMenuItem counts as checked.
			return ((item == null) || item.Checked);
		}

		private void columnsStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item.Tag != null)
			{
                OLVColumn column = item.Tag as OLVColumn;
				// The column's visibility changes here, but the layout is rebuilt only at the next
				// timer tick, through the raised flag.
				column.IsVisible = item.Checked;
				_viewLevelChanged = true;
			}
		}

		private void alwaysOnTopToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null)
			{
				this.TopMost = item.Checked;
			}
		}

		private void expandAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null)
			{
				// The Tag records the next action: non-null means expand, null means collapse. It
				// starts as "1", so the first click expands.
				if (item.Tag != null)
				{
					treeView.ExpandAll();
					item.Tag = null;
					item.Text = "Collapse all";
				}
				else
				{
					treeView.CollapseAll();
					item.Tag = 1;
					item.Text = "Expand all";
				}
			}
		}

		private void UpdateTreeListColumns()
		{
			// At Desktop level the Desktop and Workspace menu entries are hidden and their columns
			// forced off. Deeper levels restore those columns from the entries' check state. Only
			// the analysis technique level shows the Chart column.
			if (_viewLevelChanged)
			{
				switch (_viewLevel)
				{
					case ViewLevel.Desktop:
						cName.Text = "Desktop";
						cDesktop.IsVisible = false;
						cWorkspace.IsVisible = false;
						cCharting.IsVisible = false;
						UpdateStripMenuItem(0, false);
						UpdateStripMenuItem(1, false);
						break;
					case ViewLevel.Workspace:
						cName.Text = "Workspace";
						cDesktop.IsVisible = GetStripMenuItemState(0);
						cWorkspace.IsVisible = false;
						cCharting.IsVisible = false;
						UpdateStripMenuItem(0, true);
						UpdateStripMenuItem(1, false);
						break;
					case ViewLevel.Charting:
						cName.Text = "Chart";
						cDesktop.IsVisible = GetStripMenuItemState(0);
						cWorkspace.IsVisible = GetStripMenuItemState(1);
						cCharting.IsVisible = false;
						UpdateStripMenuItem(0, true);
						UpdateStripMenuItem(1, true);
						break;
					case ViewLevel.AnalysisTechnique:
						cName.Text = "Analysis Technique";
						cDesktop.IsVisible = GetStripMenuItemState(0);
						cWorkspace.IsVisible = GetStripMenuItemState(1);
						cCharting.IsVisible = true;
						UpdateStripMenuItem(0, true);
						UpdateStripMenuItem(1, true);
						break;
				}

				// Display indexes are assigned after RebuildColumns, so they apply to the columns
				// now shown and undo any drag reordering. Name always comes first, then the
				// visible columns in a fixed order. For example, at Workspace level with every
				// entry checked: Name 0, Desktop 1, Calc Distribution 2, and so on through Total
				// Calls 8.
				treeView.RebuildColumns();
				int displayIndex = 0;
				cName.DisplayIndex = displayIndex++;
				if (cDesktop.IsVisible)
					cDesktop.DisplayIndex = displayIndex++;
				if (cWorkspace.IsVisible)
					cWorkspace.DisplayIndex = displayIndex++;
				if (cCharting.IsVisible)
					cCharting.DisplayIndex = displayIndex++;
				if (cLoad.IsVisible)
					cLoad.DisplayIndex = displayIndex++;
				if (cPercent.IsVisible)
					cPercent.DisplayIndex = displayIndex++;
				if (cAvgExecTime.IsVisible)
					cAvgExecTime.DisplayIndex = displayIndex++;
				if (cMaxExecTime.IsVisible)
					cMaxExecTime.DisplayIndex = displayIndex++;
				if (cTotalExecTime.IsVisible)
					cTotalExecTime.DisplayIndex = displayIndex++;
				if (cAvgCalls.IsVisible)
					cAvgCalls.DisplayIndex = displayIndex++;
				if (cMaxCalls.IsVisible)
					cMaxCalls.DisplayIndex = displayIndex++;
				// This is the last column, so the counter is not advanced.
				if (cTotalCalls.IsVisible)
					cTotalCalls.DisplayIndex = displayIndex;

				_viewLevelChanged = false;
			}
		}

		#endregion

		#region Tree Listview cosmetics

		/// <summary>
		/// Background shade gets lighter with depth, from dark grey desktops with white text to
		/// light grey charts. Analysis technique rows keep the list's default colours.
		/// </summary>
		private void treeView_FormatRow(object sender, FormatRowEventArgs e)
		{
			if (e.Model is DesktopPerformanceItem)
			{
				e.Item.BackColor = Color.FromArgb(40, 40, 40);
				e.Item.ForeColor = Color.White;
			}
			else if (e.Model is WorkspacePerformanceItem)
			{
				e.Item.BackColor = Color.FromArgb(200, 200, 200);
			}
			else if (e.Model is AppPerformanceItem)
			{
				e.Item.BackColor = Color.FromArgb(240, 240, 240);
			}
		}

		private void treeView_CellToolTipShowing(object sender, ToolTipShowingEventArgs e)
		{
			if (e.Model is ATPerformanceItem)
			{
				ATPerformanceItem item = e.Model as ATPerformanceItem;
				// Only analysis technique rows with non-empty strategy names change the tooltip.
				// All other cells keep the default text.
				if (item.StrategyNames.Length > 0)
				{
					e.Text = item.StrategyNames;
				}
			}
		}
		#endregion

		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F1)
			{
				ClientDisplayHelpURL(ID_HELP, 0);
			}
		}
	}
}
