/*
 * A port on the outer side of a user component instance. It keeps which instance and schema it
 * belongs to and whether it is an input, saves these as XML attributes and reads them back. It
 * accepts a connection direction opposite to its own.
 */
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using System.Collections.Generic;
using System.Windows;
using System.Xml;

namespace Machinations.UserComponents
{
    public class OuterInOut : InOutBase
    {
        public OuterInOut()
        {
            
        }

        /// <summary>
        /// userComponent goes to the base constructor, while schema is the one kept here, and its
        /// UcId is what gets saved.
        /// </summary>
        public OuterInOut(IUserComponentSchema userComponent, Point position, int instanceNumber, int inOutNumber,
            IUserComponentSchema schema, bool input) : base(userComponent, position, inOutNumber)
        {
            m_input = input;
            m_userComponent = schema;
            m_instanceNumber = instanceNumber;
        }

        public override NodeClass NodeClass => NodeClass.OuterInOut;

        public List<MachinationsConnection> OuterConnections
        {
            get { return m_connections; }
        }

        public int UcNumber
        {
            // Only ReadXml sets this, so a port built by a constructor reports 0.
            get { return m_ucNumber; }
        }

        public int InstanceNumber
        {
            get { return m_instanceNumber; }
        }

        public override string InOutType
        {
            get { return "OuterInOut"; }
        }
        protected override bool Inner
        {
            get { return false; }
        }

        public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
        {
            var xmlElement = base.GenerateXml(document, element);
            xmlElement.SetAttribute("UcNumber", m_userComponent.UcId.ToString());
            xmlElement.SetAttribute("InstanceNumber", m_instanceNumber.ToString());
            xmlElement.SetAttribute("Input", m_input.ToString());
            return xmlElement;
        }

        public override void ReadXml(XmlElement element)
        {
            // All three attributes must be present, since int.Parse and bool.Parse throw on a
            // missing or malformed value. They are set before base.ReadXml runs.
            m_ucNumber = int.Parse(element.GetAttribute("UcNumber"));
            m_instanceNumber = int.Parse(element.GetAttribute("InstanceNumber"));
            m_input = bool.Parse(element.GetAttribute("Input"));
            base.ReadXml(element);
        }

        /// <summary>
        /// For an input port (m_input true), directionIn true gives false and directionIn false
        /// gives true.
        /// </summary>
        protected override bool DirectionChecked(bool directionIn)
        {
            return m_input != directionIn;
        }

        private int m_instanceNumber;
        private int m_ucNumber;
    }
}
