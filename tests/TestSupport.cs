using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Connection_Monitor.Tests
{
	/// <summary>
	/// Prepares Globals the way MainForm_Load does, in a folder of its own, and closes the message
	/// boxes that a call opens.
	/// </summary>
	internal static class TestSupport
	{
		public static string strBaseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/";

		public static string NewDirectory()
		{
			string strDirectory = Path.Combine(Path.GetTempPath(), "cm-" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(strDirectory);
			Globals.strExecutionDirectory = strDirectory;
			Globals.strLogsDirectory = strDirectory;
			Globals.objINIFile = new INIFile(false);
			Globals.objINIFile.Load("");
			Globals.objWL2KInterop = new WinlinkInterop.WinlinkInterop("Connection Monitor");
			Globals.strConnectionLogFile = strDirectory + "Connections.csv";
			Globals.strOurCallsign = "N0CALL";
			return strDirectory;
		}
		/// <summary>
		/// Closes the message boxes open on this thread and returns their captions.
		/// </summary>
		public static List<string> CloseMessageBoxes()
		{
			List<string> lstCaptions = new List<string>();
			foreach (Form objForm in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
			{
				lstCaptions.Add(objForm.Text);
				objForm.Close();
			}
			return lstCaptions;
		}
		/// <summary>
		/// Runs the action on this thread; every message box it opens is closed, and their captions
		/// are returned.
		/// </summary>
		public static List<string> DismissMessageBoxes(Action action)
		{
			List<string> lstCaptions = new List<string>();
			Timer tmrDismiss = new Timer();
			tmrDismiss.Interval = 100;
			tmrDismiss.Tick += (s, e) => lstCaptions.AddRange(CloseMessageBoxes());
			tmrDismiss.Start();
			try { action(); }
			finally { tmrDismiss.Dispose(); }
			return lstCaptions;
		}
	}
}
