/*
 * Shows reported radio connections on a map as endpoint markers joined by great-circle routes, and
 * keeps a CSV log of them. The form's load handler reads settings and builds the map, and a
 * one-shot startup timer then checks the account, preloads logged connections and connects the
 * MQTT client. The MQTT side puts connections in Globals.queConnections under
 * Globals.objQueueLock. Once a second, UpdateMapMethod drains that queue into AddConnection, which
 * checks, classifies, logs, filters and de-duplicates each one, adds it to lstConnections and
 * draws it, then purges stale connections. A faster timer ends the flash on new routes and shows
 * the delayed box for a click on a route. Marker and route clicks look connections up in the same
 * lstConnections list.
 */
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Connection_Monitor
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Bound to UpdateMapMethod in MainForm_Load. tmrSecond calls it through Invoke, so the
		/// queue drain and purge run on the UI thread, which owns the map overlays.
		/// </summary>
		public delegate void UpdateMap();
		public UpdateMap UpdateMapDelegate;

		/// <summary>
		/// The flag selects whether RedrawMapMethod reloads the persistence window from the log
		/// instead of redrawing the connections already in memory.
		/// </summary>
		public delegate void RedrawMap(bool blnRestore);
		public RedrawMap RedrawMapDelegate;

		/// <summary>
		/// Takes a marker tag of the form "C_" or "S_" plus a connection's IdTag;
		/// MarkerClickedMethod parses it with FindConnection.
		/// </summary>
		public delegate void MarkerClicked(string strTag);
		public MarkerClicked MarkerClickedDelegate;

		/// <summary>
		/// Bound to RouteClickedMethod; tmrFast invokes it once the short wait after a click near a
		/// route has run out.
		/// </summary>
		public delegate void RouteClicked(Connection objConnection);
		public RouteClicked RouteClickedDelegate;

		/// <summary>
		/// Bound to RemoveConnectionMethod, which takes a connection's markers and routes off the
		/// map but leaves lstConnections untouched; callers rebuild the list themselves.
		/// </summary>
		public delegate void RemoveConnection(Connection objConnection);
		public RemoveConnection RemoveConnectionDelegate;

		/// <summary>
		/// Used by tmrFast to swap a flashed route for one drawn with its normal pen once the
		/// connection's flash countdown reaches zero.
		/// </summary>
		public delegate void ReDrawRoute(Connection objConnection, Pen routePen);
		public ReDrawRoute ReDrawRouteDelegate;

		/// <summary>
		/// Every status-bar update goes through this delegate, via ShowMessage or a direct Invoke.
		/// All these delegates are null until MainForm_Load assigns them, so no Invoke may run
		/// earlier.
		/// </summary>
		public delegate void ShowConnection(string strMessage);
		public ShowConnection ShowConnectionDelegate;

		/// <summary>
		/// The bool is blnRedraw: true for connections reloaded from the log or redrawn after a
		/// settings change, which get no sound and no flash.
		/// </summary>
		public delegate void DrawConnection(Connection objConnection, bool blnRedraw);
		public DrawConnection DrawConnectionDelegate;

		/// <summary>
		/// Holds the client and server markers of each connection plus our own position marker.
		/// Created in MainForm_Load and never replaced, so every method that adds or removes
		/// markers expects it to be non-null.
		/// </summary>
		GMapOverlay markers;
		/// <summary>
		/// Holds the route lines. A connection can own two of them when its arc crosses the
		/// 180-degree meridian; see DrawRoute.
		/// </summary>
		GMapOverlay routes;
		/// <summary>
		/// Number of points computed along each great-circle arc. The points are kept on the
		/// connection, so FindClosestRoute tests clicks against exactly these samples.
		/// </summary>
		int intNumArcPoints = 100;
		/// <summary>
		/// Connections now on the map. UpdateMapMethod and CheckReplaceConnection swap it for a
		/// filtered copy instead of removing items in place. Both of them, AddConnection and
		/// MarkerClickedMethod take objLockList while using it.
		/// </summary>
		List<Connection> lstConnections = new List<Connection>();
		object objLockList = new object();
		/// <summary>
		/// MinValue makes the 12-hour check in tmrSecond_Tick pass on the very first tick, so the
		/// version is reported once at startup.
		/// </summary>
		DateTime dttLastVersionReport = DateTime.MinValue;
		/// <summary>
		/// Reset by every AddConnection call and by each reconnect attempt. If 30 minutes pass with
		/// no report at all, UpdateMapMethod rebuilds the MQTT client.
		/// </summary>
		DateTime dttLastConnection = DateTime.UtcNow;
		public MQTT objMQTT;
		/// <summary>
		/// Set in tmrStartup_Tick_1 from our gridsquare after login. The timers that reach
		/// MakeOurMarker start only after that.
		/// </summary>
		LatitudeLongitude objOurPosition;
		/// <summary>
		/// Null means our marker is not on the map; DrawOurMarker uses that to decide whether to
		/// add it or remove it.
		/// </summary>
		GMapMarker OurMarker;
		/// <summary>
		/// Tag of our own marker. It contains no '_', so splitting it gives one part and
		/// MarkerClickedMethod returns without showing anything.
		/// </summary>
		string strOurTag = "(our location)";
		string strOurMarkerColor = "Green";
		/// <summary>
		/// Contents of Connection.wav. Stays null if the file could not be read, and then
		/// DrawConnectionMethod plays no sound.
		/// </summary>
		byte[] bytConnectionSound;
		/// <summary>
		/// Set by a left click near a route and cleared when its message box closes or when a
		/// marker is clicked. While it is set, further route clicks are ignored.
		/// </summary>
		Connection objPendingRouteConnection;

		public MainForm()
		{
			// InitializeComponent has to run before anything touches gmap or the timers.
			InitializeComponent();

			// Publishes this form through Globals so other code can reach it, for example to call
			// BeginRestart.
			Globals.objMain = this;
		}
		/// <summary>
		/// Only the quick setup runs here: directories, INI settings, the internet check, delegates
		/// and map overlays. The slower work, including the login dialog and the MQTT connection,
		/// is left to tmrStartup_Tick_1 so the form can appear first.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			this.Text = "Winlink Real-Time HF Connection Monitor version " + Application.ProductVersion;
			this.Cursor = Cursors.WaitCursor;

			// Destination directory
			if (Application.StartupPath.IndexOf("DevTFSSource") == -1)      // If we are not running in the debugger
				Globals.strExecutionDirectory = Application.StartupPath + "\\";
			else
			{
				// This fixed directory is used only when the startup path contains "DevTFSSource";
				// it is created if it is missing.
				Globals.strExecutionDirectory = @"C:\RMS\Connection Monitor\";
				if (!Directory.Exists(Globals.strExecutionDirectory))
					Directory.CreateDirectory(Globals.strExecutionDirectory);
			}

			// The Logs folder always sits inside the execution directory chosen above.
			Globals.strLogsDirectory = Globals.strExecutionDirectory + @"Logs\";
			if (!Directory.Exists(Globals.strLogsDirectory))
				Directory.CreateDirectory(Globals.strLogsDirectory);

			// Loads the INI file. Every later setting read passes the current Globals value as the
			// default, so a missing key keeps the built-in value.
			Globals.objINIFile = new INIFile(false);
			Globals.objINIFile.Load("");
			Globals.IotServer = Globals.objINIFile.GetString("Main", "IOT Server", Globals.IotServer);

			// Instatiate the Winlink web server interface
			Globals.objWL2KInterop = new WinlinkInterop.WinlinkInterop("Connection Monitor");
			Globals.objWL2KInterop.SetWebServiceKey("YOUR_WEB_SERVICE_KEY");

			// Check for internet access
			if (CheckInternetAccess() == false)
			{
				// A failed check closes the form before the delegates, overlays or startup timer
				// are set up. The return stops the rest of Load, so tmrStartup is never enabled.
				Close();
				return;
			}
			// Restores the size and position saved under "Main"; SaveFormPosition in
			// MainForm_FormClosing writes them back.
			Globals.RestoreFormPosition("Main", this, 1000, 650);

			// Unlike the settings below, this one defaults to false (kilometres) rather than to
			// the current Globals value.
			Globals.blnRangeMiles = Globals.objINIFile.GetBoolean("Map", "Range in miles", false);
			Globals.blnMarkOurPosition = Globals.objINIFile.GetBoolean("Map", "Mark our position", Globals.blnMarkOurPosition);
			Globals.blnShowHamConnections = Globals.objINIFile.GetBoolean("Map", "Show ham connections", Globals.blnShowHamConnections);
			Globals.blnShowP2PConnections = Globals.objINIFile.GetBoolean("Map", "Show P2P connections", Globals.blnShowP2PConnections);
			Globals.blnShowROConnections = Globals.objINIFile.GetBoolean("Map", "Show Radio-Only connections", Globals.blnShowROConnections);
			Globals.blnShowSHARESConnections = Globals.objINIFile.GetBoolean("Map", "Show SHARES connections", Globals.blnShowSHARESConnections);
			Globals.blnFlashNewConnections = Globals.objINIFile.GetBoolean("Map", "Flash new connections", Globals.blnFlashNewConnections);
			Globals.blnPlaySound = Globals.objINIFile.GetBoolean("Map", "Play sound", Globals.blnPlaySound);
			Globals.intFlashTime = Globals.objINIFile.GetInteger("Map", "Flash time", Globals.intFlashTime);
			Globals.blnShowSnapshot = Globals.objINIFile.GetBoolean("Map", "Show snapshot", Globals.blnShowSnapshot);
			Globals.blnLimitStartDate = Globals.objINIFile.GetBoolean("Map", "Limit start date", Globals.blnLimitStartDate);
			Globals.blnLimitEndDate = Globals.objINIFile.GetBoolean("Map", "Limit end date", Globals.blnLimitEndDate);
			Globals.dttStartDate = Globals.objINIFile.GetDateTime("Map", "Start date", Globals.dttStartDate);
			Globals.dttEndDate = Globals.objINIFile.GetDateTime("Map", "End date", Globals.dttEndDate);

			Globals.blnConfirmClosing = Globals.objINIFile.GetBoolean("Main", "Confirm Closing", Globals.blnConfirmClosing);

			panelMap.AutoScroll = true;
			// Used when no centre or zoom was saved: latitude 40, longitude -50, zoom 3.
			// MainForm_FormClosing saves the values in effect at exit.
			double dblLatitude = Globals.objINIFile.GetDouble("Connection Map", "Center Latitude", +40);
			double dblLongitude = Globals.objINIFile.GetDouble("Connection Map", "Center Longitude", -50);
			double dblZoomFactor = Globals.objINIFile.GetDouble("Connection Map", "ZoomFactor", 3);
			gmap.Zoom = dblZoomFactor;

			// Instantiate the delegates
			this.UpdateMapDelegate = new UpdateMap(this.UpdateMapMethod);
			// All eight delegates must exist before tmrStartup_Tick_1 runs, because ShowMessage
			// and AddConnection invoke them at once.
			this.RedrawMapDelegate = new RedrawMap(RedrawMapMethod);
			this.ShowConnectionDelegate = new ShowConnection(ShowConnectionMethod);
			this.DrawConnectionDelegate = new DrawConnection(DrawConnectionMethod);
			this.MarkerClickedDelegate = new MarkerClicked(MarkerClickedMethod);
			this.RouteClickedDelegate = new RouteClicked(RouteClickedMethod);
			this.RemoveConnectionDelegate = new RemoveConnection(RemoveConnectionMethod);
			this.ReDrawRouteDelegate = new ReDrawRoute(ReDrawRouteMethod);

			// Map routines -- set the map provider first to establish the map database directory
			Globals.strMapProvider = Globals.objINIFile.GetString("Map", "Map provider", "Bing");
			// GetMapProvider maps the saved name to a provider instance; unknown names fall back
			// to the default provider.
			gmap.MapProvider = GetMapProvider();
			// ServerAndCache lets tiles be served from the local cache as well as fetched from the
			// server.
			GMap.NET.GMaps.Instance.Mode = AccessMode.ServerAndCache;
			GMap.NET.GMaps.Instance.OptimizeMapDb(null);
			
			gmap.Position = new PointLatLng(dblLatitude, dblLongitude);
			gmap.ShowCenter = false;
			// Tiles are cached in the MapCache folder under the execution directory.
			gmap.CacheLocation = Globals.strExecutionDirectory + @"MapCache";
			// Both overlays are created here, once. RedrawMapMethod, RemoveRoute and DrawOurMarker
			// all assume they exist.
			markers = new GMap.NET.WindowsForms.GMapOverlay("markers");
			gmap.Overlays.Add(markers);
			routes = new GMapOverlay("routes");
			gmap.Overlays.Add(routes);


			this.Cursor = Cursors.Default;

			// Read the city names
			Globals.strCitiesFile = Globals.strExecutionDirectory + @"Cities.txt";

			// File to log all of these messages
			Globals.blnLogConnections = Globals.objINIFile.GetBoolean("Logging", "Log connections", Globals.blnLogConnections);
			// An empty setting means no log file was configured.
			Globals.strConnectionLogFile = Globals.objINIFile.GetString("Logging", "Connection log file", "");
			if (Globals.strConnectionLogFile == "")
			{
				// Create a default log file. Windows may have put the INI file where we can't write to it
				Globals.strConnectionLogFile = Globals.strExecutionDirectory + "Connections.csv";
				// With no log file set, logging is switched on for Connections.csv beside the
				// program, and both settings are saved and flushed so the next start reads them
				// back.
				Globals.blnLogConnections = true;
				Globals.objINIFile.WriteBoolean("Logging", "Log connections", Globals.blnLogConnections);
				Globals.objINIFile.WriteString("Logging", "Connection log file", Globals.strConnectionLogFile);
				Globals.objINIFile.Flush();
			}

			// Enabling the startup timer defers the rest of startup until after Load returns. The
			// designer sets no Interval, so the first tick comes after the Windows Forms default
			// of 100 ms.
			tmrStartup.Enabled = true;
		}
		private void tmrStartup_Tick_1(object sender, EventArgs e)
		{
			// Disabled first, so this handler runs only once.
			tmrStartup.Enabled = false;
			this.Cursor = Cursors.WaitCursor;

			Globals.intPersistence = Globals.objINIFile.GetInteger("Map", "Persistence", Globals.intPersistence);
			Globals.intMinDistance = Globals.objINIFile.GetInteger("Map", "Min Distance", Globals.intMinDistance);
			Globals.intConnectionLineWidth = Globals.objINIFile.GetInteger("Map", "Connection Line Width", Globals.intConnectionLineWidth);
			Globals.strConnectionLineColor = Globals.objINIFile.GetString("Map", "Connection Line Color", Globals.strConnectionLineColor);
			Globals.strP2PConnectionLineColor = Globals.objINIFile.GetString("Map", "P2P Connection Line Color", Globals.strP2PConnectionLineColor);
			Globals.strROConnectionLineColor = Globals.objINIFile.GetString("Map", "Radio-Only Connection Line Color", Globals.strROConnectionLineColor);
			Globals.strSharesConnectionLineColor = Globals.objINIFile.GetString("Map", "SHARES Connection Line Color", Globals.strSharesConnectionLineColor);
			Globals.strFlashLineColor = Globals.objINIFile.GetString("Map", "Flash line color", Globals.strFlashLineColor);
			
			Globals.strOurCallsign = Globals.objINIFile.GetString("Main", "Callsign", "");
			// The password is looked up by callsign, so an empty callsign also leads to the login
			// dialog below.
			Globals.strOurPassword = Globals.GetPassword(Globals.strOurCallsign);
			Globals.strOurGridsquare = Globals.objINIFile.GetString("Main", "Our Gridsquare", Globals.strOurGridsquare);
			Globals.blnAutoupdateTest = Globals.objINIFile.GetBoolean("Main", "Test Autoupdate", false);
			Globals.blnAutoupdateForce = Globals.objINIFile.GetBoolean("Main", "Force Autoupdate", false);

			Globals.intDisplayLimit = Globals.objINIFile.GetInteger("Map", "Display limit", Globals.intDisplayLimit);

			try
			{
				// A missing or unreadable sound file is ignored; bytConnectionSound stays null.
				bytConnectionSound = File.ReadAllBytes(Globals.strExecutionDirectory + "Connection.wav");
			}
			catch
			{
			}

			// Make sure we have a valid account and password
			bool blnLoginError = false;
			// If any of callsign, password or gridsquare is empty, the server is not asked at all
			// and the login dialog opens.
			if (Globals.strOurCallsign == "" || Globals.strOurPassword == "" || Globals.strOurGridsquare == "")
				blnLoginError = true;
			else
			{
				// Any result other than Authenticated shows the error box and then the login
				// dialog.
				WinlinkInterop.Enumerations.AccountValidationCodes intAccountValidationCode = Globals.objWL2KInterop.AccountPasswordValidate(Globals.strOurCallsign, Globals.strOurPassword, "", "");
				if (intAccountValidationCode != WinlinkInterop.Enumerations.AccountValidationCodes.Authenticated)
				{
					blnLoginError = true;
					MessageBox.Show("Your account or password is incorrect.\nPlease login with a correct account.", "Incorrect Winlink Account", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
			if (blnLoginError)
			{
				this.Cursor = Cursors.Default;
				// If the dialog is cancelled the form closes and startup stops. On OK, startup
				// goes on, and the lines below read Globals.strOurGridsquare again.
				LogIn objLI = new LogIn(false);
				if (objLI.ShowDialog() != DialogResult.OK)
				{
					Close();
					return;
				}
			}
			// Our position is computed only after a possible login, so it reflects the gridsquare
			// then in Globals.
			objOurPosition = Globals.GridSquareToDecimalDegrees(Globals.strOurGridsquare);

			// Start our log file
			Globals.LogWrite("----  Winlink Connection Monitor version " + Application.ProductVersion + " starting  ----");

			// Check for an update
			Globals.objAutoupdate = new Autoupdate(Globals.blnAutoupdateTest, false);

			// Read the country codes
			string strError = Globals.ReadCountryCodes();
			// Missing country codes or cities are logged and startup goes on.
			if (strError != "")
				Globals.LogWrite("Unable to read CountryCodes.txt: " + strError);

			// Load the Cities.txt file
			strError = Globals.LoadCities();
			if (strError != "")
				Globals.LogWrite("Unable to load Cities.txt mapping file: " + strError);

			// Pre-load the initial connections if we are logging them
			if (Globals.blnLogConnections && Globals.strConnectionLogFile != "")
			{
				this.Cursor = Cursors.WaitCursor;
				DateTime dttStart;
				DateTime dttEnd;

				// Snapshot mode shows the configured date range. Otherwise the window is the
				// persistence period back from now; with a persistence of 60 it starts one hour
				// ago and has no upper end.
				if (Globals.blnShowSnapshot == true)
				{
					dttStart = Globals.StartDate();
					dttEnd = Globals.EndDate();
				}
				else
				{
					// Preload any stored connections from the log file for persistence
					dttStart = DateTime.UtcNow.AddMinutes(-Globals.intPersistence);
					dttEnd = DateTime.MaxValue;
				}
				DisplayStoredConnections(dttStart, dttEnd);
				this.Cursor = Cursors.Default;
			}
			// Starts the 30-minute reconnect clock from now, not from the form's construction.
			dttLastConnection = DateTime.UtcNow;	// Used only to establish whether we are alive
			if (!Globals.blnShowSnapshot)
				ShowMessage("Connecting to " + Globals.IotServer);

			// The result of Connect only chooses the status message; the timers start either way.
			objMQTT = new MQTT(Globals.IotServer, Globals.IotPort, "Client-user", "YOUR_MQTT_PASSWORD");
			if (objMQTT.Connect(Globals.IotTopic) == true)
			{
				if (!Globals.blnShowSnapshot)
					ShowMessage("Successfully connected to server.  Waiting for report of a Winlink connection...");
			}
			else
				ShowMessage("Unable to connected to " + Globals.IotServer + ":" + Globals.IotPort);

			this.Cursor = Cursors.Default;

			// Start the timers AFTER everything is initialized
			tmrSecond.Enabled = true;
			// Started last, so UpdateMapMethod never runs before objMQTT, our position and the
			// preloaded list exist.
			tmrFast.Enabled = true;
		}
		/// <summary>
		/// Reads logged connections in the given UTC window and feeds them to AddConnection as
		/// redraws, so they are not logged again and not flashed. Stops after
		/// Globals.intDisplayLimit entries.
		/// </summary>
		private void DisplayStoredConnections(DateTime dttStart, DateTime dttEnd)
		{
			ShowMessage("Reading connection history from csv log file...");

			ReadConnections objReader = new ReadConnections();
			// A null result means nothing could be read; the status bar then just waits for live
			// connections.
			List<Connection> lstStored = objReader.ReadCsvFile(Globals.strConnectionLogFile, dttStart, dttEnd);
			if (lstStored == null)
			{
				ShowMessage("Waiting for connection...");
				return;
			}

			string strMessage = "Displaying stored connections";
			if (Globals.blnShowSnapshot)
			{
				// The sentinels choose the wording: a MinValue start gives "ending at", a MaxValue
				// end gives "starting at", and a bounded range gives "from ... to".
				if (dttStart == DateTime.MinValue)
					strMessage = "Showing snapshot of connections ending at " + Globals.FormatDateTime(dttEnd.ToLocalTime(), false);
				else if (dttEnd == DateTime.MaxValue)
					strMessage = "Showing snapshot of connections starting at " + Globals.FormatDateTime(dttStart.ToLocalTime(), false);
				else
					strMessage = "Showing snapshot of connections from " + Globals.FormatDateTime(dttStart.ToLocalTime(), false) + "  to  " + Globals.FormatDateTime(dttEnd.ToLocalTime(), false);
			}
			ShowMessage(strMessage);

			int intCount = 0;
			foreach (Connection objConnection in lstStored)
			{
				// The tag is the network date, client and server joined by '~'. Marker tags add
				// "C_" or "S_" in front, and FindConnection finds the connection again by matching
				// this value.
				objConnection.IdTag = Globals.FormatNetworkDate(objConnection.ConnectionTime) + "~" + objConnection.Client + "~" + objConnection.Server;
				AddConnection(objConnection, true);
				intCount++;

				// The limit counts every entry passed to AddConnection, including those it then
				// rejects, so fewer than intDisplayLimit may end up drawn.
				if (intCount >= Globals.intDisplayLimit)
					break;
			}
			lstStored.Clear();
			lstStored = null;
		}
		private void tmrSecond_Tick(object sender, EventArgs e)
		{
			// Disabled while it works because ShowConnectionMethod calls Application.DoEvents and
			// reconnecting can block, either of which could let another tick start inside this
			// one.
			tmrSecond.Enabled = false;
			// Invoke from a UI-thread tick simply runs UpdateMapMethod right away.
			this.Invoke(UpdateMapDelegate);

			// Report once every 12 hours
			if ((DateTime.UtcNow - dttLastVersionReport).TotalHours >= 12)
			{
				// Runs when 12 hours have passed since the last report, and on the first tick
				// because the field starts at MinValue.
				ReportProgramVersion();
				dttLastVersionReport = DateTime.UtcNow;
			}

			tmrSecond.Enabled = true;
		}
		private bool CheckInternetAccess()
		{
			this.Cursor = Cursors.WaitCursor;
			// A failed general internet test stops the check before the server's port is tried.
			if (Globals.objWL2KInterop.TestInternet("Main", false) == false)
			{
				this.Cursor = Cursors.Default;
				MessageBox.Show("You must have an Internet connection to use this program", "No Internet", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			// Can we use the TCP port to get out?
			string strErrorMessage = Globals.objWL2KInterop.TestTCPConnection(Globals.IotServer, Globals.IotPort);
			// An empty string from TestTCPConnection means the IoT server's port could be reached.
			if (strErrorMessage != "")
			{
				MessageBox.Show("Unable to connect to " + Globals.IotServer + " through port " + Globals.IotPort + ".\nError = "+ strErrorMessage, "Can't connect to server through port " + Globals.IotPort, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			return true;
		}
		private void ShowMessage(string strMessage)			// Callable from any thread
		{
			// Invoke runs ShowConnectionMethod on the UI thread; when the caller is already on
			// that thread it runs at once.
			this.Invoke(ShowConnectionDelegate, new object[] { strMessage });
		}
		private void ShowConnectionMethod(string strReport)
		{
			// Sets the single status-bar label; each message replaces the one before.
			this.statusConnection.Text = strReport;
			this.statusConnection.Invalidate();
			// Pumps pending messages so the new text paints even while the UI thread is busy, for
			// example during startup loading.
			Application.DoEvents();
		}
		/// <summary>
		/// Takes every connection's markers and routes off the map. Then, in snapshot mode, it
		/// reloads the configured date range from the log; when leaving snapshot mode (blnRestore),
		/// it reloads the persistence window; otherwise it redraws the in-memory list as redraws,
		/// so no sound or flash.
		/// </summary>
		private void RedrawMapMethod(bool blnRestore = false)
		{
			// Invoked when we change center or scale
			foreach (Connection objConnection in lstConnections)
			{
				// Only the map objects are removed here; whether the list is kept depends on the
				// branch taken below.
				markers.Markers.Remove(objConnection.ClientMarker);
				markers.Markers.Remove(objConnection.ServerMarker);
				RemoveRoute(objConnection);
			}

			if (Globals.blnShowSnapshot == true)
			{
				// The list is emptied before reloading so DisplayStoredConnections rebuilds it
				// from the log alone.
				lstConnections.Clear();
				DisplayStoredConnections(Globals.StartDate(), Globals.EndDate());
			}
			else if (blnRestore == true)
			{
				lstConnections.Clear();
				// Reloads from persistence minutes ago with no upper end, the same window startup
				// uses outside snapshot mode.
				DisplayStoredConnections(DateTime.UtcNow.AddMinutes(-Globals.intPersistence), DateTime.MaxValue);
				ShowMessage("Waiting for a new connection...");
			}
			else
			{
				// DrawConnectionMethod applies WantConnection again, so connections hidden by new
				// settings stay in the list but are not drawn.
				foreach (Connection objConnection in lstConnections)
					DrawConnectionMethod(objConnection, true);
			}
			// Our marker is added or removed to match the current setting.
			DrawOurMarker();
		}
		/// <summary>
		/// Runs every second on the UI thread. It drains new connections from the MQTT queue,
		/// purges connections older than the persistence period unless in snapshot mode, updates
		/// our marker, and rebuilds the MQTT client after 30 minutes without any report.
		/// </summary>
		private void UpdateMapMethod()
		{
			// Get any new connections from the MQTT thread and add them to the list & map
			while (true)
			{
				Connection objNewConnection;
				lock (Globals.objQueueLock)
				{
					// Drains the whole queue filled by the MQTT thread, holding the queue lock only
					// to take each item, so the MQTT thread can go on queuing while it is added.
					if (Globals.queConnections.Count == 0)
						break;
					// Each item is taken under the queue lock; the lock is not held while
					// AddConnection runs.
					objNewConnection = Globals.queConnections.Dequeue();
				}
				// Passed as a live connection (blnRedraw false), so it can be logged, flashed and
				// announced with a sound.
				AddConnection(objNewConnection, false);
			}

			// Don't clean up expired connections if we are just showing a snapshot of logged connections
			if (Globals.blnShowSnapshot == false)
			{
				// Connections are kept while their age is at most the persistence period. With a
				// persistence of 60, one that is 60.5 minutes old is taken off the map and out of
				// the list.
				lock (objLockList)
				{
					// Purge any stale ones out of the list and off the map
					List<Connection> lstTemp = new List<Connection>();
					bool blnRedraw = false;
					foreach (Connection objConnection in lstConnections)
					{
						if ((DateTime.UtcNow - objConnection.ConnectionTime).TotalMinutes <= Globals.intPersistence)
							lstTemp.Add(objConnection);
						else
						{
							blnRedraw = true;
							RemoveConnectionMethod(objConnection);
						}
					}
					// The list is replaced only when something was removed; otherwise the existing
					// list stays as it is.
					if (blnRedraw)      // Only if we have to
						lstConnections = lstTemp;
					lstTemp = null;
				}
			}

			// Called every second, so turning "Mark our position" on or off in Settings takes
			// effect within a second.
			DrawOurMarker();

			// See if it is time to re-try our IOT connection
			if ((DateTime.UtcNow - dttLastConnection).TotalMinutes >= 30)		// Re-connect every N minutes if we didn't have a connection
			{
				// Reset before the attempt, so a failed reconnect is tried again only after
				// another 30 minutes. Because AddConnection resets the same time, this branch runs
				// only when no report arrived for 30 minutes.
				dttLastConnection = DateTime.UtcNow;
				try
				{
					if (objMQTT != null)
					{
						objMQTT.Close();
						// Waits half a second after closing the old client before a new one is
						// created.
						Thread.Sleep(500);
					}

					objMQTT = new MQTT(Globals.IotServer, Globals.IotPort, "Client-user", "YOUR_MQTT_PASSWORD");
					if (objMQTT.Connect(Globals.IotTopic) == true)
						ShowMessage("Reconnected to server after an outage");
					else
						ShowMessage("Unable to reconnect to server");
				}
				catch (Exception ex)
				{
					// Exceptions from closing or connecting are shown in the status bar and the
					// timer keeps running.
					ShowMessage("Exception trying to reconnect: " + ex.Message);
				}
			}
		}
		/// <summary>
		/// Removes the connection's two markers and every route segment from the map. The
		/// connection itself stays in lstConnections; its callers decide that.
		/// </summary>
		private void RemoveConnectionMethod(Connection objConnection)
		{
			// Called (for each connection) when a major change to the map is needed
			markers.Markers.Remove(objConnection.ClientMarker);
			markers.Markers.Remove(objConnection.ServerMarker);
			RemoveRoute(objConnection);
		}
		/// <summary>
		/// Removes the old segments before drawing new ones with the given pen, so a connection
		/// never keeps both its flash and normal lines. Markers are left alone.
		/// </summary>
		private void ReDrawRouteMethod(Connection objConnection, Pen routePen)
		{
			RemoveRoute(objConnection);
			DrawRoute(objConnection, routePen);
		}
		/// <summary>
		/// A connection has one route segment, or two when its arc crosses the 180-degree meridian.
		/// Clearing the list lets the next DrawRoute start empty.
		/// </summary>
		private void RemoveRoute(Connection objConnection)
		{
			foreach (GMapRoute objRoute in objConnection.Route)
				routes.Routes.Remove(objRoute);
			objConnection.Route.Clear();
		}
		/// <summary>
		/// Handles a new or reloaded connection. It drops reports with bad grids, zero positions, a
		/// non-positive frequency or no valid range. It then normalises callsigns, assigns
		/// countries and the SHARES flag, logs live connections, filters by settings, replaces any
		/// earlier connection on the same grid pair, looks up city names, adds it to the list and
		/// draws it on the UI thread.
		/// </summary>
		private void AddConnection(Connection objConnection, bool blnRedraw)
		{
			// Set before any check, so even reports rejected below count as signs that the feed is
			// alive.
			dttLastConnection = DateTime.UtcNow;

			// Both gridsquares must be exactly six characters; a four-character grid is rejected.
			if (objConnection.ClientGrid.Length != 6 || objConnection.ServerGrid.Length != 6)
				return;
			objConnection.PosClient = Globals.GridSquareToDecimalDegrees(objConnection.ClientGrid);
			// A 0,0 result from the grid conversion is treated as an invalid gridsquare.
			if (objConnection.PosClient.dblLatitude == 0 && objConnection.PosClient.dblLongitude == 0)
				return;									// Bogus gridsquare
			objConnection.PosServer = Globals.GridSquareToDecimalDegrees(objConnection.ServerGrid);
			if (objConnection.PosServer.dblLatitude == 0 && objConnection.PosServer.dblLongitude == 0)
				return;									// Bogus gridsquare

			// Frequency is in Hz; it is shown and logged in kHz after dividing by 1000.
			if (objConnection.Frequency <= 0)
				return;									// Invalid frequency

			// Range is in km; the code converts it to miles where needed by multiplying by
			// Globals.KmToMiles.
			RangeBearing objRB = Globals.RangeAndBearing(objConnection.PosClient, objConnection.PosServer);
			if (objRB.blnValid == false)
				return;
			objConnection.dblBearing = objRB.dblBearing;
			objConnection.dblRange = objRB.dblRange;

			// Calls Globals.BaseCallsign on both callsigns before the SHARES, MARS and country
			// lookups, the status text and the log.
			objConnection.Client = Globals.BaseCallsign(objConnection.Client);
			objConnection.Server = Globals.BaseCallsign(objConnection.Server);

			// Verify the validity of SHARES country & figure out if it is SHARES or MARS. If not
			// then figure out the country usng the callsign mapping database
			if (Globals.objWL2KInterop.IsValidSHARESCallsign(objConnection.Server) == true)
				objConnection.ServerCountry = Globals.strSHAREScountry;
			else if (Globals.objWL2KInterop.IsValidMARSCallsign(objConnection.Server) == true)
				objConnection.ServerCountry = Globals.strMARScountry;
			else if (objConnection.ServerCountry == "")
				objConnection.ServerCountry = Globals.CallsignToCountry(objConnection.Server);

			// Same order as for the server: a SHARES callsign wins, then MARS, and only an empty
			// country is filled from the callsign database.
			if (Globals.objWL2KInterop.IsValidSHARESCallsign(objConnection.Client) == true)
				objConnection.ClientCountry = Globals.strSHAREScountry;
			else if (Globals.objWL2KInterop.IsValidMARSCallsign(objConnection.Client) == true)
				objConnection.ClientCountry = Globals.strMARScountry;
			else if (objConnection.ClientCountry == "")
				objConnection.ClientCountry = Globals.CallsignToCountry(objConnection.Client);

			// Marks the connection SHARES if either end has the SHARES or MARS country or either
			// callsign passes IsSHARESorMARScallsign. Later, SHARES connections are dropped for
			// users who are not SHARES users. Live connections are logged before the ham and
			// WantConnection filters, so the CSV also holds connections that are never drawn.
			if (objConnection.ServerCountry == Globals.strSHAREScountry || objConnection.ClientCountry == Globals.strSHAREScountry ||
					objConnection.ServerCountry == Globals.strMARScountry || objConnection.ClientCountry == Globals.strMARScountry ||
					Globals.objWL2KInterop.IsSHARESorMARScallsign(objConnection.Server) == true || Globals.objWL2KInterop.IsSHARESorMARScallsign(objConnection.Client) == true)
				objConnection.blnSHARES = true;
			else
				objConnection.blnSHARES = false;

			// Don't display invite-only SHARES connections to amateurs
			if (objConnection.blnSHARES && Globals.SHARESuser() == false)
				return;

			// Map the mode name for our display purposes
			objConnection.Mode = Globals.MapModeName(objConnection.Mode);

			// Log the mapped connection
			if (Globals.blnLogConnections && Globals.strConnectionLogFile != "" && blnRedraw == false)
				LogConnection(objConnection);

			// Make sure we have the correct user type for amateur connections
			if (objConnection.blnSHARES == false && Globals.blnShowHamConnections == false && Globals.SHARESuser() == true)
				return;

			// Reject connections we don't want
			if (WantConnection(objConnection) == false)
				return;

			// Get rid of any old one to the same location
			CheckReplaceConnection(objConnection);

			// Get the nearest city
			if (blnRedraw == true)
				GetCityLocal(objConnection);								// Fast, but not as cool
			else
				GetCities(objConnection);									// Thread

			// By now the connection has passed every filter. Any earlier connection on the same
			// grid pair has been removed, and the city lookup is running or done. It is added
			// under the list lock before it is drawn.
			lock (objLockList)
				lstConnections.Add(objConnection);

			// Only live connections outside snapshot mode update the status bar; reloaded ones do
			// not.
			if (blnRedraw == false && Globals.blnShowSnapshot == false)
			{
				// For example, 14105000 Hz becomes 14105.000, shown as "14105.000 kHz" with the f3
				// format.
				double dblFrequency = objConnection.Frequency / 1000.0;		// KHz
				string strMessage;
				if (Globals.blnRangeMiles)
				{
					// With a range of 1000 km, the miles figure is 1000 times Globals.KmToMiles,
					// rounded to whole miles by f0.
					double dblMiles = objRB.dblRange * Globals.KmToMiles;
					strMessage = objConnection.Client + " (" + objConnection.ClientCountry + ") --> " + objConnection.Server + " (" +
									objConnection.ServerCountry + ")  " + dblFrequency.ToString("f3") + " kHz,  " + objConnection.Mode + ",  " +
									dblMiles.ToString("f0") + " miles";
				}
				else
				{
					strMessage = objConnection.Client + " (" + objConnection.ClientCountry + ") --> " + objConnection.Server + " (" +
									objConnection.ServerCountry + ")  " + dblFrequency.ToString("f3") + " kHz,  " + objConnection.Mode + ",  " +
									objRB.dblRange.ToString("f0") + " km";
				}

				// Radio-Only is checked first, so a connection with both flags shows only
				// "(Radio-Only)" here.
				if (objConnection.blnRadioOnly == true)
					strMessage += "  (Radio-Only)";
				else if (objConnection.blnP2P == true)
					strMessage += "  (Peer-to-Peer)";

				this.Invoke(ShowConnectionDelegate, new object[] { strMessage });
			}

			// Drawing goes through Invoke because live connections reach this method from the
			// queue drain and must touch the overlays on the UI thread.
			this.Invoke(DrawConnectionDelegate, new object[] { objConnection, blnRedraw });
		}
		/// <summary>
		/// Applies the display filters in order: minimum distance, snapshot dates, SHARES user
		/// type, then the P2P, Radio-Only, SHARES and ham switches. A P2P or Radio-Only connection
		/// returns its own switch at once, so the SHARES and ham switches below never apply to it.
		/// </summary>
		private bool WantConnection(Connection objConnection)
		{
			// Some connections we never want
			if (objConnection.dblRange < Globals.intMinDistance)
				return false;

			// Date limits from preselected date range
			if (Globals.blnShowSnapshot == true)
			{
				// In snapshot mode, connections outside the configured start and end dates are
				// rejected. With a min distance of 100, a 80 km connection is rejected by the
				// check above.
				if (objConnection.ConnectionTime < Globals.StartDate() || objConnection.ConnectionTime > Globals.EndDate())
					return false;
			}

			// A SHARES connection needs a SHARES user. A SHARES user sees ham connections only
			// with "Show ham connections" on.
			bool blnSHARES = Globals.SHARESuser();
			if (objConnection.blnSHARES == true)
			{
				if (blnSHARES == false)
					return false;
			}
			else if (blnSHARES == true && Globals.blnShowHamConnections == false)
				return false;

			// Some connections are "user-defined" -- e.g., we don't want P2P, we don't want RO and we don't want SHARES
			if (objConnection.blnP2P == true)
				return (Globals.blnShowP2PConnections);
			// Reached only for connections that are not P2P.
			if (objConnection.blnRadioOnly == true)
				return (Globals.blnShowROConnections);
			// These last two checks apply only to connections that are neither P2P nor Radio-Only.
			if (objConnection.blnSHARES == true && Globals.blnShowSHARESConnections == false)	// Ignore the SHARES connections if we're not showing them
				return false;
			if (objConnection.blnSHARES == false && Globals.blnShowHamConnections == false)		// Ignore the non-SHARES connections if we're not showing them
				return false;

			return true;
		}
		/// <summary>
		/// Removes from the map and the list every connection with the same grid pair as the new
		/// one, in either direction. For example, a new report from grid A to grid B replaces one
		/// from B to A. The new connection itself is added later by AddConnection.
		/// </summary>
		private void CheckReplaceConnection(Connection objNewConnection)
		{
			lock (objLockList)
			{
				List<Connection> lstTemp = new List<Connection>();
				bool blnReplaced = false;
				foreach (Connection objConnection in lstConnections)
				{
					if ((objNewConnection.ClientGrid == objConnection.ClientGrid && objNewConnection.ServerGrid == objConnection.ServerGrid) ||
						(objNewConnection.ClientGrid == objConnection.ServerGrid && objNewConnection.ServerGrid == objConnection.ClientGrid))	// Same connection in reverse direction
					{
						// Called under objLockList. From the UI thread, Invoke runs
						// RemoveConnectionMethod at once.
						this.Invoke(RemoveConnectionDelegate, new object[] { objConnection });                     // Remove from map
						blnReplaced = true;
					}
					else
						lstTemp.Add(objConnection);
				}
				// The list is rebuilt only when at least one entry matched.
				if (blnReplaced == true)    // Only necessary if it changed
					lstConnections = lstTemp;
				lstTemp = null;
			}
		}
		/// <summary>
		/// Looks both cities up synchronously in the local data. It is used for reloads and
		/// redraws, where many connections are handled at once.
		/// </summary>
		private void GetCityLocal(Connection objConnection)
		{
			objConnection.ClientCity = Globals.LocationToCityLocal(objConnection.PosClient.dblLatitude, objConnection.PosClient.dblLongitude);
			objConnection.ServerCity = Globals.LocationToCityLocal(objConnection.PosServer.dblLatitude, objConnection.PosServer.dblLongitude);
		}
		/// <summary>
		/// Starts one background thread per live connection and stores it on the connection, so
		/// MainForm_FormClosing can abort lookups still running.
		/// </summary>
		private void GetCities(Connection objConnection)
		{
			// Create a thread to go out and look for or find the location name
			objConnection.objGetCitiesThread = new Thread(GetCitiesThread);
			objConnection.objGetCitiesThread.Start(objConnection);
		}
		private void GetCitiesThread(object objParam)
		{
			// Both city names are set before the tooltips. If the markers do not exist yet, the
			// exception is caught; the city names already stored are then used when
			// DrawConnectionMethod builds the tooltips.
			Connection objConnection = (Connection)objParam;

			if (objConnection != null)
			{
				try
				{
					objConnection.ClientCity = Globals.LocationToCity(objConnection.PosClient.dblLatitude, objConnection.PosClient.dblLongitude);
					objConnection.ServerCity = Globals.LocationToCity(objConnection.PosServer.dblLatitude, objConnection.PosServer.dblLongitude);

					objConnection.ClientMarker.ToolTipText = MakeMouseOverMessage(objConnection, false);
					objConnection.ServerMarker.ToolTipText = MakeMouseOverMessage(objConnection, true);
				}
				catch
				{
				}

				// Clearing the reference tells MainForm_FormClosing this lookup has finished.
				objConnection.objGetCitiesThread = null;
			}
		}
		/// <summary>
		/// Builds new markers and routes for a connection that passes WantConnection. Live ones may
		/// play the sound and get the wider flash pen, with PendingColorTime set for tmrFast.
		/// Redraws always use the pen for their type: Radio-Only, then P2P, then SHARES, then the
		/// default colour.
		/// </summary>
		private void DrawConnectionMethod(Connection objConnection, bool blnRedraw)
		{
			if (WantConnection(objConnection) == false)
				return;

			// Optionally play a sound if we're showing a new connection
			if (Globals.blnPlaySound == true && blnRedraw == false && bytConnectionSound != null)
			{
				// The one-second pause blocks the UI thread and spaces out sounds when several
				// connections arrive in one drain.
				PlaySound(bytConnectionSound); 
				Thread.Sleep(1000);			// Make short sounds not overlap
			}
			// Create the endpoint markers
			LatitudeLongitude objClient = Globals.GridSquareToDecimalDegrees(objConnection.ClientGrid);
			// Positions are recomputed from the grids, not taken from PosClient and PosServer.
			LatitudeLongitude objServer = Globals.GridSquareToDecimalDegrees(objConnection.ServerGrid);

			GMarkerGoogle objClientMarker = new GMarkerGoogle(new PointLatLng(objClient.dblLatitude, objClient.dblLongitude), GMarkerGoogleType.red_small);
			// Tags use "C_" for the client and "S_" for the server; FindConnection depends on this
			// form.
			objClientMarker.Tag = "C_" + objConnection.IdTag;
			objClientMarker.ToolTipText = MakeMouseOverMessage(objConnection, false);
			objConnection.ClientMarker = objClientMarker;

			GMarkerGoogle objServerMarker = new GMarkerGoogle(new PointLatLng(objServer.dblLatitude, objServer.dblLongitude), GMarkerGoogleType.blue_small);
			objServerMarker.Tag = "S_" + objConnection.IdTag;
			objServerMarker.ToolTipText = MakeMouseOverMessage(objConnection, true);
			objConnection.ServerMarker = objServerMarker;

			// Draw the route
			Pen routePen;
			if (Globals.blnFlashNewConnections == true && blnRedraw == false)
			{
				// The flash pen is one pixel wider than normal. tmrFast counts intFlashTime ticks,
				// about 100 ms each at the default interval, before redrawing with the normal pen.
				routePen = new Pen(Color.FromName(Globals.strFlashLineColor), Globals.intConnectionLineWidth + 1);
				objConnection.PendingColorTime = Globals.intFlashTime;
			}
			else if (objConnection.blnRadioOnly == true)
				routePen = new Pen(Color.FromName(Globals.strROConnectionLineColor), Globals.intConnectionLineWidth);
			else if (objConnection.blnP2P == true)
				routePen = new Pen(Color.FromName(Globals.strP2PConnectionLineColor), Globals.intConnectionLineWidth);
			else if (objConnection.blnSHARES == true)
				routePen = new Pen(Color.FromName(Globals.strSharesConnectionLineColor), Globals.intConnectionLineWidth);
			else
				routePen = new Pen(Color.FromName(Globals.strConnectionLineColor), Globals.intConnectionLineWidth);

			// Routes are added before the markers.
			DrawRoute(objConnection, routePen);

			// Add the markers separately after we have added the routes so they overlap the routes
			markers.Markers.Add(objConnection.ClientMarker);
			markers.Markers.Add(objConnection.ServerMarker);
			// Forces the map to repaint.
			gmap.Refresh();
		}
		/// <summary>
		/// Computes the arc points, keeps them on the connection for FindClosestRoute, and splits
		/// the line wherever the longitude between neighbouring points jumps by 180 degrees or
		/// more. Each segment is added to the overlay and to objConnection.Route, so RemoveRoute
		/// can take them all off.
		/// </summary>
		private void DrawRoute(Connection objConnection, Pen routePen)
		{
			// Draw the great-circle route
			LatitudeLongitude objClient = Globals.GridSquareToDecimalDegrees(objConnection.ClientGrid);
			LatitudeLongitude objServer = Globals.GridSquareToDecimalDegrees(objConnection.ServerGrid);

			List<PointLatLng> lstPoints = new List<PointLatLng>();
			// Overwrites any earlier points, so after a redraw click detection uses the current
			// arc.
			objConnection.lstRoutePoints = GreatCirclePoints(objClient.dblLatitude, objClient.dblLongitude, objServer.dblLatitude, objServer.dblLongitude, intNumArcPoints);
			GMapRoute objRoute;
			// Seeded with the first point's longitude, so the first comparison gives zero and
			// never splits.
			double dblLastLongitude = objConnection.lstRoutePoints[0].dblLongitude;
			// Sometimes the longitude of a connection crosses the 180-degree meridian. If it does then we need to break
			// it into 2 segments and draw them separately
			foreach (LatitudeLongitude objPoint in objConnection.lstRoutePoints)
			{
				// For example, going from 179.5 to -179.8 is a jump of 359.3. The points so far
				// become one segment, and a new list starts with the current point.
				if (Math.Abs(objPoint.dblLongitude - dblLastLongitude) >= 180)      // crossed the meridian?
				{
					objRoute = new GMapRoute(lstPoints, objConnection.Client + " -->" + objConnection.Server);
					objRoute.Stroke = routePen;
					routes.Routes.Add(objRoute);
					objConnection.Route.Add(objRoute);
					lstPoints = new List<PointLatLng>();
				}
				lstPoints.Add(new PointLatLng(objPoint.dblLatitude, objPoint.dblLongitude));
				dblLastLongitude = objPoint.dblLongitude;
			}
			// The last or only segment is always added, even when no split happened.
			objRoute = new GMapRoute(lstPoints, objConnection.Client + " -->" + objConnection.Server);
			objRoute.Stroke = routePen;
			routes.Routes.Add(objRoute);
			objConnection.Route.Add(objRoute);
		}
		/// <summary>
		/// Tooltip text for one end. It starts with a blank line, then that end's callsign,
		/// frequency, mode with a P2P or Radio-Only note, local time, duration, path with
		/// countries, range and bearing, and the city line if known.
		/// </summary>
		private string MakeMouseOverMessage(Connection objConnection, bool blnServer)
		{
			StringBuilder sbMessage = new StringBuilder();

			sbMessage.AppendLine();
			string strExtra = "";
			if (objConnection.blnP2P == true)
				strExtra = "   (Peer-to-Peer)";
			else if (objConnection.blnRadioOnly == true)
				strExtra = "   (Radio-Only)";

			if (blnServer)
				sbMessage.AppendLine(objConnection.Server);
			else
				sbMessage.AppendLine(objConnection.Client);

			sbMessage.AppendLine((objConnection.Frequency / 1000.0).ToString("F3") + " kHz");
			sbMessage.AppendLine(objConnection.Mode + strExtra);
			sbMessage.AppendLine("Local time: " + FormatTime(objConnection.ConnectionTime, false));
			sbMessage.AppendLine("Duration: " + FormatDuration(objConnection.SessionSeconds));
			sbMessage.AppendLine("Path: " + objConnection.Client + " (" + objConnection.ClientCountry + ") --> " + objConnection.Server + " (" + objConnection.ServerCountry + ")");
			if (Globals.blnRangeMiles)
			{
				double dblMiles = objConnection.dblRange * Globals.KmToMiles;
				// Bearing uses the "000" format, so 45.6 degrees shows as "046"; range is rounded
				// to whole units.
				sbMessage.AppendLine("Range & Bearing: " + dblMiles.ToString("F0") + " miles @ " + objConnection.dblBearing.ToString("000"));
			}
			else
				sbMessage.AppendLine("Range & Bearing: " + objConnection.dblRange.ToString("F0") + " km @ " + objConnection.dblBearing.ToString("000"));

			// Adds nothing when neither city name is known.
			LocationLine(objConnection, sbMessage);

			return sbMessage.ToString();
		}
		/// <summary>
		/// Runs on each one-second tick and after redraws. It adds our marker only if it is wanted
		/// and missing, and removes it only if it is unwanted and present.
		/// </summary>
		private void DrawOurMarker()
		{
			// Optionally mark our position
			if (Globals.blnMarkOurPosition == true && OurMarker == null)
			{
				OurMarker = MakeOurMarker();
				markers.Markers.Add(OurMarker);
			}
			else if (Globals.blnMarkOurPosition == false && OurMarker != null)
			{
				// Exceptions during removal are ignored and the reference is cleared anyway.
				try { markers.Markers.Remove(OurMarker); }
				catch (Exception) { }							// OurMarker already removed
				OurMarker = null;
			}
		}
		/// <summary>
		/// Builds our marker with the small pin for strOurMarkerColor, a white-on-black tooltip,
		/// and strOurTag as its tag.
		/// </summary>
		private GMapMarker MakeOurMarker()
		{
			// Optionally mark our position without the large center marker showing. The
			// pin tip is the latitude/longitude in the marker list
			PinColorClass rPin = Globals.GetMarkerPin(strOurMarkerColor);
			GMapMarker objMarker = new GMarkerGoogle(new PointLatLng(objOurPosition.dblLatitude, objOurPosition.dblLongitude), rPin.objSmallPin);
			// This tag has no '_', so MarkerClickedMethod ignores clicks on this marker.
			objMarker.Tag = strOurTag;
			objMarker.ToolTipText = MakeOurMarkerDescription();
			objMarker.ToolTip.Fill = Brushes.Black;
			objMarker.ToolTip.Foreground = Brushes.White;
			objMarker.ToolTip.Stroke = Pens.Black;
			objMarker.ToolTip.TextPadding = new Size(8, 0);
			return objMarker;
		}
		/// <summary>
		/// The tooltip has a blank line, our callsign, our formatted latitude and longitude, and a
		/// trailing blank line.
		/// </summary>
		private string MakeOurMarkerDescription()
		{
			// Our marker on the map
			StringBuilder sbMessage = new StringBuilder();

			sbMessage.AppendLine();
			sbMessage.AppendLine(Globals.strOurCallsign);
			sbMessage.AppendLine("Latitude Longitude: " + Globals.FormatDecimalLatitude(objOurPosition.dblLatitude) + "   " +Globals.FormatDecimalLongitude(objOurPosition.dblLongitude));
			sbMessage.AppendLine();

			return sbMessage.ToString();
		}
		/// <summary>
		/// The input is taken as UTC and turned into local time unless blnWantUTC is true.
		/// </summary>
		private string FormatTime(DateTime dttUtcTime, bool blnWantUTC)
		{
			string strTime;
			if (blnWantUTC)
				strTime = Globals.FormatDateTime(dttUtcTime, false);
			else
				strTime = Globals.FormatDateTime(dttUtcTime.ToLocalTime(), false);

			return strTime;
		}
		/// <summary>
		/// Formats seconds as h:mm:ss when an hour or more, else as m:ss. For example 3725 gives
		/// "1:02:05", 125 gives "2:05" and 0 gives "0:00".
		/// </summary>
		private string FormatDuration(int intSeconds)
		{
			string strDuration = "";

			if (intSeconds >= 3600)
			{
				int intHours = intSeconds / 3600;
				strDuration = (intHours.ToString() + ":");
				intSeconds -= intHours * 3600;
				int intMin = intSeconds / 60;
				strDuration += intMin.ToString("00") + ":";
				intSeconds -= intMin * 60;
			}
			else
			{
				int intMin = intSeconds / 60;
				strDuration = intMin.ToString() + ":";
				intSeconds -= intMin * 60;
			}
			strDuration += intSeconds.ToString("00");

			return strDuration;
		}
		/// <summary>
		/// Maps the saved provider name to a provider instance by exact string match. A name that
		/// matches no case keeps the initial default.
		/// </summary>
		private GMapProvider GetMapProvider()
		{
			GMapProvider objProvider = BingMapProvider.Instance;

			switch (Globals.strMapProvider)
			{
				case "ArcGIC Imagry":
					objProvider = ArcGIS_Imagery_World_2D_MapProvider.Instance;
					break;
				case "ArcGIS Physical":
					objProvider = ArcGIS_World_Physical_MapProvider.Instance;
					break;
				case "ArcGIS Shaded Relief":
					objProvider = ArcGIS_World_Shaded_Relief_MapProvider.Instance;
					break;
				case "ArcGIS Streets":
					objProvider = ArcGIS_World_Street_MapProvider.Instance;
					break;
				case "ArcGIS Terrain":
					objProvider = ArcGIS_World_Terrain_Base_MapProvider.Instance;
					break;
				case "ArcGIS Topo":
					objProvider = ArcGIS_World_Topo_MapProvider.Instance;
					break;
				case "Bing":
					objProvider = BingMapProvider.Instance;
					break;
				case "Bing Hybrid":
					objProvider = BingHybridMapProvider.Instance;
					break;
				case "Bing Satellite":
					objProvider = BingSatelliteMapProvider.Instance;
					break;
				case "Google":
					objProvider = GoogleMapProvider.Instance;
					break;
				case "Google Hybrid":
					objProvider = GoogleHybridMapProvider.Instance;
					break;
				case "Google Satellite":
					objProvider = GoogleSatelliteMapProvider.Instance;
					break;
				case "Google Terrain":
					objProvider = GoogleTerrainMapProvider.Instance;
					break;
				case "Open Cycle":
					objProvider = OpenCycleMapProvider.Instance;
					break;
				case "Open Cycle Transport":
					objProvider = OpenCycleTransportMapProvider.Instance;
					break;
				case "Open Street Map":
					objProvider = OpenStreetMapProvider.Instance;
					break;
				case "Wiki Map":
					objProvider = WikiMapiaMapProvider.Instance;
					break;
			}
			return objProvider;
		}
		/// <summary>
		/// Appends one CSV line per logged connection, writing the header first if the file is
		/// missing. If the header cannot be written the line is dropped. Write errors go to
		/// Globals.Exceptions and are not rethrown.
		/// </summary>
		private void LogConnection(Connection objConnection)
		{
			if (File.Exists(Globals.strConnectionLogFile) == false)     // If we haven't initialized the file
			{
				if (InitializeLogFile() == false)
					return;
			}

			string strGroup = "Amateur";
			if (objConnection.blnSHARES)
				strGroup = "SHARES";

			StringBuilder sbLine = new StringBuilder();
			// Date and time are cut from fixed positions of Timestamp, characters 0 to 9 and 11 to
			// 18, so this assumes that layout.
			sbLine.Append(objConnection.Timestamp.Substring(0, 10) + ",");				// Date
			sbLine.Append(objConnection.Timestamp.Substring(11, 8) + ",");				// Time
			sbLine.Append(objConnection.Client + ",");
			sbLine.Append(objConnection.ClientGrid + ",");
			sbLine.Append(Globals.ConvertDoubleToString(objConnection.PosClient.dblLatitude, "F3") + ",");
			sbLine.Append(Globals.ConvertDoubleToString(objConnection.PosClient.dblLongitude, "F3") + ",");
			sbLine.Append(objConnection.ClientCountry + ",");
			sbLine.Append(objConnection.Server + ",");
			sbLine.Append(objConnection.ServerGrid + ",");
			sbLine.Append(Globals.ConvertDoubleToString(objConnection.PosServer.dblLatitude, "F3") + ",");
			sbLine.Append(Globals.ConvertDoubleToString(objConnection.PosServer.dblLongitude, "F3") + ",");
			sbLine.Append(objConnection.ServerCountry + ",");
			sbLine.Append(objConnection.dblRange.ToString("F0") + ",");
			sbLine.Append(objConnection.dblBearing.ToString("000") + ",");
			sbLine.Append(objConnection.SessionSeconds.ToString() + ",");
			sbLine.Append(objConnection.Mode + ",");
			// Frequency is written in kHz, matching the status bar and tooltips.
			sbLine.Append(Globals.ConvertDoubleToString(objConnection.Frequency / 1000.0, "F3") + ",");		// KHz
			sbLine.Append(objConnection.ConnectionType + ",");
			sbLine.Append(strGroup);
			sbLine.AppendLine();

			try
			{ File.AppendAllText(Globals.strConnectionLogFile, sbLine.ToString()); }
			catch (Exception ex)
			{
				Globals.Exceptions("Exception writing to log file (" + Globals.strConnectionLogFile + ") -- " + ex.Message);
			}
		}
		/// <summary>
		/// Creates or overwrites the log file with a 19-column header. The columns are in the same
		/// order as the fields LogConnection writes. Returns false if the file cannot be written.
		/// </summary>
		private bool InitializeLogFile()
		{
			string strHeader = "Date,Time (UTC),Client callsign,Client grid square,Client latitude,Client longitude,Client country,Server callsign,Server grid square," +
								"Server latitude,Server longitude,Server country,Range (km),Bearing,Duration (seconds),Mode,Frequency,Connection type,Connection group";
			try
			{ File.WriteAllText(Globals.strConnectionLogFile, strHeader + "\n"); }
			catch (Exception ex)
			{
				Globals.Exceptions("Exception writing to log file (" + Globals.strConnectionLogFile + ") -- " + ex.Message);
				return false;
			}
			return true;
		}
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stopped first so no tick runs while the confirm box is open; it is started again if
			// closing is cancelled.
			tmrSecond.Enabled = false;
			if (Globals.blnConfirmClosing == true)
			{
				if (MessageBox.Show("Stop the program?", "ConfirmClosing", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
				{
					e.Cancel = true;
					tmrSecond.Enabled = true;
					return;
				}
			}

			// Shuts down in turn: the MQTT client, the update thread, the autoupdate object and
			// any city-lookup threads still running. Exceptions while closing the client or
			// aborting lookups are ignored.
			if (objMQTT != null)
			{
				try
				{
					objMQTT.Close();
					objMQTT = null;
				}
				catch { }
			}
			if (Globals.thrUpdate != null)
			{
				Globals.thrUpdate.Abort();
				Globals.thrUpdate = null;
			}
			if (Globals.objAutoupdate != null)
			{
				Globals.objAutoupdate.Close();
				Globals.objAutoupdate = null;
			}
			foreach (Connection objConnection in lstConnections)
			{
				if (objConnection.objGetCitiesThread != null)
				{
					try
					{
						objConnection.objGetCitiesThread.Abort();
						objConnection.objGetCitiesThread = null;
					}
					catch { }
				}
			}
			// Zoom, window position and map centre saved here are what MainForm_Load reads at the
			// next start.
			Globals.objINIFile.WriteDouble("Connection Map", "ZoomFactor", gmap.Zoom);

			Globals.SaveFormPosition("Main", this);

			PointLatLng objPoint = gmap.Position;
			Globals.objINIFile.WriteDouble("Connection Map", "Center Latitude", objPoint.Lat);
			Globals.objINIFile.WriteDouble("Connection Map", "Center Longitude", objPoint.Lng);

			// Force the map control to release its resources
			try
			{
				// The map control is disposed and the field cleared; any exception is ignored.
				gmap.Dispose();
				gmap = null;
			}
			catch { }

			// Flushing the INI file last writes out every setting saved above.
			Globals.objINIFile.Flush();
		}
		private void mnuZoomIn_Click(object sender, EventArgs e)
		{
			double dblZoomFactor = gmap.Zoom;
			// Each click adds half a zoom level.
			dblZoomFactor += 0.5;
			gmap.Zoom = dblZoomFactor;
			gmap.Refresh();
		}
		private void mnuZoomOut_Click(object sender, EventArgs e)
		{
			double dblZoomFactor = gmap.Zoom;
			// Zoom-out stops at 2: from 2.5 one click gives 2, and further clicks do nothing.
			if (dblZoomFactor > 2)
			{
				dblZoomFactor -= 0.5;
				gmap.Zoom = dblZoomFactor;
				gmap.Refresh();
			}
		}
		private void mnuSettings_Click(object sender, EventArgs e)
		{
			Settings settings = new Settings();
			// The snapshot flag is recorded before the dialog can change it.
			bool blnSnapshot = Globals.blnShowSnapshot;
			if (settings.ShowDialog() == DialogResult.OK)
			{
				// Map display definitions have changed
				if (Globals.blnShowSnapshot == false)
					ShowMessage("");			// Get rid of message about starting a snapshot
				bool blnRestore = false;
				// Only switching from snapshot to live asks RedrawMapMethod to reload the
				// persistence window. Switching into snapshot is handled by its snapshot branch.
				if(blnSnapshot == true && Globals.blnShowSnapshot == false)
					blnRestore = true;
				RedrawMapMethod(blnRestore);
			}
		}
		private void gmap_OnMarkerClick(GMapMarker item, MouseEventArgs e)
		{
			// Casts the marker's Tag to a string and passes it to MarkerClickedMethod through
			// Invoke.
			string strTag = (string)item.Tag;
			this.Invoke(MarkerClickedDelegate, new object[] { strTag });
		}
		/// <summary>
		/// Shows the details of the connection behind a clicked marker. The title is the server or
		/// the client callsign, according to the tag's prefix.
		/// </summary>
		private void MarkerClickedMethod(string strTag)
		{
			// Tags are "S_" for the server marker or "C_" for the client marker
			string strMessage;
			string strTitle;
			string[] strArray = strTag.Split('_');
			if (strArray.Length != 2)
				return;

			// The lookup and message text are built under the list lock. The lock is released
			// before the blocking message box, so other code that takes objLockList is not held up
			// while it is open.
			lock (objLockList)
			{
				Connection objConnection = FindConnection(strTag);
				if (objConnection == null)
					return;

				// Cancels any pending route click, so a click that hits a marker and a route shows
				// only the marker's details if tmrFast has not yet fired.
				objPendingRouteConnection = null;

				if (strArray[0] == "S")
					strTitle = objConnection.Server;
				else
					strTitle = objConnection.Client;

				strMessage = MakeMarkerClickedMessage(objConnection);
			}

			MessageBox.Show(strMessage, strTitle);	// This call is blocking, so the code pauses here until the user responds to the dialog box
			return;
		}
		/// <summary>
		/// Finds the connection whose IdTag follows the "C_" or "S_" prefix. A tag that does not
		/// split into exactly two parts on '_' gives null.
		/// </summary>
		private Connection FindConnection(string strTag)
		{
			// Tags are "S_" or "C_" followed by the connection's date~client~server id tag
			string[] strArray = strTag.Split('_');
			if (strArray.Length != 2)
				return null;						// Invalid tag

			// First find this connection by its id tag
			Connection objConnection = null;
			foreach (Connection objThisConnection in lstConnections)
			{
				if (objThisConnection.IdTag == strArray[1])
				{
					objConnection = objThisConnection;
					break;
				}
			}

			// Now see if there is a newer connection to the same server or from the same client and use that instead -- e.g., they keep trying
			// over and over because of a time-out, but they got back to the same RMS eventually
			if(objConnection != null)
			{
				// Then moves to the newest connection in the list at the same grid, the server
				// grid for "S" and the client grid otherwise. If an older connection's server
				// marker is clicked, the details shown are those of the latest connection to that
				// server.
				foreach (Connection objThisConnection in lstConnections)
				{
					if (strArray[0] == "S")		// Find a new one to this server
					{
						if (objConnection.ServerGrid == objThisConnection.ServerGrid && objThisConnection.ConnectionTime > objConnection.ConnectionTime)
							objConnection = objThisConnection;
					}
					else		// Find a new one from this client
					{
						if (objConnection.ClientGrid == objThisConnection.ClientGrid && objThisConnection.ConnectionTime > objConnection.ConnectionTime)
							objConnection = objThisConnection;
					}
				}
			}

			return objConnection;
		}
		/// <summary>
		/// Same details as the tooltip without the callsign heading, plus a line with both endpoint
		/// coordinates to three decimals.
		/// </summary>
		private string MakeMarkerClickedMessage(Connection objConnection)
		{
			string strExtra = "";
			if (objConnection.blnP2P == true)
				strExtra = "   (Peer-to-Peer)";
			else if (objConnection.blnRadioOnly == true)
				strExtra = "   (Radio-Only)";

			StringBuilder sbMessage = new StringBuilder();
			sbMessage.AppendLine((objConnection.Frequency / 1000.0).ToString("F3") + " kHz");
			sbMessage.AppendLine(objConnection.Mode + strExtra);
			sbMessage.AppendLine("Local time: " + FormatTime(objConnection.ConnectionTime, false));
			sbMessage.AppendLine("Duration: " + FormatDuration(objConnection.SessionSeconds));
			sbMessage.AppendLine("Path: " + objConnection.Client + " (" + objConnection.ClientCountry + ") --> " + objConnection.Server + " (" + objConnection.ServerCountry + ")");
			sbMessage.AppendLine("Loc: (" + objConnection.PosClient.dblLatitude.ToString("F3") + ", " + objConnection.PosClient.dblLongitude.ToString("F3") + ") --> (" + objConnection.PosServer.dblLatitude.ToString("F3") + ", " + objConnection.PosServer.dblLongitude.ToString("F3") + ")");
			if (Globals.blnRangeMiles)
			{
				double dblMiles = objConnection.dblRange * Globals.KmToMiles;
				sbMessage.AppendLine("Range & Bearing: " + dblMiles.ToString("F0") + " miles @ " + objConnection.dblBearing.ToString("000"));
			}
			else
				sbMessage.AppendLine("Range & Bearing: " + objConnection.dblRange.ToString("F0") + " km @ " + objConnection.dblBearing.ToString("000"));

			// Fill in the city pair if we have the data
			LocationLine(objConnection, sbMessage);

			return sbMessage.ToString();
		}
		/// <summary>
		/// Adds a line "client city --&gt; server city". If only one name is known, the other end
		/// shows its coordinates to three decimals instead, for example "(40.000, -50.000)".
		/// </summary>
		private void LocationLine(Connection objConnection, StringBuilder sbMessage)
		{
			// Fill in the city pair if we have the data
			if (objConnection.ClientCity == "" && objConnection.ServerCity == "")	// Don't bother adding this for nothing
				return;
			if (objConnection.ClientCity != "")
				sbMessage.Append(objConnection.ClientCity);
			else
				sbMessage.Append("(" + objConnection.PosClient.dblLatitude.ToString("F3") + ", " + objConnection.PosClient.dblLongitude.ToString("F3") + ")");
			sbMessage.Append(" --> ");
			if (objConnection.ServerCity != "")
				sbMessage.Append(objConnection.ServerCity);
			else
				sbMessage.Append("(" + objConnection.PosServer.dblLatitude.ToString("F3") + ", " + objConnection.PosServer.dblLongitude.ToString("F3") + ")");
			sbMessage.AppendLine();
		}
		private void gmap_OnMarkerEnter(GMapMarker item)
		{
		}
		/// <summary>
		/// Returns numPoints samples along the arc, weighting the two endpoints by A and B. At f
		/// equal to 0, A is 1 and B is 0, so the first point is exactly (lat1, lon1). At f equal to
		/// 1 the last point is (lat2, lon2). Longitude comes from Atan2, so every point lies
		/// between -180 and 180, which is why DrawRoute looks for jumps.
		/// </summary>
		public List<LatitudeLongitude> GreatCirclePoints(double lat1, double lon1, double lat2, double lon2, int numPoints = 100)
		{
			// Computes a number of points along the great-circle arc between two points
			List<LatitudeLongitude> lstArcPoints = new List<LatitudeLongitude>();
			double lat1Rad = ToRadians(lat1);
			double lon1Rad = ToRadians(lon1);
			double lat2Rad = ToRadians(lat2);
			double lon2Rad = ToRadians(lon2);

			// Compute the angular separation between the two points
			double dLon = lon2Rad - lon1Rad;
			double x = Math.Cos(lat2Rad) * Math.Cos(dLon);
			double y = Math.Cos(lat2Rad) * Math.Sin(dLon);
			// delta sets how fast A and B change with f; its sine is the divisor for both.
			double delta = Math.Atan2(Math.Sin(lat1Rad) + Math.Sin(lat2Rad), Math.Sqrt((Math.Cos(lat1Rad) + x) * (Math.Cos(lat1Rad) + x) + y * y));

			// Compute the intermediate points on the great-circle arc
			for (int i = 0; i < numPoints; i++)
			{
				// Compute the interpolation factor
				double f = (double)i / (numPoints - 1);

				// Compute the weighting coefficients
				double A = Math.Sin((1 - f) * delta) / Math.Sin(delta);
				// A and B are the weights given to the start and end points for this sample.
				double B = Math.Sin(f * delta) / Math.Sin(delta);

				// Compute the Cartesian coordinates of the point
				double X = A * Math.Cos(lat1Rad) * Math.Cos(lon1Rad) + B * Math.Cos(lat2Rad) * Math.Cos(lon2Rad);
				double Y = A * Math.Cos(lat1Rad) * Math.Sin(lon1Rad) + B * Math.Cos(lat2Rad) * Math.Sin(lon2Rad);
				// Z is the latitude of the weighted point, found from its height over its
				// horizontal distance.
				double Z = Math.Atan2(A * Math.Sin(lat1Rad) + B * Math.Sin(lat2Rad), Math.Sqrt(X * X + Y * Y));

				// Convert the Cartesian coordinates to latitude and longitude
				double lat = Z;
				double lon = Math.Atan2(Y, X);

				LatitudeLongitude objPoint = new LatitudeLongitude(true);
				objPoint.dblLatitude = ToDegrees(lat);
				objPoint.dblLongitude = ToDegrees(lon);
				objPoint.blnValid = true;
				lstArcPoints.Add(objPoint);
			}

			return lstArcPoints;
		}
		private double ToRadians(double degrees)
		{
			return degrees * Math.PI / 180.0;
		}
		private static double ToDegrees(double radians)
		{
			return radians * 180.0 / Math.PI;
		}
		// Recycle
		// --------
		// Closes this form and restarts the program; callable from any thread
		public void BeginRestart()
		{
			// A call from another thread is passed to the UI thread through Invoke, which waits,
			// and then returns. The UI-thread call then reaches DoRestart.
			if (this.InvokeRequired)
			{  // Invoke this method on the owner thread
				BeginRestartCallback dlgt = new BeginRestartCallback(BeginRestart);
				this.Invoke(dlgt, new object[] { });
				return;
			}
			DoRestart();
		}
		// Executes on the window owner thread. BeginRestart() calls this method on the 
		// owner thread using a delegate
		private delegate void BeginRestartCallback();
		/// <summary>
		/// Stops the one-second timer, closes the form, which runs MainForm_FormClosing and its
		/// saves, and asks Application.Restart to start the program again.
		/// </summary>
		private void DoRestart()
		{
			tmrSecond.Stop();
			Close();
			Application.Restart();
		}
		private void gmap_Click(object sender, EventArgs e)
		{

		}
		private void gmap_MouseClick(object sender, MouseEventArgs e)
		{
			// Right button clicks are ignored here.
			if (e.Button == MouseButtons.Right)			// We use left click to get the marker description, right click to drag
				return;

			// See if they clicked near a connection route. If so, we'll mark it with
			// a pending message box event
			if (objPendingRouteConnection != null)		// We're already eventually acting on one
			{
				// Only one route click can be pending; others are ignored until its message box
				// has closed.
				return;
			}
			// Returns the connection with an arc point within 10 pixels of the click, or null.
			Connection objConnection = FindClosestRoute(e.X, e.Y);
			if (objConnection != null)
			{
				// Set the wait time for the message box
				objConnection.PendingRouteTime = 2;		// for two fast-timer cycles
				objPendingRouteConnection = objConnection;
			}
		}
		/// <summary>
		/// Measures the squared screen distance from the click to every stored arc point and keeps
		/// the connection with the nearest point. It returns null when there are no connections or
		/// when the nearest point is more than 100 squared pixels away.
		/// </summary>
		private Connection FindClosestRoute(int X, int Y)
		{
			Connection objClosest = null;
			long lngClosestDistance = 2000000000;		// 2 billion
			foreach(Connection objConnection in lstConnections)
			{
				foreach (LatitudeLongitude objPoint in objConnection.lstRoutePoints)
				{
					// Sample the points through the arc
					PointLatLng objLatLong = new PointLatLng();
					objLatLong.Lat = objPoint.dblLatitude;
					objLatLong.Lng = objPoint.dblLongitude;
					GPoint objLocation =  gmap.FromLatLngToLocal(objLatLong);
					long lngX = objLocation.X - X;
					long lngY = objLocation.Y - Y;

					// Squared distance, no square root. An offset of (3, 4) gives 25 and counts as
					// a hit; (8, 7) gives 113 and misses.
					long lngDistance = lngX * lngX + lngY * lngY;
					if (lngDistance < lngClosestDistance)
					{
						lngClosestDistance = lngDistance;
						objClosest = objConnection;
					}
				}
			}

			// The limit of 100 equals 10 pixels; clicks between two widely spaced samples can
			// miss.
			if (lngClosestDistance > 100)       // Don't count the points we missed
				objClosest = null;

			return objClosest;
		}
		private void tmrFast_Tick(object sender, EventArgs e)
		{
			// Fast timer is our routine to flash newly-arrived connection routes. It also routes a pending message-box
			// after a click on a route
			tmrFast.Enabled = false;

			// Pending message box for a click near a route
			if (objPendingRouteConnection != null && objPendingRouteConnection.PendingRouteTime > 0)
			{
				// A count of 2 reaches zero on the second tick, and the message box is shown then.
				if (--objPendingRouteConnection.PendingRouteTime <= 0)
					this.Invoke(RouteClickedDelegate, new object[] { objPendingRouteConnection });
			}

			foreach(Connection objConnection in lstConnections)
			{
				// Flash the connection line because it is a new arrival
				if (objConnection.PendingColorTime > 0)		// Only for new arrivals when they occur
				{
					// When the flash count reaches zero, the route is redrawn with the
					// connection's normal pen: P2P, then Radio-Only, then SHARES, then the default
					// colour.
					if (--objConnection.PendingColorTime <= 0)
					{
						Pen routePen;
						if (objConnection.blnP2P)
							routePen = new Pen(Color.FromName(Globals.strP2PConnectionLineColor), Globals.intConnectionLineWidth);
						else if (objConnection.blnRadioOnly == true)
							routePen = new Pen(Color.FromName(Globals.strROConnectionLineColor), Globals.intConnectionLineWidth);
						else if (objConnection.blnSHARES)
							routePen = new Pen(Color.FromName(Globals.strSharesConnectionLineColor), Globals.intConnectionLineWidth);
						else
							routePen = new Pen(Color.FromName(Globals.strConnectionLineColor), Globals.intConnectionLineWidth);

						this.Invoke(ReDrawRouteDelegate, new object[] { objConnection, routePen });
					}
				}
			}

			tmrFast.Enabled = true;
		}
		/// <summary>
		/// Shows the same details as a marker click, titled client --&gt; server, then clears the
		/// pending connection so route clicks work again.
		/// </summary>
		private void RouteClickedMethod(Connection objConnection)
		{
			string Message = MakeMarkerClickedMessage(objConnection);
			MessageBox.Show(Message, objConnection.Client + " --> " + objConnection.Server);
			objPendingRouteConnection = null;
		}

		// Sounds
		private void PlaySound(byte[] bytSound)
		{
			// Any failure to load or play the sound is ignored.
			try
			{
				// Play is asynchronous, so Load reads the sound before this stream is disposed when the block ends.
				using (MemoryStream objStream = new MemoryStream(bytSound))
				{
					SoundPlayer objPlayer = new SoundPlayer(objStream);
					objPlayer.Load();
					objPlayer.Play();
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Plays a sound file by path; exceptions from creating or starting the player are ignored.
		/// </summary>
		private void PlaySound(string strSoundFile)
		{
			// Plays from a sound file
			try
			{
				SoundPlayer objPlayer = new SoundPlayer(strSoundFile);
				objPlayer.Play();
			}
			catch
			{
			}
		}
		private void mnuStatistics_Click(object sender, EventArgs e)
		{
			// Opens the Statistics dialog modally.
			Statistics objStatistics = new Statistics();
			objStatistics.ShowDialog();
		}
		// IOT reporting
		private void ReportProgramVersion()
		{
			// Get our latitude/longitude
			WinlinkInterop.Enumerations.LatitudeLongitude objOurLatLong = Globals.objWL2KInterop.GridSquareToLatitudeLongitude(Globals.strOurGridsquare);

			// Builds the report from our callsign, gridsquare, the gridsquare's latitude and
			// longitude, and the product name and version. It is serialized to JSON and published
			// on the program-version topic. tmrSecond_Tick calls this every 12 hours.
			VersionReport objReport = new VersionReport()
			{
				Callsign = Globals.strOurCallsign,
				Gridsquare = Globals.strOurGridsquare,
				Latitude = objOurLatLong.dblLatitude,
				Longitude = objOurLatLong.dblLongitude,
				Program = Application.ProductName,
				Version = Application.ProductVersion,
			};
			string strReport = WinlinkInterop.JsonSerializer<VersionReport>.Serialize(objReport);
			objMQTT.Publish("winlink/programs/version", strReport);			
		}
	}
}
