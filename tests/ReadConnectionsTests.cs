/*
 * Writes small CSV logs and reads them back through ReadConnections.ReadCsvFile with a time
 * window. The checks cover which rows survive, how their fields are parsed, and how connection
 * type, SHARES status and missing countries are filled in. A further test confirms that dates
 * parse the same under a non-Gregorian current culture. A last test confirms that a missing file
 * or an empty path gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;

namespace Connection_Monitor.Tests
{
	public class ReadConnectionsTests
	{
		const string strFields = ",FN31pr,41.729,-72.708,USA,G4ABC,IO91wm,51.521,-0.125,England,5415,052,125,VARA HF,14105.500";

		[Fact]
		public void ReadsTheRecordsInsideTheWindow()
		{
			string strFile = TestSupport.NewDirectory() + "Connections.csv";
			// NewDirectory points Globals at a temporary folder, so the execution directory is set
			// back to let ReadCountryCodes find its data for the country lookup.
			Globals.strExecutionDirectory = TestSupport.strBaseDirectory;
			Globals.ReadCountryCodes();
			File.WriteAllLines(strFile, new string[]
			{
				"Date,Time (UTC),Client callsign",
				"2026-12-14,10:00:00,w1aw-5" + strFields + ",RO,Amateur",
				"2026-12-14,09:59:59,K1OLD" + strFields + ",CMS,Amateur",     // before the start
				"2026-12-14,12:00:01,K1NEW" + strFields + ",CMS,Amateur",     // after the end
				"2026-12-14,10:30:00,K1SHORT,FN31pr,41.7",
				"Date,Time (UTC),Client callsign" + strFields,
				"2026-14-14,10:30:00,K1DATE" + strFields,
				"2026-12-14,10:30:00,K1ZERO" + strFields.Replace("14105.500", "0"),
				"2026-12-14,11:00:00,K1OLDER" + strFields.Replace("G4ABC", "NNN0TST"),
				"2026-12-14,12:00:00,K1P2P" + strFields + ",P2P,Amateur",
				"2026-12-14,11:30:00,K1NOCTRY" + strFields.Replace(",USA,", ",,").Replace(",England,", ",,"),
			});
			// The window runs from 10:00 to 12:00. The rows at exactly 10:00:00 and 12:00:00 are
			// kept, while 09:59:59 and 12:00:01 are dropped, so both ends are inclusive.
			List<Connection> lstConnections = new ReadConnections().ReadCsvFile(strFile, new DateTime(2026, 12, 14, 10, 0, 0), new DateTime(2026, 12, 14, 12, 0, 0));

			// The short row, repeated header, month 14 and zero frequency are all skipped. The
			// client is upper-cased and its -5 suffix removed.
			Assert.Equal(new[] { "W1AW", "K1OLDER", "K1P2P", "K1NOCTRY" }, lstConnections.ConvertAll(c => c.Client));
			Connection objRO = lstConnections[0];
			Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0), objRO.ConnectionTime);
			Assert.Equal(14105500, objRO.Frequency);
			Assert.Equal("VARA HF", objRO.Mode);
			Assert.Equal(-72.708, objRO.PosClient.dblLongitude);
			Assert.Equal(5415, objRO.dblRange);
			Assert.True(objRO.blnRadioOnly);
			Assert.False(objRO.blnSHARES);

			// 17 columns: no connection type, so neither RO nor P2P; a SHARES server makes it SHARES
			Connection objOlder = lstConnections[1];
			Assert.Equal("", objOlder.ConnectionType);
			Assert.False(objOlder.blnRadioOnly || objOlder.blnP2P);
			Assert.Equal(Globals.strSHAREScountry, objOlder.ServerCountry);
			Assert.True(objOlder.blnSHARES);
			Assert.True(lstConnections[2].blnP2P);

			// empty country columns are filled from the callsigns
			Assert.Equal("USA", lstConnections[3].ClientCountry);
			Assert.Equal("England", lstConnections[3].ServerCountry);
		}

		[Fact]
		public void ReadsTheDatesWhateverTheMachinesCulture()
		{
			string strFile = TestSupport.NewDirectory() + "Connections.csv";
			File.WriteAllLines(strFile, new string[] { "Date,Time (UTC)", "2026-12-14,10:00:00,W1AW" + strFields });
			CultureInfo objCulture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("th-TH");         // Buddhist calendar, 543 years ahead
			try
			{
				// DateTime.MaxValue leaves the window open at the end.
				List<Connection> lstConnections = new ReadConnections().ReadCsvFile(strFile, new DateTime(2026, 12, 14), DateTime.MaxValue);
				// If the date were parsed with the Thai calendar, year 2026 would come out
				// centuries earlier, before the start, and the list would be empty.
				Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0), Assert.Single(lstConnections).ConnectionTime);
			}
			finally { CultureInfo.CurrentCulture = objCulture; }
		}

		[Fact]
		public void MissingFileGivesNull()
		{
			// A nonexistent file and an empty path both give null rather than an empty list.
			Assert.Null(new ReadConnections().ReadCsvFile(TestSupport.NewDirectory() + "none.csv", DateTime.MinValue, DateTime.MaxValue));
			Assert.Null(new ReadConnections().ReadCsvFile("", DateTime.MinValue, DateTime.MaxValue));
		}
	}
}
