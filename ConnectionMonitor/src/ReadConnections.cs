/*
 * Loads archived connections from a CSV file and keeps those whose date and time fall within a
 * given window. ReadCsvFile reads every line, skips the first one as a header and passes each
 * remaining line to ParseCsvRecord, which returns a filled Connection or null; null results are
 * dropped. ParseCsvRecord maps the fixed column order onto fields, normalises callsign, mode and
 * frequency, fills or overrides the countries of SHARES and MARS stations and sets the SHARES,
 * radio-only and P2P flags. An unreadable file gives null, while a readable file with no matching
 * rows gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Connection_Monitor
{
  internal class ReadConnections
    {
        /// <summary>
        /// dttStart and dttEnd are both inclusive, and the whole file is read into memory before
        /// any line is parsed.
        /// </summary>
        public List<Connection> ReadCsvFile(String strCsvFile, DateTime dttStart, DateTime dttEnd)
        {
            // An empty path returns null, the same result as an unreadable file, so the return
            // value does not tell these cases apart.
            if (strCsvFile == "")
                return null;


            String[] arrRecord;
            try
            {
                arrRecord = File.ReadAllLines(strCsvFile);
            }
            catch
            {
                return null;
            }
       
            List<Connection> lstConnectionsArchive = new List<Connection> { };

            // Starting at index 1 skips the header line, so a file holding only a header yields an
            // empty list.
            for (Int32 intLineNr = 1; intLineNr < arrRecord.Count(); intLineNr++)
            {
                 Connection objArchiveConnection = ParseCsvRecord(arrRecord[intLineNr], dttStart, dttEnd);
                 if (objArchiveConnection != null) lstConnectionsArchive.Add(objArchiveConnection);

                 // Pumps the Windows message queue between records so the form keeps responding
                 // during a long file; other UI events can therefore run while the read is still
                 // in progress.
                 Application.DoEvents();
            }


            return lstConnectionsArchive;

        }
        private Connection ParseCsvRecord(String strRec, DateTime dttStart, DateTime dttEnd)
        {
            // csv Header =Date,Time,From,FromGrid,FromLat,FromLon,FromCountry,To, ToGrid,ToLat,ToLon,ToCountry,DistKilometers,BearingDegrees,DurationSeconds,Mode,FreqMhz

            String[] arrFields = strRec.Split(',');
            // Rows with fewer than 17 comma-separated fields are dropped; rows with 19 or more
            // also supply ConnectionType and ConnectionGroup.
            if (arrFields.Count() <17) return null;

            // Skips a header row that appears again inside the file, since the caller skips only
            // the first line.
            if (arrFields[0] == "Date")
                return null;

            DateTime dttConnectionTime;

            // Date and time must match exactly, e.g. "2024-03-01" + "14:05:09"; any other format
            // drops the record. The invariant culture keeps the colon and the calendar whatever the
            // machine's culture.
            bool blnValidDate = DateTime.TryParseExact(arrFields[0] + " " + arrFields[1], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, 
                System.Globalization.DateTimeStyles.None, out dttConnectionTime);

            if (blnValidDate)

            {
                // Both ends are inclusive: a record stamped exactly at dttEnd is kept.
                if (dttConnectionTime < dttStart || dttConnectionTime > dttEnd) 
                    return null;
            }
            else
                return null;
            
            try
            {
                Connection objConnectionArchive = new Connection();

                // The position objects must exist before the latitude and longitude columns are
                // written into them below.
                objConnectionArchive.PosClient = new LatitudeLongitude(true);
                objConnectionArchive.PosServer = new LatitudeLongitude(true);
                objConnectionArchive.ConnectionTime = dttConnectionTime;
                objConnectionArchive.Client = Globals.BaseCallsign(arrFields[2]);
                objConnectionArchive.ClientGrid = arrFields[3];
                objConnectionArchive.PosClient.dblLatitude = Globals.ConvertStringToDouble(arrFields[4],"");
                objConnectionArchive.PosClient.dblLongitude = Globals.ConvertStringToDouble(arrFields[5],"");
                objConnectionArchive.ClientCountry = arrFields[6];
                objConnectionArchive.Server = Globals.BaseCallsign(arrFields[7]) ;
                objConnectionArchive.ServerGrid = arrFields[8];
                objConnectionArchive.PosServer.dblLatitude = Globals.ConvertStringToDouble(arrFields[9],"");
                objConnectionArchive.PosServer.dblLongitude = Globals.ConvertStringToDouble(arrFields[10],"");
                objConnectionArchive.ServerCountry = arrFields[11];
                objConnectionArchive.dblRange = Globals.ConvertStringToDouble(arrFields[12], "");
                objConnectionArchive.dblBearing = Globals.ConvertStringToDouble(arrFields[13], "");
                // A duration that is not an integer, such as "12.5", throws here, and the catch
                // drops the whole record.
                objConnectionArchive.SessionSeconds = Convert.ToInt32(arrFields[14]);
                objConnectionArchive.Mode = Globals.MapModeName(arrFields[15]);
                // FreqMhz is stored in kHz: "14.105" becomes 14105.0 and then 14105;
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even one.
                objConnectionArchive.Frequency = Convert.ToInt32(Globals.ConvertStringToDouble(arrFields[16],"") * 1000);

                if (arrFields.Length >= 19)
                {
                    objConnectionArchive.ConnectionType = arrFields[17];
                    objConnectionArchive.ConnectionGroup = arrFields[18];
                }


                // An empty country column is filled from the callsign below.
                if (objConnectionArchive.Frequency == 0 || objConnectionArchive.Client == "" || objConnectionArchive.Server == "") return null;

                // SHARES and MARS stations get the fixed country name even when the CSV gave one;
                // SHARES is tested first, so a callsign that passes both checks gets
                // strSHAREScountry.
                if (Globals.objWL2KInterop.IsValidSHARESCallsign(objConnectionArchive.Server))
                    objConnectionArchive.ServerCountry = Globals.strSHAREScountry;
                else
                 if (Globals.objWL2KInterop.IsValidMARSCallsign(objConnectionArchive.Server))
                    objConnectionArchive.ServerCountry = Globals.strMARScountry;
                else
                    if (objConnectionArchive.ServerCountry == "")
                        objConnectionArchive.ServerCountry = Globals.CallsignToCountry(objConnectionArchive.Server);


                if (Globals.objWL2KInterop.IsValidSHARESCallsign(objConnectionArchive.Client))
                    objConnectionArchive.ClientCountry = Globals.strSHAREScountry;
                else
                if (Globals.objWL2KInterop.IsValidMARSCallsign(objConnectionArchive.Client))
                    objConnectionArchive.ClientCountry = Globals.strMARScountry;
                else
                    if (objConnectionArchive.ClientCountry == "")
                    objConnectionArchive.ClientCountry = Globals.CallsignToCountry(objConnectionArchive.Client);

                // blnSHARES also covers MARS: it is true when either side's country is the SHARES
                // or MARS name, or when either callsign passes IsSHARESorMARScallsign.
                if (
                    objConnectionArchive.ServerCountry == Globals.strSHAREScountry ||
                      objConnectionArchive.ClientCountry == Globals.strSHAREScountry ||
                      objConnectionArchive.ServerCountry == Globals.strMARScountry ||
                      objConnectionArchive.ClientCountry == Globals.strMARScountry ||

                      Globals.objWL2KInterop.IsSHARESorMARScallsign(objConnectionArchive.Server) ||
                      Globals.objWL2KInterop.IsSHARESorMARScallsign(objConnectionArchive.Client))


                    objConnectionArchive.blnSHARES = true;
                else
                    objConnectionArchive.blnSHARES = false;


                // The flags start false and are set only when ConnectionType equals exactly "RO"
                // or "P2P"; any other value, such as "CMS", leaves both false.
                objConnectionArchive.blnRadioOnly = false;
                objConnectionArchive.blnP2P = false;

                if (objConnectionArchive.ConnectionType == "RO")
                    objConnectionArchive.blnRadioOnly = true;
                if (objConnectionArchive.ConnectionType == "P2P")
                    objConnectionArchive.blnP2P = true;

                return objConnectionArchive;
            }
            catch
            {
                // An exception while building the record drops only this row, and ReadCsvFile
                // carries on with the next line.
                return null;
            }
        }
    }
}
