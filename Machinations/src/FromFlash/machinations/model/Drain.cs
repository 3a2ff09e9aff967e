using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Pulls from its inputs when it fires; what arrives is gone.
	/// </summary>
	public class Drain : MachinationsNode {
		public override NodeClass NodeClass { get => NodeClass.Drain; }

		public override void Fire() {
			base.Fire();
			Pull();
		}

		public override void Satisfy() {
			m_outputs.ForEach(output => (output as StateConnection)?.Fire());
			base.Satisfy();
		}

		public override string ToMMString() {
			return GetMMWhen() + " " + GetMMAct() + " " + GetMMHow() + " drain " + GetMMName();
		}
	}
}
