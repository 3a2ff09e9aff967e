using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Plays in the user's place: each firing runs the lines of its script (one instruction a line)
	/// in order until one acts. A deactivated player does nothing until another activates it.
	/// </summary>
	public class ArtificialPlayer : MachinationsNode {
		string m_script;
		List<APInstruction> m_instructions;
		readonly double[] m_pregeneratedRandom;
		bool m_active;
		int m_lastStep;

		public int ActionsExecuted;
		public int ActionsPerStep;

		public ArtificialPlayer() {
			m_script = "";
			m_activationMode = ActivationMode.Automatic;
			m_instructions = new List<APInstruction>();
			m_pregeneratedRandom = new double[10];
		}

		public override NodeClass NodeClass { get => NodeClass.ArtificialPlayer; }

		public string Script {
			get { return m_script; }
			set { m_script = value ?? ""; }
		}

		/// <summary>
		/// Ten random numbers drawn anew at each firing, the same for every line of the script.
		/// </summary>
		public double[] PregeneratedRandom {
			get { return m_pregeneratedRandom; }
		}

		public void Activate() {
			m_active = true;
		}

		public void Deactivate() {
			m_active = false;
		}

		public override void Prepare(bool doEvents) {
			base.Prepare(doEvents);
			m_instructions = m_script.Split('\n').Select(line => line.Trim()).Where(line => line != "")
				.Select(line => new APInstruction(this, line)).ToList();
			ActionsExecuted = 0;
			ActionsPerStep = 0;
			m_active = true;
		}

		public override void Fire() {
			base.Fire();
			if (!m_active) return;
			if (((MachinationsGraph) m_graph).Step != m_lastStep) ActionsPerStep = 0;
			m_lastStep = ((MachinationsGraph) m_graph).Step;
			for (int i = 0; i < m_pregeneratedRandom.Length; i++) m_pregeneratedRandom[i] = RandomUtils.NextDouble();
			if (m_instructions.Any(instruction => instruction.Activate())) {
				ActionsExecuted++;
				ActionsPerStep++;
			}
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("script", m_script);
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			m_script = element.GetAttribute("script");
		}

		public override string ToMMString() {
			return GetMMWhen() + " artificial player " + GetMMName();
		}
	}
}
