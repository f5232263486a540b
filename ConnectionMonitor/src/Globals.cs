/*
 * Holds the program's settings, shared objects and cross-thread state as static fields, plus
 * helper routines for positions, callsigns, country and city lookup, number and date formatting,
 * logging and form placement. The lookup helpers need their tables loaded first: ReadCountryCodes
 * fills the prefix table that CallsignToCountry searches, and LoadCities fills the list that
 * LocationToCityLocal scans; both return "" on success or the exception message on failure.
 * Several helpers go through objWL2KInterop or objINIFile, so those must be assigned before the
 * helpers are called. Directory strings are joined straight onto file names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GMap.NET.WindowsForms.Markers;

namespace Connection_Monitor
{
	/// <summary>
	/// Settings, shared state and helper routines used throughout the program.
	/// </summary>
	public static class Globals
	{
		/// <summary>
		/// objMain, objINIFile and objWL2KInterop are not created here; they must be assigned
		/// before GridSquareToDecimalDegrees, SHARESuser, the form-position helpers or GetPassword
		/// run.
		/// </summary>
		public static MainForm objMain;
		public static INIFile objINIFile;
		public static WinlinkInterop.WinlinkInterop objWL2KInterop;
		public static Autoupdate objAutoupdate;
		/// <summary>
		/// Assigned by the Autoupdate constructor and set back to null by Autoupdate.Close.
		/// </summary>
		public static Thread thrUpdate;
		/// <summary>
		/// These paths are concatenated with file names and no separator is added, so each
		/// directory string must end with its own separator.
		/// </summary>
		public static string strExecutionDirectory = "";
		public static string strLogsDirectory = "";
		public static string strCitiesFile = "";
		public static string strConnectionLogFile = "";

		// Broker
		public static string IotServer = "iot.winlink.org";
		/// <summary>
		/// 1883 is the standard MQTT port, and the trailing # in the topic is the MQTT multi-level
		/// wildcard, so every subtopic under winlink/session is received.
		/// </summary>
		public static int IotPort = 1883;
		public static string[] IotTopic = new string[] { "winlink/session/#" };

		// Connections received on the MQTT thread wait here for the map update
		public static Queue<Connection> queConnections = new Queue<Connection>();
		/// <summary>
		/// Queue&lt;T&gt; is not thread-safe, so every Enqueue, Dequeue and Count on queConnections
		/// has to happen inside a lock on this object.
		/// </summary>
		public static object objQueueLock = new object();

		// Account
		public static string strOurCallsign = "";
		public static string strOurPassword = "";
		public static string strOurGridsquare = "";

		// Map settings
		public static string strMapProvider = "Bing";
		public static int intPersistence = 60;                          // minutes
		public static int intMinDistance = 0;                           // km
		public static int intConnectionLineWidth = 2;
		public static string strConnectionLineColor = "Yellow";
		public static string strP2PConnectionLineColor = "Lime";
		public static string strROConnectionLineColor = "Cyan";
		public static string strSharesConnectionLineColor = "Orange";
		public static string strFlashLineColor = "White";
		public static bool blnRangeMiles = false;
		public static bool blnMarkOurPosition = true;
		public static bool blnShowHamConnections = true;
		public static bool blnShowP2PConnections = true;
		public static bool blnShowROConnections = true;
		public static bool blnShowSHARESConnections = true;
		public static bool blnFlashNewConnections = true;
		public static bool blnPlaySound = false;
		public static int intFlashTime = 30;                            // fast-timer ticks
		public static int intDisplayLimit = 1000;
		public static bool blnShowSnapshot = false;
		public static bool blnLimitStartDate = false;
		public static bool blnLimitEndDate = false;
		public static DateTime dttStartDate = DateTime.MinValue;        // UTC; MinValue when never set
		public static DateTime dttEndDate = DateTime.MaxValue;          // UTC; MaxValue when never set
		public static bool blnConfirmClosing = false;
		public static bool blnLogConnections = false;
		public static bool blnAutoupdateTest = false;
		public static bool blnAutoupdateForce = false;

		/// <summary>
		/// Multiply kilometres by this to get miles: 100 km shows as 62.1 miles.
		/// </summary>
		public const double KmToMiles = 0.621371;
		public static string strSHAREScountry = "SHARES";
		public static string strMARScountry = "USA-MARS";

		/// <summary>
		/// Keys are stored upper case by ReadCountryCodes and the dictionary compares
		/// case-sensitively, so lookups must pass upper-case prefixes, which CallsignToCountry gets
		/// from BaseCallsign.
		/// </summary>
		static Dictionary<string, string> dicCountryCodes = new Dictionary<string, string>();
		/// <summary>
		/// A list of pairs rather than a dictionary, so two cities may share a name;
		/// LocationToCityLocal scans all of it.
		/// </summary>
		static List<KeyValuePair<string, LatitudeLongitude>> lstCities = new List<KeyValuePair<string, LatitudeLongitude>>();
		// Display names for the reported modes; a display name maps to itself.
		static Dictionary<string, string> dicModeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "PACTOR1", "Pactor 1" }, { "PACTOR2", "Pactor 2" }, { "PACTOR3", "Pactor 3" }, { "PACTOR4", "Pactor 4" },
			{ "WINMOR", "Winmor" }, { "ARDOP", "ARDOP" }, { "VARA", "VARA HF" }, { "VARAHF", "VARA HF" }, { "ROBUSTPACKET", "Robust Packet" }
		};

		// Positions
		public static LatitudeLongitude GridSquareToDecimalDegrees(string strGridsquare)
		{
			// The interop's position is copied field by field into the program's own
			// LatitudeLongitude; for an invalid square the coordinates stay 0.
			WinlinkInterop.Enumerations.LatitudeLongitude objPosition = objWL2KInterop.GridSquareToLatitudeLongitude(strGridsquare);
			LatitudeLongitude objResult = new LatitudeLongitude(objPosition.blnValid);
			if (objPosition.blnValid)
			{
				objResult.dblLatitude = objPosition.dblLatitude;
				objResult.dblLongitude = objPosition.dblLongitude;
			}
			return objResult;
		}
		/// <summary>
		/// Great-circle distance in km and initial bearing from the first point. Invalid when either
		/// point is invalid or both are the same, which has no bearing.
		/// </summary>
		public static RangeBearing RangeAndBearing(LatitudeLongitude objFrom, LatitudeLongitude objTo)
		{
			RangeBearing objRB = new RangeBearing();
			// Worked case: from 0,0 to 0,1 the range is 6371 × π/180 ≈ 111.19 km, and the bearing
			// is atan2(sin 1°, 0) = 90°, due east.
			objRB.dblRange = Distance(objFrom.dblLatitude, objFrom.dblLongitude, objTo.dblLatitude, objTo.dblLongitude);
			double dblLat1 = objFrom.dblLatitude * Math.PI / 180;
			double dblLat2 = objTo.dblLatitude * Math.PI / 180;
			double dblDLon = (objTo.dblLongitude - objFrom.dblLongitude) * Math.PI / 180;
			double dblBearing = Math.Atan2(Math.Sin(dblDLon) * Math.Cos(dblLat2),
				Math.Cos(dblLat1) * Math.Sin(dblLat2) - Math.Sin(dblLat1) * Math.Cos(dblLat2) * Math.Cos(dblDLon)) * 180 / Math.PI;
			// Atan2 returns -180 to 180 degrees; adding 360 and taking the remainder maps this to
			// 0 up to 360, so due west, -90, becomes 270.
			objRB.dblBearing = (dblBearing + 360) % 360;
			objRB.blnValid = objFrom.blnValid && objTo.blnValid && objRB.dblRange > 0;
			return objRB;
		}
		private static double Distance(double dblLat1, double dblLon1, double dblLat2, double dblLon2)
		{
			double dblDLat = (dblLat2 - dblLat1) * Math.PI / 180;
			double dblDLon = (dblLon2 - dblLon1) * Math.PI / 180;
			double dblA = Math.Pow(Math.Sin(dblDLat / 2), 2) + Math.Cos(dblLat1 * Math.PI / 180) * Math.Cos(dblLat2 * Math.PI / 180) * Math.Pow(Math.Sin(dblDLon / 2), 2);
			// Haversine formula on a sphere of radius 6371 km, giving the result in km; the same
			// two points give 0.
			return 6371.0 * 2 * Math.Atan2(Math.Sqrt(dblA), Math.Sqrt(1 - dblA));
		}
		public static string FormatDecimalLatitude(double dblLatitude)
		{
			// Three decimals in the invariant culture with a hemisphere letter: -33.8688 gives
			// "33.869 S", and 0 gives "0.000 N".
			return Math.Abs(dblLatitude).ToString("F3", CultureInfo.InvariantCulture) + (dblLatitude < 0 ? " S" : " N");
		}
		public static string FormatDecimalLongitude(double dblLongitude)
		{
			// As with latitude, a negative value shows as W and zero as E.
			return Math.Abs(dblLongitude).ToString("F3", CultureInfo.InvariantCulture) + (dblLongitude < 0 ? " W" : " E");
		}

		// Callsigns
		public static string BaseCallsign(string strCallsign)
		{
			// Example: " ab1cd-10 " becomes "AB1CD"; a callsign without a dash comes back trimmed
			// and upper case.
			string strBase = strCallsign.Trim().ToUpper();
			int intDash = strBase.IndexOf('-');
			return intDash < 0 ? strBase : strBase.Substring(0, intDash);
		}
		public static bool RadioOnlySSID(string strCallsign)
		{
			// Trimming and upper-casing first makes "ab1cd-r " count as radio-only.
			return strCallsign.Trim().ToUpper().EndsWith("-R");
		}
		/// <summary>
		/// SHARES or MARS account; an empty callsign means our own.
		/// </summary>
		public static bool SHARESuser(string strCallsign = "")
		{
			if (strCallsign == "")
				strCallsign = strOurCallsign;
			return objWL2KInterop.IsSHARESorMARScallsign(strCallsign);
		}
		public static string ReadCountryCodes()
		{
			try
			{
				// The table is cleared before reading, so if reading fails partway it is left
				// empty or partly filled, and the error text is returned rather than thrown.
				dicCountryCodes.Clear();
				foreach (string strLine in File.ReadAllLines(strExecutionDirectory + "CountryCodes.txt"))
				{
					string[] strFields = strLine.Split(',');
					// A line needs at least prefix,country; lines starting with # are skipped, and
					// a repeated prefix keeps the country of its last line.
					if (strFields.Length >= 2 && !strLine.StartsWith("#"))
						dicCountryCodes[strFields[0].Trim().ToUpper()] = strFields[1].Trim();
				}
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
			return "";
		}
		/// <summary>
		/// The country of the longest listed prefix the callsign starts with, else "Unknown".
		/// </summary>
		public static string CallsignToCountry(string strCallsign)
		{
			string strBase = BaseCallsign(strCallsign);
			// Tries the longest prefix first: "K1ABC-5" gives base "K1ABC", then K1ABC, K1AB, K1A,
			// K1 and K are tried in turn, and the first hit wins. An empty callsign skips the loop
			// and gives "Unknown".
			for (int intLength = strBase.Length; intLength > 0; intLength--)
			{
				string strCountry;
				if (dicCountryCodes.TryGetValue(strBase.Substring(0, intLength), out strCountry))
					return strCountry;
			}
			return "Unknown";
		}

		// Cities
		public static string LoadCities()
		{
			try
			{
				lstCities.Clear();
				foreach (string strLine in File.ReadAllLines(strCitiesFile))
				{
					string[] strFields = strLine.Split(',');
					// A line needs name,latitude,longitude; further fields are ignored and lines
					// starting with # are skipped.
					if (strFields.Length < 3 || strLine.StartsWith("#"))
						continue;
					LatitudeLongitude objPosition = new LatitudeLongitude(true);
					// A coordinate that doesn't parse becomes 0 rather than dropping the line, and
					// the position is still marked valid.
					objPosition.dblLatitude = ConvertStringToDouble(strFields[1], "");
					objPosition.dblLongitude = ConvertStringToDouble(strFields[2], "");
					lstCities.Add(new KeyValuePair<string, LatitudeLongitude>(strFields[0].Trim(), objPosition));
				}
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
			return "";
		}
		/// <summary>
		/// The nearest city of Cities.txt, or "" when none lies within 100 km.
		/// </summary>
		public static string LocationToCityLocal(double dblLatitude, double dblLongitude)
		{
			string strCity = "";
			// Starting the search limit at 100 km keeps farther cities from matching. Because the
			// test is <=, a city exactly 100 km away counts, and on equal distances the later city
			// in file order wins.
			double dblNearest = 100;
			foreach (KeyValuePair<string, LatitudeLongitude> kvpCity in lstCities)
			{
				double dblDistance = Distance(dblLatitude, dblLongitude, kvpCity.Value.dblLatitude, kvpCity.Value.dblLongitude);
				if (dblDistance <= dblNearest)
				{
					dblNearest = dblDistance;
					strCity = kvpCity.Key;
				}
			}
			return strCity;
		}
		public static string LocationToCity(double dblLatitude, double dblLongitude)
		{
			return LocationToCityLocal(dblLatitude, dblLongitude);
		}

		// Formats and conversions
		public static string MapModeName(string strMode)
		{
			string strName;
			// The lookup trims and ignores case, so " vara " gives "VARA HF"; a mode not in the
			// table comes back exactly as passed, untrimmed.
			return dicModeNames.TryGetValue(strMode.Trim(), out strName) ? strName : strMode;
		}
		public static string ConvertDoubleToString(double dblValue, string strFormat)
		{
			return dblValue.ToString(strFormat, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Parses in the named culture ("" is the invariant culture); a bad number gives 0.
		/// </summary>
		public static double ConvertStringToDouble(string strValue, string strCulture)
		{
			double dblValue;
			// The culture name "" resolves to the invariant culture. NumberStyles.Float allows a
			// sign, a decimal point and an exponent but no thousands separators, so "1,5" yields 0
			// in the invariant culture. A null string throws at Trim.
			return double.TryParse(strValue.Trim(), NumberStyles.Float, CultureInfo.GetCultureInfo(strCulture), out dblValue) ? dblValue : 0;
		}
		public static string ByteArrayToString(byte[] bytData)
		{
			return Encoding.UTF8.GetString(bytData);
		}
		public static string FormatDateTime(DateTime dttTime, bool blnDateOnly)
		{
			// The invariant culture keeps the separators and digits fixed whatever the user's
			// regional settings are.
			return dttTime.ToString(blnDateOnly ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
		public static string FormatNetworkDate(DateTime dttTime)
		{
			return dttTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		}
		public static DateTime ParseNetworkDate(string strDate)
		{
			DateTime dttTime;
			// Only exactly fourteen digits in that pattern parse; anything else gives
			// DateTime.MinValue, and the result has Kind Unspecified.
			return DateTime.TryParseExact(strDate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dttTime) ? dttTime : DateTime.MinValue;
		}
		public static DateTime StartDate()
		{
			// With the limit off, the bounds are fully open, so a range check against StartDate
			// and EndDate passes every date.
			return blnLimitStartDate ? dttStartDate : DateTime.MinValue;
		}
		public static DateTime EndDate()
		{
			return blnLimitEndDate ? dttEndDate : DateTime.MaxValue;
		}

		// Logs, one file a day in the Logs folder
		public static void LogWrite(string strText)
		{
			WriteLogFile("Log", strText);
		}
		public static void Exceptions(string strText)
		{
			WriteLogFile("Exceptions", strText);
		}
		private static void WriteLogFile(string strName, string strText)
		{
			// UtcNow is read once so that the file name and the line's time stamp agree, even
			// across midnight UTC.
			DateTime dttNow = DateTime.UtcNow;
			try
			{
				// One file per UTC day, named "Log " or "Exceptions " plus the day digits. Write
				// errors are swallowed so logging never throws, even when called from other code's
				// catch blocks.
				File.AppendAllText(strLogsDirectory + strName + " " + dttNow.ToString("yyyyMMdd") + ".txt",
					dttNow.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC  " + strText + Environment.NewLine);
			}
			catch { }
		}

		// Forms
		public static void RestoreFormPosition(string strName, Form objForm, int intWidth, int intHeight)
		{
			// StartPosition must be Manual, or Windows Forms ignores Left and Top; with no INI
			// entry the form goes to 50,50 at the size given.
			objForm.StartPosition = FormStartPosition.Manual;
			objForm.Width = objINIFile.GetInteger(strName, "Width", intWidth);
			objForm.Height = objINIFile.GetInteger(strName, "Height", intHeight);
			objForm.Left = objINIFile.GetInteger(strName, "Left", 50);
			objForm.Top = objINIFile.GetInteger(strName, "Top", 50);
		}
		public static void SaveFormPosition(string strName, Form objForm)
		{
			// Bounds are only saved in the Normal state, so a minimized or maximized window
			// doesn't overwrite the stored size; the values reach the disk only on
			// objINIFile.Flush.
			if (objForm.WindowState != FormWindowState.Normal)
				return;
			objINIFile.WriteInteger(strName, "Width", objForm.Width);
			objINIFile.WriteInteger(strName, "Height", objForm.Height);
			objINIFile.WriteInteger(strName, "Left", objForm.Left);
			objINIFile.WriteInteger(strName, "Top", objForm.Top);
		}
		public static PinColorClass GetMarkerPin(string strColor)
		{
			PinColorClass objPin = new PinColorClass();
			// The colour name is lowered and "_small" is appended: "Yellow" becomes yellow_small.
			// A name with no matching GMarkerGoogleType member makes Enum.Parse throw an
			// ArgumentException.
			objPin.objSmallPin = (GMarkerGoogleType)Enum.Parse(typeof(GMarkerGoogleType), strColor.ToLower() + "_small");
			return objPin;
		}

		/// <summary>
		/// The account password, kept in the INI file encrypted with the callsign as key.
		/// </summary>
		public static string GetPassword(string strCallsign)
		{
			// Any exception, from reading or decrypting, gives "" in place of a password.
			try
			{ return new MD5lib.Encryption().Decrypt(objINIFile.GetString("Main", "Password", ""), strCallsign.ToUpper()); }
			catch
			{ return ""; }
		}
	}
}
