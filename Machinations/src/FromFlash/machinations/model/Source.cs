/*
 * A node that creates resources. Firing satisfies it at once: each uninhibited resource output is
 * told to produce with the node's color and resource color, and each state output is fired.
 * Automatic activation is the default, and the resource color is saved as an attribute.
 */
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	public class Source : MachinationsNode {
		protected Color m_resourceColor;

		public Source() {
			m_resourceColor = ColorsUtils.InitColor;
			m_activationMode = ActivationMode.Automatic;
		}

		public Color ResourceColor {
			get { return m_resourceColor; }
			set { m_resourceColor = value; }
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("resourceColor", ColorsUtils.ToNiceString(m_resourceColor));
			return element;
		}

		public override NodeClass NodeClass { get => NodeClass.Source; }

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			m_resourceColor = ColorsUtils.GetColorFromString(element.GetAttribute("resourceColor"));
		}

		public override void Fire() {
			base.Fire();
			Satisfy();
		}

		public override void CheckInhibition() {
			base.CheckInhibition();
		}

		public override void Satisfy() {
			m_outputs.ForEach(output => {
				var flow = output as ResourceConnection;
				if (flow != null && !flow.Inhibited) flow.Produce(Color, ResourceColor);
				(output as StateConnection)?.Fire();
			});
			// Base satisfaction runs only after all outputs have been served.
			base.Satisfy();
		}

		public override string ToMMString() {
			return GetMMWhen() + " " + GetMMAct() + " " + GetMMHow() + " source " + GetMMName();
		}
	}
}
