// Stand-in for the WinlinkInterop web-service library, sign-in part: a plain stand-in for the account
// server that checks callsigns and passwords against accounts.txt beside the program
// (one "CALLSIGN,password,kind" a line, kind ham, SHARES or MARS; # starts a comment).
using System;
using System.Collections.Generic;
using System.IO;

namespace WinlinkInterop
{
    public partial class WinlinkInterop
    {
        private Dictionary<string, string[]> dicAccounts;
        private string strAccountsStamp;
        private readonly object objAccountsLock = new object();

        public Enumerations.AccountValidationCodes AccountPasswordValidate(string strCallsign, string strPassword, string strX, string strY)
        {
            string[] strAccount = FindAccount(strCallsign);
            if (strAccount == null)
                return Enumerations.AccountValidationCodes.UnknownAccount;
            return strAccount[0] == strPassword ? Enumerations.AccountValidationCodes.Authenticated : Enumerations.AccountValidationCodes.WrongPassword;
        }

        public bool IsValidSHARESCallsign(string strCallsign)
        {
            return IsKind(strCallsign, "SHARES");
        }

        public bool IsValidMARSCallsign(string strCallsign)
        {
            return IsKind(strCallsign, "MARS");
        }

        public bool IsSHARESorMARScallsign(string strCallsign)
        {
            return IsKind(strCallsign, "SHARES") || IsKind(strCallsign, "MARS");
        }

        private bool IsKind(string strCallsign, string strKind)
        {
            string[] strAccount = FindAccount(strCallsign);
            return strAccount != null && strAccount[1].Equals(strKind, StringComparison.OrdinalIgnoreCase);
        }

        // Returns { password, kind } for a listed callsign, else null; the file is re-read when it changes.
        private string[] FindAccount(string strCallsign)
        {
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");
            lock (objAccountsLock)
            {
                FileInfo objFile = new FileInfo(strPath);
                string strStamp = objFile.Exists ? objFile.LastWriteTimeUtc.Ticks + "/" + objFile.Length : "";
                if (dicAccounts == null || strStamp != strAccountsStamp)
                {
                    dicAccounts = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                    foreach (string strRawLine in objFile.Exists ? File.ReadAllLines(strPath) : new string[0])
                    {
                        string strLine = strRawLine.Trim();
                        int intFirst = strLine.IndexOf(',');
                        int intLast = strLine.LastIndexOf(',');
                        if (strLine == "" || strLine.StartsWith("#") || intFirst == intLast)
                            continue;
                        dicAccounts[strLine.Substring(0, intFirst).Trim()] = new string[] { strLine.Substring(intFirst + 1, intLast - intFirst - 1), strLine.Substring(intLast + 1).Trim() };
                    }
                    strAccountsStamp = strStamp;
                }
                string[] strAccount;
                return dicAccounts.TryGetValue((strCallsign ?? "").Trim(), out strAccount) ? strAccount : null;
            }
        }
    }
}
