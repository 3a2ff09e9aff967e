using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;

namespace Machinations.FromFlash.graph
{
    /// <summary>
    /// Object is representing of some kind of structure for time driven simulation system.
    /// </summary>
    public interface IGraph
    {
        /// <summary>
        /// Nodes of graph
        /// </summary>
        List<GraphElement> Elements { get; set; }

        /// <summary>
        /// User Components in graph
        /// </summary>
        List<IUserComponentSchema> UserComponents { get; set; }

        /// <summary>
        /// Add an element to the graph
        /// </summary>
        /// <param name="element"></param>
        void AddElement(GraphElement element);

        /// <summary>
        /// Remove element from the graph
        /// </summary>
        /// <param name="element"></param>
        void RemoveElement(GraphElement element);

        /// <summary>
        /// Generate XmlDocument which represents this graph
        /// </summary>
        /// <returns>XmlDocument of graph</returns>
        XmlDocument GenerateXml();

        /// <summary>
        /// Append graph to an existing XmlElement
        /// </summary>
        /// <param name="filled"></param>
        void FillXmlElement(XmlElement filled);

        /// <summary>
        /// Empties elements
        /// </summary>
        void Clear();

        /// <summary>
        /// Runs the graph
        /// </summary>
        void OnChanged(string reason, string message = null);

        /// <summary>
        /// Adds new ResourceConnection to the graph
        /// </summary>
        /// <param name="startElement">Source of the new connection</param>
        /// <param name="endElement">Destination of the connection</param>
        /// <param name="color">Color of the connection</param>
        /// <param name="label">Nullable string of label</param>
        /// <returns>Produced connection</returns>
        ResourceConnection CreateResourceConnection(GraphElement startElement, GraphElement endElement, Color color,
            string label = null);

        /// <summary>
        /// Adds new StateConnection to the graph
        /// </summary>
        /// <param name="startElement">Source of the new connection</param>
        /// <param name="endElement">Destination of the connection</param>
        /// <param name="color">Color of the connection</param>
        /// <param name="label">Nullable string of label</param>
        /// <returns>Produced connection</returns>
        StateConnection CreateStateConnection(GraphElement startElement,
            GraphElement endElement, Color color, string label = null);

        /// <summary>
        /// Center of the graph
        /// </summary>
        /// <returns>Center of User Component</returns>
        Point GetCenter();
    }
}
