using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// Connection along which resources move. Each pull or produce queues a request of the amount
	/// its label gives; resources on the way wait in Resources until the graph moves them, and each
	/// one that arrives counts in Delivered and is handed to the end's ReceiveResource. A resource
	/// that arrives with no request open counts as a request of one.
	/// </summary>
	public class ResourceConnection : MachinationsConnection {
		List<Resource> m_resources;
		readonly List<int> m_requestQueue;
		int m_delivered;

		public ResourceConnection() {
			m_resources = new List<Resource>();
			m_requestQueue = new List<int>();
			Label.Text = "";
		}

		public override graph.ConnectionClass ConnectionClass { get => graph.ConnectionClass.ResourceConnection; }

		/// <summary>
		/// Resources on the way along this connection.
		/// </summary>
		public List<Resource> Resources {
			get { return m_resources; }
		}

		public List<int> RequestQueue {
			get { return m_requestQueue; }
		}

		public int Delivered {
			get { return m_delivered; }
			set { m_delivered = value; }
		}

		/// <summary>
		/// Requests the label's amount, of which actual (delivered or on the way) is already
		/// covered, and takes the rest from the start: a pool gives what it holds, a source makes
		/// it. False when the start could not give all of it; unless the end pulls all, the request
		/// then shrinks to what was given, so the next firing asks anew.
		/// </summary>
		public bool Pull(int actual) {
			if (m_requestQueue.Count == 0) m_requestQueue.Add(NextAmount());
			int need = m_requestQueue[0] - actual;
			if (need <= 0) return true;
			Firing = Math.Min(FireInterval * 0.75, 0.5);
			var pool = Start as Pool;
			int given = pool?.Give(this, need) ?? 0;
			var source = Start as Source;
			if (source != null && source.NodeClass == graph.NodeClass.Source && !source.Inhibited) {
				for (int i = 0; i < need; i++) m_resources.Add(new Resource(ResourceColor(source.Color, source.ResourceColor), 0));
				return true;
			}
			if ((End as MachinationsNode)?.PullMode != PullMode.PullAll) m_requestQueue[0] = actual + given;
			return given == need;
		}

		/// <summary>
		/// Gives what is on the way back to a pool at the start and drops the open requests;
		/// clearDelivered forgets what has arrived too.
		/// </summary>
		public void UndoPull(bool clearDelivered) {
			var pool = Start as Pool;
			m_resources.ForEach(r => pool?.AddResource(r.Color));
			m_resources.Clear();
			m_requestQueue.Clear();
			if (clearDelivered) m_delivered = 0;
		}

		/// <summary>
		/// Sends the label's amount from the start. Under colour coding a connection whose colour
		/// differs from the node's carries resources of its own colour.
		/// </summary>
		public void Produce(Color nodeColor, Color resourceColor) {
			int amount = NextAmount();
			if (amount <= 0) return;
			m_requestQueue.Add(amount);
			var color = ResourceColor(nodeColor, resourceColor);
			for (int i = 0; i < amount; i++) m_resources.Add(new Resource(color, 0));
			Firing = Math.Min(FireInterval * 0.75, 0.5);
			if (m_doEvents) OnChanged("element_change");
		}

		/// <summary>
		/// A trigger aimed at this connection makes it pull once.
		/// </summary>
		public void Fire() {
			if (!Inhibited) Pull(m_delivered + m_resources.Count);
		}

		/// <summary>
		/// Active while its start node is and no state connection into it (a trigger aside) is
		/// inhibited; checkEnd checks the end node again afterwards.
		/// </summary>
		public void CheckInhibition(bool checkEnd) {
			Inhibited = (Start as MachinationsNode)?.Inhibited == true
			            || m_inputs.OfType<StateConnection>().Any(s => s.Label.Type != LabelType.Trigger && s.Inhibited);
			if (checkEnd) (End as MachinationsNode)?.CheckInhibition();
		}

		/// <summary>
		/// Hands every resource on the way to the end; false when there was none.
		/// </summary>
		public bool Deliver() {
			if (!m_resources.Any()) return false;
			var arrived = m_resources;
			m_resources = new List<Resource>();
			arrived.ForEach(resource => {
				if (m_requestQueue.Count == 0) m_requestQueue.Add(1);
				m_delivered++;
				(End as MachinationsNode)?.ReceiveResource(resource.Color, this);
			});
			if (m_doEvents) OnChanged("element_change");
			return true;
		}

		public override void Prepare(bool doEvents) {
			base.Prepare(doEvents);
			m_resources.Clear();
			m_requestQueue.Clear();
			m_delivered = 0;
		}

		public override void Stop() {
			m_resources.Clear();
			m_requestQueue.Clear();
			m_delivered = 0;
			base.Stop();
		}

		public override string ToMMString() {
			return GetMMName() + ": " + Start?.GetMMName() + " -" + Label.Text + "-> " + End?.GetMMName();
		}

		double FireInterval {
			get { return (m_graph as MachinationsGraph)?.FireInterval ?? 1; }
		}

		Color ResourceColor(Color nodeColor, Color resourceColor) {
			return (m_graph as MachinationsGraph)?.ColorCoding == true && Color != nodeColor ? Color : resourceColor;
		}

		/// <summary>
		/// The whole number of resources one firing moves; a probability label moves one resource
		/// with that chance.
		/// </summary>
		public int NextAmount() {
			Label.GenerateNewValue();
			if (Label.Type == LabelType.Probability) return RandomUtils.NextDouble() * 100 < Label.Value ? 1 : 0;
			return Math.Max(0, (int) Math.Round(Label.Value));
		}
	}
}
