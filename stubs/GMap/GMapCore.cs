// Stand-in for GMap.NET (no tile server is reachable here, so nothing is fetched or cached):
// core types, GMaps, and the named map providers, which only carry their names.
namespace GMap.NET
{
	public struct PointLatLng
	{
		public PointLatLng(double dblLat, double dblLng) : this()
		{
			Lat = dblLat;
			Lng = dblLng;
		}
		public double Lat { get; set; }
		public double Lng { get; set; }
	}
	public struct GPoint
	{
		public GPoint(long lngX, long lngY) : this()
		{
			X = lngX;
			Y = lngY;
		}
		public long X { get; set; }
		public long Y { get; set; }
	}
	public enum AccessMode
	{
		ServerAndCache
	}
	public enum MouseWheelZoomType
	{
		MousePositionAndCenter
	}
	public class GMaps
	{
		public static readonly GMaps Instance = new GMaps();
		public AccessMode Mode { get; set; }
		// There is no tile database to optimise; kept for the caller.
		public void OptimizeMapDb(string strFile)
		{
		}
	}
}

namespace GMap.NET.MapProviders
{
	public abstract class GMapProvider
	{
		// The provider's class name, e.g. "BingMapProvider".
		public string Name
		{
			get { return GetType().Name; }
		}
	}
	// Gives each named provider its one shared Instance.
	public abstract class GMapProvider<T> : GMapProvider where T : GMapProvider<T>, new()
	{
		public static readonly T Instance = new T();
	}
	public class ArcGIS_Imagery_World_2D_MapProvider : GMapProvider<ArcGIS_Imagery_World_2D_MapProvider> { }
	public class ArcGIS_World_Physical_MapProvider : GMapProvider<ArcGIS_World_Physical_MapProvider> { }
	public class ArcGIS_World_Shaded_Relief_MapProvider : GMapProvider<ArcGIS_World_Shaded_Relief_MapProvider> { }
	public class ArcGIS_World_Street_MapProvider : GMapProvider<ArcGIS_World_Street_MapProvider> { }
	public class ArcGIS_World_Terrain_Base_MapProvider : GMapProvider<ArcGIS_World_Terrain_Base_MapProvider> { }
	public class ArcGIS_World_Topo_MapProvider : GMapProvider<ArcGIS_World_Topo_MapProvider> { }
	public class BingMapProvider : GMapProvider<BingMapProvider> { }
	public class BingHybridMapProvider : GMapProvider<BingHybridMapProvider> { }
	public class BingSatelliteMapProvider : GMapProvider<BingSatelliteMapProvider> { }
	public class GoogleMapProvider : GMapProvider<GoogleMapProvider> { }
	public class GoogleHybridMapProvider : GMapProvider<GoogleHybridMapProvider> { }
	public class GoogleSatelliteMapProvider : GMapProvider<GoogleSatelliteMapProvider> { }
	public class GoogleTerrainMapProvider : GMapProvider<GoogleTerrainMapProvider> { }
	public class OpenCycleMapProvider : GMapProvider<OpenCycleMapProvider> { }
	public class OpenCycleTransportMapProvider : GMapProvider<OpenCycleTransportMapProvider> { }
	public class OpenStreetMapProvider : GMapProvider<OpenStreetMapProvider> { }
	public class WikiMapiaMapProvider : GMapProvider<WikiMapiaMapProvider> { }
}
