// Stand-in for the WinlinkInterop web-service library: local answers for the internet and TCP checks,
// Maidenhead grid conversion, autoupdate from an Updates folder beside the program, and JSON helpers
// handing on to Newtonsoft.Json.
using System;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace WinlinkInterop
{
    public partial class WinlinkInterop
    {
        private readonly string strProgramName;
        private string strWebServiceKey;

        public WinlinkInterop(string strProgramName)
        {
            this.strProgramName = strProgramName;
        }

        public void SetWebServiceKey(string strKey)
        {
            strWebServiceKey = strKey;
        }

        // The stand-in is the web service, so it is always reachable.
        public bool TestInternet(string strCaller, bool blnX)
        {
            return true;
        }

        public string TestTCPConnection(string strHost, int intPort)
        {
            try
            {
                using (TcpClient objTcp = new TcpClient())
                {
                    IAsyncResult objResult = objTcp.BeginConnect(strHost, intPort, null, null);
                    if (!objResult.AsyncWaitHandle.WaitOne(5000))
                        return "Timed out connecting to " + strHost + ":" + intPort;
                    objTcp.EndConnect(objResult);
                    return "";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        // Centre of a 4- or 6-character Maidenhead square; blnValid false and 0,0 otherwise.
        public Enumerations.LatitudeLongitude GridSquareToLatitudeLongitude(string strGridSquare)
        {
            Enumerations.LatitudeLongitude objResult = new Enumerations.LatitudeLongitude();
            string strGrid = (strGridSquare ?? "").ToUpperInvariant();
            if (strGrid.Length != 4 && strGrid.Length != 6)
                return objResult;
            if (strGrid[0] < 'A' || strGrid[0] > 'R' || strGrid[1] < 'A' || strGrid[1] > 'R' || !char.IsDigit(strGrid[2]) || !char.IsDigit(strGrid[3]) ||
                (strGrid.Length == 6 && (strGrid[4] < 'A' || strGrid[4] > 'X' || strGrid[5] < 'A' || strGrid[5] > 'X')))
                return objResult;
            double dblLongitude = (strGrid[0] - 'A') * 20 - 180 + (strGrid[2] - '0') * 2;
            double dblLatitude = (strGrid[1] - 'A') * 10 - 90 + (strGrid[3] - '0');
            if (strGrid.Length == 4)
            {
                dblLongitude += 1;
                dblLatitude += 0.5;
            }
            else
            {
                dblLongitude += (strGrid[4] - 'A' + 0.5) * 2 / 24;
                dblLatitude += (strGrid[5] - 'A' + 0.5) / 24;
            }
            objResult.blnValid = true;
            objResult.dblLatitude = dblLatitude;
            objResult.dblLongitude = dblLongitude;
            return objResult;
        }

        // The update source is Updates/Release (or Updates/Test) beside the program.
        public string GetAutoupdateVersion(string strProgram, bool blnTest)
        {
            try
            {
                string strFile = Path.Combine(UpdateFolder(blnTest), "version.txt");
                return File.Exists(strFile) ? File.ReadAllText(strFile).Trim() : "";
            }
            catch
            {
                return "";
            }
        }

        public string InstallAutoupdate(string strProgram, bool blnTest, string strDirectory)
        {
            try
            {
                Directory.CreateDirectory(strDirectory);
                foreach (string strFile in Directory.GetFiles(UpdateFolder(blnTest)))
                {
                    string strTarget = Path.Combine(strDirectory, Path.GetFileName(strFile));
                    if (!Path.GetFileName(strFile).Equals("version.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        // Removed first, so the copy is a new file and the running program keeps the one it has open.
                        File.Delete(strTarget);
                        File.Copy(strFile, strTarget);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static string UpdateFolder(bool blnTest)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updates", blnTest ? "Test" : "Release");
        }
    }

    public class Enumerations
    {
        public enum AccountValidationCodes
        {
            Authenticated,
            WrongPassword,
            UnknownAccount
        }

        public class LatitudeLongitude
        {
            public bool blnValid;
            public double dblLatitude;
            public double dblLongitude;
        }
    }

    public static class JsonSerializer<T>
    {
        // DateParseHandling.None keeps date-like strings (e.g. "Timestamp") exactly as sent.
        private static readonly JsonSerializerSettings objSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static string Serialize(T objValue)
        {
            return JsonConvert.SerializeObject(objValue, objSettings);
        }

        public static T DeSerialize(string strJson)
        {
            return JsonConvert.DeserializeObject<T>(strJson, objSettings);
        }
    }
}
