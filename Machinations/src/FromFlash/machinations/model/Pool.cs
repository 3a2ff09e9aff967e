using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Machinations.Description;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Passive node that holds resources. Firing pulls from its inputs or pushes to its outputs by
	/// its pull mode; every resource that arrives or leaves changes the state of its state outputs.
	/// A run starts from, and a stop goes back to, the starting resources.
	/// </summary>
	public class Pool : Source {
		List<Resource> m_resources;
		int m_shortage;
		int m_startingResources;
		int m_capacity;
		int m_capacityModifier;
		bool m_isTurnPool;
		int m_turnPoolMode;
		bool m_fireTwice;

		public Pool() {
			m_activationMode = ActivationMode.Passive;
			m_resources = new List<Resource>();
			m_capacity = -1;
		}

		public override NodeClass NodeClass { get => NodeClass.Pool; }

		public List<Resource> Resources {
			get { return m_resources; }
			set { m_resources = value; }
		}

		public int ResourceCount {
			get { return m_resources.Count; }
		}

		/// <summary>
		/// How many resources the last pull from this pool lacked; cleared when a resource arrives.
		/// </summary>
		public int Shotage {
			get { return m_shortage; }
			set { m_shortage = value; }
		}

		/// <summary>
		/// Outside a run the pool holds its starting resources.
		/// </summary>
		public int StartingResources {
			get { return m_startingResources; }
			set {
				m_startingResources = value;
				if ((m_graph as MachinationsGraph)?.Running != true) ResetResources();
			}
		}

		/// <summary>
		/// -1 means no limit.
		/// </summary>
		public int Capacity {
			get { return m_capacity; }
			set {
				m_capacity = value;
				OnChanged("element_change");
			}
		}

		public bool IsTurnPool {
			get { return m_isTurnPool; }
			set {
				if (m_isTurnPool == value) return;
				m_isTurnPool = value;
				var graph = m_graph as MachinationsGraph;
				if (graph != null) {
					if (value) graph.TurnPools.Add(this);
					else graph.TurnPools.Remove(this);
				}
				UpdateDescription();
			}
		}

		/// <summary>
		/// 0: the turn pool enables its elements while it holds resources; 1: while it is empty.
		/// </summary>
		public int TurnPoolMode {
			get { return m_turnPoolMode; }
			set {
				m_turnPoolMode = value;
				UpdateDescription();
			}
		}

		public bool FireTwice {
			get { return m_fireTwice; }
			set {
				m_fireTwice = value;
				UpdateDescription();
			}
		}

		public bool TurnPoolEnabled() {
			return m_turnPoolMode == 0 ? ResourceCount > 0 : ResourceCount == 0;
		}

		public int ResourceColorCount(Color color) {
			return m_resources.Count(r => r.Color == color);
		}

		/// <summary>
		/// A state connection adds delta resources of the pool's resource colour, or takes them.
		/// </summary>
		public void Modify(int delta) {
			for (int i = 0; i < delta; i++) AddResource(m_resourceColor);
			for (int i = 0; i < -delta && m_resources.Any(); i++) RemoveResource(m_resources.Last());
		}

		public void ModifyCapacity(int delta) {
			m_capacityModifier += delta;
		}

		public override void UpdateDescription() {
			DescriptionChange(NodesDescription.IsPoolTurnOrder, NodesDescription.TurnPoolDescription[
				!m_isTurnPool ? TurnPoolType.None : m_turnPoolMode == 0 ? TurnPoolType.Normal : TurnPoolType.Inverse]);
			DescriptionChange(NodesDescription.CanFireTwiceOrder, m_fireTwice ? NodesDescription.FireTwice : "");
			base.UpdateDescription();
		}

		public override void Fire() {
			SetFiring();
			LogSelf();
			if (PullMode == PullMode.PushAny || PullMode == PullMode.PushAll) Push();
			else Pull();
		}

		/// <summary>
		/// Sends each active resource output its label's amount; push all sends nothing unless
		/// every output can have all of it.
		/// </summary>
		void Push() {
			var flows = m_outputs.OfType<ResourceConnection>().Where(c => !c.Inhibited).ToList();
			var amounts = flows.Select(f => f.NextAmount()).ToList();
			if (PullMode == PullMode.PushAll && amounts.Sum() > ResourceCount) {
				m_outputs.OfType<StateConnection>().ToList().ForEach(s => s.ReverseFire());
				return;
			}
			for (int i = 0; i < flows.Count; i++) {
				int given = Give(flows[i], amounts[i]);
				if (given > 0) flows[i].RequestQueue.Add(given);
			}
			Satisfy();
		}

		/// <summary>
		/// Puts up to amount resources on the way along flow (under colour coding only those of the
		/// flow's colour) and returns how many it gave.
		/// </summary>
		public int Give(ResourceConnection flow, int amount) {
			var colorCoding = (m_graph as MachinationsGraph)?.ColorCoding == true && flow.Color != Color;
			var given = m_resources.Where(r => !colorCoding || r.Color == flow.Color).Take(amount).ToList();
			given.ForEach(r => {
				RemoveResource(r);
				flow.Resources.Add(new Resource(r.Color, 0));
			});
			m_shortage = amount - given.Count;
			return given.Count;
		}

		public override void ReceiveResource(Color color, ResourceConnection flow) {
			int capacity = m_capacity < 0 ? -1 : m_capacity + m_capacityModifier;
			if (capacity < 0 || ResourceCount < capacity) {
				m_shortage = 0;
				AddResource(color);
			}
			base.ReceiveResource(color, flow);
		}

		public void AddResource(Color color) {
			m_resources.Add(new Resource(color, 0));
			ResourcesChanged(color, 1);
		}

		void RemoveResource(Resource resource) {
			m_resources.Remove(resource);
			ResourcesChanged(resource.Color, -1);
		}

		void ResourcesChanged(Color color, int delta) {
			var colorCoding = (m_graph as MachinationsGraph)?.ColorCoding == true;
			m_outputs.OfType<StateConnection>().ToList().ForEach(s => {
				if (!colorCoding || s.Color == Color || s.Color == color) s.ChangeState(delta);
			});
			CheckInhibition();
			if (m_doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// Fires its triggers; a pool produces nothing.
		/// </summary>
		public override void Satisfy() {
			m_outputs.OfType<StateConnection>().ToList().ForEach(s => s.Fire());
			CheckInhibition();
		}

		/// <summary>
		/// A deleted pool is no turn pool of the graph or of any element any more.
		/// </summary>
		public override void Dispose() {
			(m_graph as MachinationsGraph)?.TurnPools.Remove(this);
			m_graph?.Elements.ForEach(element => {
				if (element.TurnPools.Remove(this)) element.UpdateDescription();
			});
			base.Dispose();
		}

		public override void Stop() {
			m_shortage = 0;
			m_capacityModifier = 0;
			ResetResources();
			base.Stop();
		}

		void ResetResources() {
			m_resources = Enumerable.Range(0, m_startingResources).Select(i => new Resource(m_resourceColor, 0)).ToList();
			OnChanged("element_change");
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null) {
			element = base.GenerateXml(document, element);
			element.SetAttribute("startingResources", m_startingResources.ToString());
			element.SetAttribute("capacity", m_capacity.ToString());
			element.SetAttribute("isTurnPool", m_isTurnPool.ToString());
			element.SetAttribute("turnPoolIsNormal", m_turnPoolMode.ToString());
			element.SetAttribute("fireTwice", m_fireTwice.ToString());
			return element;
		}

		public override void ReadXml(XmlElement element) {
			base.ReadXml(element);
			if (element.HasAttribute("startingResources")) m_startingResources = int.Parse(element.GetAttribute("startingResources"));
			if (element.HasAttribute("capacity")) m_capacity = int.Parse(element.GetAttribute("capacity"));
			if (element.HasAttribute("isTurnPool")) m_isTurnPool = bool.Parse(element.GetAttribute("isTurnPool"));
			if (element.HasAttribute("turnPoolIsNormal")) m_turnPoolMode = int.Parse(element.GetAttribute("turnPoolIsNormal"));
			if (element.HasAttribute("fireTwice")) m_fireTwice = bool.Parse(element.GetAttribute("fireTwice"));
			ResetResources();
			UpdateDescription();
		}

		public override string ToString() {
			return Caption;
		}

		public override string ToMMString() {
			return GetMMWhen() + " " + GetMMAct() + " " + GetMMHow() + " pool " + GetMMName() + " at " + m_startingResources;
		}
	}
}
