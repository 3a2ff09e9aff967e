/*
 * A source that, with at least two resource inputs and two resource outputs, passes each received
 * resource to the output whose color matches the incoming flow. With fewer it behaves as its base.
 * Firing pulls rather than produces, and it does nothing while any state input is inhibited.
 */
using System.Windows.Media;

namespace Machinations.FromFlash.machinations.model {
	public class Trader : Source {
		bool m_actAsConverter;

		public Trader() {
			m_activationMode = ActivationMode.Passive;
		}

		public override graph.NodeClass NodeClass { get => graph.NodeClass.Trader; }
		
		public override void Fire() {
			for (int i = 0; i < m_inputs.Count; i++) {
				if (m_inputs[i] is StateConnection && ((StateConnection)m_inputs[i]).Inhibited) return;
			}
			SetFiring();
			Pull();
			LogSelf();
		}

		public override void Prepare(bool doEvents) {
			base.Prepare(doEvents);
			// Two inputs and one output make it a converter.
			m_actAsConverter = ResourceOutputCount < 2 || ResourceInputCount < 2;
		}

		public override void ReceiveResource(Color color, ResourceConnection flow) {
			if (m_actAsConverter) {
				base.ReceiveResource(color, flow);
			}
			else {
				for (int i = 0; i < m_outputs.Count; i++) {
					// Only the first matching output receives the resource.
					if (m_outputs[i] is ResourceConnection && ((ResourceConnection)m_outputs[i]).Color == flow.Color) {
						((ResourceConnection)m_outputs[i]).Resources.Add(new Resource(color, 0));
						break;
					}
				}
				
				// Satisfy runs once CheckInputs reports the inputs met.
				if (CheckInputs()) {
					Satisfy();
				}
			}
		}

		public override void Satisfy() {
			if (m_actAsConverter)
			{
				base.Satisfy();
			}
			else
			{
				CheckInhibition();
			}
			// In converter mode base.Satisfy has already fired the state outputs; firing them
			// again in the same update does nothing, because of the once-per-update guard.
			if (!Inhibited) {
				foreach (graph.GraphConnection output in m_outputs) {
					if (output is StateConnection) ((StateConnection)output).Fire();
				}
			}
		}
	}
}
