using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Holds each resource it receives for as many turns as the label of its first resource output
	/// gives (plus what state connections added), then passes it on along that output. A "normal"
	/// delay counts all it holds down together; a "queue" counts only the first one down, so it
	/// lets one through at a time. Position holds the turns that remain.
	/// </summary>
	public class Delay : MachinationsNode {
		List<Resource> m_resources;
		string m_delayType;
		int m_modifier;

		public Delay() {
			m_resources = new List<Resource>();
			m_delayType = "normal";
		}

		public override NodeClass NodeClass { get => NodeClass.Delay; }

		public List<Resource> Resources {
			get { return m_resources; }
			set { m_resources = value; }
		}

		public string DelayType {
			get { return m_delayType; }
			set {
				m_delayType = value;
				OnChanged("element_change");
			}
		}

		public void Modify(int delta) {
			m_modifier += delta;
		}

		ResourceConnection Output {
			get { return m_outputs.OfType<ResourceConnection>().FirstOrDefault(); }
		}

		public override void Fire() {
			base.Fire();
			Pull();
		}

		public override void ReceiveResource(Color color, ResourceConnection flow) {
			base.ReceiveResource(color, flow);
			var output = Output;
			double time = output == null ? 0 : output.NextAmount() + m_modifier;
			m_resources.Add(new Resource(color, time));
			if (time <= 0) Release();
			if (m_doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// Each turn the held resources count down by one turn.
		/// </summary>
		public override void AutoFire() {
			base.AutoFire();
			if (!m_resources.Any()) return;
			int counting = m_delayType == "queue" ? 1 : m_resources.Count;
			m_resources = m_resources.Select((r, i) => i < counting ? new Resource(r.Color, r.Position - 1) : r).ToList();
			Release();
			if (m_doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// Passes on the resources whose time is up while the output is active; a queue only from
		/// its head.
		/// </summary>
		void Release() {
			var output = Output;
			if (output == null || output.Inhibited) return;
			var ready = m_delayType == "queue"
				? m_resources.TakeWhile(r => r.Position <= 0).ToList()
				: m_resources.Where(r => r.Position <= 0).ToList();
			ready.ForEach(r => {
				m_resources.Remove(r);
				output.Resources.Add(new Resource(r.Color, 0));
			});
			if (ready.Any()) m_outputs.ForEach(o => (o as StateConnection)?.Fire());
		}

		public override void Stop() {
			m_resources.Clear();
			m_modifier = 0;
			base.Stop();
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("delayType", m_delayType);
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			if (element.HasAttribute("delayType")) m_delayType = element.GetAttribute("delayType");
		}

		public override string ToMMString() {
			return GetMMWhen() + " delay " + GetMMName();
		}
	}
}
