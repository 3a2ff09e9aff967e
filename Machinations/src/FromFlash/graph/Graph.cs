/*
 * Holds a diagram's elements and user component schemas, builds connections between them, measures
 * node layout and writes everything to XML. Before a save, SortAndSetIds moves user component
 * instances to the front and numbers every element from zero, so connections can refer to their
 * ends by these ids. FillXmlElement also writes component templates ahead of the elements, so a
 * reader meets them first. Changed is raised only through OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Machinations.FromFlash.machinations.model;
using Machinations.UserComponents;

namespace Machinations.FromFlash.graph {
	public abstract class Graph : IGraph {
		protected List<GraphElement> m_elements;
		List<IUserComponentSchema> m_userComponents;

		public event EventHandler Changed;

		public Graph() {
			m_elements = new List<GraphElement>();
			m_userComponents = new List<IUserComponentSchema>();
			Clear();
		}

		#region properties

		public List<GraphElement> Elements {
			get { return m_elements; }
			set { m_elements = value; }
		}

		public List<IUserComponentSchema> UserComponents {
			get { return m_userComponents; }
			set { m_userComponents = value; }
		}

		#endregion //!region properties

		/// <summary>
		/// The back reference is set before the element joins the list, so each element added here
		/// knows its graph; RemoveElement leaves that reference as it is.
		/// </summary>
		public void AddElement(GraphElement element) {
			element.Graph = this;
			m_elements.Add(element);
		}

		public virtual void RemoveElement(GraphElement element) {
			m_elements.Remove(element);
		}

		/// <summary>
		/// Ids follow the sorted order: with elements [pool, instance, connection] the instance
		/// gets 0, the pool 1 and the connection 2.
		/// </summary>
		protected void SortAndSetIds() {
			int counter = 0;
			SortElements();
			m_elements.ForEach(element => {
				element.Id = counter;
				++counter;
			});
		}

		/// <summary>
		/// Gives every schema a UcId and writes templates under a "ComponentsTemplates" child;
		/// nothing is written when the registered list is empty, even if instances exist.
		/// </summary>
		void UserComponentsSave(XmlElement parentElement) {
			if (!UserComponents.Any()) return; //only save something if needed
			var alreadySaved = new List<string>();
			XmlElement componentsTemplatesElement =
				parentElement.OwnerDocument.CreateElement("ComponentsTemplates");
			parentElement.AppendChild(componentsTemplatesElement);
			int id = 0;
			// Numbered in the order the loader meets them: that of their first instances among the
			// elements, which SortElements keeps.
			m_elements.OfType<IUserComponentInstance>().Select(i => i.GetUcScheme()).Union(UserComponents).ToList().ForEach(uc => {
				uc.UcId = id;
				++id;
				// Union drops schemas that are equal by their own equality; the Name+Created key
				// also skips a template whose twin is already written, though the twin still takes
				// the next UcId.
				if(!alreadySaved.Contains(uc.Name + uc.Created)) {
					componentsTemplatesElement.AppendChild(uc.GenerateXmlTemplate(parentElement.OwnerDocument));
					alreadySaved.Add(uc.Name + uc.Created); // solves the problem of ucs of the same type not being seen as equal
				}
			});
		}

		/// <summary>
		/// Puts instances ahead of the other elements and keeps the relative order inside each
		/// group; the count check throws if the rebuilt list differs in size from the original.
		/// </summary>
		void SortElements() {
			var sortedElements = m_elements
				.Where(e => e is IUserComponentInstance)
				.Concat(m_elements.Where(e => !(e is IUserComponentInstance)))
				.ToList();
			if (m_elements.Count != sortedElements.Count) throw new ArgumentException();
			m_elements = sortedElements;
		}

		/// <summary>
		/// A document has one root, so the elements are written into a "graph" element.
		/// </summary>
		public virtual XmlDocument GenerateXml() {
			// Only elements are written here; component templates are written by FillXmlElement
			// alone.
			SortAndSetIds();
			var document = new XmlDocument();
			var root = document.AppendChild(document.CreateElement("graph"));
			m_elements.ForEach(element => root.AppendChild(element.GenerateXml(document)));
			return document;
		}

		public void FillXmlElement(XmlElement filled) {
			// Templates are appended first so they precede the elements. Calling this before
			// SortAndSetIds gives the same UcIds, because sorting keeps instances in their
			// relative order.
			UserComponentsSave(filled);
			SortAndSetIds();
			m_elements.ForEach(el => filled.AppendChild(el.GenerateXml(filled.OwnerDocument)));
		}

		public virtual void Clear() {
			m_elements.Clear();
			m_userComponents.Clear();
		}

		public virtual void OnChanged(string reason, string message=null) {
			Changed?.Invoke(this, new GraphEvent { Reason = reason, Message = message });
		}

		public machinations.model.ResourceConnection CreateResourceConnection(GraphElement startElement, GraphElement endElement,
			System.Windows.Media.Color color, string labelText = null) {
			
			return (machinations.model.ResourceConnection)CreateConnection(
				ConnectionClass.ResourceConnection, startElement, endElement, color, labelText);
		}

		public StateConnection CreateStateConnection(GraphElement startElement, GraphElement endElement,
			System.Windows.Media.Color color, string labelText = null) {
			var stateConnection = (StateConnection)CreateConnection(
				ConnectionClass.StateConnection, startElement, endElement, color, labelText);
			// Assigning State to itself runs its setter with a zero step, which for a condition
			// label sets Inhibited from the label's check against the current state.
			if (stateConnection.Label.IsCondition()) stateConnection.State = stateConnection.State;
			return stateConnection;
		}

		/// <summary>
		/// Midpoint of the bounding box of node positions, with connections ignored: nodes at (0,0)
		/// and (100,40) give (50,20). With no nodes the origin is returned.
		/// </summary>
		public Point GetCenter() {
			var nodes = Elements.OfType<GraphNode>().ToArray();
			if (nodes.Length == 0) return new Point(0, 0);

			var left = nodes.Min(e => e.Position.X);
			var right = nodes.Max(e => e.Position.X);
			var top = nodes.Min(e => e.Position.Y);
			var bottom = nodes.Max(e => e.Position.Y);
			return new Point((left + right) / 2, (top + bottom) / 2);
		}

		public Int32Rect GetRectangle() {
			var nodes = Elements.OfType<GraphNode>().ToArray();
			// With zero or one node a fixed 16 by 10 box at the origin is returned.
			if (nodes.Length <= 1) return new Int32Rect(0, 0, 16, 10);

			int left = Convert.ToInt32(nodes.Min(e => e.Position.X));
			int right = Convert.ToInt32(nodes.Max(e => e.Position.X));
			int top = Convert.ToInt32(nodes.Min(e => e.Position.Y));
			int bottom = Convert.ToInt32(nodes.Max(e => e.Position.Y));
			int x = Math.Max(0, left - 20);
			int y = Math.Max(0, top - 20);
			int width = right - left + 40;
			int height = bottom - top + 40;
			// Each side is at least a third of the other. Nodes at (100,100) and (400,120) give x
			// 80, y 80, width 340 and height 60, which becomes max(60, 113) = 113.
			return new Int32Rect(x, y, Math.Max(width, height / 3), Math.Max(width / 3, height));
		}
		
		/// <summary>
		/// Only resource and state classes are built, and any other class throws before anything is
		/// added. The connection joins the list before being attached, start first, then end. Label
		/// text is replaced only when it is given, so a state connection keeps its "+1" default.
		/// </summary>
		machinations.model.MachinationsConnection CreateConnection(ConnectionClass connectionClass,
			GraphElement startElement, GraphElement endElement, System.Windows.Media.Color color, string labelText = null) {

			machinations.model.MachinationsConnection connection;

			switch(connectionClass) {
				case ConnectionClass.ResourceConnection:
					connection = new machinations.model.ResourceConnection();
					break;
				case ConnectionClass.StateConnection:
					connection = new StateConnection();
					break;
				default: {
						throw new ArgumentOutOfRangeException(nameof(connectionClass), connectionClass, null);
				}
			}
			connection.Graph = this;
			AddElement(connection);
			connection.ConnectToElement(startElement, true);
			connection.ConnectToElement(endElement, false);
			connection.Color = color;
			if (labelText != null) connection.Label.Text = labelText;
			return connection;
		}
	}
}
