/*
 * Drives the Settings, LogIn and Statistics forms in-process. Each test shows a form, fills its
 * controls, clicks its buttons, and checks Globals, the INI file and the captions of any message
 * boxes raised. All tests share the static Globals, so a test that changes settings puts them back
 * for the ones that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Connection_Monitor.Tests
{
	public class SettingsTests
	{
		string strDirectory = TestSupport.NewDirectory();

		[Fact]
		public void SaveKeepsEverySettingInGlobalsAndTheIniFile()
		{
			// This is set before the form is built, because the form fills txtMinDistance from
			// Globals when it is shown.
			Globals.intMinDistance = 25;
			Settings objSettings = new Settings();
			objSettings.Show();
			Assert.Equal("25", objSettings.txtMinDistance.Text);
			Assert.False(objSettings.chkShowSHARESConnections.Enabled);          // not a SHARES account
			objSettings.txtPersistence.Text = "90";
			objSettings.cmbConnectionLineColor.Text = "Red";
			objSettings.chkRangeMiles.Checked = true;
			objSettings.chkShowSnapshot.Checked = true;
			objSettings.chkLimitStartDate.Checked = true;
			// Both pickers get the same value. The form takes the date from one and the time of
			// day from the other (see CombineDateTime in GlobalsTests).
			objSettings.dtpStartDate.Value = objSettings.dtpStartTime.Value = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Local);
			objSettings.btnSave.PerformClick();

			Assert.Equal(DialogResult.OK, objSettings.DialogResult);
			Assert.Equal(90, Globals.intPersistence);
			Assert.Equal("Red", Globals.strConnectionLineColor);
			Assert.True(Globals.blnShowSnapshot && Globals.blnLimitStartDate);
			// The value is entered as local time and is expected to be stored in UTC. StartDate
			// returns it only because blnLimitStartDate was checked.
			Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Local).ToUniversalTime(), Globals.StartDate());
			// A separate INIFile instance reads back what Save wrote, which shows the values
			// reached the file and not just memory.
			INIFile objIni = new INIFile(false);
			objIni.Load("");
			Assert.Equal(90, objIni.GetInteger("Map", "Persistence", 0));
			Assert.True(objIni.GetBoolean("Map", "Range in miles", false));
			Assert.Equal(Globals.dttStartDate, objIni.GetDateTime("Map", "Start date", DateTime.MinValue));
			// This restores the shared statics. SaveRefusesAMissingLogFileAndAnEndNotAfterTheStart
			// expects persistence to be 60.
			Globals.blnShowSnapshot = Globals.blnLimitStartDate = Globals.blnRangeMiles = false;
			Globals.intPersistence = 60;
		}

		[Fact]
		public void SaveRefusesAMissingLogFileAndAnEndNotAfterTheStart()
		{
			Globals.strOurCallsign = "NNN0TST";
			Settings objSettings = new Settings();
			objSettings.Show();
			Assert.True(objSettings.chkShowSHARESConnections.Enabled);           // a SHARES account
			objSettings.chkLogConnections.Checked = true;
			// A name made only of a space counts as missing.
			objSettings.txtConnectionLogFile.Text = " ";
			Assert.Equal(new List<string> { "Missing log file name" }, TestSupport.DismissMessageBoxes(objSettings.btnSave.PerformClick));

			objSettings.txtConnectionLogFile.Text = strDirectory + "log.csv";
			objSettings.chkShowSnapshot.Checked = objSettings.chkLimitStartDate.Checked = objSettings.chkLimitEndDate.Checked = true;
			objSettings.dtpStartDate.Value = objSettings.dtpStartTime.Value = new DateTime(2026, 12, 2, 9, 0, 0);
			// The end equals the start, which is rejected because the end must come after the
			// start.
			objSettings.dtpEndDate.Value = objSettings.dtpEndTime.Value = new DateTime(2026, 12, 2, 9, 0, 0);
			Assert.Equal(new List<string> { "Invalid snapshot times" }, TestSupport.DismissMessageBoxes(objSettings.btnSave.PerformClick));

			// With the snapshot off, the time check no longer applies, so the empty minimum
			// distance is the only error left.
			objSettings.chkShowSnapshot.Checked = false;
			objSettings.txtPersistence.Text = "90";
			objSettings.txtMinDistance.Text = "";
			Assert.Equal(new List<string> { "Invalid number" }, TestSupport.DismissMessageBoxes(objSettings.btnSave.PerformClick));
			// A refused Save changes nothing. Globals keeps 60 even though the valid 90 was typed,
			// and DialogResult stays None, so the form stays open.
			Assert.Equal(60, Globals.intPersistence);
			Assert.Equal(DialogResult.None, objSettings.DialogResult);
			Assert.False(File.Exists(strDirectory + "Connection Monitor.ini"));
			objSettings.Close();
		}
	}

	public class LogInTests
	{
		string strDirectory = TestSupport.NewDirectory();

		[Fact]
		public void AcceptsAListedAccountAndKeepsItsPasswordEncrypted()
		{
			LogIn objLogIn = new LogIn(false);
			objLogIn.Show();
			// The callsign is entered in lower case and is expected to be stored in upper case,
			// while the grid square keeps the case it was typed in.
			objLogIn.txtCallsign.Text = "w1test";
			objLogIn.txtPassword.Text = "hamtest1";
			objLogIn.txtGridsquare.Text = "FN31pr";
			objLogIn.btnOK.PerformClick();

			Assert.Equal(DialogResult.OK, objLogIn.DialogResult);
			Assert.Equal("W1TEST", Globals.strOurCallsign);
			Assert.Equal("FN31pr", Globals.strOurGridsquare);
			string strIni = File.ReadAllText(strDirectory + "Connection Monitor.ini");
			Assert.Contains("Callsign=W1TEST", strIni);
			Assert.DoesNotContain("hamtest1", strIni);
			Globals.objINIFile.Load("");
			// The INI file holds only the encrypted password. GetPassword, given the stored
			// callsign, recovers the plain text.
			Assert.Equal("hamtest1", Globals.GetPassword(Globals.objINIFile.GetString("Main", "Callsign", "")));
		}

		[Fact]
		public void RefusesAWrongPasswordAnEmptyFieldAndABadGridSquare()
		{
			LogIn objLogIn = new LogIn(true);
			objLogIn.Show();
			objLogIn.txtCallsign.Text = "N0CALL";
			objLogIn.txtPassword.Text = "wrong";
			objLogIn.txtGridsquare.Text = "FN42ai";
			// Each click should raise one message box. The captions are collected in order: wrong
			// password, empty grid square, and a three-character grid square.
			List<string> lstCaptions = TestSupport.DismissMessageBoxes(objLogIn.btnOK.PerformClick);
			objLogIn.txtGridsquare.Text = "";
			lstCaptions.AddRange(TestSupport.DismissMessageBoxes(objLogIn.btnOK.PerformClick));
			objLogIn.txtGridsquare.Text = "FN4";
			lstCaptions.AddRange(TestSupport.DismissMessageBoxes(objLogIn.btnOK.PerformClick));

			Assert.Equal(new List<string> { "Incorrect Winlink Account", "Missing entry", "Invalid grid square" }, lstCaptions);
			Assert.Equal(DialogResult.None, objLogIn.DialogResult);
			// After the refusals, the callsign in Globals stays unchanged and no INI file is
			// written.
			Assert.Equal("N0CALL", Globals.strOurCallsign);
			Assert.False(File.Exists(strDirectory + "Connection Monitor.ini"));
			objLogIn.Close();
		}
	}

	public class StatisticsTests
	{
		[Fact]
		public void CountsTheLoggedConnections()
		{
			TestSupport.NewDirectory();
			// These are the shared columns between the callsign and the mode, in the same order
			// the program logs them. The frequency column is in kHz, so 14105.500 is counted under
			// 14 MHz and 7102.000 under 7 MHz.
			const string strFields = ",FN31pr,41.729,-72.708,USA,G4ABC,IO91wm,51.521,-0.125,England,5415,052,125,";
			File.WriteAllLines(Globals.strConnectionLogFile, new string[] { "Date,Time (UTC)",
				"2026-12-14,10:00:00,W1AW" + strFields + "VARA HF,14105.500,CMS,Amateur",
				"2026-12-14,10:05:00,K1ABC" + strFields + "VARA HF,14108.000,CMS,Amateur",
				"2026-12-14,10:09:00,K1XYZ" + strFields + "Pactor 3,7102.000,RO,Amateur" });
			Statistics objStatistics = new Statistics();
			objStatistics.Show();
			string strText = objStatistics.txtStatistics.Text;
			objStatistics.Close();

			Assert.Contains("Total logged connections: 3", strText);
			Assert.Contains("CMS: 2", strText);
			Assert.Contains("RO: 1", strText);
			Assert.Contains("VARA HF: 2", strText);
			Assert.Contains("14 MHz: 2", strText);
			Assert.Contains("7 MHz: 1", strText);

			// Once the log file is gone, the form is expected to report no connections rather than
			// fail.
			File.Delete(Globals.strConnectionLogFile);
			objStatistics = new Statistics();
			objStatistics.Show();
			Assert.Contains("no logged connections", objStatistics.txtStatistics.Text);
			objStatistics.Close();
		}
	}
}
