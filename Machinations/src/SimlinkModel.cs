/*
 * Links a node to a point on the canvas and a set of its connections, and reads and writes that
 * link as a simlink XML element. Loading runs in two steps: the XML constructor keeps only
 * connection ids, and FinishLoading turns them into connection objects once all graph elements
 * exist. Every instance registers itself with its node on creation and is removed from it by
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;

namespace Machinations {
    public class SimlinkModel {
        private readonly MachinationsNode m_node;
        private Point m_position;

        private readonly HashSet<MachinationsConnection> m_connections;
        private readonly List<int> m_connectionIds;

        public SimlinkModel(MachinationsNode node, Point position) : this(node) {
            m_position = position;
        }

        /// <summary>
        /// Chaining to the private constructor creates the id list before the loop fills it;
        /// coordinates are parsed with the invariant culture, so a decimal point reads the same on
        /// any locale.
        /// </summary>
        public SimlinkModel(MachinationsNode node, XmlElement element) : this(node) {
            var x = double.Parse(element.GetAttribute("x"), CultureInfo.InvariantCulture);
            var y = double.Parse(element.GetAttribute("y"), CultureInfo.InvariantCulture);
            m_position = new Point(x, y);

            foreach (XmlElement conectionElement in element.ChildNodes) {
                m_connectionIds.Add(int.Parse(conectionElement.GetAttribute("id")));
            }
        }

        private SimlinkModel(MachinationsNode node) {
            m_node = node;
            node.AddSimlink(this);

            m_connectionIds = new List<int>();
            m_connections = new HashSet<MachinationsConnection>();
        }


        public MachinationsNode Node => m_node;

        public Point Position {
            get { return m_position; }
            set { m_position = value; }
        }

        public HashSet<MachinationsConnection> Connections => m_connections;

        public void Dispose() {
            m_node.RemoveSimlink(this);
        }

        public void FinishLoading(List<GraphElement> elements) {
            // Each stored id is used directly as an index into elements, so ids must equal
            // positions in that list.
            m_connectionIds.ForEach(id => m_connections.Add((MachinationsConnection) elements[id]));
        }

        public void GenerateXml(XmlDocument document, XmlElement parentElement) {
            var element = (XmlElement) parentElement.AppendChild(document.CreateElement("simlink"));
            // Coordinates are rounded to whole numbers, so 12.6 is saved as 13 and a reload loses
            // the fraction.
            element.SetAttribute("x", Math.Round(Position.X).ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("y", Math.Round(Position.Y).ToString(CultureInfo.InvariantCulture));

            foreach (var connection in Connections) {
                var conElement = document.CreateElement("connection");
                conElement.SetAttribute("id", connection.Id.ToString());
                element.AppendChild(conElement);
            }
        }
    }
}
