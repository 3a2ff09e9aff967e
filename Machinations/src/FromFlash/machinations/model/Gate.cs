using System.Linq;
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Passes each resource it receives to one of its outputs; a state output chosen instead fires.
	/// Deterministic gates share resources out by the outputs' whole-number labels taken as
	/// weights, in turn. The other gate types choose at random: by the outputs' percentages (what is
	/// left over is lost), else by their weights. Outputs with condition labels take the resource
	/// when the gate's value meets them: for a deterministic gate the number of resources it has
	/// passed plus what state connections added, for the others a value drawn from the graph's
	/// setting of the same name (Dice, Skill, Strategy, Multiplayer), read as a label.
	/// </summary>
	public class Gate : MachinationsNode {
		GateMode m_gateType;
		int m_passed;
		int m_modifier;

		public Gate() {
			m_gateType = GateMode.Deterministic;
		}

		public override NodeClass NodeClass { get => NodeClass.Gate; }

		public GateMode GateType {
			get { return m_gateType; }
			set {
				m_gateType = value;
				OnChanged("element_change");
			}
		}

		public void Modify(int delta) {
			m_modifier += delta;
		}

		public override void Fire() {
			base.Fire();
			if (m_inputs.OfType<ResourceConnection>().Any()) Pull();
			else Pass(null);
		}

		public override void ReceiveResource(Color color, ResourceConnection flow) {
			base.ReceiveResource(color, flow);
			Pass(color);
		}

		/// <summary>
		/// Sends one resource of the colour (none for a gate fired without inputs) to the chosen
		/// output, or fires it when it is a state connection.
		/// </summary>
		void Pass(Color? color) {
			var chosen = ChooseOutput();
			m_passed++;
			if (chosen is StateConnection) ((StateConnection) chosen).Fire();
			else if (chosen is ResourceConnection && color.HasValue)
				((ResourceConnection) chosen).Resources.Add(new Resource(color.Value, 0));
		}

		MachinationsConnection ChooseOutput() {
			var outputs = m_outputs.OfType<MachinationsConnection>().Where(o => !o.Inhibited).ToList();
			var conditional = outputs.Where(o => o.Label.IsCondition()).ToList();
			if (conditional.Any()) {
				int value = m_gateType == GateMode.Deterministic ? m_passed + m_modifier : DrawValue();
				return conditional.FirstOrDefault(o => o.Label.CheckCondition(value));
			}
			var weights = outputs.Select(o => o.Label.Value).ToList();
			double position;
			if (m_gateType == GateMode.Deterministic) {
				double total = weights.Sum();
				if (total <= 0) return null;
				position = m_passed % total;
			}
			else if (outputs.Any(o => o.Label.Type == LabelType.Probability)) position = RandomUtils.NextDouble() * 100;
			else position = RandomUtils.NextDouble() * weights.Sum();
			for (int i = 0; i < outputs.Count; i++) {
				if (position < weights[i]) return outputs[i];
				position -= weights[i];
			}
			return null;
		}

		int DrawValue() {
			var graph = m_graph as MachinationsGraph;
			string setting;
			switch (m_gateType) {
				case GateMode.Skill:
					setting = graph?.Skill;
					break;
				case GateMode.Strategy:
					setting = graph?.Strategy;
					break;
				case GateMode.Multiplayer:
					setting = graph?.Multiplayer;
					break;
				default:
					setting = graph?.Dice;
					break;
			}
			var label = new ConnectionLabel { Text = setting };
			label.GenerateNewValue();
			return (int) System.Math.Round(label.Value);
		}

		public override void Stop() {
			m_passed = 0;
			m_modifier = 0;
			base.Stop();
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("gateType", m_gateType.ToString());
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			if (element.HasAttribute("gateType"))
				m_gateType = (GateMode) System.Enum.Parse(typeof(GateMode), element.GetAttribute("gateType"), true);
		}

		public override string ToMMString() {
			return GetMMWhen() + " gate " + GetMMName();
		}
	}
}
