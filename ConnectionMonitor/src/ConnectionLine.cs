/*
 * Holds the two map markers and the callsigns at each end of one connection.
 */
namespace Connection_Monitor
{
    public class ConnectionLine

    {
       public GMap.NET.WindowsForms.GMapMarker MarkerFrom;
       public GMap.NET.WindowsForms.GMapMarker MarkerTo;
        public string CallsignFrom;
        public string CallsignTo;

    }
}
