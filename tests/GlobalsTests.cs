/*
 * Exercises the static helpers in Globals: grid squares, range and bearing, callsign rules,
 * nearest city, culture-independent numbers, date limits and INI round trips. The constructor
 * gives every test a new directory through TestSupport.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using MD5lib;
using Xunit;

namespace Connection_Monitor.Tests
{
	public class GlobalsTests
	{
		public GlobalsTests()
		{
			TestSupport.NewDirectory();
		}

		[Fact]
		public void GridSquaresGiveRangeAndBearing()
		{
			// This shows the grid square is worked out to the centre of its subsquare. Longitude:
			// F gives -80, 4 gives +8, a gives 0, and half a subsquare (1/24) gives about -71.958.
			// Latitude: N gives 40, 2 gives +2, i gives 8/24, and 1/48 brings it to about 42.354.
			// The lower-case grid on the next line must also be accepted.
			LatitudeLongitude objBoston = Globals.GridSquareToDecimalDegrees("FN42ai");
			LatitudeLongitude objSydney = Globals.GridSquareToDecimalDegrees("qf56od");
			Assert.True(objBoston.blnValid);
			Assert.Equal(42.354, objBoston.dblLatitude, 3);
			Assert.Equal(-71.958, objBoston.dblLongitude, 3);
			RangeBearing objRB = Globals.RangeAndBearing(objBoston, objSydney);
			Assert.True(objRB.blnValid);
			Assert.InRange(objRB.dblRange, 16160, 16170);
			// Bearings are rounded to whole degrees. The outbound bearing of 270 and the return
			// bearing of 63 differ by far more than 180 because this is a great-circle path.
			Assert.Equal(270, objRB.dblBearing, 0);
			Assert.Equal(63, Globals.RangeAndBearing(objSydney, objBoston).dblBearing, 0);

			// The grid square is four characters long, but its last character is not a digit, so
			// it is invalid and gives zero coordinates.
			LatitudeLongitude objBad = Globals.GridSquareToDecimalDegrees("FN4Z");
			Assert.False(objBad.blnValid);
			Assert.Equal(0, objBad.dblLatitude);
			Assert.False(Globals.RangeAndBearing(objBad, objSydney).blnValid);
			// A path with the same point at both ends gives no valid range or bearing.
			Assert.False(Globals.RangeAndBearing(objBoston, objBoston).blnValid);
		}

		[Fact]
		public void CallsignRules()
		{
			Globals.strExecutionDirectory = TestSupport.strBaseDirectory;
			// An empty return means the country codes loaded without error. The same convention is
			// used for LoadCities, which returns text for a missing file.
			Assert.Equal("", Globals.ReadCountryCodes());
			// The callsign is trimmed, upper-cased, and the SSID after the hyphen is dropped.
			Assert.Equal("W1AW", Globals.BaseCallsign(" w1aw-10 "));
			// An R SSID is recognised in either case, while a numeric SSID is not.
			Assert.True(Globals.RadioOnlySSID("w1aw-r"));
			Assert.False(Globals.RadioOnlySSID("W1AW-10"));
			// The more specific prefix is expected to win over the plain K prefix, which gives
			// USA.
			Assert.Equal("Hawaii", Globals.CallsignToCountry("KH6ABC-5"));
			Assert.Equal("USA", Globals.CallsignToCountry("K1ABC"));
			Assert.Equal("Unknown", Globals.CallsignToCountry("0ABC"));
			Assert.False(Globals.SHARESuser());
			Assert.True(Globals.SHARESuser("NNN0TST"));
			Assert.True(Globals.SHARESuser("AAA9TST"));
		}

		[Fact]
		public void NearestCityWithin100Km()
		{
			Globals.strCitiesFile = TestSupport.strBaseDirectory + "Cities.txt";
			Assert.Equal("", Globals.LoadCities());
			Assert.Equal("Boston MA", Globals.LocationToCityLocal(42.4, -71.0));
			// A point far out in the Atlantic has no listed city nearby, so it gives an empty
			// string.
			Assert.Equal("", Globals.LocationToCity(40.0, -50.0));
			Globals.strCitiesFile = TestSupport.strBaseDirectory + "missing.txt";
			Assert.NotEqual("", Globals.LoadCities());
		}

		[Fact]
		public void ModeNamesAndNumbersDoNotDependOnCulture()
		{
			Assert.Equal("VARA HF", Globals.MapModeName("VARA"));
			// Mapping a name that is already mapped leaves it unchanged, and unknown names pass
			// through as they are.
			Assert.Equal("VARA HF", Globals.MapModeName(Globals.MapModeName("VARA")));
			Assert.Equal("Packet 1200", Globals.MapModeName("Packet 1200"));

			CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so these results show the conversions
			// ignore the thread culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal("14105.500", Globals.ConvertDoubleToString(14105.5, "F3"));
				Assert.Equal(14105.5, Globals.ConvertStringToDouble("14105.500", ""));
				// Text that cannot be parsed gives 0 rather than an exception.
				Assert.Equal(0, Globals.ConvertStringToDouble("abc", ""));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = objCulture;
			}
		}

		[Fact]
		public void DateLimitsAndNetworkDates()
		{
			DateTime dttTime = new DateTime(2026, 3, 5, 14, 7, 9);
			Assert.Equal("20260305140709", Globals.FormatNetworkDate(dttTime));
			Assert.Equal(dttTime, Globals.ParseNetworkDate("20260305140709"));
			// The date comes from the first argument and the time of day from the second. The
			// extra 500 ms in the second argument is dropped from the result.
			Assert.Equal(dttTime, new Settings().CombineDateTime(dttTime.Date, new DateTime(2000, 1, 1, 14, 7, 9, 500)));

			Globals.dttStartDate = dttTime;
			Globals.dttEndDate = dttTime.AddDays(1);
			Globals.blnLimitStartDate = Globals.blnLimitEndDate = false;
			// With no limits set, the window opens fully, from MinValue to MaxValue.
			Assert.Equal(DateTime.MinValue, Globals.StartDate());
			Assert.Equal(DateTime.MaxValue, Globals.EndDate());
			Globals.blnLimitStartDate = Globals.blnLimitEndDate = true;
			Assert.Equal(dttTime, Globals.StartDate());
			Assert.Equal(dttTime.AddDays(1), Globals.EndDate());
			Globals.blnLimitStartDate = Globals.blnLimitEndDate = false;
		}

		[Fact]
		public void IniFileRoundTrip()
		{
			// The extra ticks below one second must survive the round trip, so the stored form
			// keeps full precision.
			DateTime dttUtc = new DateTime(2026, 12, 14, 10, 11, 12, DateTimeKind.Utc).AddTicks(1234);
			Globals.objINIFile.WriteString("Main", "Callsign", "N0CALL");
			Globals.objINIFile.WriteBoolean("Map", "Play sound", true);
			Globals.objINIFile.WriteInteger("Map", "Persistence", 90);
			Globals.objINIFile.WriteDouble("Connection Map", "Center Latitude", -33.8675);
			Globals.objINIFile.WriteDateTime("Map", "Start date", dttUtc);
			Globals.objINIFile.WriteDateTime("Map", "Min", DateTime.MinValue);
			Globals.objINIFile.WriteDateTime("Map", "Max", DateTime.MaxValue);
			Globals.objINIFile.WriteString("Main", "Password", new Encryption().Encrypt("testpass", "N0CALL"));
			Globals.objINIFile.Flush();

			// A fresh instance after Flush reads the values back from disk instead of from the
			// cache.
			Globals.objINIFile = new INIFile(false);
			Globals.objINIFile.Load("");
			// Section and key names are matched without regard to case.
			Assert.Equal("N0CALL", Globals.objINIFile.GetString("main", "callsign", ""));
			Assert.True(Globals.objINIFile.GetBoolean("Map", "Play sound", false));
			Assert.Equal(90, Globals.objINIFile.GetInteger("Map", "Persistence", 0));
			Assert.Equal(-33.8675, Globals.objINIFile.GetDouble("Connection Map", "Center Latitude", 0));
			DateTime dttRead = Globals.objINIFile.GetDateTime("Map", "Start date", DateTime.MinValue);
			Assert.Equal(dttUtc, dttRead);
			Assert.NotEqual(DateTimeKind.Local, dttRead.Kind);
			Assert.Equal(dttUtc, dttRead.ToLocalTime().ToUniversalTime());
			// The extreme dates are stored and read back, not replaced by the default.
			Assert.Equal(DateTime.MinValue, Globals.objINIFile.GetDateTime("Map", "Min", DateTime.Now));
			Assert.Equal(DateTime.MaxValue, Globals.objINIFile.GetDateTime("Map", "Max", DateTime.Now));
			Assert.Equal(7, Globals.objINIFile.GetInteger("Map", "Missing", 7));
			// The password is decrypted with the callsign as the key, whatever the case of the
			// callsign. A different callsign does not recover it.
			Assert.Equal("testpass", Globals.GetPassword("n0call"));
			Assert.NotEqual("testpass", Globals.GetPassword("W1TEST"));
		}
	}
}
