namespace Connection_Monitor
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.MenuMain = new System.Windows.Forms.MenuStrip();
			this.mnuSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuStatistics = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuZoomIn = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuZoomOut = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuScrollInfo = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.statusConnection = new System.Windows.Forms.ToolStripStatusLabel();
			this.panelMap = new System.Windows.Forms.Panel();
			this.gmap = new GMap.NET.WindowsForms.GMapControl();
			this.tmrSecond = new System.Windows.Forms.Timer(this.components);
			this.tmrStartup = new System.Windows.Forms.Timer(this.components);
			this.tmrFast = new System.Windows.Forms.Timer(this.components);
			this.MenuMain.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.panelMap.SuspendLayout();
			this.SuspendLayout();
			// 
			// MenuMain
			// 
			this.MenuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuSettings,
			this.mnuStatistics,
			this.mnuZoomIn,
			this.mnuZoomOut,
			this.mnuScrollInfo});
			this.MenuMain.Location = new System.Drawing.Point(0, 0);
			this.MenuMain.Name = "MenuMain";
			this.MenuMain.Size = new System.Drawing.Size(800, 24);
			this.MenuMain.TabIndex = 0;
			this.MenuMain.Text = "Settings";
			// 
			// mnuSettings
			// 
			this.mnuSettings.Name = "mnuSettings";
			this.mnuSettings.Size = new System.Drawing.Size(61, 20);
			this.mnuSettings.Text = "Settings";
			this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
			// 
			// mnuStatistics
			// 
			this.mnuStatistics.Name = "mnuStatistics";
			this.mnuStatistics.Size = new System.Drawing.Size(65, 20);
			this.mnuStatistics.Text = "Statistics";
			this.mnuStatistics.Click += new System.EventHandler(this.mnuStatistics_Click);
			// 
			// mnuZoomIn
			// 
			this.mnuZoomIn.Name = "mnuZoomIn";
			this.mnuZoomIn.Size = new System.Drawing.Size(66, 20);
			this.mnuZoomIn.Text = "Zoom-In";
			this.mnuZoomIn.Click += new System.EventHandler(this.mnuZoomIn_Click);
			// 
			// mnuZoomOut
			// 
			this.mnuZoomOut.Name = "mnuZoomOut";
			this.mnuZoomOut.Size = new System.Drawing.Size(76, 20);
			this.mnuZoomOut.Text = "Zoom-Out";
			this.mnuZoomOut.Click += new System.EventHandler(this.mnuZoomOut_Click);
			// 
			// mnuScrollInfo
			// 
			this.mnuScrollInfo.Name = "mnuScrollInfo";
			this.mnuScrollInfo.Size = new System.Drawing.Size(393, 20);
			this.mnuScrollInfo.Text = "(To scroll map, right click mouse and drag.  Use mouse wheel to zoom)";
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.statusConnection});
			this.statusStrip1.Location = new System.Drawing.Point(0, 428);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(800, 22);
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusMain";
			// 
			// statusConnection
			// 
			this.statusConnection.Name = "statusConnection";
			this.statusConnection.Size = new System.Drawing.Size(61, 17);
			this.statusConnection.Text = "Initializing";
			// 
			// panelMap
			// 
			this.panelMap.Controls.Add(this.gmap);
			this.panelMap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMap.Location = new System.Drawing.Point(0, 24);
			this.panelMap.Name = "panelMap";
			this.panelMap.Size = new System.Drawing.Size(800, 404);
			this.panelMap.TabIndex = 3;
			// 
			// gmap
			// 
			this.gmap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.gmap.Bearing = 0F;
			this.gmap.CanDragMap = true;
			this.gmap.EmptyTileColor = System.Drawing.Color.Navy;
			this.gmap.GrayScaleMode = false;
			this.gmap.HelperLineOption = GMap.NET.WindowsForms.HelperLineOptions.DontShow;
			this.gmap.LevelsKeepInMemory = 5;
			this.gmap.Location = new System.Drawing.Point(0, 0);
			this.gmap.MarkersEnabled = true;
			this.gmap.MaxZoom = 20;
			this.gmap.MinZoom = 1;
			this.gmap.MouseWheelZoomEnabled = true;
			this.gmap.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionAndCenter;
			this.gmap.Name = "gmap";
			this.gmap.NegativeMode = false;
			this.gmap.PolygonsEnabled = true;
			this.gmap.RetryLoadTile = 0;
			this.gmap.RoutesEnabled = true;
			this.gmap.ScaleMode = GMap.NET.WindowsForms.ScaleModes.Integer;
			this.gmap.SelectedAreaFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(65)))), ((int)(((byte)(105)))), ((int)(((byte)(225)))));
			this.gmap.ShowTileGridLines = false;
			this.gmap.Size = new System.Drawing.Size(800, 404);
			this.gmap.TabIndex = 0;
			this.gmap.Zoom = 4D;
			this.gmap.OnMarkerClick += new GMap.NET.WindowsForms.MarkerClick(this.gmap_OnMarkerClick);
			this.gmap.OnMarkerEnter += new GMap.NET.WindowsForms.MarkerEnter(this.gmap_OnMarkerEnter);
			this.gmap.Click += new System.EventHandler(this.gmap_Click);
			this.gmap.MouseClick += new System.Windows.Forms.MouseEventHandler(this.gmap_MouseClick);
			// 
			// tmrSecond
			// 
			this.tmrSecond.Interval = 1000;
			this.tmrSecond.Tick += new System.EventHandler(this.tmrSecond_Tick);
			// 
			// tmrStartup
			// 
			this.tmrStartup.Tick += new System.EventHandler(this.tmrStartup_Tick_1);
			// 
			// tmrFast
			// 
			this.tmrFast.Tick += new System.EventHandler(this.tmrFast_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.panelMap);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.MenuMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.MenuMain;
			this.Name = "MainForm";
			this.Text = "Winlink Real-Time HF Connection Map";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.MenuMain.ResumeLayout(false);
			this.MenuMain.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.panelMap.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.MenuStrip MenuMain;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.Panel panelMap;
		private GMap.NET.WindowsForms.GMapControl gmap;
		private System.Windows.Forms.Timer tmrSecond;
		private System.Windows.Forms.Timer tmrStartup;
		private System.Windows.Forms.ToolStripStatusLabel statusConnection;
		private System.Windows.Forms.ToolStripMenuItem mnuZoomIn;
		private System.Windows.Forms.ToolStripMenuItem mnuSettings;
		private System.Windows.Forms.ToolStripMenuItem mnuZoomOut;
		private System.Windows.Forms.ToolStripMenuItem mnuScrollInfo;
		private System.Windows.Forms.Timer tmrFast;
		private System.Windows.Forms.ToolStripMenuItem mnuStatistics;
	}
}
