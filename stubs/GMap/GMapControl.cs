// Stand-in for GMap.NET (no tile server is reachable here, so no tiles are drawn). GMapControl
// fills with EmptyTileColor and draws routes then markers in Web-Mercator projection (world
// 256 * 2^Zoom px) around Position at its centre; it shows tooltips, raises the marker events,
// zooms with the wheel and drags with the right button.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
	public delegate void MarkerClick(GMapMarker item, MouseEventArgs e);
	public delegate void MarkerEnter(GMapMarker item);
	public enum HelperLineOptions
	{
		DontShow
	}
	public enum ScaleModes
	{
		Integer
	}
	public class GMapControl : UserControl
	{
		private double dblZoom = 2;
		private PointLatLng objPosition;
		private GMapMarker objHover;
		private bool blnDragging;
		private Point ptDragStart;
		private PointLatLng objDragStart;

		public event MarkerClick OnMarkerClick;
		public event MarkerEnter OnMarkerEnter;

		public GMapControl()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
			MinZoom = 2;
			MaxZoom = 17;
			EmptyTileColor = Color.Navy;
			MarkersEnabled = RoutesEnabled = PolygonsEnabled = CanDragMap = MouseWheelZoomEnabled = true;
			Overlays = new ObservableCollection<GMapOverlay>();
			Overlays.CollectionChanged += Overlays_CollectionChanged;
		}
		/// <summary>
		/// Bearing is stored but never read here, so the map is not rotated; in GMap.NET, Bearing
		/// turns the map and local pixel conversions follow that rotation.
		/// </summary>
		public float Bearing { get; set; }
		public bool CanDragMap { get; set; }
		public Color EmptyTileColor { get; set; }
		/// <summary>
		/// GrayScaleMode and NegativeMode only hold a value in this stub, while GMap.NET applies
		/// them to the tiles it draws.
		/// </summary>
		public bool GrayScaleMode { get; set; }
		public HelperLineOptions HelperLineOption { get; set; }
		public int LevelsKeepInMemory { get; set; }
		public bool MarkersEnabled { get; set; }
		public int MaxZoom { get; set; }
		public int MinZoom { get; set; }
		public bool MouseWheelZoomEnabled { get; set; }
		public MouseWheelZoomType MouseWheelZoomType { get; set; }
		public bool NegativeMode { get; set; }
		/// <summary>
		/// PolygonsEnabled is stored, but this stub's overlays carry no polygons to draw, unlike
		/// GMap.NET overlays, which have a Polygons collection.
		/// </summary>
		public bool PolygonsEnabled { get; set; }
		public int RetryLoadTile { get; set; }
		public bool RoutesEnabled { get; set; }
		public ScaleModes ScaleMode { get; set; }
		public Color SelectedAreaFillColor { get; set; }
		/// <summary>
		/// ShowTileGridLines and ShowCenter are ignored here, while GMap.NET draws tile grid lines
		/// and a centre cross when they are set.
		/// </summary>
		public bool ShowTileGridLines { get; set; }
		public bool ShowCenter { get; set; }
		public string CacheLocation { get; set; }
		public GMapProvider MapProvider { get; set; }
		public ObservableCollection<GMapOverlay> Overlays { get; private set; }

		public double Zoom
		{
			get { return dblZoom; }
			set
			{
				dblZoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
				Invalidate();
			}
		}
		public PointLatLng Position
		{
			get { return objPosition; }
			set
			{
				objPosition = value;
				Invalidate();
			}
		}
		public GPoint FromLatLngToLocal(PointLatLng objPoint)
		{
			var (dblX, dblY) = ToWorld(objPoint);
			var (dblCX, dblCY) = ToWorld(objPosition);
			return new GPoint((long)Math.Round(dblX - dblCX) + ClientSize.Width / 2, (long)Math.Round(dblY - dblCY) + ClientSize.Height / 2);
		}
		private Point ToLocal(PointLatLng objPoint)
		{
			GPoint ptLocal = FromLatLngToLocal(objPoint);
			return new Point((int)Math.Max(-1e7, Math.Min(1e7, ptLocal.X)), (int)Math.Max(-1e7, Math.Min(1e7, ptLocal.Y)));
		}
		// World pixel of a point at the current zoom, latitude kept inside Mercator's range.
		private (double, double) ToWorld(PointLatLng objPoint)
		{
			double dblSize = 256 * Math.Pow(2, dblZoom);
			double dblSin = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, objPoint.Lat)) * Math.PI / 180);
			return ((objPoint.Lng + 180) / 360 * dblSize, (0.5 - Math.Log((1 + dblSin) / (1 - dblSin)) / (4 * Math.PI)) * dblSize);
		}
		// The position intX, intY pixels from the centre of a map centred on objCentre.
		private PointLatLng FromOffset(PointLatLng objCentre, int intX, int intY)
		{
			double dblSize = 256 * Math.Pow(2, dblZoom);
			var (dblX, dblY) = ToWorld(objCentre);
			double dblLat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * (dblY + intY) / dblSize))) * 180 / Math.PI;
			return new PointLatLng(dblLat, Math.Max(-180, Math.Min(180, (dblX + intX) / dblSize * 360 - 180)));
		}
		private void Overlays_CollectionChanged(object objSender, NotifyCollectionChangedEventArgs objArgs)
		{
			if (objArgs.NewItems != null)
				foreach (GMapOverlay objOverlay in objArgs.NewItems)
					objOverlay.objControl = this;
			Invalidate();
		}
		private GMapMarker MarkerAt(Point ptMouse)
		{
			if (MarkersEnabled == false)
				return null;
			// Topmost (last drawn) first.
			foreach (GMapOverlay objOverlay in Overlays.Reverse())
				foreach (GMapMarker objMarker in objOverlay.Markers.Reverse())
					if (objMarker != null && objMarker.Area(ToLocal(objMarker.Position)).Contains(ptMouse))
						return objMarker;
			return null;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics objGraphics = e.Graphics;
			objGraphics.Clear(EmptyTileColor);
			objGraphics.SmoothingMode = SmoothingMode.AntiAlias;
			if (RoutesEnabled)
				foreach (GMapOverlay objOverlay in Overlays)
					foreach (GMapRoute objRoute in objOverlay.Routes)
						if (objRoute != null && objRoute.Points.Count > 1)
							objGraphics.DrawLines(objRoute.Stroke, objRoute.Points.Select(ToLocal).ToArray());
			Point ptHover = Point.Empty;
			bool blnHoverShown = false;
			if (MarkersEnabled)
				foreach (GMapOverlay objOverlay in Overlays)
					foreach (GMapMarker objMarker in objOverlay.Markers)
						if (objMarker != null)
						{
							Point ptAt = ToLocal(objMarker.Position);
							objMarker.Draw(objGraphics, ptAt);
							if (objMarker == objHover)
							{
								ptHover = ptAt;
								blnHoverShown = true;
							}
						}
			string strText = blnHoverShown ? objHover.ToolTipText : null;
			if (string.IsNullOrEmpty(strText) == false)
			{
				GMapToolTip objTip = objHover.ToolTip;
				SizeF szText = objGraphics.MeasureString(strText, Font);
				Rectangle rctTip = new Rectangle(ptHover.X + 10, ptHover.Y - 10, (int)szText.Width + 2 * objTip.TextPadding.Width, (int)szText.Height + 2 * objTip.TextPadding.Height);
				// Kept inside the control; left of the marker when the right has no room.
				if (rctTip.Right > ClientSize.Width)
					rctTip.X = ptHover.X - 10 - rctTip.Width;
				rctTip.Y = Math.Max(0, Math.Min(rctTip.Y, ClientSize.Height - rctTip.Height));
				objGraphics.FillRectangle(objTip.Fill, rctTip);
				objGraphics.DrawRectangle(objTip.Stroke, rctTip);
				objGraphics.DrawString(strText, Font, objTip.Foreground, rctTip.X + objTip.TextPadding.Width, rctTip.Y + objTip.TextPadding.Height);
			}
			base.OnPaint(e);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			if (e.Button == MouseButtons.Right && CanDragMap)
			{
				blnDragging = true;
				ptDragStart = e.Location;
				objDragStart = objPosition;
			}
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				blnDragging = false;
			base.OnMouseUp(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (blnDragging)
				Position = FromOffset(objDragStart, ptDragStart.X - e.X, ptDragStart.Y - e.Y);
			else
			{
				GMapMarker objMarker = MarkerAt(e.Location);
				if (objMarker != objHover)
				{
					objHover = objMarker;
					if (objMarker != null && OnMarkerEnter != null)
						OnMarkerEnter(objMarker);
					Invalidate();
				}
			}
			base.OnMouseMove(e);
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			if (objHover != null)
			{
				objHover = null;
				Invalidate();
			}
			base.OnMouseLeave(e);
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			GMapMarker objMarker = e.Button == MouseButtons.Left ? MarkerAt(e.Location) : null;
			if (objMarker != null && OnMarkerClick != null)
				OnMarkerClick(objMarker, e);
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			double dblNewZoom = Math.Max(MinZoom, Math.Min(MaxZoom, dblZoom + Math.Sign(e.Delta)));
			if (MouseWheelZoomEnabled == false || e.Delta == 0 || dblNewZoom == dblZoom)
				return;
			// MousePositionAndCenter: the point under the mouse becomes the new centre.
			objPosition = FromOffset(objPosition, e.X - ClientSize.Width / 2, e.Y - ClientSize.Height / 2);
			Zoom = dblNewZoom;
		}
	}
}
