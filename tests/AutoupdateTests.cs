/*
 * Checks that autoupdate installs only a version newer than the running one, and only from the
 * channel it is asked for. Offer lays out an update folder, RunUpdate starts Autoupdate and waits
 * for its worker thread, and Dispose deletes the whole Updates folder so no offered update is left
 * for later tests.
 */
using System;
using System.IO;
using Xunit;

namespace Connection_Monitor.Tests
{
	public class AutoupdateTests : IDisposable
	{
		string strUpdates = TestSupport.strBaseDirectory + "Updates/";
		string strDirectory = TestSupport.NewDirectory();

		public void Dispose()
		{
			Directory.Delete(strUpdates, true);
		}
		private void Offer(string strChannel, string strVersion)
		{
			Directory.CreateDirectory(strUpdates + strChannel);
			File.WriteAllText(strUpdates + strChannel + "/version.txt", strVersion);
			// The stub's install copies every file except version.txt, so this marker file, which
			// holds the version, appears in the target directory only if an install ran.
			File.WriteAllText(strUpdates + strChannel + "/" + strChannel + ".txt", strVersion);
		}
		private void RunUpdate(bool blnTest)
		{
			Autoupdate objAutoupdate = new Autoupdate(blnTest, false);
			// Autoupdate does its work on Globals.thrUpdate, so waiting for it (up to 10 s) lets
			// the asserts see the copied files and the log.
			Globals.thrUpdate.Join(10000);
			objAutoupdate.Close();
		}

		[Fact]
		public void InstallsANewerVersionFromTheChosenChannel()
		{
			Offer("Release", "0.0.1");
			Offer("Test", "999.0");
			RunUpdate(false);
			Assert.False(File.Exists(strDirectory + "Release.txt"));          // not newer
			RunUpdate(true);
			Assert.Equal("999.0", File.ReadAllText(strDirectory + "Test.txt"));
			Assert.Contains("Autoupdate installed version 999.0", File.ReadAllText(Directory.GetFiles(strDirectory, "Log *.txt")[0]));
		}
	}
}
