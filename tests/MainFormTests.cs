using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using MD5lib;
using uPLibrary.Networking.M2Mqtt;
using Xunit;

namespace Connection_Monitor.Tests
{
	/// <summary>
	/// Runs the program's main window as Program.Main does, in a process of its own started from
	/// this output folder, so that the program's folder holds the prepared INI file, its data files
	/// and accounts.txt. The process answers each command line with the map's state.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		string strDirectory = TestSupport.strBaseDirectory;
		string strLogFile = TestSupport.strBaseDirectory + "MainFormTests.csv";
		/// <summary>
		/// This stays null until Start runs, which is why Dispose checks it.
		/// </summary>
		Process objProgram;
		/// <summary>
		/// These tests need a broker listening on 127.0.0.1. The INI file's IOT Server setting
		/// points the program at the same broker.
		/// </summary>
		MqttClient objClient = new MqttClient("127.0.0.1");
		List<string> lstVersionReports = new List<string>();

		public MainFormTests()
		{
			// The log is removed so each test reads only the records it caused.
			File.Delete(strLogFile);
			// The password is encrypted with the callsign as the key, in the same form LogIn
			// writes.
			File.WriteAllText(strDirectory + "Connection Monitor.ini", "[Main]\nIOT Server=127.0.0.1\nCallsign=N0CALL\nPassword=" +
				new Encryption().Encrypt("testpass", "N0CALL") + "\nOur Gridsquare=FN42ai\n[Map]\nMap provider=Open Street Map\nPlay sound=True\n[Logging]\nLog connections=True\nConnection log file=" + strLogFile + "\n");
			// The handler is attached before Subscribe, so no version report is missed. It runs on
			// the client's own thread.
			objClient.MqttMsgPublishReceived += (s, e) => lstVersionReports.Add(Encoding.UTF8.GetString(e.Message));
			objClient.Connect(Guid.NewGuid().ToString(), "", "");
			objClient.Subscribe(new string[] { "winlink/programs/version" }, new byte[] { 0 });
		}
		public void Dispose()
		{
			objClient.Disconnect();
			// A process still running after 100 ms, such as after a failed assert, is killed so it
			// does not hold the output folder.
			if (objProgram != null && !objProgram.WaitForExit(100))
				objProgram.Kill();
			File.Delete(strDirectory + "Connection Monitor.ini");
		}
		private void Start()
		{
			// The path is quoted because it may contain spaces. Both streams are redirected so
			// that Run can talk to the process.
			ProcessStartInfo objStart = new ProcessStartInfo("mono", "\"" + strDirectory + "Tests.exe\"");
			objStart.UseShellExecute = false;
			objStart.RedirectStandardInput = true;
			objStart.RedirectStandardOutput = true;
			objProgram = Process.Start(objStart);
		}
		private string Run(string strCommand)
		{
			objProgram.StandardInput.WriteLine(strCommand);
			string strLine;
			// Any other output of the program is skipped until the first STATE line. End of
			// stream, meaning the process has exited, gives an empty string.
			while ((strLine = objProgram.StandardOutput.ReadLine()) != null)
				if (strLine.StartsWith("STATE "))
					return strLine;
			return "";
		}
		private string WaitFor(string strExpected)
		{
			string strState = "";
			// This polls with an empty command, which matches no command in ProgramProbe and only
			// reads the state. It makes up to 100 tries at 200 ms each, about 20 s. The last state
			// becomes the assert message.
			for (int intTry = 0; intTry < 100 && !strState.Contains(strExpected); intTry++)
			{
				Thread.Sleep(200);
				strState = Run("");
			}
			Assert.True(strState.Contains(strExpected), strState);
			return strState;
		}
		private void Close()
		{
			Run("Close");
			// Closing stdin makes ProgramProbe's ReadLine return null, which ends its loop so the
			// process can exit.
			objProgram.StandardInput.Close();
			Assert.True(objProgram.WaitForExit(20000));
		}
		private void Publish(string strIdTag, string strClient, string strClientGrid, string strServer, string strServerGrid, DateTime dttTime)
		{
			// The JSON is built by hand. Timestamp is in UTC with a Z suffix, and Frequency is in
			// Hz, so it is shown later as 14105.500 kHz. The message is sent at QoS 1 and is not
			// retained, so it does not carry over to the next test.
			objClient.Publish("winlink/session/hf", Encoding.UTF8.GetBytes("{\"Timestamp\":\"" + dttTime.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\",\"IdTag\":\"" + strIdTag +
				"\",\"Client\":\"" + strClient + "\",\"ClientGrid\":\"" + strClientGrid + "\",\"Server\":\"" + strServer + "\",\"ServerGrid\":\"" + strServerGrid +
				"\",\"Frequency\":14105500,\"Mode\":\"VARA\",\"SessionSeconds\":125}"), 1, false);
		}

		[Fact]
		public void LiveReportIsDrawnLoggedReplacedAndExpired()
		{
			Start();
			Assert.Contains("provider=OpenStreetMapProvider;", WaitFor("Waiting for report"));
			Publish("CMS-1", "W1AW", "FN31pr", "G4ABC", "IO91wm", DateTime.UtcNow);
			string strState = WaitFor("routes=1;");
			Assert.Contains("markers=3;", strState);                 // two ends and our location
			Assert.Contains(";sound=True;", strState);               // Connection.wav read at start
			Assert.Contains("W1AW (USA) --> G4ABC (England)  14105.500 kHz,  VARA HF,  5415 km", strState);
			// The log line has range 5415 km, bearing 052, 125 session seconds, and the mode
			// mapped from VARA to VARA HF.
			Assert.Contains(",W1AW,FN31pr,41.729,-72.708,USA,G4ABC,IO91wm,51.521,-0.125,England,5415,052,125,VARA HF,14105.500,CMS,Amateur", File.ReadAllText(strLogFile));

			// The same pair of grid squares the other way round replaces the first
			Publish("P2P-2", "G4ABC", "IO91wm", "K1ABC", "FN31pr", DateTime.UtcNow);
			WaitFor("routes=1;markers=3;connections=1;status=G4ABC (England) --> K1ABC (USA)");

			// One older than the persistence window is logged, then leaves the map at once
			Publish("CMS-3", "VK2XYZ", "QF56od", "JA1XYZ", "PM95vq", DateTime.UtcNow.AddHours(-2));
			WaitFor("routes=1;markers=3;connections=1;status=VK2XYZ");
			Assert.Contains("VK2XYZ", File.ReadAllText(strLogFile));

			// After 30 minutes with no connection the broker connection is made again
			Assert.Contains("status=Reconnected to server after an outage", Run("Outage"));

			Assert.Contains("zoom=3.5;", Run("ZoomIn"));
			Close();
			string strIni = File.ReadAllText(strDirectory + "Connection Monitor.ini");
			Assert.Contains("Center Latitude=40", strIni);
			Assert.Contains("ZoomFactor=3.5", strIni);
			// The program publishes its version report with the callsign and grid square taken
			// from the INI file.
			Assert.Contains(lstVersionReports, r => r.Contains("\"Callsign\":\"N0CALL\"") && r.Contains("\"Gridsquare\":\"FN42ai\""));
		}

		[Fact]
		public void LogIsReplayedShownAsSnapshotAndClickedForDetails()
		{
			string strLine = ",W1AW,FN31pr,41.729,-72.708,USA,G4ABC,IO91wm,51.521,-0.125,England,5415,052,125,VARA HF,14105.500,CMS,Amateur\n";
			// There are two records: one 5 minutes old and one 3 hours old, the second with a
			// different client and server grid square. Only the recent one falls inside the live
			// persistence window.
			File.WriteAllText(strLogFile, "Date,Time (UTC)\n" + DateTime.UtcNow.AddMinutes(-5).ToString("yyyy-MM-dd,HH:mm:ss") + strLine +
				DateTime.UtcNow.AddHours(-3).ToString("yyyy-MM-dd,HH:mm:ss") + strLine.Replace("W1AW", "K1ABC").Replace("IO91wm", "JO62qm"));
			// No stored password: the log-in dialog opens at start
			string strIni = File.ReadAllText(strDirectory + "Connection Monitor.ini");
			// This removes everything from Password= up to Our Gridsquare, which is the whole
			// password line including its line break.
			File.WriteAllText(strDirectory + "Connection Monitor.ini", strIni.Remove(strIni.IndexOf("Password="), strIni.IndexOf("Our Gridsquare") - strIni.IndexOf("Password=")));
			Start();
			WaitFor("login=True");
			Run("LogIn");
			WaitFor("routes=1;markers=3;connections=1;status=Successfully connected");
			INIFile objIni = new INIFile(false);
			objIni.Load(strDirectory + "Connection Monitor.ini");
			// After login, the password is saved encrypted under the callsign.
			Assert.Equal("testpass", new Encryption().Decrypt(objIni.GetString("Main", "Password", ""), "N0CALL"));

			// Each click picks the first marker whose Tag starts with the prefix. Captions build
			// up across commands, so each result includes the earlier ones.
			Assert.Contains("captions=G4ABC|", Run("Click S_"));
			Assert.Contains("captions=G4ABC|W1AW|", Run("Click C_"));
			Run("RouteClick");
			// The details for a route click appear in a message box that the probe's timer closes,
			// so the test polls for the caption instead of reading it at once.
			WaitFor("captions=G4ABC|W1AW|W1AW --> G4ABC|");

			// A snapshot window that holds only the older record
			Assert.Contains("routes=1;markers=3;connections=1;status=Showing snapshot of connections from", Run("Snapshot"));
			Assert.Contains("captions=G4ABC|W1AW|W1AW --> G4ABC|K1ABC|", Run("Click C_"));
			Assert.Contains("routes=1;markers=3;connections=1;status=Waiting for a new connection", Run("Live"));
			// Back in live view, clicking shows the recent record again.
			Assert.EndsWith("|K1ABC|W1AW|", Run("Click C_"));
			Close();
		}
	}

	/// <summary>
	/// The entry point of Tests.exe when MainFormTests starts it: runs the program's own Main and
	/// answers each command read from standard input on the program's UI thread.
	/// </summary>
	public static class ProgramProbe
	{
		/// <summary>
		/// These are static, so captions build up over the life of the process, across all
		/// commands.
		/// </summary>
		static List<string> lstCaptions = new List<string>();
		static System.Windows.Forms.Timer tmrDismiss;

		public static void Main()
		{
			// The program's Main runs on its own STA thread, as WinForms needs, while this thread
			// blocks reading stdin.
			Thread thrProgram = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
			thrProgram.SetApartmentState(ApartmentState.STA);
			thrProgram.Start();
			string strCommand;
			while ((strCommand = Console.ReadLine()) != null)
				Console.WriteLine("STATE " + Run(strCommand).Replace("\r", " ").Replace("\n", " "));
		}
		private static string Run(string strCommand)
		{
			MainForm objMain = Globals.objMain;
			string strState = "";
			// Until the main form has a handle, the answer is empty, and WaitFor keeps polling.
			if (objMain == null || !objMain.IsHandleCreated)
				return strState;
			// Invoke waits for the delegate to finish, so strState is set before it is returned.
			objMain.Invoke((MethodInvoker)delegate
			{
				GMapOverlay objRoutes = (GMapOverlay)Field(objMain, "routes");
				GMapOverlay objMarkers = (GMapOverlay)Field(objMain, "markers");
				GMapControl objMap = (GMapControl)Field(objMain, "gmap");
				// Until MainForm has set up its overlays, the answer is empty.
				if (objRoutes == null)
					return;
				// The timer is created once, on the UI thread. Every 100 ms it closes message
				// boxes raised outside DismissMessageBoxes, such as those from a route click.
				if (tmrDismiss == null)
				{
					// Closes the details message boxes and keeps their captions
					tmrDismiss = new System.Windows.Forms.Timer();
					tmrDismiss.Interval = 100;
					tmrDismiss.Tick += (s, e) => lstCaptions.AddRange(TestSupport.CloseMessageBoxes());
					tmrDismiss.Start();
				}
				if (strCommand == "Close")
				{
					objMain.Close();
					// Returning here leaves the state empty, since the form is closing.
					return;
				}
				if (strCommand.StartsWith("Click "))
				{
					// First throws if no marker has the given prefix.
					GMapMarker objMarker = objMarkers.Markers.First(m => ((string)m.Tag).StartsWith(strCommand.Substring(6)));
					lstCaptions.AddRange(TestSupport.DismissMessageBoxes(() => Call(objMain, "gmap_OnMarkerClick", objMarker, null)));
				}
				if (strCommand == "RouteClick")
				{
					// This converts the 51st point of the first route to screen pixels and clicks
					// there, so the route must have more than 50 points.
					GPoint objPoint = objMap.FromLatLngToLocal(objRoutes.Routes[0].Points[50]);
					Call(objMain, "gmap_MouseClick", objMap, new MouseEventArgs(MouseButtons.Left, 1, (int)objPoint.X, (int)objPoint.Y, 0));
				}
				if (strCommand == "LogIn")
				{
					LogIn objLogIn = Application.OpenForms.OfType<LogIn>().First();
					objLogIn.txtPassword.Text = "testpass";
					objLogIn.btnOK.PerformClick();
				}
				if (strCommand == "ZoomIn")
					Call(objMain, "mnuZoomIn_Click", null, EventArgs.Empty);
				if (strCommand == "Outage")
				{
					typeof(MainForm).GetField("dttLastConnection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(objMain, DateTime.UtcNow.AddMinutes(-31));
					Call(objMain, "UpdateMapMethod");
				}
				if (strCommand == "Snapshot" || strCommand == "Live")
				{
					Globals.blnShowSnapshot = strCommand == "Snapshot";
					// The window runs from 4 hours ago to 2 hours ago. The redraw flag is true
					// only for Live.
					Globals.blnLimitStartDate = Globals.blnLimitEndDate = true;
					Globals.dttStartDate = DateTime.UtcNow.AddHours(-4);
					Globals.dttEndDate = DateTime.UtcNow.AddHours(-2);
					objMain.RedrawMapDelegate(strCommand == "Live");
				}
				// The state holds counts, status text, whether the connection sound loaded, zoom,
				// provider, whether a LogIn form is open, and the captions. Each caption ends with
				// a pipe character, which the EndsWith check relies on.
				strState = "routes=" + objRoutes.Routes.Count + ";markers=" + objMarkers.Markers.Count + ";connections=" + ((List<Connection>)Field(objMain, "lstConnections")).Count +
					";status=" + ((ToolStripStatusLabel)Field(objMain, "statusConnection")).Text + ";sound=" + (Field(objMain, "bytConnectionSound") != null) + ";zoom=" + objMap.Zoom + ";provider=" + objMap.MapProvider.Name + ";login=" + Application.OpenForms.OfType<LogIn>().Any() + ";captions=" + string.Join("|", lstCaptions) + "|";
			});
			return strState;
		}
		/// <summary>
		/// The names must match MainForm's non-public instance fields exactly. A name with no match
		/// gives null from GetField, which then throws.
		/// </summary>
		private static object Field(object objTarget, string strName)
		{
			return typeof(MainForm).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objTarget);
		}
		private static void Call(object objTarget, string strName, params object[] objArguments)
		{
			// This is the same lookup for non-public instance methods. The arguments must match
			// the handler's parameters, or Invoke throws.
			typeof(MainForm).GetMethod(strName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objTarget, objArguments);
		}
	}
}
