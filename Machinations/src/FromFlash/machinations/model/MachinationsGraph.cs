using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.Log;

namespace Machinations.FromFlash.machinations.model {
	/// <summary>
	/// The diagram: its elements, its settings and its run. A turn fires the automatic nodes, moves
	/// resources until all that the turn sent has arrived and ends with FinishTurn, which applies the
	/// inhibition changes of the turn. The timer runs turns in asynchronous and synchronous mode; in
	/// turn-based mode a turn ends when the clicks reach ActionsPerTurn or by the step buttons.
	/// </summary>
	public class MachinationsGraph : Graph {
		/// <summary>
		/// Moving stops after this many rounds, so a cycle of gates cannot pass resources forever.
		/// </summary>
		const int MaxMoveRounds = 1000;

		readonly ObservableCollection<Pool> m_turnPools = new ObservableCollection<Pool>();
		readonly HashSet<GraphElement> m_waitingForEvents = new HashSet<GraphElement>();
		bool m_running;
		int m_step;
		bool m_ended;
		string m_endCondition;
		bool m_canDoEvents = true;
		bool m_inTurn;
		int m_width;
		int m_height;

		public event Action StepChanged;
		public event Action TurnFinished;
		public event Action EndChanged;
		public event Action SizeChanged;
		public event Action GraphLoaded;
		public event Action CardsChange;

		#region settings

		public string Name { get; set; }
		public string Author { get; set; }
		public TimeMode TimeMode { get; set; }
		public DistributionMode DistributionMode { get; set; }
		public double FireInterval { get; set; }
		public int ActionsPerTurn { get; set; }
		public bool ColorCoding { get; set; }
		public bool CanSkipTurn { get; set; }
		public string Dice { get; set; }
		public string Skill { get; set; }
		public string Multiplayer { get; set; }
		public string Strategy { get; set; }

		public int Width {
			get { return m_width; }
			set {
				if (m_width == value) return;
				m_width = value;
				SizeChanged?.Invoke();
			}
		}

		public int Height {
			get { return m_height; }
			set {
				if (m_height == value) return;
				m_height = value;
				SizeChanged?.Invoke();
			}
		}

		#endregion

		#region run state

		public ObservableCollection<Pool> TurnPools {
			get { return m_turnPools; }
		}

		public ILog Log { get; set; }

		public bool DoEvents { get; set; }

		public int ActionsThisTurn { get; set; }

		/// <summary>
		/// Only while this is true does setting an element's Inhibited take effect at once.
		/// </summary>
		public bool InhibitionChange { get; set; }

		/// <summary>
		/// While false, elements that change wait here; setting it back raises each one's change
		/// once.
		/// </summary>
		public bool CanDoEvents {
			get { return m_canDoEvents; }
			set {
				m_canDoEvents = value;
				if (!value) return;
				var waiting = m_waitingForEvents.ToList();
				m_waitingForEvents.Clear();
				waiting.ForEach(element => element.OnChanged("element_change"));
			}
		}

		public HashSet<GraphElement> WaitingForEvents {
			get { return m_waitingForEvents; }
		}

		public int Step {
			get { return m_step; }
			set {
				m_step = value;
				if (Log != null) Log.Step = value;
				StepChanged?.Invoke();
			}
		}

		public bool Ended {
			get { return m_ended; }
			set {
				if (m_ended == value) return;
				m_ended = value;
				EndChanged?.Invoke();
			}
		}

		public string EndCondition {
			get { return m_endCondition; }
			set {
				if (m_endCondition == value) return;
				m_endCondition = value;
				EndChanged?.Invoke();
			}
		}

		/// <summary>
		/// Starting unzips every component schema, prepares every element, applies the inhibition
		/// this gives and fires the OnStart nodes. Stopping stops every node and connection and zips
		/// the schemas in the reverse order.
		/// </summary>
		public bool Running {
			get { return m_running; }
			set {
				if (m_running == value) return;
				m_running = value;
				if (value) Start();
				else Stop();
			}
		}

		#endregion

		void Start() {
			Ended = false;
			EndCondition = null;
			ActionsThisTurn = 0;
			UserComponents.ToList().ForEach(uc => uc.UnZip());
			m_elements.OfType<IPreparable>().ToList().ForEach(element => element.Prepare(DoEvents));
			InhibitionChange = true;
			m_elements.OfType<MachinationsNode>().ToList().ForEach(node => node.CheckInhibition());
			ApplyInhibition();
			Nodes.Where(node => node.ActivationMode == ActivationMode.OnStart).ToList().ForEach(node => node.Fire());
			MoveResources();
			FinishTurn();
		}

		void Stop() {
			m_elements.ToList().ForEach(element => {
				(element as MachinationsNode)?.Stop();
				(element as MachinationsConnection)?.Stop();
			});
			InhibitionChange = true;
			m_elements.ToList().ForEach(element => element.Inhibited = false);
			InhibitionChange = false;
			Enumerable.Reverse(UserComponents).ToList().ForEach(uc => uc.Zip());
			Ended = false;
			EndCondition = null;
		}

		public void End(string condition) {
			EndCondition = condition;
			Ended = true;
		}

		#region turns

		IEnumerable<MachinationsNode> Nodes {
			get { return m_elements.OfType<MachinationsNode>(); }
		}

		/// <summary>
		/// A turn of the timer or of a step button: nothing once the graph has ended. Every turn
		/// starts with no actions counted.
		/// </summary>
		public void OneTurnWithoutUserActions() {
			if (m_ended) return;
			ActionsThisTurn = 0;
			m_inTurn = true;
			Step = m_step + 1;
			m_elements.ToList().ForEach(element => {
				(element as MachinationsNode)?.Update(FireInterval);
				(element as MachinationsConnection)?.Update(FireInterval);
			});
			Nodes.ToList().ForEach(node => node.AutoFire());
			MoveResources();
			m_inTurn = false;
			FinishTurn();
		}

		/// <summary>
		/// A turn that ends the actions of the turn.
		/// </summary>
		public void OneTurn() {
			OneTurnWithoutUserActions();
		}

		public void MoreTurns(int turns) {
			for (int i = 0; i < turns; i++) OneTurn();
		}

		/// <summary>
		/// After a click: what the click sent arrives, and in turn-based mode the turn ends once the
		/// actions reach ActionsPerTurn. Inside a turn (a script's click) the turn does this itself.
		/// </summary>
		public void Update(int actions, bool userAction) {
			if (m_inTurn) return;
			MoveResources();
			// The click is handled, so a further click fires its triggers again.
			m_elements.OfType<StateConnection>().ToList().ForEach(connection => connection.Update(0));
			if (userAction && TimeMode == TimeMode.TurnBased && ActionsPerTurn > 0 && ActionsThisTurn >= ActionsPerTurn)
				OneTurn();
		}

		/// <summary>
		/// Applies the inhibition changes of the turn, then raises CardsChange and TurnFinished.
		/// </summary>
		public void FinishTurn() {
			if (m_inTurn) return;
			InhibitionChange = true;
			ApplyInhibition();
			CardsChange?.Invoke();
			TurnFinished?.Invoke();
		}

		/// <summary>
		/// Applies every element's pending inhibition and its turn pools, then ends the inhibition
		/// phase.
		/// </summary>
		void ApplyInhibition() {
			m_elements.ToList().ForEach(element => {
				element.InhibitedChangeApply();
				element.TurnPoolsApply();
			});
			InhibitionChange = false;
		}

		void MoveResources() {
			for (int i = 0; i < MaxMoveRounds; i++) {
				var moving = m_elements.OfType<ResourceConnection>().Where(c => c.Resources.Any()).ToList();
				if (!moving.Any()) return;
				moving.ForEach(c => c.Deliver());
			}
		}

		#endregion

		#region look-ups

		public MachinationsNode FindNodeByCaption(string caption) {
			return FindAllNodesByCaption(caption).FirstOrDefault();
		}

		public MachinationsNode FindNodeByCaptionAndColor(string caption, Color color) {
			return FindAllNodesByCaptionAndColor(caption, color).FirstOrDefault();
		}

		public List<MachinationsNode> FindAllNodesByCaption(string caption) {
			return Nodes.Where(node => node.Caption == caption).ToList();
		}

		public List<MachinationsNode> FindAllNodesByCaptionAndColor(string caption, Color color) {
			return Nodes.Where(node => node.Caption == caption && node.Color == color).ToList();
		}

		#endregion

		#region file

		/// <summary>
		/// One root element holds the settings as attributes and, as children, the templates and
		/// the elements.
		/// </summary>
		public override XmlDocument GenerateXml() {
			var document = new XmlDocument();
			var root = document.CreateElement("graph");
			document.AppendChild(root);
			root.SetAttribute("name", Name);
			root.SetAttribute("author", Author);
			root.SetAttribute("timeMode", TimeMode.ToString());
			root.SetAttribute("distributionMode", DistributionMode.ToString());
			root.SetAttribute("fireInterval", FireInterval.ToString(CultureInfo.InvariantCulture));
			root.SetAttribute("actionsPerTurn", ActionsPerTurn.ToString());
			root.SetAttribute("colorCoding", ColorCoding.ToString());
			root.SetAttribute("canSkipTurn", CanSkipTurn.ToString());
			root.SetAttribute("dice", Dice);
			root.SetAttribute("skill", Skill);
			root.SetAttribute("multiplayer", Multiplayer);
			root.SetAttribute("strategy", Strategy);
			root.SetAttribute("width", Width.ToString());
			root.SetAttribute("height", Height.ToString());
			FillXmlElement(root);
			return document;
		}

		/// <summary>
		/// Reads the settings GenerateXml writes; a missing one keeps its default.
		/// </summary>
		public void LoadGraphSettings(XmlElement element) {
			string Read(string name, string value) => element.HasAttribute(name) ? element.GetAttribute(name) : value;
			Name = Read("name", Name);
			Author = Read("author", Author);
			TimeMode = (TimeMode) Enum.Parse(typeof(TimeMode), Read("timeMode", TimeMode.ToString()));
			DistributionMode = (DistributionMode) Enum.Parse(typeof(DistributionMode),
				Read("distributionMode", DistributionMode.ToString()));
			FireInterval = double.Parse(Read("fireInterval", FireInterval.ToString(CultureInfo.InvariantCulture)),
				CultureInfo.InvariantCulture);
			ActionsPerTurn = int.Parse(Read("actionsPerTurn", ActionsPerTurn.ToString()));
			ColorCoding = bool.Parse(Read("colorCoding", ColorCoding.ToString()));
			CanSkipTurn = bool.Parse(Read("canSkipTurn", CanSkipTurn.ToString()));
			Dice = Read("dice", Dice);
			Skill = Read("skill", Skill);
			Multiplayer = Read("multiplayer", Multiplayer);
			Strategy = Read("strategy", Strategy);
			Width = int.Parse(Read("width", Width.ToString()));
			Height = int.Parse(Read("height", Height.ToString()));
			GraphLoaded?.Invoke();
		}

		/// <summary>
		/// Empties the diagram and brings the settings back to their defaults.
		/// </summary>
		public override void Clear() {
			base.Clear();
			m_turnPools.Clear();
			Name = "";
			Author = "";
			TimeMode = TimeMode.Asynchronous;
			DistributionMode = DistributionMode.Instantaneous;
			FireInterval = 1;
			ActionsPerTurn = 1;
			ColorCoding = false;
			CanSkipTurn = false;
			Dice = "D6";
			Skill = "";
			Multiplayer = "";
			Strategy = "";
			Width = 800;
			Height = 600;
		}

		#endregion
	}
}
