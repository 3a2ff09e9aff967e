/*
 * Base for an edge drawn as a polyline between two graph elements: it holds the waypoints, the end
 * elements and their saved ids, and finds the label anchor halfway along the line. On save, ends
 * are written as element ids or -1, and a waypoint is left out for each attached end. On load, ids
 * go into StartId and EndId instead of element references.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;
using Point = System.Windows.Point;

namespace Machinations.FromFlash.graph {
	public abstract class GraphConnection : GraphElement {
		protected GraphElement m_start;
		protected GraphElement m_end;
		PointCollection m_points;
		int m_startId;
		int m_endId;

		/// <summary>
		/// Raised only through EndConnectedInvoke and StartConnectedInvoke, with the view passed to
		/// them.
		/// </summary>
		public event Action<IObjectView<GraphElement>> EndConnected;
		public event Action<IObjectView<GraphElement>> StartConnected;


		protected GraphConnection() {
			m_points = new PointCollection();
		}


		public GraphElement Start {
			get { return m_start; }
			set { m_start = value; }
		}

		public GraphElement End {
			get { return m_end; }
			set { m_end = value; }
		}

		public PointCollection Points {
			get { return m_points; }
		}

		public virtual ConnectionClass ConnectionClass { get => ConnectionClass.None; }

		public int StartId {
			get { return m_startId; }
			set { m_startId = value; }
		}

		public int EndId {
			get { return m_endId; }
			set { m_endId = value; }
		}

		/// <summary>
		/// Walks the segments until the remaining half-length fits the current one within one unit.
		/// It then goes that far along that segment and shifts 10 units along its normal. For
		/// (0,0),(10,0),(10,10) the half-length is 10, the first segment is used and the result is
		/// (10,-10). At least two points are needed.
		/// </summary>
		public Point GetMiddlePoint() {
			double remainedDistance = GetTotalLength() / 2;
			int i = 1;
			double segmentLength = GeometryUtils.PointDistance(Points[i - 1], Points[i]);
			while (remainedDistance - segmentLength > 1d) {
				remainedDistance -= segmentLength;
				i++;
				segmentLength = GeometryUtils.PointDistance(Points[i - 1], Points[i]);
			}

			//should compute normalized segment
			var v = new Vector(
				Points[i].X - Points[i - 1].X,
				Points[i].Y - Points[i - 1].Y);

			v.X = v.X / segmentLength * remainedDistance;
			v.Y = v.Y / segmentLength * remainedDistance;

			//should compute normal to segment
			var normalToSegment = new Vector(v.Y, -v.X);
			// The unit normal keeps the offset at 10 whatever the segment length.
			normalToSegment.Normalize();

			return new Point(
				Points[i - 1].X + v.X + 10 * normalToSegment.X,
				Points[i - 1].Y + v.Y + 10 * normalToSegment.Y);
		}

		double GetTotalLength() {
			double length = 0;
			for (int i = 1; i < Points.Count; i++) {
				length += GeometryUtils.PointDistance(Points[i - 1], Points[i]);
			}
			return length;
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			if (element == null) {
				element = document.CreateElement("connection");
			}
			element = base.GenerateXml(document, element);

			element.SetAttribute("type", ConnectionClass.ToString());

			// Ids come from the graph's SortAndSetIds; a missing end or a negative id is saved as
			// -1.
			if (m_start != null && m_start.Id >= 0) {
				element.SetAttribute("start", "" + m_start.Id);
			}
			else {
				element.SetAttribute("start", "-1");
			}

			if (m_end != null && m_end.Id >= 0) {
				element.SetAttribute("end", "" + m_end.Id);
			}
			else {
				element.SetAttribute("end", "-1");
			}

			// With both ends attached and four points, only points 1 and 2 are saved; a free end
			// keeps its outer point.
			int startIndex = m_start == null ? 0 : 1;
			int endIndex = m_end == null ? m_points.Count : m_points.Count - 1;

			for (int i = startIndex; i < endIndex; i++) {
				var p = Points[i];
				var pointElement = (XmlElement)element.AppendChild(document.CreateElement("point"));
				// Rounded and written with invariant culture so the values parse back the same
				// under any locale.
				pointElement.SetAttribute("x", Math.Round(p.X).ToString(CultureInfo.InvariantCulture));
				pointElement.SetAttribute("y", Math.Round(p.Y).ToString(CultureInfo.InvariantCulture));
			}

			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);

			m_startId = Int32.Parse(element.GetAttribute("start"));
			m_endId = Int32.Parse(element.GetAttribute("end"));

			// Each child node is read as a point element, and points are appended to the existing
			// collection rather than replacing it.
			for (int i = 0, n = element.ChildNodes.Count; i < n; i++) {
				double x = double.Parse(((XmlElement)element.ChildNodes[i]).GetAttribute("x"), CultureInfo.InvariantCulture);
				double y = double.Parse(((XmlElement)element.ChildNodes[i]).GetAttribute("y"), CultureInfo.InvariantCulture);
				m_points.Add(new Point(x, y));
			}
		}

		public void EndConnectedInvoke(IObjectView<GraphElement> elementView) {
			EndConnected?.Invoke(elementView);
		}

		public void StartConnectedInvoke(IObjectView<GraphElement> elementView)
		{
			StartConnected?.Invoke(elementView);
		}

		/// <summary>
		/// Builds a new collection shifted by (20,20) instead of moving the points in place.
		/// </summary>
		public override void CopyShift()
		{
			PointCollection pointsCopy = new PointCollection();
			foreach (Point p in m_points)
			{
				pointsCopy.Add(new Point(p.X + 20, p.Y + 20));
			}
			m_points = pointsCopy;
		}

		public override Point GetPosition()
		{
			return GetMiddlePoint();
		}

		/// <summary>
		/// Writes the field directly and raises InhibitedChanged only when the value really
		/// changes; merged connections call this to mirror their state onto their inner and outer
		/// parts.
		/// </summary>
		public void ForceChangeInhibition(bool inhibited) {
			if (m_inhibited != inhibited) {
				m_inhibited = inhibited;
				InhibitedChanged?.Invoke();
			}
		}
	}
}
