// Stand-in for GMap.NET (no tile server is reachable here): overlays with their markers and
// routes, the tooltip style, and GMarkerGoogle, a small coloured pin whose tip is its position.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace GMap.NET.WindowsForms
{
	public class GMapOverlay
	{
		// Set when the overlay is added to a control, which is repainted on every change.
		internal GMapControl objControl;

		public GMapOverlay(string strId)
		{
			Markers = new ObservableCollection<GMapMarker>();
			Routes = new ObservableCollection<GMapRoute>();
			Markers.CollectionChanged += (objSender, objArgs) => Repaint();
			Routes.CollectionChanged += (objSender, objArgs) => Repaint();
		}
		// Remove of null or of an absent item returns false and does not throw.
		public ObservableCollection<GMapMarker> Markers { get; private set; }
		public ObservableCollection<GMapRoute> Routes { get; private set; }

		private void Repaint()
		{
			if (objControl != null)
				objControl.Invalidate();
		}
	}
	public abstract class GMapMarker
	{
		protected GMapMarker(PointLatLng objPosition)
		{
			Position = objPosition;
			ToolTip = new GMapToolTip();
		}
		public PointLatLng Position { get; set; }
		public object Tag { get; set; }
		// May be set from any thread; it is read when the tooltip is painted.
		public string ToolTipText { get; set; }
		public GMapToolTip ToolTip { get; set; }

		// ptAt is the control-local pixel of Position.
		internal abstract Rectangle Area(Point ptAt);
		internal abstract void Draw(Graphics objGraphics, Point ptAt);
	}
	public class GMapToolTip
	{
		public Brush Fill { get; set; } = Brushes.LightYellow;
		public Brush Foreground { get; set; } = Brushes.Black;
		public Pen Stroke { get; set; } = Pens.DimGray;
		public Size TextPadding { get; set; } = new Size(6, 4);
	}
	public class GMapRoute
	{
		private static readonly Pen objDefaultPen = new Pen(Color.MidnightBlue, 3);

		public GMapRoute(List<PointLatLng> lstPoints, string strName)
		{
			Points = new List<PointLatLng>(lstPoints ?? new List<PointLatLng>());
			Stroke = objDefaultPen;
		}
		public List<PointLatLng> Points { get; private set; }
		public Pen Stroke { get; set; }
	}
}

namespace GMap.NET.WindowsForms.Markers
{
	// Named "<colour>_small" because the program builds the name from a colour by Enum.Parse.
	public enum GMarkerGoogleType
	{
		green_small,
		red_small,
		blue_small
	}
	public class GMarkerGoogle : GMapMarker
	{
		private readonly Color objColor;

		public GMarkerGoogle(PointLatLng objPosition, GMarkerGoogleType enmType) : base(objPosition)
		{
			if (enmType == GMarkerGoogleType.green_small)
				objColor = Color.FromArgb(0, 176, 0);
			else if (enmType == GMarkerGoogleType.red_small)
				objColor = Color.FromArgb(224, 32, 32);
			else
				objColor = Color.FromArgb(32, 96, 240);
		}
		internal override Rectangle Area(Point ptAt)
		{
			return new Rectangle(ptAt.X - 6, ptAt.Y - 19, 13, 20);
		}
		internal override void Draw(Graphics objGraphics, Point ptAt)
		{
			// A round head 10 px across above a point whose tip is the marker position.
			using (SolidBrush objBrush = new SolidBrush(objColor))
			{
				objGraphics.FillPolygon(objBrush, new Point[] { new Point(ptAt.X - 4, ptAt.Y - 11), new Point(ptAt.X + 4, ptAt.Y - 11), ptAt });
				objGraphics.FillEllipse(objBrush, ptAt.X - 5, ptAt.Y - 19, 10, 10);
			}
			objGraphics.DrawEllipse(Pens.Black, ptAt.X - 5, ptAt.Y - 19, 10, 10);
			objGraphics.FillEllipse(Brushes.White, ptAt.X - 2, ptAt.Y - 16, 4, 4);
		}
	}
}
