/*
 * A connection that carries a numeric state from its start, usually a pool's resource count or a
 * register's value, and turns changes of that state into effects on its end: label changes,
 * capacity or interval changes, condition checks that set Inhibited, or triggers that fire the
 * end. Prepare seeds the state, ChangeState and ChangeModifier move it, and the State setter
 * converts each change into steps. A trigger fires at most once between Update calls.
 */
using System;
using System.Windows.Media;
using System.Xml;
using Machinations.Description;
using Machinations.FromFlash.graph;
using Machinations.UserComponents;

namespace Machinations.FromFlash.machinations.model {
	public class StateConnection: MachinationsConnection {
		int m_state;
		/// <summary>
		/// Set by DoFire and cleared by Update.
		/// </summary>
		bool m_alreadyTriggered;
		bool m_forwardOnly;

		public StateConnection() {
			Label.Text = "+1";
			m_forwardOnly = false;
		}

		public override graph.ConnectionClass ConnectionClass { get => graph.ConnectionClass.StateConnection; }

		public int State {
			get { return m_state; }
			set {
				// A register end reads the start directly, so the assigned value is ignored: a
				// pool start gives its resource count, a register its value, anything else 0.
				if (End is Register) {
					if (Start is Pool) {
						value = ((Pool)Start).ResourceCount;
					}
					else if (Start is Register) value = ((Register)Start).Value;
					else value = 0;
				}
				var prev = m_state;
				var interval = Label.IntervalType == LabelType.FixedValue ? Label.Interval : 1;
				m_state = value;
				// One step per interval boundary crossed, by integer division: interval 3 and
				// state 2 to 7 give 7/3 - 2/3 = 2 steps.
				var step = m_state / interval - prev / interval;
				// The new state is kept even when a backward step is dropped.
				if (ForwardOnly && step < 0) return;
				if (Label.Type == LabelType.DynamicDice) {
					// One roll per step, each applied on its own; dice are forward-only, so step
					// is not negative here.
					for (int i = 0; i < step; i++) {
						Label.GenerateNewValue();
						SetState(Label.Value);
					}
				}
				else SetState(step * Label.Value);
			}
		}

		public bool ForwardOnly {
			// The effective flag; only the stored flag is saved.
			get { return m_forwardOnly || Label.Type == LabelType.DynamicDice; }
			set {
				if (m_forwardOnly == value) return;//Avoid redundant setting
				m_forwardOnly = value;
				UpdateDescription();
			}
		}

		public override void UpdateDescription() {
			// The forward-only slot shows its note whenever the effective flag is set.
			bool descVisible = m_forwardOnly || Label.Type == LabelType.DynamicDice;
			DescriptionChange(NodesDescription.ForwardOnlyOrder,
				descVisible ? NodesDescription.ForwardOnlyDescription : "");
			base.UpdateDescription();
		}

		protected void SetState(double changeValue) {
			switch(Label.Type) {
					case LabelType.ChangeMultiplier:
						(End as MachinationsConnection)?.Label.ModifyMultiplier(Convert.ToInt32(changeValue));
						break;
					case LabelType.ChangeCapacity:
						(End as Pool)?.ModifyCapacity(Convert.ToInt32(changeValue));
						break;
					case LabelType.ChangeInterval:
						if (End is MachinationsConnection) ((MachinationsConnection)End).Label.ModifyInterval(Convert.ToInt32(changeValue));
						break;
					case LabelType.CalculatedValue:
					case LabelType.FixedValue:
					case LabelType.ChangeValue:
					case LabelType.ChangeProbability:
					case LabelType.DynamicDice:
						if (End is MachinationsConnection) ((MachinationsConnection)End).Label.Modify(changeValue);
						else if (End is Register) ((Register)End).CalculateValue();
						else if (End is Pool) ((Pool)End).Modify(Convert.ToInt32(changeValue));
						else if (End is Gate) ((Gate)End).Modify(Convert.ToInt32(changeValue));
						else (End as Delay)?.Modify(Convert.ToInt32(changeValue));
						break;
					//States below are for condition edges only, obviously.
					case LabelType.EqualTo:
					case LabelType.NotEqualTo:
						// Conditions test the whole state, not the step, and inhibit the
						// connection when the test fails.
						Inhibited = !Label.CheckCondition(m_state);
						break;
					case LabelType.Less:
					case LabelType.Greater:
					case LabelType.LessOrEqual:
					case LabelType.GreaterOrEqual:
					case LabelType.Range:
						Inhibited = !Label.CheckCondition(m_state);
				break;
			}
		}

		/// <summary>
		/// Acts only for a trigger label or a gate start, and only once until the next Update.
		/// </summary>
		public void Fire() {
			if ((Label.Type == LabelType.Trigger || Start is Gate) && !m_alreadyTriggered)
			{
				DoFire();
			}
			
		}

		public void ReverseFire() {
			if (Label.Type == LabelType.ReverseTrigger && !m_alreadyTriggered) {
				DoFire();
			}
		}

		public override void Update(double time) {
			m_alreadyTriggered = false;
			base.Update(time);
		}

		public override void Prepare(bool doEvents) {
			base.Prepare(doEvents);
			m_state = 0;
			var pool = Start as Pool;
			if (pool != null) {
				m_state = pool.ResourceCount;
				// With color coding on and a color that differs from the pool's, only resources of
				// this connection's color count.
				if (((MachinationsGraph)m_graph).ColorCoding) {
					if (this.Color != pool.Color) {
						m_state = pool.ResourceColorCount(this.Color);
					}
				}
			}
			if (Start is Register) m_state = ((Register)Start).Value;
			// The zero change runs the condition checks and CheckInhibition, so inhibition matches
			// the seeded state.
			ChangeState(0);
		}

		public void ChangeState(int delta) {
			State = m_state + delta;
			CheckInhibition();
		}

		public void ChangeModifier(double delta) {
			if (Start is Pool) {
				// Convert.ToInt32 rounds half to even: 5 resources and delta 0.5 give 2.5, so 2 is
				// added to the state and passed to the end.
				int change = Convert.ToInt32((Start as Pool).ResourceCount * delta);
				m_state += change;
				int interval = 1;
				if (Label.IntervalType == LabelType.FixedValue) {
					interval = Label.Interval;
				}
				if (End is MachinationsConnection && interval != 1) ((MachinationsConnection)End).Label.Modify(change);
				else if (End is MachinationsConnection) (End as MachinationsConnection).Label.Modify(change);
				else if (End is Pool) (End as Pool)?.Modify(change);
				else if (End is Gate) (End as Gate)?.Modify(change);
				else if (End is Register) {
					// The setter re-reads the start for a register end before the register
					// recalculates.
					State = m_state;
					(End as Register).CalculateValue();
				}
			}
		}

		public void ResetState() {
			if (Start is Pool) {
				State = (Start as Pool).Resources.Count;
			} else if (Start is Register) {
				// The state is zeroed and the end label reset first, so the following assignment
				// counts all steps from zero.
				m_state = 0;
				if (End is MachinationsConnection) (End as MachinationsConnection).Label.Reset();
				State = (Start as Register).Value;
			}
		}

		/// <summary>
		/// Puts back a recorded state without applying it to the end.
		/// </summary>
		public void RestoreState(int state) {
			m_state = state;
		}

		public bool IsSetter() {
			switch(Label.Type) {
				case LabelType.CalculatedValue:
				case LabelType.FixedValue:
				case LabelType.ChangeValue:
				case LabelType.ChangeInterval:
				case LabelType.ChangeProbability:
					return true;
				default:
					return false;
			}
		}

		public bool IsActivator() {
			return Label.IsCondition();
		}

		public void CheckInhibition() {
			// Triggers and gate starts copy their start node's inhibition; other connections keep
			// their own.
			if (Start is MachinationsNode && (Label.Type == LabelType.Trigger || Start is Gate)) {
				Inhibited = (Start as MachinationsNode).Inhibited;
			}
		}

		public override string ToMMString() {
			// Edges into connections and change-value labels give no text; a trigger is written as
			// "*".
			if (End is GraphConnection) return "";
			var type = Label.Type.ToString();
			switch (Label.Type) {
				case LabelType.ChangeValue:
					return "";
				case LabelType.Trigger:
					type = "*";
					break;
			}
			return GetMMName() + ": " + Start?.GetMMName() + " ." + type + ".> " + End?.GetMMName();
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			// The stored flag is saved, not the one forced by dice.
			element.SetAttribute("forwardOnly", m_forwardOnly.ToString());
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			// Without the attribute the constructor's false stays.
			if (element.HasAttribute("forwardOnly")) m_forwardOnly = bool.Parse(element.GetAttribute("forwardOnly"));
		}

		void DoFire() {
			m_alreadyTriggered = true;
			// An EndCondition end fires even when inhibited.
			if (End is MachinationsNode && (!((MachinationsNode)End).Inhibited || End is EndCondition)) ((MachinationsNode)End).Fire();
			if (End is ResourceConnection) ((ResourceConnection)End).Fire();
			if (End is CardInstance) ((CardInstance)End).TakeCard();
			// Three quarters of the fire interval, at most 0.5: an interval of 0.4 gives 0.3, an
			// interval of 1 gives 0.5.
			Firing = Math.Min(((MachinationsGraph)m_graph).FireInterval * 0.75, 0.5);
			if (DoEvents) OnChanged("element_change");
		}
	}
}
