using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Passive node that pulls from its inputs when it fires and, once they are all satisfied,
	/// produces its resource on its outputs as a source does.
	/// </summary>
	public class Converter : Source {
		public Converter() {
			m_activationMode = ActivationMode.Passive;
		}

		public override NodeClass NodeClass { get => NodeClass.Converter; }

		public override void Fire() {
			SetFiring();
			Pull();
			LogSelf();
		}

		public override string ToMMString() {
			return GetMMWhen() + " " + GetMMAct() + " " + GetMMHow() + " converter " + GetMMName();
		}
	}
}
