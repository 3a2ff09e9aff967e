using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Ends the run with its caption when it fires or becomes active while the graph runs.
	/// </summary>
	public class EndCondition : MachinationsNode {
		public override NodeClass NodeClass { get => NodeClass.EndCondition; }

		public override void Fire() {
			base.Fire();
			EndGraph();
		}

		protected override void InhibitedChangeForReal() {
			base.InhibitedChangeForReal();
			if (!Inhibited) EndGraph();
		}

		void EndGraph() {
			var graph = m_graph as MachinationsGraph;
			if (graph != null && graph.Running) graph.End(Caption);
		}

		public override string ToMMString() {
			return "end " + GetMMName();
		}
	}
}
