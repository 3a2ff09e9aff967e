/*
 * Rebuilds a graph from a saved XML document. Top-level entries are read into one list in file
 * order, and a connection's StartId and EndId are indexes into that same list. Outer in/outs are
 * then attached to their component instances. Views are created and connections linked to their
 * ends, either through views when a canvas is given or directly on the models. Last, the elements
 * and component schemas go into the graph and placeholder nodes are removed. A small key helper
 * for F1 to F12 is also included.
 */
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;
using Machinations.UserComponents;
using Machinations.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;

namespace Machinations
{
    public static class ProgramControlUtils
    {

        #region Load - Save

        /// <summary>
        /// Any exception from parsing, template lookup or linking is caught here. The canvas is
        /// reset and the graph cleared, so a half-loaded graph is not left behind. Only after a
        /// successful load are the graph's user components offered to the control's registry.
        /// </summary>
        public static void OpenFile(bool overwrite, string fileName, FromFlash.graph.Graph graph, ProgramControl control, PaintingCanvas paintingCanvas = null, bool withModels = true)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
                LoadGraph(overwrite, graph, doc.DocumentElement, paintingCanvas, withModels);
                control.UserComponents.TryAddComponents(graph.UserComponents);
            }
            catch(Exception exc)
            {
                paintingCanvas?.Reset();
                MessageBox.Show("Saved file cannot be read. Exception thrown :" + Environment.NewLine + exc.Message);
                graph.Clear();
            }
        }

        /// <summary>
        /// With overwrite false, the loaded elements are merged into the current graph without
        /// clearing it. Graph settings are read only when overwriting, and only for a
        /// MachinationsGraph.
        /// </summary>
        public static void LoadGraph(bool overwrite, FromFlash.graph.Graph graph, XmlElement documentElement, PaintingCanvas paintingCanvas = null, bool withModels = true)
        {
            if (overwrite)
            {
                paintingCanvas?.Reset();
                graph.Clear();
                (graph as MachinationsGraph)?.LoadGraphSettings(documentElement);
            }

            
            LoadGraphElements(documentElement, graph, out List<GraphElement> elements, out List<IUserComponentSchema> components);
            foreach(var ios in elements.OfType<OuterInOut>())
            {
                // UcNumber indexes the components list in the order schemas were read, so a number
                // past its end throws and OpenFile turns that into the error message.
                components[ios.UcNumber].GetInstance(ios.InstanceNumber).AddLoadedOuterInOut(ios);
            }
            LoadWithViews(graph, paintingCanvas, withModels, elements, components);
            // Raised only after all elements are linked and added to the graph.
            paintingCanvas?.CreatedCardsChanged.Invoke();
        }

        public static IEnumerable<IObjectView> LoadWithViews(FromFlash.graph.Graph graph, PaintingCanvas paintingCanvas, bool withModels, List<GraphElement> elements, List<IUserComponentSchema> components)
        {
            // Views and links must exist before FinishLoading, which drops connections touching
            // placeholders and adds the rest to the graph.
            IEnumerable<IObjectView> result = CreateConnectedViews(paintingCanvas, withModels, elements);

            FinishLoading(graph, elements, components);

            return result;
        }

        private static void FinishLoading(FromFlash.graph.Graph graph, List<GraphElement> elements, List<IUserComponentSchema> components)
        {
            // Connections that touch a placeholder for an unsupported node are dropped from the
            // graph and the list, so they never reach FinishLoading or the graph. The others still
            // resolve their ids against the full list, in file order. An id past the end of the
            // list belongs to a connection already listed as failed.
            var loaded = elements.ToList();
            elements.OfType<MachinationsConnection>()
                .Where(c => (c.StartId >= 0 && c.StartId < elements.Count && elements[c.StartId] is CompatibilityNode) || (c.EndId >= 0 && c.EndId < elements.Count && elements[c.EndId] is CompatibilityNode))
                .ToList().ForEach(bc => { bc.Graph?.RemoveElement(bc); bc.Dispose(); elements.Remove(bc); });

            // Each remaining element resolves references against the snapshot taken before
            // removal, so indexes still match positions in the file.
            elements.ForEach(el => el.FinishLoading(loaded));
            elements.ForEach(graph.AddElement);
            components.ForEach(graph.UserComponents.Add);
            if(graph is MachinationsGraph mg) foreach (var pool in elements.OfType<Pool>()) { if (pool.IsTurnPool) mg.TurnPools.Add(pool); }

            // Placeholders were added to the graph a few steps earlier only so indexes line up;
            // here they are disposed and removed again.
            foreach (CompatibilityNode comp in elements.OfType<CompatibilityNode>()) { comp.Dispose(); graph.RemoveElement(comp); }
        }

        /// <summary>
        /// Without a canvas no views are made, the dictionary stays empty, and connections are
        /// linked model to model. An index past the end of the list throws
        /// ArgumentOutOfRangeException, either in the placeholder check or while linking. Such a
        /// connection gets two dummy points, (0,0) and (20,20), and all of them are reported in one
        /// message box.
        /// </summary>
        public static IEnumerable<IObjectView> CreateConnectedViews(PaintingCanvas paintingCanvas, bool withModels, List<GraphElement> elements)
        {
            var createdViews = new Dictionary<GraphElement, IObjectView>();

            if (paintingCanvas != null)
            {
                elements.ForEach(e => CreateViews(e, paintingCanvas, createdViews, elements));
            }

            List<GraphConnection> failedConnections = new List<GraphConnection>();

            elements.ForEach(e =>
            {
                if (e is MachinationsConnection c)
                {
                    try
                    {
                        // Connections touching a placeholder are skipped here and later removed in
                        // FinishLoading.
                        if (!(c.StartId >=0 && elements[c.StartId] is CompatibilityNode) 
                            && !(c.EndId >= 0 && elements[c.EndId] is CompatibilityNode)) 
                            ConnectConnections(c, elements, createdViews, withModels);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        failedConnections.Add(c); c.Points.Add(new Point(0, 0)); c.Points.Add(new Point(20, 20));
                    }
                }
            });

            if (failedConnections.Any())
            {
                var sb = new StringBuilder("FailedConnections:");
                failedConnections.ForEach(fc => sb.AppendLine(fc.ToMMString()));
                MessageBox.Show(sb.ToString());
            }

            // Empty when no canvas was given.
            return createdViews.Values;
        }

        /// <summary>
        /// Each element adds exactly one entry to createdViews, so an element processed twice
        /// throws on the duplicate key. Elements of other types get no view.
        /// </summary>
        public static void CreateViews(GraphElement element, PaintingCanvas paintingCanvas, Dictionary<GraphElement, IObjectView> createdViews, List<GraphElement> elements, bool innerGraph = false)
        {
            // Declared dynamic so the GetViewFromClass call is bound at run time against the
            // node's actual type.
            dynamic mNode = element as MachinationsNode;

            if (mNode != null)
            {
                INodeView<MachinationsNode> view = GraphSymbol.GetViewFromClass(mNode);
                createdViews.Add(mNode, view);

                paintingCanvas.AddNodeView(view);

                view.Position = mNode.Position;

                ((MachinationsNode)mNode).Simlinks.ForEach(simlink =>
                {
                    // Simlinks resolve their targets against the full element list, in the same
                    // index space as connections.
                    simlink.FinishLoading(elements);
                });
            }
            else if(element is MachinationsConnection mConnection)
            {
                IConnectionView conView = GraphConnectionType.GetViewFromClass(mConnection);
                createdViews.Add(mConnection, conView);

                paintingCanvas.AddConnectionView(conView);
            }
            else if(element is IUserComponentInstance component)
            {
                UserComponentView cView = new UserComponentView(component);

                createdViews.Add((GraphElement)component, cView);
                paintingCanvas.AddComponentView(cView);
                cView.Position = component.Position;
            } 
            else if(element is InOutBase inoutBase)
            {
                InOutView ioView;
                if(inoutBase is InnerInOut inner)
                {
                    ioView = new InOutInnerView(inner);
                    paintingCanvas.AddInOutView(ioView);
                }
                else
                {
                    // An outer in/out gets no new view. The view its component view already holds
                    // for this model is reused. The owning instance must come earlier in the list,
                    // or the dictionary lookup throws. Single also throws unless exactly one view
                    // matches.
                    OuterInOut outer = (OuterInOut)inoutBase;
                    ioView = ((UserComponentView)createdViews[(GraphElement)outer.UserComponent.GetInstance(outer.InstanceNumber)])
                                                            .InOutOuterViews.Single(v => v.Model == outer);
                }

                createdViews.Add(inoutBase, ioView);
            }
        }

        /// <summary>
        /// An id of -1 means that end is loose. An endpoint already set on the model takes priority
        /// over its id. With views, each end is attached through the endpoint's view. Without
        /// views, the connection is attached to the element directly.
        /// </summary>
        public static void ConnectConnections(MachinationsConnection connection, List<GraphElement> elements, Dictionary<GraphElement, IObjectView> createdViews = null, bool withModels = true, bool addNewPoints = true)
        {
            // An empty dictionary counts as no views, which is what CreateConnectedViews passes
            // when there is no canvas.
            bool hasViews = (createdViews != null) && createdViews.Any();
            IConnectionView conView = hasViews ? (IConnectionView)createdViews[connection] : null;

            if (connection.EndId != -1 && connection.End == null)
            {
                // End is filled in early from its id, before the start is handled.
                connection.End = elements[connection.EndId];
            }

            if (connection.StartId != -1 || connection.Start != null)
            {
                GraphElement start = connection.Start ?? elements[connection.StartId];

                if (hasViews)
                {
                    // A (0,0) slot is put at the front for the start end to fill. For example,
                    // stored points [A] become [(0,0), A], and [(0,0), A, (0,0)] once the end slot
                    // is appended below.
                    if (addNewPoints)
                        conView.Model.Points.Insert(0, new Point(0, 0));
                    createdViews[start].AddConnection(conView, true, withModels);
                }
                else
                {
                    connection.ConnectToElement(start, true);
                }
            }
            if (connection.EndId != -1 || connection.End != null)
            {
                GraphElement end = connection.End ?? elements[connection.EndId];

                if (hasViews)
                {
                    if (addNewPoints)
                        conView.Model.Points.Add(new Point(0, 0));
                    createdViews[end].AddConnection(conView, false, withModels);
                    // Only reached when the connection has an end, so a connection with a loose
                    // end never gets this call.
                    conView.Loaded();
                }
                else
                {
                    connection.ConnectToElement(end, false);
                }
            }

            if (hasViews)
            {
              conView.RecalculateAfterLoaded();

              var points = conView.Model.Points;
              // Adjacent duplicate endpoints are trimmed after recalculation, so an inserted slot
              // that landed on the same spot as its neighbour is dropped. Indexing points[Count -
              // 2] needs at least two points.
              if (points.Last().Equals(points[points.Count - 2])) points.RemoveAt(points.Count - 1);
              if (points[0].Equals(points[1]))
              {
                points.Remove(points[0]);
              }
            }
        }

        /// <summary>
        /// Comments and whitespace are skipped because only XmlElement children are handled. An
        /// unknown element name throws NotImplementedException. Templates are keyed by name, or by
        /// name plus the parsed created date, so a template must come before any entry that uses
        /// it. A duplicate key or a missing key throws.
        /// </summary>
        private static void LoadGraphElements(XmlElement baseElement, FromFlash.graph.Graph graph, out List<GraphElement> elements, out List<IUserComponentSchema> components)
        {
            elements = new List<GraphElement>();
            components = new List<IUserComponentSchema>();
            XmlNode current = baseElement.FirstChild;

            var componentTemplates = new Dictionary<string, XmlElement>();
            
            while (current != null)
            {
                if(current is XmlElement currentElement)
                {
                    if (current.Name == "node")
                    {
                        try
                        {
                            AddNodeXml(currentElement, elements, graph);
                        }
                        catch (UnsupportedElementException)
                        {
                            // Takes the unsupported node's slot so later connection indexes still
                            // point at the right elements.
                            elements.Add(new CompatibilityNode());
                        }
                    }
                    else if (current.Name == "connection")
                    {
                        AddConnectionXml(currentElement, elements, graph);
                    }
                    else if (current.Name == "ComponentsTemplates")
                    {
                        foreach (XmlElement element in currentElement.ChildNodes)
                        {
                            string name = element.GetAttribute("name");
                            if (element.HasAttribute("created"))
                            {
                                // Concatenating converts the parsed DateTime with its default
                                // ToString. References below build their keys the same way, so the
                                // keys match.
                                DateTime created = DateTime.Parse(element.GetAttribute("created"));
                                componentTemplates.Add(name + created, element);
                            }
                            else
                            {
                                componentTemplates.Add(name, element);
                            }
                        }
                    }
                    else if(current.Name == "UserComponent")
                    {
                        string name = currentElement.GetAttribute("name");
                        XmlElement template;
                        if (currentElement.HasAttribute("created"))
                        {
                            DateTime created = DateTime.Parse(currentElement.GetAttribute("created"));
                            template = componentTemplates[name + created];
                        }
                        else
                        {
                            template = componentTemplates[name];
                        }

                        // A user component is both a schema and a graph element, so it goes into
                        // both lists and takes an index slot.
                        var uc = new UserComponents.UserComponent(template)
                        {
                            Graph = graph
                        };
                        uc.ReadXml(currentElement);
                        components.Add(uc);
                        elements.Add(uc);
                    }
                    else if(current.Name.Equals("cardinstance", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string name = currentElement.GetAttribute("name");
                        int id = int.Parse(currentElement.GetAttribute("CardsId"));
                        // Card instances with the same name and CardsId share one Cards schema.
                        // The first instance creates it and adds it to components only, not to
                        // elements. SingleOrDefault throws if more than one component matches.
                        var cards = components.SingleOrDefault(comp => comp.Name == name && comp.UcId == id);

                        if (cards == null)
                        {
                            if (currentElement.HasAttribute("created"))
                            {
                                DateTime created = DateTime.Parse(currentElement.GetAttribute("created"));
                                cards = new UserComponents.Cards(componentTemplates[name + created]);
                            }
                            else
                            {
                                cards = new UserComponents.Cards(componentTemplates[name]);
                            }

                            cards.Graph = graph;
                            cards.UcId = id;
                            components.Add(cards);
                        }

                        // The cast throws if the matching component is not a Cards schema.
                        var card = new UserComponents.CardInstance((UserComponents.Cards)cards);
                        card.ReadXml(currentElement);
                        elements.Add(card);
                    }
                    else if(current.Name.ToLower() == nameof(InnerInOut).ToLower())
                    {
                        // In/outs are read like nodes, by their symbol attribute, and take an
                        // index slot each.
                        AddNodeXml(currentElement, elements, graph);
                    }
                    else if(current.Name.ToLower() == nameof(OuterInOut).ToLower())
                    {
                        AddNodeXml(currentElement, elements, graph);
                    }
                    else throw new NotImplementedException("neznamy node" + current.Name);
                }

                current = current.NextSibling;
            }
        }

        private static void AddNodeXml(XmlElement element, List<GraphElement> elements, FromFlash.graph.Graph graph)
        {
            GraphNode node = ReadNodeXml(element);
            node.Graph = graph;
            elements.Add(node);

        }

        private static void AddConnectionXml(XmlElement element, List<GraphElement> elements, FromFlash.graph.Graph graph)
        {
            MachinationsConnection connection = ReadConnectionXml(element);
            connection.Graph = graph;
            // Pads a fully loose connection to at least two points. With 0 points it gets (0,0)
            // and then (20,20). With 1 point it gets (0,0) only.
            if (connection.StartId == -1 && connection.EndId == -1 && connection.Points.Count < 2)
            {
                connection.Points.Add(new Point(0, 0));
                if (connection.Points.Count == 1) connection.Points.Add(new Point(20, 20));
            }
            elements.Add(connection);
        }

        public static GraphNode ReadNodeXml(XmlElement element)
        {
            // The symbol attribute chooses the grammar symbol, and the symbol's node class decides
            // the concrete node type before the node reads its own attributes.
            GraphSymbol symbol = MachinationsGrammar.GetSymbol(element.GetAttribute("symbol"));

            GraphNode result = GraphSymbol.GetNodeFromClass(symbol.NodeClass);

            result.ReadXml(element);
            return result;
        }

        private static MachinationsConnection ReadConnectionXml(XmlElement element)
        {
            GraphConnectionType cType = MachinationsGrammar.GetConnectionType(element.GetAttribute("type"));

            MachinationsConnection result = GraphConnectionType.GetConnectionFromClass(cType.ConnectionClass);
            result.ReadXml(element);
            return result;
        }

        /// <summary>
        /// Handles only "node" and "connection" and throws ArgumentException for any other name.
        /// Unlike the loader, it does not set the element's graph.
        /// </summary>
        public static GraphElement ReadElement(XmlElement element)
        {
            if(element.Name == "node")
            {
                return ReadNodeXml(element);
            }
            else if(element.Name == "connection")
            {
                return ReadConnectionXml(element);
            }

            throw new ArgumentException();
        }

        #endregion

        public static bool IsFunctionKey(System.Windows.Input.Key k)
        {
            // True only for F1 to F12, and false for any other key.
            return k == System.Windows.Input.Key.F1 || k == System.Windows.Input.Key.F2 || k == System.Windows.Input.Key.F3 || k == System.Windows.Input.Key.F4 || k == System.Windows.Input.Key.F5 || k == System.Windows.Input.Key.F6 || k == System.Windows.Input.Key.F7 || k == System.Windows.Input.Key.F8 || k == System.Windows.Input.Key.F9 || k == System.Windows.Input.Key.F10 || k == System.Windows.Input.Key.F11 || k == System.Windows.Input.Key.F12;
        }
    }
}
