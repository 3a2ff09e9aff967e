using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Holds a whole number kept between MinValue and MaxValue. An interactive register changes by
	/// the Interaction a click or a script set when it fires; otherwise its caption is a formula over
	/// its state inputs (a is the first, b the second, ...) that CalculateValue evaluates. Every
	/// change of the value is passed to its state outputs.
	/// </summary>
	public class Register : MachinationsNode {
		int m_value;
		int m_startValue;
		int m_valueStep;
		int m_minValue;
		int m_maxValue;
		int m_interaction;

		public Register() {
			m_valueStep = 1;
			m_minValue = int.MinValue;
			m_maxValue = int.MaxValue;
		}

		public override NodeClass NodeClass { get => NodeClass.Register; }

		public int Value {
			get { return m_value; }
			set { m_value = Math.Min(Math.Max(value, m_minValue), m_maxValue); }
		}

		/// <summary>
		/// Outside a run the register shows its start value.
		/// </summary>
		public int StartValue {
			get { return m_startValue; }
			set {
				m_startValue = value;
				if ((m_graph as MachinationsGraph)?.Running != true) Value = value;
			}
		}

		public int ValueStep {
			get { return m_valueStep; }
			set { m_valueStep = value; }
		}

		public int MinValue {
			get { return m_minValue; }
			set { m_minValue = value; }
		}

		public int MaxValue {
			get { return m_maxValue; }
			set { m_maxValue = value; }
		}

		/// <summary>
		/// Change that the next firing applies.
		/// </summary>
		public int Interaction {
			get { return m_interaction; }
			set { m_interaction = value; }
		}

		public override void Prepare(bool doEvents) {
			base.Prepare(doEvents);
			Value = m_startValue;
			m_interaction = 0;
		}

		public override void Fire() {
			base.Fire();
			if (ActivationMode == ActivationMode.Interactive) {
				SetValue(m_value + m_interaction);
				m_interaction = 0;
			}
			else CalculateValue();
		}

		public void CalculateValue() {
			if (ActivationMode == ActivationMode.Interactive) return;
			var postFix = MachinationsRegisterExpression.ToPostFix(Caption);
			if (!postFix.Any()) return;
			var values = m_inputs.OfType<StateConnection>()
				.Select(input => input.State.ToString(CultureInfo.InvariantCulture)).ToList();
			SetValue(Convert.ToInt32(Math.Round(MachinationsRegisterExpression.Evaluate(postFix, values))));
		}

		void SetValue(int value) {
			int previous = m_value;
			Value = value;
			if (m_value == previous) return;
			m_outputs.OfType<StateConnection>().ToList().ForEach(s => s.ChangeState(m_value - previous));
			if (m_doEvents) OnChanged("element_change");
		}

		public override void Stop() {
			Value = m_startValue;
			m_interaction = 0;
			base.Stop();
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("startValue", m_startValue.ToString());
			element.SetAttribute("valueStep", m_valueStep.ToString());
			element.SetAttribute("minValue", m_minValue.ToString());
			element.SetAttribute("maxValue", m_maxValue.ToString());
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			if (element.HasAttribute("startValue")) m_startValue = int.Parse(element.GetAttribute("startValue"));
			if (element.HasAttribute("valueStep")) m_valueStep = int.Parse(element.GetAttribute("valueStep"));
			if (element.HasAttribute("minValue")) m_minValue = int.Parse(element.GetAttribute("minValue"));
			if (element.HasAttribute("maxValue")) m_maxValue = int.Parse(element.GetAttribute("maxValue"));
			Value = m_startValue;
		}

		public override string ToMMString() {
			return GetMMWhen() + " register " + GetMMName();
		}
	}
}
