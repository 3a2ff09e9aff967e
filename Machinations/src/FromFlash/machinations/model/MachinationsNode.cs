/*
 * Base model for simulation nodes. It holds a node's caption, activation and pull modes, action
 * count and simlinks, and writes them to and reads them from XML attributes. Prepare runs first:
 * it recounts the connections by type and resets the firing state. AutoFire, Click and Fire start
 * a firing, Update counts the Firing timer down, and Stop clears it. Pull asks the resource inputs
 * for resources, CheckInputs consumes the requests they cover, and Satisfy then rechecks
 * inhibition, whose changes are passed on to the output connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using Machinations.Description;
using Machinations.FromFlash.graph;

namespace Machinations.FromFlash.machinations.model
{
	public abstract class MachinationsNode : GraphNode, IPreparable
	{
        /// <summary>
        /// Set by Prepare or DoEvents; every element_change event raised in this class is gated by
        /// it.
        /// </summary>
        protected bool m_doEvents;
        protected string m_caption;
		protected ActivationMode m_activationMode;
		protected PullMode m_pullMode;
        public double Thickness;
        public Color Color;
        public double Size;
        public int Actions;
        
        /// <summary>
        /// Prepare recomputes these from the input and output lists, and RemoveInput lowers
        /// ResourceInputCount between Prepares.
        /// </summary>
        public int ResourceInputCount;
        public int ResourceOutputCount;
        public int StateOutputCount;
        public int StateInputCount;

        /// <summary>
        /// Prepare resets this to false. While it is true, AutoFire skips the node, and SetFiring
        /// gives an automatic node a timer.
        /// </summary>
        public bool AiControled;
		/// <summary>
		/// Time left on the firing timer. SetFiring sets it, Update subtracts elapsed time down to
		/// 0, and Prepare and Stop zero it.
		/// </summary>
		public double Firing;
		/// <summary>
		/// Click sets this in synchronous time mode so the next AutoFire fires the node even when
		/// it is not automatic.
		/// </summary>
		public bool FireFlag;

        public List<SimlinkModel> m_simlinks;

		protected MachinationsNode()
		{
            this.Size = 20;
            
			this.Thickness = 2;
            this.Color = ColorsUtils.InitColor;
            m_caption = "";
            m_activationMode = ActivationMode.Passive;

            this.Actions = 1;

            FireFlag = false;

            m_pullMode = PullMode.PullAny;

            m_simlinks = new List<SimlinkModel>();
        }

		public override NodeClass NodeClass
		{
			get { return NodeClass.None; }
		}

		public string Caption
		{
			get { return m_caption; }
			set
			{
                // Only a real change raises the Caption notification. ReadXml writes m_caption
                // directly and so raises none.
                if (m_caption != value)
                {
				m_caption = value;
                        OnPropertyChanged("Caption");
                    }
			}
		}

		public ActivationMode ActivationMode
		{
			get { return m_activationMode; }
			set
			{
				// Both mode setters refresh the description only on a real change, and ReadXml
				// loads the modes through them.
				if (m_activationMode != value)
				{
					m_activationMode = value;
					this.UpdateDescription();
				}
			}
		}

        public PullMode PullMode
		{
			get { return m_pullMode; }
			set
			{
				if (m_pullMode != value)
				{
					m_pullMode = value;
					this.UpdateDescription();
				}
			}
		}

        public List<SimlinkModel> Simlinks
        {
            get { return m_simlinks; }
        }

        public bool DoEvents
        {
            get { return m_doEvents; }
            set { m_doEvents = value; }
        }

		public override void UpdateDescription()
		{
			this.DescriptionChange(NodesDescription.ActivationModeOrder, NodesDescription.ActivationModeDescription[m_activationMode]);
			this.DescriptionChange(NodesDescription.PullModeOrder, NodesDescription.PullModeDescription[m_pullMode]);
			base.UpdateDescription();
		}

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element=null)
		{
			// The base element is filled first. Modes are written lower-cased, e.g. PullAll as
			// "pullall", which ReadXml maps back. Each simlink then appends its own XML to this
			// element.
			element = base.GenerateXml(document, element);
            element.SetAttribute("color", ColorsUtils.ToNiceString(this.Color));
			element.SetAttribute("caption", m_caption);
			element.SetAttribute("activationMode", ActivationMode.ToString().ToLower());
			element.SetAttribute("pullMode", PullMode.ToString().ToLower());
			element.SetAttribute("actions", ""+this.Actions);
			m_simlinks.ForEach(simlink => simlink.GenerateXml(document, element));
			return element;
		}

		public override void ReadXml(XmlElement element)
		{
			base.ReadXml(element);
			this.Color = ColorsUtils.GetColorFromString(element.GetAttribute("color"));
			m_caption = element.GetAttribute("caption");
            // Thickness is not read from the XML; it goes back to the constructor default.
            Thickness = 2;
            ActivationMode = (ActivationMode) Enum.Parse(typeof(ActivationMode), element.GetAttribute("activationMode"), true);
            // Keys are lower-case and compared exactly. They cover spaced and joined pull mode
            // names, plus a bare "any" meaning pull any. A missing or unknown name throws
            // KeyNotFoundException.
            Dictionary<string, PullMode> pullModesByName = new Dictionary<string, PullMode> {{"pull all", PullMode.PullAll}, {"pull any", PullMode.PullAny}, {"push all", PullMode.PushAll}, {"push any", PullMode.PushAny},
                    {"pullall", PullMode.PullAll},
                    {"pullany", PullMode.PullAny},
                    {"pushall", PullMode.PushAll},
                    {"pushany", PullMode.PushAny},
                    {"any", PullMode.PullAny}};
            PullMode = pullModesByName[element.GetAttribute("pullMode")];

			// An interactive flag of "1" overrides the activationMode attribute.
			if (element.GetAttribute("interactive") == "1") 
			{
				this.ActivationMode = ActivationMode.Interactive; 
			}
			// Int32.Parse throws when the actions attribute is missing or not a number.
			Actions = Int32.Parse(element.GetAttribute("actions")); 

            foreach (XmlNode childNode in element.ChildNodes)
			{
				XmlElement childElement = childNode as XmlElement;
				if (childElement?.Name == "simlink")
				{
                    new SimlinkModel(this, childElement);
				}
			}
		}

		/// <summary>
		/// Non-trigger inhibited state inputs that do not start at a Gate inhibit the node at once,
		/// as does a trigger into a running end condition. Otherwise the node is inhibited only
		/// when it is an empty Pool with no uninhibited resource input and no uninhibited setter
		/// state input, and even then a queued request on any resource input clears it. E.g. an
		/// empty Pool whose two resource inputs are both inhibited is inhibited, but one pending
		/// request keeps it active.
		/// </summary>
		public virtual void CheckInhibition()
		{
			bool woudBeInhibited = false;
			var activeInputs = 0;
			int inputCount = m_inputs.Count;
			var pendingRequests = 0;
			for (var i = 0; i < inputCount; i++)
			{
				StateConnection sconn = m_inputs[i] as StateConnection;
				if (sconn != null)
				{
                    if (sconn.Label.Type != LabelType.Trigger 
                        && !(sconn.Start is Gate)
                        && sconn.Inhibited)
                    {
                        Inhibited = true;
                        return;
                    }
                    if (this is Pool && !sconn.Inhibited && sconn.IsSetter())
                    {
                        activeInputs++;
                    }
                    if (sconn.Label.Type == LabelType.Trigger
                        && NodeClass == NodeClass.EndCondition
                        && (m_graph as MachinationsGraph)?.Running == true)
                    {
                        Inhibited = true;
                        return;
                    }
                }
                ResourceConnection rconn = m_inputs[i] as ResourceConnection;
				if (rconn != null)
				{
                    if (!rconn.Inhibited)
                    {
                        activeInputs++;
                    }
                    if (rconn.RequestQueue != null && rconn.RequestQueue.Count > 0)
                    {
                        pendingRequests++;
                    }
				}
			}
            if (activeInputs == 0)
            {   
                // For a non-pool the null-conditional yields null, which never equals 0, so
                // nothing is set here.
                if(((this as Pool)?.Resources.Count == 0))
                    woudBeInhibited = true;
			}
            if (pendingRequests > 0)    
			{
				woudBeInhibited = false;
			}
			if (m_inhibited != woudBeInhibited)
			{
				Inhibited = woudBeInhibited;
			}
		}

		public virtual void Prepare(bool doEvents)
		{
			ResourceOutputCount = 0;
			StateOutputCount = 0;
			m_outputs.ForEach(output =>
			{
				if (output is ResourceConnection)
				{
					ResourceOutputCount++;
				}
				if (output is StateConnection)
				{
					StateOutputCount++;
				}
            });

            ResourceInputCount = 0;
            StateInputCount = 0;
            m_inputs.ForEach(input =>
            {
                if (input is ResourceConnection)
                {
                    ResourceInputCount++;
                }
                if (input is StateConnection)
                {
                    StateInputCount++;
                }
            });

            AiControled = false;

			Firing = 0;

			m_doEvents = doEvents;

			if (doEvents)
				OnChanged("element_change");
		}

		public virtual void Stop()
		{
			Firing = 0;
			m_inhibited = false;
			if (m_doEvents)
			{
				OnChanged("element_change");
			}
		}

		public virtual void AutoFire()
		{
            // Non-automatic nodes fire here only after a synchronous Click. When the node is
            // inhibited or AI-controlled, FireFlag stays set for a later call.
            if ((ActivationMode == ActivationMode.Automatic || FireFlag) 
                && !Inhibited 
                && !AiControled)
            {
				Fire();
				FireFlag = false;
			}
		}

        public virtual void Update(double time)
		{
			if (Firing > 0)
			{
				// E.g. Firing 0.5 with steps of 0.3 gives 0.2, then -0.1, which is clamped to 0
				// and raises one change event.
				Firing -= time;
				if (Firing <= 0)
				{
					Firing = 0;
					if (m_doEvents)
					{
                        OnChanged("element_change");
                    }
				}
			}
		}

		public void Click()
		{
			MachinationsGraph mGraph = (MachinationsGraph)m_graph;
            if(mGraph.TimeMode == TimeMode.Synchronous)
            {
                // In synchronous time the click only marks the node; the next AutoFire does the
                // firing.
                FireFlag = true;
                if (m_doEvents)
                {
                    OnChanged("element_change");
                }
            }
            else
            {
                // In asynchronous time the click plays a whole turn. When actions per turn are
                // limited, an interactive node adds its Actions to the turn tally; the graph then
                // updates by Actions and finishes the turn.
                Fire();
                if (mGraph.ActionsPerTurn > 0 && ActivationMode == ActivationMode.Interactive)
                {
                    mGraph.ActionsThisTurn += Actions;
                }
                mGraph.Update(Actions, true);
                mGraph.FinishTurn();
            }
		}

		public virtual void Fire()
		{
            SetFiring();
			LogSelf();
		}

		public void SetFiring()
		{
            // Automatic nodes get no timer unless they are an ArtificialPlayer or AI-controlled.
            // The timer is three quarters of the fire interval, capped at 0.5: an interval of 1
            // gives 0.5, and 0.4 gives 0.3.
            if (ActivationMode == ActivationMode.Automatic && !(this is ArtificialPlayer) && !AiControled) return;
            Firing = Math.Min(((MachinationsGraph)m_graph).FireInterval * 0.75, 0.5);
            if (m_doEvents)
			{
				OnChanged("element_change");
			}
		}

		public virtual void Satisfy()
		{
			CheckInhibition();
		}

		public virtual void ReceiveResource(Color color, ResourceConnection flow)
		{
			// Each delivery retries CheckInputs, so the node is satisfied as soon as its pending
			// requests are covered.
			if (CheckInputs())
				Satisfy();
		}
        
		/// <summary>
		/// Each uninhibited resource input is asked to pull its Delivered value plus its Resources
		/// count. An inhibited input or a refused pull blocks the node. That fires its
		/// reverse-trigger outputs and, in pull-all mode, undoes the pulls on all resource inputs.
		/// </summary>
		public void Pull()
		{
			bool blocked = false;
			m_inputs.ForEach(input =>
			{
				var flow = input as ResourceConnection;
				if (flow != null)
				{
					if (!flow.Inhibited)
					{
						int actual = flow.Delivered;
						actual += flow.Resources.Count;
						if (!flow.Pull(actual))
							blocked = true;
					}
					else
					{
						blocked = true;
					}
				}
			});

			if (blocked)
			{
				m_outputs.ForEach(output =>
				{   
                    StateConnection sConn = output as StateConnection;
					if (sConn != null && sConn.Label.Type == LabelType.ReverseTrigger)
					{   
						sConn.ReverseFire();
					}
				});
			}

			if (blocked && PullMode == PullMode.PullAll)
			{
				UndoPull();
			}

			if (CheckInputs())
				Satisfy();
		}

		/// <summary>
		/// Pass one requires every resource input to have a head request covered by Delivered; unless
		/// the node pulls all, an input without a request (an inhibited one) is no hindrance. Pass
		/// two consumes those heads, e.g. Delivered 5 with request 3 leaves 2. Heads are consumed
		/// even when the total is 0 and false is returned. With no resource inputs the result is
		/// false.
		/// </summary>
		public bool CheckInputs()
		{  
			bool ready = true;
			m_inputs.ForEach(input =>
			{
				var flow = input as ResourceConnection;
				if (flow != null)
				{
					if (flow.RequestQueue.Count == 0 ? PullMode == PullMode.PullAll : flow.Delivered < flow.RequestQueue[0])
					{
						ready = false;
					}
				}
			});
			if (!ready)
				return false;

			int total = 0;
			m_inputs.ForEach(input =>
			{
				var flow = input as ResourceConnection;
				if (flow != null)
				{
					if (flow.RequestQueue.Count > 0)
					{
						int request = flow.RequestQueue[0];
                        flow.Delivered = Math.Max(flow.Delivered - request, 0);
                        flow.RequestQueue.RemoveAt(0);
						total += request;
					}
				}
			});

			return ready && total > 0;
		}

		public void UndoPull()
		{
			m_inputs.OfType<ResourceConnection>().ToList().ForEach(input => input.UndoPull(false));
		}

		public override void RemoveInput(MachinationsConnection connection)
		{
			// Keeps the Prepare count in step when a resource input is removed mid-run;
			// StateInputCount is left unchanged.
			base.RemoveInput(connection);
			if (connection is ResourceConnection)
			{
				ResourceInputCount--;
				if (m_doEvents) OnChanged("element_change");
			}
		}

		public override string GetMMName()
		{
			// Without a caption the name falls back to the node class, a space and the Id.
			if (string.IsNullOrEmpty(m_caption))
				return NodeClass + " " + Id;
			return m_caption;
		}

		public string GetMMWhen()
		{
			switch (ActivationMode)
			{
				case ActivationMode.Passive:
					return "";
				case ActivationMode.Automatic:
					return "auto";
				case ActivationMode.Interactive:
					return "user";
				case ActivationMode.OnStart:
					return "start";
				default:
					return "";
			}
		}

		public string GetMMAct()
		{
			// Together with GetMMHow this splits the pull mode into direction and quantifier, e.g.
			// PushAll gives "push" and "all".
			switch (PullMode)
			{
				case PullMode.PullAny:
				case PullMode.PullAll:
					return "pull";
				case PullMode.PushAny:
				case PullMode.PushAll:
					return "push";
				default:
					return "";
			}
		}

		public string GetMMHow()
		{
			switch (PullMode)
			{
				case PullMode.PullAll:
				case PullMode.PushAll:
				    return "all";
				case PullMode.PullAny:
				case PullMode.PushAny:
				    return "any";
				default:
					return "";
			}
		}

		protected override void InhibitedChangeForReal()
		{
			base.InhibitedChangeForReal();
			if (m_doEvents)
				OnChanged("element_change");

			// Each output connection then rechecks its own inhibition, resource outputs with true,
			// so the change spreads downstream.
			m_outputs.ForEach(output =>
			{
                ResourceConnection rConn = output as ResourceConnection;
				rConn?.CheckInhibition(true);
				StateConnection sConn = output as StateConnection;
				sConn?.CheckInhibition();
			});
		}

        public void AddSimlink(SimlinkModel simlinkModel)
        {
            m_simlinks.Add(simlinkModel);
        }

        public void RemoveSimlink(SimlinkModel simlinkModel)
        {
            // The simlink's connections leave both connection lists before the simlink itself is
            // dropped.
            foreach(var conn in simlinkModel.Connections)
            {
                m_inputs.Remove(conn);
                m_outputs.Remove(conn);
            }
            m_simlinks.Remove(simlinkModel);
        }

        public override void FinishLoading(List<GraphElement> elements)
        {
            base.FinishLoading(elements);
            m_simlinks.ForEach(sl => sl.FinishLoading(elements));
        }
        
        /// <summary>
        /// Logs this node with its activation mode when the graph has a log. The cast throws if the
        /// graph is not a MachinationsGraph.
        /// </summary>
        protected void LogSelf()
        {
            ((MachinationsGraph)m_graph)?.Log?.Log(this, m_activationMode);
        }
    }
}
