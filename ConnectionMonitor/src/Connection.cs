using System;
using System.Collections.Generic;
using System.Threading;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;

namespace Connection_Monitor
{
	/// <summary>
	/// One reported session. The first nine fields carry the session report's JSON names; the rest
	/// are filled in as the connection is classed, logged and drawn.
	/// </summary>
	public class Connection
	{
		public string Timestamp = "";
		public string IdTag = "";
		public string Client = "";
		public string ClientGrid = "";
		public string Server = "";
		public string ServerGrid = "";
		public int Frequency;                       // Hz
		public string Mode = "";
		public int SessionSeconds;

		public DateTime ConnectionTime;             // UTC
		public string ConnectionType = "";          // RO, P2P or CMS
		public string ConnectionGroup = "";
		public bool blnRadioOnly;
		public bool blnP2P;
		public bool blnSHARES;
		public LatitudeLongitude PosClient = new LatitudeLongitude(false);
		public LatitudeLongitude PosServer = new LatitudeLongitude(false);
		public string ClientCountry = "";
		public string ServerCountry = "";
		public string ClientCity = "";
		public string ServerCity = "";
		public double dblRange;                     // km
		public double dblBearing;
		public GMapMarker ClientMarker;
		public GMapMarker ServerMarker;
		public List<GMapRoute> Route = new List<GMapRoute>();
		public List<LatitudeLongitude> lstRoutePoints = new List<LatitudeLongitude>();
		public int PendingColorTime;                // fast-timer ticks
		public int PendingRouteTime;                // fast-timer ticks
		public Thread objGetCitiesThread;
	}

	public class LatitudeLongitude
	{
		public bool blnValid;
		public double dblLatitude;
		public double dblLongitude;

		public LatitudeLongitude(bool blnValidArg)
		{
			blnValid = blnValidArg;
		}
	}

	public class RangeBearing
	{
		public bool blnValid;
		public double dblRange;                     // km
		public double dblBearing;                   // degrees from true north
	}

	/// <summary>
	/// Published on winlink/programs/version every 12 hours.
	/// </summary>
	public class VersionReport
	{
		public string Callsign = "";
		public string Gridsquare = "";
		public double Latitude;
		public double Longitude;
		public string Program = "";
		public string Version = "";
	}

	public class PinColorClass
	{
		public GMarkerGoogleType objSmallPin;
	}
}
