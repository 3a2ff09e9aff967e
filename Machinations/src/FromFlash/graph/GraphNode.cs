using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;

namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// This class is almost equal to GraphElement.
    /// =================================================
    /// Distict: it also has position - in front of it is opened ability to translate this node from ITranslable component
    /// </summary>
    public class GraphNode : GraphElement
    {
        /// <summary>
        /// Position of node
        /// </summary>
        public Point m_position = default(Point);
        /// <summary>
        /// Position of node
        /// </summary>
        public Point Position
        {
            // Point is a struct, so changing a coordinate through this getter changes only a copy;
            // set the whole Position instead.
            get => m_position;
            set => m_position = value;
        }

        /// <summary>
        /// Node class of node
        /// </summary>
        public virtual NodeClass NodeClass => NodeClass.None;

        public override XmlElement GenerateXml(XmlDocument document, XmlElement element = null)
        {
            if (element == null) { element = document.CreateElement("node");}
            element = base.GenerateXml(document, element);
            element.SetAttribute("symbol", NodeClass.ToString());
            // Coordinates are rounded to whole numbers when saved, so fractional positions are
            // lost after a save and load.
            element.SetAttribute("x", Math.Round(Position.X).ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("y", Math.Round(Position.Y).ToString(CultureInfo.InvariantCulture));
            return element;
        }

        public override void ReadXml(XmlElement element)
        {
            base.ReadXml(element);
            // Parsing uses the invariant culture, while GenerateXml writes with the current
            // culture.
            m_position.X = Double.Parse(element.GetAttribute("x"), CultureInfo.InvariantCulture);
            m_position.Y = Double.Parse(element.GetAttribute("y"), CultureInfo.InvariantCulture);
        }

        public GraphNode()
        {
            m_position = new Point();
        }

        public override void CopyShift()
        {
            // Moves a copy 20 units right and down so it does not sit exactly on top of the
            // original.
            m_position = new Point(m_position.X + 20, m_position.Y + 20);
        }

        public override Point GetPosition()
        {
            return m_position;
        }
    }
}
