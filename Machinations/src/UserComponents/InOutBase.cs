/*
 * Base graph node for user component in-outs. It keeps one list for both incoming and outgoing
 * connections and fixes its direction flag and connection class from the connections it accepts.
 * AddInput and AddOutput first ask the subclass's DirectionChecked and then ClassChecked, so the
 * first connection sets the class and later ones must match it; a rejected connection throws.
 * Removal only drops the connection from the list, while Dispose also detaches this node from each
 * connection's Start or End. The in-out number and name round-trip through the UcPosition and Name
 * XML attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Machinations.UserComponents
{
    public abstract class InOutBase : GraphNode
    {
        protected readonly List<MachinationsConnection> m_connections;
        protected bool m_input;
        protected ConnectionClass m_conClass;
        protected string m_name;
        protected IUserComponentSchema m_userComponent;

        /// <summary>
        /// Written as UcPosition in XML; CardTemplate matches template and loaded in-outs by this
        /// number.
        /// </summary>
        private int m_inOutNumber;

        public abstract string InOutType { get; }

        protected abstract bool Inner { get; }

        protected abstract bool DirectionChecked(bool directionIn);

        protected InOutBase()
        {
            m_connections = new List<MachinationsConnection>();
            m_name = "";
        }
        protected InOutBase(IUserComponentSchema userComponent, Point position, int inOutNumber): this()
        {
            m_userComponent = userComponent;
            m_position = position;
            m_inOutNumber = inOutNumber;
        }

        #region properties

       [Browsable(false)]
        public bool Input { get { return m_input; } }
        [Browsable(false)]
        public ConnectionClass ConClass { get { return m_conClass; } }
        [Browsable(false)]
        public int InOutNumber { get { return m_inOutNumber; } }
        [Browsable(false)]
        public IUserComponentSchema UserComponent
        {
            get { return m_userComponent; }
            set { m_userComponent = value; }
        }

        [FriendlyName("Name")]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        #endregion
        #region methods

        public override void AddInput(MachinationsConnection connection)
        {
            if (CheckIfConsistent(connection.ConnectionClass, false))
            {
                // The direction flag depends on the subclass: an input connection sets m_input to
                // false for an inner in-out and to true for an outer one, and AddOutput does the
                // reverse.
                m_input = !Inner;
                m_conClass = connection.ConnectionClass;
                m_connections.Add(connection);
            }
            else throw new NotImplementedException("Wrong type/direction of connection.");
        }

        public override void AddOutput(MachinationsConnection connection)
        {
            if (CheckIfConsistent(connection.ConnectionClass, true))
            {
                m_input = Inner;
                m_conClass = connection.ConnectionClass;
                m_connections.Add(connection);
            }
            else throw new NotImplementedException();
        }

        public override void RemoveInput(MachinationsConnection connection)
        {
            // m_input and m_conClass are left as they are, but ClassChecked and
            // InnerInOut.DirectionChecked ignore them once the list is empty, so an emptied in-out
            // accepts any connection again.
            m_connections.Remove(connection);
        }

        public override void RemoveOutput(MachinationsConnection connection)
        {
            // Inputs and outputs share one list, so removal works the same either way.
            RemoveInput(connection);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Each connection that starts or ends here has that end cleared and its id set to -1
            // before the list is emptied.
            m_connections.ForEach(RemoveSelfFromConnection);
            m_connections.Clear();
        }

       	#region xml

		public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
		{
			if (element == null) {
				// Without a given element, the tag name is InOutType, e.g. "InnerInOut".
				element = document.CreateElement(this.InOutType);
			}

			element.SetAttribute("UcPosition", m_inOutNumber + "");
			element.SetAttribute("Name", m_name);

			return base.GenerateXml(document, element);
		}

	    public override void ReadXml(XmlElement element)
		{
			if (element.HasAttribute("Name"))
				m_name = element.GetAttribute("Name");

            // Name is optional and keeps its current value if absent; UcPosition is required, and
            // Int32.Parse throws without it.
            m_inOutNumber = Int32.Parse(element.GetAttribute("UcPosition"));
            base.ReadXml(element);
		}

	    #endregion

		public virtual void UpdateFields(InOutBase source)
	    {
		    // Copies only the position and name; connections, direction and class stay as they
		    // are.
		    Position = source.Position;
		    Name = source.Name;
	    }

        public bool IsSimilar(OuterInOut other)
        {
            // This check is not symmetric: ConnectionClass.None on this side matches any class of
            // other, but a None on other only matches a None here.
            return Inner == other.Inner
                && Input == other.Input
                && (ConClass == other.ConClass || ConClass == ConnectionClass.None);
        }
        
        #endregion
        #region implementation

        private void RemoveSelfFromConnection(GraphConnection connection)
        {
            if (connection.Start == this)
            {
                connection.Start = null;
                connection.StartId = -1;
            }
            if (connection.End == this)
            {
                connection.End = null;
                connection.EndId = -1;
            }
        }

        private bool ClassChecked(ConnectionClass c)
        {
            // With no connections any class is accepted; otherwise the class must equal that of
            // the connections already held.
            if (m_connections.Any()) return m_conClass == c;
            return true;
        }

        private bool CheckIfConsistent(ConnectionClass connectionClass, bool directionIn)
        {
            return DirectionChecked(directionIn) && ClassChecked(connectionClass);
        }

	    #endregion
    }
}
