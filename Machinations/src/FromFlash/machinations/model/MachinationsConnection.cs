using System;
using System.Globalization;
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Connection of a diagram with its label, colour and thickness, saved as attributes because
	/// every child element of a connection is read as a point. A change of its inhibition is passed
	/// on to what it points at.
	/// </summary>
	public abstract class MachinationsConnection : GraphConnection, IPreparable {
		ConnectionLabel m_label;
		Color m_color;
		int m_thickness;
		bool m_registeredStart;
		bool m_registeredEnd;
		protected bool m_doEvents;
		public double Firing;

		public event Action VisualChanged;

		protected MachinationsConnection() {
			m_label = new ConnectionLabel();
			m_color = ColorsUtils.InitColor;
			m_thickness = 2;
		}

		public ConnectionLabel Label {
			get { return m_label; }
			set { m_label = value; }
		}

		public Color Color {
			get { return m_color; }
			set {
				if (m_color == value) return;
				m_color = value;
				VisualChanged?.Invoke();
			}
		}

		public int Thickness {
			get { return m_thickness; }
			set {
				if (m_thickness == value) return;
				m_thickness = value;
				VisualChanged?.Invoke();
			}
		}

		public bool DoEvents {
			get { return m_doEvents; }
			set { m_doEvents = value; }
		}

		public virtual void Prepare(bool doEvents) {
			m_doEvents = doEvents;
			Firing = 0;
			if (doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// Counts the firing highlight down, the same way a node does.
		/// </summary>
		public virtual void Update(double time) {
			if (Firing <= 0) return;
			Firing = Math.Max(Firing - time, 0);
			if (Firing == 0 && m_doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// Ends a run: the label loses what the run changed and the connection is active again.
		/// </summary>
		public virtual void Stop() {
			Firing = 0;
			m_inhibited = false;
			m_inhibitedNewState = false;
			m_label.Reset();
			if (m_doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// Sets the start or end to the element and registers this connection with it once; an end
		/// moved from another element is taken off that one first.
		/// </summary>
		public void ConnectToElement(GraphElement element, bool start = true) {
			if (start) {
				if (m_start != null && m_start != element) m_start.RemoveOutput(this);
				var registered = m_start == element && element != null && m_registeredStart;
				m_start = element;
				m_registeredStart = element != null;
				if (element != null && !registered) element.AddOutput(this);
			}
			else {
				if (m_end != null && m_end != element) m_end.RemoveInput(this);
				var registered = m_end == element && element != null && m_registeredEnd;
				m_end = element;
				m_registeredEnd = element != null;
				if (element != null && !registered) element.AddInput(this);
			}
		}

		public void DisconnectElement(bool start) {
			if (start) {
				m_start?.RemoveOutput(this);
				m_start = null;
				m_registeredStart = false;
			}
			else {
				m_end?.RemoveInput(this);
				m_end = null;
				m_registeredEnd = false;
			}
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("label", m_label.Text);
			element.SetAttribute("color", ColorsUtils.ToNiceString(m_color));
			element.SetAttribute("thickness", m_thickness.ToString(CultureInfo.InvariantCulture));
			element.SetAttribute("min", m_label.Min.ToString(CultureInfo.InvariantCulture));
			element.SetAttribute("max", m_label.Max.ToString(CultureInfo.InvariantCulture));
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			if (element.HasAttribute("label")) m_label.Text = element.GetAttribute("label");
			if (element.HasAttribute("color")) m_color = ColorsUtils.GetColorFromString(element.GetAttribute("color"));
			if (element.HasAttribute("thickness")) m_thickness = int.Parse(element.GetAttribute("thickness"), CultureInfo.InvariantCulture);
			if (element.HasAttribute("min")) m_label.Min = double.Parse(element.GetAttribute("min"), CultureInfo.InvariantCulture);
			if (element.HasAttribute("max")) m_label.Max = double.Parse(element.GetAttribute("max"), CultureInfo.InvariantCulture);
		}

		protected override void InhibitedChangeForReal() {
			base.InhibitedChangeForReal();
			if (m_doEvents) OnChanged("element_change");
			(End as ResourceConnection)?.CheckInhibition(true);
			(End as StateConnection)?.CheckInhibition();
			(End as MachinationsNode)?.CheckInhibition();
		}
	}
}
