/*
 * Keeps a settings file in memory as a case-insensitive dictionary of sections, each a
 * case-insensitive dictionary of keys. Load replaces the contents from disk and records the path;
 * each Get method reads a typed value, falling back to the caller's default when the key is
 * missing or doesn't parse; each Write method stores text in memory only. Flush rewrites the whole
 * file at the loaded path unless the object is read-only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Connection_Monitor
{
	/// <summary>
	/// The program's settings file: [Section] lines followed by Key=Value lines. Values are written
	/// and read in the invariant culture; nothing reaches the disk until Flush.
	/// </summary>
	public class INIFile
	{
		/// <summary>
		/// Seven fraction digits hold a DateTime to the tick, so writing and reading back returns
		/// the same value.
		/// </summary>
		const string strDateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
		bool blnReadOnly;
		string strFilePath = "";
		Dictionary<string, Dictionary<string, string>> dicSections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		public INIFile(bool blnReadOnlyArg)
		{
			blnReadOnly = blnReadOnlyArg;
		}
		/// <summary>
		/// An empty name means "Connection Monitor.ini" in the execution directory. A missing file
		/// gives empty settings.
		/// </summary>
		public void Load(string strFile)
		{
			// Flush writes back to this path, so Load has to run before any Flush.
			strFilePath = strFile == "" ? Globals.strExecutionDirectory + "Connection Monitor.ini" : strFile;
			dicSections.Clear();
			if (!File.Exists(strFilePath))
				return;

			Dictionary<string, string> dicSection = null;
			foreach (string strRawLine in File.ReadAllLines(strFilePath))
			{
				string strLine = strRawLine.Trim();
				// Key lines before the first section header are ignored, as is a line whose '=' is
				// its first character. The value keeps any further '=': "Name = a=b" gives key
				// "Name" and value "a=b". A repeated key keeps its last value.
				if (strLine.StartsWith("[") && strLine.EndsWith("]"))
					dicSection = Section(strLine.Substring(1, strLine.Length - 2).Trim());
				else if (dicSection != null && strLine.IndexOf('=') > 0)
				{
					int intEqual = strLine.IndexOf('=');
					dicSection[strLine.Substring(0, intEqual).Trim()] = strLine.Substring(intEqual + 1).Trim();
				}
			}
		}
		public void Flush()
		{
			if (blnReadOnly)
				return;
			StringBuilder sbFile = new StringBuilder();
			// The whole file is rebuilt from the dictionaries, so comments and unrecognised lines
			// from the loaded file are not written back.
			foreach (KeyValuePair<string, Dictionary<string, string>> kvpSection in dicSections)
			{
				sbFile.AppendLine("[" + kvpSection.Key + "]");
				foreach (KeyValuePair<string, string> kvpKey in kvpSection.Value)
					sbFile.AppendLine(kvpKey.Key + "=" + kvpKey.Value);
				sbFile.AppendLine();
			}
			// A write failure is logged through Globals.Exceptions, not thrown.
			try
			{ File.WriteAllText(strFilePath, sbFile.ToString()); }
			catch (Exception ex)
			{
				Globals.Exceptions("Exception writing " + strFilePath + " -- " + ex.Message);
			}
		}
		private Dictionary<string, string> Section(string strSection)
		{
			if (!dicSections.ContainsKey(strSection))
				dicSections[strSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			return dicSections[strSection];
		}
		public string GetString(string strSection, string strKey, string strDefault)
		{
			Dictionary<string, string> dicSection;
			string strValue;
			if (dicSections.TryGetValue(strSection, out dicSection) && dicSection.TryGetValue(strKey, out strValue))
				return strValue;
			return strDefault;
		}
		public void WriteString(string strSection, string strKey, string strValue)
		{
			Section(strSection)[strKey] = strValue;
		}
		public bool GetBoolean(string strSection, string strKey, bool blnDefault)
		{
			bool blnValue;
			// bool.TryParse ignores case, so "True" and "true" both read as true; a blank or other
			// text gives the default.
			return bool.TryParse(GetString(strSection, strKey, ""), out blnValue) ? blnValue : blnDefault;
		}
		public void WriteBoolean(string strSection, string strKey, bool blnValue)
		{
			WriteString(strSection, strKey, blnValue.ToString());
		}
		public int GetInteger(string strSection, string strKey, int intDefault)
		{
			int intValue;
			return int.TryParse(GetString(strSection, strKey, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue) ? intValue : intDefault;
		}
		public void WriteInteger(string strSection, string strKey, int intValue)
		{
			WriteString(strSection, strKey, intValue.ToString(CultureInfo.InvariantCulture));
		}
		public double GetDouble(string strSection, string strKey, double dblDefault)
		{
			double dblValue;
			return double.TryParse(GetString(strSection, strKey, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue) ? dblValue : dblDefault;
		}
		public void WriteDouble(string strSection, string strKey, double dblValue)
		{
			// The "R" format round-trips, so GetDouble reads back exactly the same double.
			WriteString(strSection, strKey, dblValue.ToString("R", CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Date-times are kept to the tick and read back as UTC, the way Settings stores them.
		/// </summary>
		public DateTime GetDateTime(string strSection, string strKey, DateTime dttDefault)
		{
			DateTime dttValue;
			// WriteDateTime stores no time zone, so callers must pass UTC values for the value to
			// come back unchanged.
			return DateTime.TryParseExact(GetString(strSection, strKey, ""), strDateFormat, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dttValue) ? dttValue : dttDefault;
		}
		public void WriteDateTime(string strSection, string strKey, DateTime dttValue)
		{
			WriteString(strSection, strKey, dttValue.ToString(strDateFormat, CultureInfo.InvariantCulture));
		}
	}
}
