using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml;
using Machinations.Annotations;
using Machinations.Description;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;

namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// Has lists of all inputs and outputs and is an possible end of both
    /// </summary>
    public abstract class GraphElement : INotifyPropertyChanged, ICloneable
    {
        #region Attributes
        /// <summary>
        ///     Id in file
        /// </summary>
        protected int m_id;

        /// <summary>
        ///     Graph, where this element is
        /// </summary>
        protected Graph m_graph;

        /// <summary>
        ///     Description created from description of source nodes
        /// </summary>
        private readonly SortedDictionary<int, string> m_description;

        /// <summary>
        ///     Input connections
        /// </summary>
        protected List<GraphConnection> m_inputs;

        /// <summary>
        ///     Output connections
        /// </summary>
        protected List<GraphConnection> m_outputs;

        /// <summary>
        ///     List of pools, which represents the recipe for this node
        /// </summary>
        protected List<Pool> m_turnPools;

        /// <summary>
        ///     List of pool IDs, which represents the recipe for this node. Used by parser.
        /// </summary>
        private List<int> m_turnPoolIds;

        /// <summary>
        ///     Description of node got notified about
        /// </summary>
        public Action DescriptionChanged;

        /// <summary>
        ///     Is node inhibited
        /// </summary>
        protected bool m_inhibited;

        /// <summary>
        ///     Was node inhibited before change
        /// </summary>
        protected bool m_inhibitedNewState;

        // property for making system understand this element wants to inform someone about change of its description
        private bool m_descriptionChanged;
        #endregion

        #region Constructor
        /// <summary>
        ///     Constructor
        /// </summary>
        protected GraphElement()
        {
            // -1 marks an element that has no file id yet; FinishLoading also skips turn pool ids
            // of -1.
            m_id = -1;
            m_inputs = new List<GraphConnection>();
            m_outputs = new List<GraphConnection>();
            m_turnPools = new List<Pool>();
            m_description = new SortedDictionary<int, string>();
        }
        #endregion

        #region Propertyies

        /// <summary>
        ///     Node inputs
        /// </summary>
        public virtual IEnumerable<GraphConnection> Inputs
        {
            // Exposes the live list, not a copy, so subclasses and callers see connections as soon
            // as AddInput or RemoveInput changes them.
            get => m_inputs;
        }

        /// <summary>
        ///     List of pools, which represents the recipe for this node
        /// </summary>
        public List<Pool> TurnPools
        {
            get => m_turnPools;
            set
            {
                // The list is stored by reference, so later edits made through the caller's list
                // bypass UpdateDescription until the next refresh.
                m_turnPools = value;
                UpdateDescription();
            }
        }

        /// <summary>
        ///     Id in file
        /// </summary>
        public int Id
        {
            get => m_id;
            set => m_id = value;
        }

        /// <summary>
        ///     Non empty descriptions from this dictionary concatenated by commas
        /// </summary>
        public string Description
        {
            get
            {
                // Refreshes the turn pool entry first, so the getter may fire DescriptionChanged
                // as a side effect.
                UpdateDescription();
                var items = m_description.Values.Where(v => !v.Equals("")).ToList();
                if (!items.Any()) return "";
                var result = new System.Text.StringBuilder();
                // Every item but the last is followed by a comma, so "A","B","A" gives "A,B,A".
                for (var i = 0; i < items.Count; i++)
                {
                    result.Append(items[i]);
                    if (i < items.Count - 1) result.Append(",");
                }
                return result.ToString();
            }
        }

        /// <summary>
        ///     Node outputs
        /// </summary>
        public virtual IEnumerable<GraphConnection> Outputs => m_outputs;

        /// <summary>
        ///     Graph, which contains this element
        /// </summary>
        public Graph Graph
        {
            get => m_graph;
            set => m_graph = value;
        }

        /// <summary>
        ///     Function which will be called after change of element inhibition
        /// </summary>
        public Action InhibitedChanged { get; set; }

        /// <summary>
        ///     Is node inhibited
        /// </summary>
        public virtual bool Inhibited
        {
            get => m_inhibited;
            set
            {
                m_inhibitedNewState = value;
                // Only a MachinationsGraph that is in its inhibition-change phase applies the
                // value at once. Otherwise it stays pending in m_inhibitedNewState until
                // InhibitedChangeApply runs.
                if (m_graph is MachinationsGraph machinationsGraph && machinationsGraph.InhibitionChange)
                {
                    InhibitedChangeForReal();
                }
            }
        }
        #endregion
        #region Changed event

        /// <summary>
        ///     Delegate for mainWindow
        /// </summary>
        public event EventHandler Changed;

        #endregion
        #region Inherited methods
        /// <summary>
        ///     Remove inputs and outputs, its graph
        /// </summary>
        public virtual void Dispose()
        {
            // Clears only the ends that point back at this element, so a connection already moved
            // to another node keeps its end.
            m_inputs.ForEach(c =>
            {
                if (c.End == this) c.End = null;
            });
            m_inputs.Clear();
            m_outputs.ForEach(c =>
            {
                if (c.Start == this) c.Start = null;
            });
            m_outputs.Clear();
            // The graph reference is dropped only after RemoveElement, so the graph can still see
            // this element while removing it.
            if (m_graph != null)
            {
                m_graph.RemoveElement(this);
                m_graph = null;
            }
            // Runs after m_graph is null, so the event is never queued on a graph that cannot do
            // events; it is raised at once.
            OnChanged(GraphEvent.ElementDispose);
        }

        /// <summary>
        ///     Setter for dictionary, which holds descriptions of source nodes. Defines if dictionary has been changed for synced
        ///     update
        /// </summary>
        /// <param name="order">Key representing position in dictionary</param>
        /// <param name="text">Value for key</param>
        protected void DescriptionChange(int order, string text = "")
        {
            // Sets the changed flag only when the text really differs, so writing the same value
            // again fires no DescriptionChanged. A new key always counts as a change, even with
            // empty text.
            if (m_description.TryGetValue(order, out string previous))
            {
                m_description[order] = text;
                m_descriptionChanged |= !text.Equals(previous);
            }
            else
            {
                m_description[order] = text;
                m_descriptionChanged = true;
            }
        }

        /// <summary>
        ///     Update description details from containing elements
        /// </summary>
        public virtual void UpdateDescription()
        {
            if (m_turnPools.Any())
            {
                // HasPoolTurnsOrder orders the turn pool part among the description parts. Each
                // pool becomes the first two characters of its caption, or "TP" when the caption
                // has two characters or fewer, for example "Gold" and "AB" give "Go,TP".
                DescriptionChange(NodesDescription.HasPoolTurnsOrder, string.Join(",", m_turnPools.Select(tp => tp.Caption.Length > 2 ? tp.Caption.Substring(0, 2) : "TP")));
            } 
            else DescriptionChange(NodesDescription.HasPoolTurnsOrder);

            // Resets the flag before invoking, so a handler that reads Description does not fire
            // the event again.
            if (!m_descriptionChanged) return;
            m_descriptionChanged = false;
            DescriptionChanged?.Invoke();
        }

        /// <summary>
        ///     Generate xml of element. To xml will be added id of element.
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="element">Element of node</param>
        /// <returns>Generated element</returns>
        public virtual XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
        {
            if (element == null)
            {
                element = document.CreateElement("element");
            }
            // The attribute is written only when there are turn pools; ReadXml then leaves
            // m_turnPoolIds null.
            if (m_turnPools.Any())
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                Pool last = m_turnPools.Last();
                m_turnPools.ForEach(pool =>
                {
                    // Saves pool ids, not references. FinishLoading resolves them by index, so ids
                    // must match positions in the loaded element list.
                    sb.Append(pool.Id);
                    if (pool != last) sb.Append(',');
                });
                element.SetAttribute("turnPools", sb.ToString());
            }
            element.SetAttribute("myId", Id.ToString());
            return element;
        }

        /// <summary>
        ///     Reads graph element from xml. Sets its own id.
        /// </summary>
        /// <param name="element">XmlElement of this element</param>
        public virtual void ReadXml(XmlElement element)
        {
            if (element.HasAttribute("turnPools"))
            {
                m_turnPoolIds = new List<int>();
                // Any part that is not a number, including an empty part, makes int.Parse throw
                // and stops the read.
                var ids = element.GetAttribute("turnPools").Split(',');
                foreach (var id in ids)
                {
                    m_turnPoolIds.Add(int.Parse(id));
                }
            }
        }

        /// <summary>
        ///     Finish loading elements. Make all ids for their real elements relations.
        /// </summary>
        /// <param name="elements">All possible elements</param>
        public virtual void FinishLoading(List<GraphElement> elements)
        {
            m_turnPoolIds?.ForEach(id =>
            {
                // Indexes the list directly with the saved id, so an id outside the list throws,
                // and an element that is not a Pool fails the cast.
                if (id != -1) m_turnPools.Add((Pool)elements[id]);
            });
            UpdateDescription();
        }

        /// <summary>
        ///     Add input connection
        /// </summary>
        /// <param name="connection">Connection, which can lead to this node</param>
        public virtual void AddInput(MachinationsConnection connection)
        {
            m_inputs.Add(connection);
        }

        /// <summary>
        ///     Add output connection
        /// </summary>
        /// <param name="connection">Connection, which start in this node</param>
        public virtual void AddOutput(MachinationsConnection connection)
        {
            m_outputs.Add(connection);
        }

        /// <summary>
        ///     Removes input connection
        /// </summary>
        /// <param name="connection"></param>
        public virtual void RemoveInput(MachinationsConnection connection)
        {
            // The null check never matters here, because the constructor always creates both lists
            // and nothing in this class sets them to null.
            m_inputs?.Remove(connection);
        }

        /// <summary>
        ///     Removes output connection
        /// </summary>
        /// <param name="connection"></param>
        public virtual void RemoveOutput(MachinationsConnection connection)
        {
            m_outputs?.Remove(connection);
        }

        /// <summary>
        ///     Makes a copy of itself - probably will be better ... now it loads itself to XML and then it Xml reads the GraphElement form XML
        /// </summary>
        /// <returns>Element with the same description, but not the same reference as this</returns>
        public object Clone()
        {
            // Copies by a round trip through XML, so only state written by GenerateXml and read
            // back survives in the clone.
            XmlDocument document = new XmlDocument();
            XmlElement element = GenerateXml(document);
            GraphElement clone = ProgramControlUtils.ReadElement(element);
            // The clone shares the graph reference but is not added to the graph's element list
            // here.
            clone.Graph = this.Graph;
            return clone;
        }
        #endregion
        #region Movable objects
        /// <summary>
        ///     Moves object by deltas
        /// </summary>
        /// <param name="x">Delta x</param>
        /// <param name="y">Delta y</param>
        /// <param name="z">Delta z</param>
        public virtual void MoveBy(double x, double y, double z = 0)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Moves object to point
        /// </summary>
        /// <param name="x">Destination x to</param>
        /// <param name="y">Destination y to</param>
        /// <param name="z">Destination z to</param>
        public virtual void MoveTo(double x, double y, double z = 0)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region MmAccesible
        /// <summary>
        ///     Representation of node in machinations language (.mm file)
        /// </summary>
        /// <returns>String representing this node</returns>
        public virtual string ToMMString()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     If some nodes ask for name of source, this method replies them
        /// </summary>
        /// <returns>String name in MM</returns>
        public virtual string GetMMName()
        {
            return "element" + m_id;
        }

        /// <summary>
        ///     Returns the mathematical formula for incomming flow of this node
        /// </summary>
        public string GetMMExp()
        {
            var exp = "";
            // Only ChangeValue state inputs contribute. Their labels start with a sign, which joins
            // the terms, for example "+2" and "-3" from element4 and element7 give
            // "+2*element4-3*element7".
            m_inputs.ForEach(input =>
            {
                if (input is StateConnection sc)
                {
                    switch (sc.Label.Type)
                    {
                        case LabelType.ChangeValue:
                            exp += sc.Label.Text + "*" + sc.Start.GetMMName();
                            break;
                    }
                }
            });

            return exp;
        }
        #endregion

        /// <summary>
        /// PropertyChange invocation from xaml app
        /// </summary>
        /// <param name="propertyName">Member, which is being changed</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Raises the changed event, or queues this element while its graph can't do events
        /// </summary>
        public void OnChanged(string reason, string message = null)
        {
            // While the graph cannot do events, the element is queued instead of raising Changed,
            // and the reason and message of that call are dropped.
            if (m_graph is MachinationsGraph mg && !mg.CanDoEvents)
            {
                mg.WaitingForEvents.Add(this);
                return;
            }
            Changed?.Invoke(this, new GraphEvent{Reason = reason, Message = message});
        }

        /// <summary>
        /// Property changed event from xaml compiler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Actual execution of inhibition change (to not accidentally start inhibited change)
        /// </summary>
        public void InhibitedChangeApply()
        {
            // Inhibit all if inhibition changed
            if (m_inhibited != m_inhibitedNewState)
            {
                InhibitedChangeForReal();
            }
        }

        /// <summary>
        ///     Check if can be this element active or inhibited
        /// </summary>
        public void TurnPoolsApply()
        {
            if (m_turnPools.Any())
            {
                // Inhibits only when every turn pool is disabled; one enabled pool keeps the
                // element as it was. This never clears the inhibition, and it leaves
                // m_inhibitedNewState unchanged.
                if (m_turnPools.All(pool => !pool.TurnPoolEnabled()))
                {
                    m_inhibited = true;
                    InhibitedChanged?.Invoke();
                }
            }
        }
        #region Selecting   
        /// <summary>
        /// Event fired on Selected
        /// </summary>
        public event Action OnSelect;
        /// <summary>
        /// Event fired on UnSelected
        /// </summary>
        public event Action OnUnselect;

        /// <summary>
        /// Marks the element as Selected
        /// </summary>
        public void Selected()
        {
            OnSelect?.Invoke();
        }

        /// <summary>
        /// Marks the element as UnSelected
        /// </summary>
        public void UnSelected()
        {
            OnUnselect?.Invoke();
        }
        #endregion

        /// <summary>
        ///     Execution of inhibition change, which calls changes at connections, if there is a change of Inhibition, called by
        ///     nodes
        /// </summary>
        protected virtual void InhibitedChangeForReal()
        {
            // Inhibit all if inhibition changed
            if (m_inhibited != m_inhibitedNewState)
            {
                // The handler runs after the field is updated, so Inhibited already returns the
                // new value inside it.
                m_inhibited = m_inhibitedNewState;
                InhibitedChanged?.Invoke();
            }
        }
        /// <summary>
        ///     Positions for Z dimension elements
        /// </summary>
        /// <returns> Absolute position </returns>
        public abstract Point GetPosition();

        /// <summary>
        /// Changes state of element, copy is displayed on effectively same place with others should be shifted, to create space for more nodes
        /// </summary>
        public abstract void CopyShift();
    }
}
