#pragma warning disable 612
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Machinations.Annotations;
using Machinations.FromFlash.graph;
using Machinations.FromFlash.machinations.model;
using Machinations.GUI;
using Machinations.UserComponents;

namespace Machinations.WPF {
    /// <summary>
    ///     Interaction logic for PaintingCanvas.xaml
    /// </summary>
    public partial class PaintingCanvas : INotifyPropertyChanged{
        /// <summary>
        /// Raised after a component schema is saved as a new version, overwritten or deleted in
        /// EditComponent. It is invoked with ?., so a null field only means nobody listens.
        /// </summary>
        public Action ComponentsChanged;
        /// <summary>
        /// Raised after Delete, after editing a card schema and after placing an instance of a card
        /// schema that was not yet in the graph.
        /// </summary>
        public Action CreatedCardsChanged;
        /// <summary>
        /// Canvas position where the rubber-band selection began; mouse-move and GetSelectedObjects
        /// build the rectangle from it and the current mouse position.
        /// </summary>
        Point m_selectRectangleDown;
        /// <summary>
        /// Collapsed except between a left-down on empty space and the next left-up; it is a child
        /// of RealCanvas, so Reset adds it back after clearing the children.
        /// </summary>
        readonly Rectangle m_selectRectangle;
        /// <summary>
        /// Static, so every PaintingCanvas shares it and a copy made in one canvas can be pasted in
        /// another; it holds clones, which stay unchanged if the sources are edited later.
        /// </summary>
        static readonly List<GraphElement> m_copies = new List<GraphElement>();
        /// <summary>
        /// Refilled by LoadElementsUnderMouse; each handler calls that first, because the list
        /// otherwise describes the position of an earlier event.
        /// </summary>
        List<IObjectView> m_objectsUnderMouse;
        readonly List<IObjectView> m_selectedObjects;
        /// <summary>
        /// Keyed by each view's UiElement only, so a hit on one of the view's other UI elements
        /// finds no entry and is not counted as a hit on that view.
        /// </summary>
        readonly Dictionary<UIElement, IObjectView> m_views;
        /// <summary>
        /// Views that mouse-move carries along; a single connection here means one of its points is
        /// being moved, not the whole connection.
        /// </summary>
        readonly List<IObjectView> m_draggedElements;
        /// <summary>
        /// Mouse position of the last drag step; moves use the difference from it, and left-up
        /// compares with it to tell a click from a drag.
        /// </summary>
        Point m_dragLast;
        Graph m_graph;
        GraphControl m_graphControl;
        ComponentsSettings m_componentsSettings;
        /// <summary>
        /// The current tool: null means select mode, otherwise it is a prototype
        /// MachinationsConnection, MachinationsNode or IUserComponentSchema used for new elements.
        /// </summary>
        object m_insertedObject;
        /// <summary>
        /// The one view drawn highlighted under the cursor, kept so its highlight can be cleared
        /// when the cursor leaves it.
        /// </summary>
        IObjectView m_highlighted;
        /// <summary>
        /// Set when the component context menu is built and read when its item is clicked, because
        /// the click handler gets no reference to the view.
        /// </summary>
        IComponentView m_editedComponent;
        /// <summary>
        /// Backing size used only when m_graph is not a MachinationsGraph; a MachinationsGraph
        /// stores its own width and height.
        /// </summary>
        double m_canvasWidth;
        double m_canvasHeight;
        /// <summary>
        /// Zoom step; each step changes the divisor of the view box size by 0.3.
        /// </summary>
        int m_zoomValue;
        List<IUserComponentSchema> m_schemas;
        bool m_editDisabled;
        int m_scrollViewerWidth;
        int m_scrollViewerHeight;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the node's model before its Click runs, during a simulation only.
        /// </summary>
        public event Action<MachinationsNode> ModelClick;

        /// <summary>
        /// The select rectangle is added before any view, and the scroll viewer size is taken from
        /// the primary screen and clamped by the property setters.
        /// </summary>
        public PaintingCanvas() {
            m_views = new Dictionary<UIElement, IObjectView>();
            InitializeComponent();
            m_selectRectangle = new Rectangle {
                Stroke = new SolidColorBrush(Colors.Coral),
                StrokeThickness = 2,
                Visibility = Visibility.Collapsed
            };
            m_objectsUnderMouse = new List<IObjectView>();
            m_selectedObjects = new List<IObjectView>();
            RealCanvas.Children.Add(m_selectRectangle);
            m_draggedElements = new List<IObjectView>();



            var screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            var screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            // Division comes first on integers: a 1920 x 1080 screen gives 1920/10*8 = 1536,
            // clamped to 1200, and 1080/10*9 = 972.
            ScrollViewerWidth = ((int) screenWidth)/10*8;
            ScrollViewerHeight = ((int) screenHeight)/10*9;
        }

        /// <summary>
        /// The mouse handlers dereference m_graphControl and m_componentsSettings, so this has to
        /// run before the user can interact with the canvas.
        /// </summary>
        public void Initialize(Graph graph, GraphControl graphControl, ComponentsSettings componentSettings) {
            m_graph = graph;
            if (graph is MachinationsGraph) {

                var machGraph = (MachinationsGraph) graph;
                // The graph already holds its size, so the width setter sees an equal value and
                // returns without notifying; the explicit notifications below update the bound
                // view box anyway.
                CanvasWidth = machGraph.Width;
                CanvasHeight = machGraph.Height;
                // Size changes made directly on the graph reach bindings through OnSizeChanged.
                machGraph.SizeChanged += OnSizeChanged;

                OnPropertyChanged(nameof(ViewBoxWidth));
                OnPropertyChanged(nameof(ViewBoxHeight));
            }
            else {
                // Fallback size for graphs without their own, inside the 300 to 3000 clamp.
                CanvasWidth = 800;
                CanvasHeight = 600;
            }
            m_graphControl = graphControl;
            m_componentsSettings = componentSettings;
        }

        /// <summary>
        /// The getter reads the graph's width when it is a MachinationsGraph, otherwise the local
        /// field; the setter clamps into 300..3000, so 250 becomes 300 and 4000 becomes 3000.
        /// </summary>
        public double CanvasWidth {
            get { return (m_graph as MachinationsGraph)?.Width ?? m_canvasWidth; }
            set {
                if (m_graph is MachinationsGraph) {
                    var machGraph = (MachinationsGraph) m_graph;
                    // Compared before clamping, so the early return only happens for a value equal
                    // to the stored one.
                    if (machGraph.Width == value) return;

                    var graphWidth = Math.Max(value, 300);
                    graphWidth = Math.Min(graphWidth, 3000);
                    // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                    // one, so 300.5 is stored as 300.
                    machGraph.Width = Convert.ToInt32(graphWidth);

                    // ViewBoxWidth is derived from the width, so it is announced too.
                    OnPropertyChanged(nameof(CanvasWidth));
                    OnPropertyChanged(nameof(ViewBoxWidth));
                    return;
                }
                if (m_canvasWidth == value) return;
                var canvasWidth = Math.Max(value, 300);
                canvasWidth = Math.Min(canvasWidth, 3000);
                m_canvasWidth = canvasWidth;

                OnPropertyChanged(nameof(CanvasWidth));
                OnPropertyChanged(nameof(ViewBoxWidth));
            }
        }

        /// <summary>
        /// Same clamping as CanvasWidth; in the MachinationsGraph branch there is no equality
        /// check, so every assignment writes the graph and raises both notifications.
        /// </summary>
        public double CanvasHeight {
            get { return (m_graph as MachinationsGraph)?.Height ?? m_canvasHeight; }
            set {
                if (m_graph is MachinationsGraph) {
                    var machGraph = (MachinationsGraph)m_graph;
                    var graphHeight = Math.Max(value, 300);
                    graphHeight = Math.Min(graphHeight, 3000);
                    machGraph.Height = Convert.ToInt32(graphHeight);

                    OnPropertyChanged(nameof(CanvasHeight));
                    OnPropertyChanged(nameof(ViewBoxHeight));
                    return;
                }
                if (m_canvasHeight == value) return;
                var canvasHeight = Math.Max(value, 300);
                canvasHeight = Math.Min(canvasHeight, 3000);
                m_canvasHeight = canvasHeight;

                OnPropertyChanged(nameof(CanvasHeight));
                OnPropertyChanged(nameof(ViewBoxHeight));
            }
        }

        /// <summary>
        /// Returns the live list; Delete and the selection methods change it in place.
        /// </summary>
        public List<IObjectView> SelectedObjects {
            get { return m_selectedObjects; }
        }

        public object InsertedObject {
            get { return m_insertedObject; }
            set { m_insertedObject = value; }
        }

        /// <summary>
        /// Negative input below -3 is raised to -3 before the comparison, so setting -5 when the
        /// zoom is already -3 changes nothing.
        /// </summary>
        public int ZoomValue {
            get { return m_zoomValue; }
            set {
                // 1 + 0.3 * value must stay positive, so -3 is the closest zoom.
                value = Math.Max(value, -3);
                if (m_zoomValue == value) return;

                m_zoomValue = value;
                OnPropertyChanged(nameof(ViewBoxWidth));
                OnPropertyChanged(nameof(ViewBoxHeight));
            }
        }

        /// <summary>
        /// Canvas height divided by 1 + 0.3 * zoom: a 900 high canvas gives 900 at zoom 0, 900/1.6
        /// = 563 at zoom 2 and 900/0.1 = 9000 at zoom -3.
        /// </summary>
        public int ViewBoxHeight
        {
            get { return Convert.ToInt32(CanvasHeight / (1 + 0.3 * m_zoomValue)); }
        }

        /// <summary>
        /// Same formula as ViewBoxHeight for the width, e.g. 1000 at zoom 1 gives 1000/1.3 = 769.
        /// </summary>
        public int ViewBoxWidth
        {
            get { return Convert.ToInt32(CanvasWidth / (1 + 0.3 * m_zoomValue)); }
        }

        public bool EditDisabled {
            get { return m_editDisabled; }
            set {m_editDisabled = value;}
        }

        public List<IUserComponentSchema> Schemas {
            get { return m_schemas; }
            set { m_schemas = value; }
        }
        public MachinationsGraph BaseGraph { get; set; }
        /// <summary>
        /// Falls back to BaseGraph when the canvas shows a graph that is not a MachinationsGraph;
        /// if both are null, the left-button handler's Running check throws and its catch shows a
        /// message.
        /// </summary>
        public MachinationsGraph AlwaysMachinationsGraph {
            get { return m_graph as MachinationsGraph ?? BaseGraph; }
        }

        /// <summary>
        /// Min before Max clamps into 600..1200: 1536 becomes 1200 and 500 becomes 600.
        /// </summary>
        public int ScrollViewerWidth {
            get { return m_scrollViewerWidth; }
            set {
                value = Math.Min(value, 1200);
                value = Math.Max(value, 600);
                m_scrollViewerWidth = value;
                OnPropertyChanged(nameof(ScrollViewerWidth));
            }
        }

        public int ScrollViewerHeight {
            get { return m_scrollViewerHeight; }
            set {
                value = Math.Min(value, 1200);
                value = Math.Max(value, 600);
                m_scrollViewerHeight = value;
                OnPropertyChanged(nameof(ScrollViewerHeight));
                OnPropertyChanged(nameof(ScrollViewerHeight));
            }
        }

        /// <summary>
        /// With exactly one dragged connection, only its current point is removed, or the whole
        /// connection when it has just two points; a single dragged element of another kind makes
        /// this do nothing.
        /// </summary>
        public void Delete() {
            if (m_draggedElements.Count == 1) {

                var connection = m_draggedElements.First() as IConnectionView;
                if (connection != null) {
                    if (connection.Model.Points.Count > 2) {
                        connection.RemovePoint(false);
                    }
                    else {
                        DeleteObject(connection);
                        m_draggedElements.Clear();
                        CheckSelect();
                    }
                }
            } else {
                // Outer in-out views are skipped because deleting their component removes them.
                SelectedObjects.Where(so => !(so is InOutOuterView)).ToList().ForEach(DeleteObject);
                CreatedCardsChanged?.Invoke();

                // The selection and drag lists are emptied because they still point at views that
                // were just disposed.
                SelectedObjects.Clear();
                m_draggedElements.Clear();
                UnselectObjects();
            }
        }

        /// <summary>
        /// Views are dropped from the dictionary and the canvas without being disposed; a null
        /// graph keeps the current one.
        /// </summary>
        public void Reset(Graph graph = null) {
            m_views.Clear();
            m_objectsUnderMouse = new List<IObjectView>();
            RealCanvas.Children.Clear();
            // Children.Clear also removed the rubber-band rectangle, so it is put back.
            RealCanvas.Children.Add(m_selectRectangle);
            if(graph != null) m_graph = graph;
            // Setting zoom to 0 notifies the view box sizes only if the zoom was different.
            ZoomValue = 0;
        }

        public void AddNodeView(INodeView<MachinationsNode> nodeView) {
            // Called first, before the view's UI elements are registered and added to the canvas.
            nodeView.InitShape();
            AddObjectView(nodeView);
            // Each simlink of the node gets its own entry and UI elements, so it can be hit,
            // selected and deleted separately.
            if (nodeView is ILinkableObject) ((ILinkableObject) nodeView).SimlinkViews.ToList().ForEach(AddObjectView);
        }

        public void AddInOutView(InOutView view) {
            AddObjectView(view);
        }

        public void AddComponentView(UserComponentView componentView) {
            AddObjectView(componentView);
            var inOutViews = componentView.InOutOuterViews.ToList();
            inOutViews.ForEach(AddObjectView);
            // The closure captures inOutViews, so each InOutChanged deletes the outer views shown
            // before the change, then stores the current list and adds its views to the canvas.
            componentView.InOutChanged += () => {
                inOutViews.ForEach(DeleteObject);
                inOutViews = componentView.InOutOuterViews.ToList();
                inOutViews.ForEach(AddObjectView);
            };
        }

        public void AddConnectionView(IConnectionView connectionView) {
            AddObjectView(connectionView);
        }

        /// <summary>
        /// Measure and Arrange lay out RealCanvas at the full canvas size, so the image does not
        /// depend on the visible part; at 96 dpi one pixel equals one device-independent unit, so a
        /// 1000 x 700 canvas gives a 1000 x 700 bitmap.
        /// </summary>
        public RenderTargetBitmap CreateBitmap() {
            var size = new Size(Convert.ToInt32(CanvasWidth), Convert.ToInt32(CanvasHeight));
            RealCanvas.Measure(size);
            RealCanvas.Arrange(new Rect(size));
            var image = new RenderTargetBitmap(
                    (int) size.Width,
                    (int) CanvasHeight,
                    96d,
                    96d,
                    PixelFormats.Pbgra32);
            image.Render(RealCanvas);
            return image;
        }

        /// <summary>
        /// Deletes recursively: simlinks first, then a component's outer in-out views and their
        /// models, then the schema bookkeeping, and last the view's own entry and UI elements.
        /// </summary>
        void DeleteObject(IObjectView obj) {
            var linkableObject = obj as ILinkableObject;
            if (linkableObject != null) {
                foreach (var simlinkView in linkableObject.SimlinkViews) {
                    DeleteObject(simlinkView);
                }
            }
            var component = obj as UserComponentView;
            if (component != null) {
                component.InOutOuterViews.ForEach(delegate (InOutOuterView view) {
                        DeleteObject(view);
                        m_graph.Elements.Remove(view.Model);
                    });
                // A card schema is shared by its instances: with two cards of one schema, deleting
                // one only removes it from Instances; the schema leaves the graph and is disposed
                // with the last instance.
                if (component.Model.Type == UserComponentType.Card) {
                    var scheme = (Cards)component.Model.GetUcScheme();
                    scheme.Instances.Remove(component.Model);
                    if (!scheme.Instances.Any()) { m_graph.UserComponents.Remove(scheme);
                        scheme.Dispose();
                    }
                } else m_graph.UserComponents.Remove(component.Model.GetUcScheme());
            }
            var inOutView = obj as InOutInnerView;
            if (inOutView != null) {
                // An inner in-out view is removed from the component it belongs to, not only from
                // the canvas.
                inOutView.Model.UserComponent.RemoveInOut(inOutView.Model);
            }
            // The view is found by value because the key is its UiElement; ToList lets entries be
            // removed from the dictionary while the matches are enumerated.
            m_views.Where(pair => pair.Value == obj).ToList().ForEach(v => m_views.Remove(v.Key));
            obj.Dispose();
            // Every UI element of the view is removed, not just the one used as dictionary key.
            obj.GetAllUiElements().ForEach(element => RealCanvas.Children.Remove(element));
        }
        void PaintingCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The canvas takes the focus before the click changes the selection, so a TextBox of
            // the settings panel writes its value to the element it was typed for.
            ScrollViewer.Focus();
            try{
                // During a simulation, clicks never edit the graph; an ended simulation ignores
                // them.
                if (AlwaysMachinationsGraph.Running) {
                    if (AlwaysMachinationsGraph.Ended) return;
                    LoadElementsUnderMouse();
                        var register =
                                m_objectsUnderMouse.OfType<RegisterView>().FirstOrDefault();
                        // A register click does not return, so the same click can also reach an
                        // interactive node below.
                        if(register != null)
                            register.Click(Mouse.GetPosition(RealCanvas));


                    // An interactive node hit directly takes priority over a component; an
                    // inhibited one swallows the click.
                    var interactiveNode = m_objectsUnderMouse
                            .OfType<IObjectView<MachinationsNode>>()
                            .FirstOrDefault(node => node.Model.ActivationMode == ActivationMode.Interactive);
                    if (interactiveNode != null && !interactiveNode.Model.Inhibited) {
                        ModelClick?.Invoke(interactiveNode.Model);
                        interactiveNode.Model.Click();
                        return;
                    }
                    var component = m_objectsUnderMouse.OfType<IComponentView>().FirstOrDefault();
                    var nodes =
                            component?.Model.PresentedElements.OfType<MachinationsNode>()
                                    .Where(n => n.ActivationMode == ActivationMode.Interactive)
                                    .ToList();
                    // A click on a component passes through only when exactly one of its presented
                    // interactive nodes is not inhibited; with two candidates nothing is clicked.
                    if (nodes != null && nodes.Count(cn => !cn.Inhibited) == 1) {
                        var interactiveCn = nodes.Single(cn => !cn.Inhibited);
                        ModelClick?.Invoke(interactiveCn);
                        interactiveCn.Click();
                    }
                }
                else {
                    // With no tool set, the select toggle is checked before selection or dragging
                    // starts.
                    if (m_insertedObject == null) {
                        CheckSelect();
                        SelectModeLeftDown();
                        return;
                    }
                    // Order matters only if a prototype fits several of these types; the first
                    // matching branch wins.
                    if (m_insertedObject is MachinationsConnection) {
                     ConnectionModeLeftDown();
                        return;
                    }
                    if (m_insertedObject is MachinationsNode) {
                        NodeModeLeftDown();
                        return;
                    }
                    if (m_insertedObject is IUserComponentSchema) {
                        ComponentModeLeftDown();
                        return;
                    }
                }
            } catch (Exception) {
                MessageBox.Show("Akce se nezdařila.", "Error");
            }
        }

        void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Left-up does nothing while a simulation runs, with no tool button chosen, or with a
            // tool other than select.
            if (m_graphControl.ToggledButton == null || (m_graph as MachinationsGraph)?.Running == true)
                return;
            if (m_graphControl.SelectedTbIsSelect()) {
                try {
                    SelectModeLeftUp();
                }
                catch (InvalidOperationException) {
                    MessageBox.Show("Nepodařilo se provést výběr", "Error");
                }
                catch (ArgumentException) {
                    MessageBox.Show("Hranu se nepodarilo pripojit", "Error");
                }
            }
        }

        /// <summary>
        /// Nothing happens while a simulation runs; otherwise the cursor either stretches the
        /// rubber band or drives highlighting and dragging.
        /// </summary>
        void PaintingCanvas_OnMouseMove(object sender, MouseEventArgs e) {
            try{
                if ((m_graph as MachinationsGraph)?.Running != true) {
                    if (m_selectRectangle.Visibility == Visibility.Visible) {
                        var mousePosition = Mouse.GetPosition(RealCanvas);
                        // Each axis is set from the smaller coordinate so width and height stay
                        // positive: down at (100,50) and cursor at (40,80) give left 40, width 60,
                        // top 50, height 30.
                        if (m_selectRectangleDown.X < mousePosition.X) {
                            Canvas.SetLeft(m_selectRectangle, m_selectRectangleDown.X);
                            m_selectRectangle.Width = mousePosition.X - m_selectRectangleDown.X;
                        }
                        else {
                            Canvas.SetLeft(m_selectRectangle, mousePosition.X);
                            m_selectRectangle.Width = m_selectRectangleDown.X - mousePosition.X;
                        }
                        if (m_selectRectangleDown.Y < mousePosition.Y) {
                            Canvas.SetTop(m_selectRectangle, m_selectRectangleDown.Y);
                            m_selectRectangle.Height = mousePosition.Y - m_selectRectangleDown.Y;
                        }
                        else {
                            Canvas.SetTop(m_selectRectangle, mousePosition.Y);
                            m_selectRectangle.Height = m_selectRectangleDown.Y - mousePosition.Y;
                        }
                    }
                    else {
                        LoadElementsUnderMouse();
                        // The dragged element is left out, so it does not highlight itself; a
                        // highlight is set only when exactly one object remains under the cursor.
                        var tmpUnderMouse =
                            m_objectsUnderMouse.Except(new[] { m_draggedElements.FirstOrDefault() }).ToList();
                        if (tmpUnderMouse.Count == 1) {
                            if (m_highlighted != null && m_highlighted != tmpUnderMouse.First()) {
                                m_highlighted.Highlighted = ViewHighlightMode.None;
                            }
                            m_highlighted = tmpUnderMouse.First();
                            m_highlighted.Highlighted = ViewHighlightMode.Highlighted;
                        }
                        else {
                            if (m_highlighted != null) {
                                m_highlighted.Highlighted = ViewHighlightMode.None;
                                m_highlighted = null;
                            }
                        }

                        if (m_draggedElements.Any()) {
                            var current = Mouse.GetPosition(RealCanvas);
                            // A lone dragged connection moves only its current point to the
                            // cursor.
                            if (m_draggedElements.Count == 1 && m_draggedElements.First() is IConnectionView) {
                                var connectionView = (IConnectionView) m_draggedElements.First();
                                connectionView.MovePoint(current);
                                m_objectsUnderMouse.Remove(connectionView);
                            }
                            else {
                                // Other drags move by the difference from the last step, then
                                // store the current point so steps do not add up: last (10,10) and
                                // now (15,8) move everything by (5,-2).
                                var difference = new Vector(current.X - m_dragLast.X, current.Y - m_dragLast.Y);
                                m_draggedElements.ForEach(
                                    draggedElement => draggedElement.Move(difference.X, difference.Y));
                                m_dragLast = current;
                            }
                        }
                    }
                }
            } catch (Exception) {
                MessageBox.Show("Posun se nezdaril");
                // After a failed move the selection and drag are dropped, so the next mouse-move
                // does not repeat the failing move.
                if (SelectedObjects.Any()) {
                    UnselectObjects();
                }
                if (m_draggedElements.Any()) {
                    m_draggedElements.Clear();
                }
            }
        }

        void RealCanvas_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            CreateContextMenu();
        }

        /// <summary>
        /// A new menu is built for every right-click and assigned to RealCanvas.ContextMenu, so its
        /// items match the object under the cursor at that moment.
        /// </summary>
        void CreateContextMenu() {
            var contextMenu = new ContextMenu();
            LoadElementsUnderMouse();
            if (m_objectsUnderMouse.Count == 1) {
                // Read as (graph Running) ?? EditDisabled: a MachinationsGraph decides by its
                // simulation state, any other graph by EditDisabled.
                var running = (m_graph as MachinationsGraph)?.Running ?? EditDisabled;
                var first = m_objectsUnderMouse.Single();
                var view = first as INodeView<MachinationsNode>;
                if (view != null && !running) {
                    var createSimlinkItem = new MenuItem {
                        Header = "Create simlink",
                    };
                    createSimlinkItem.Click += delegate {
                        var newSimlinkView = view.CreateSimlinkView();
                        AddObjectView(newSimlinkView);
                    };
                    contextMenu = new ContextMenu();
                    contextMenu.Items.Add(createSimlinkItem);
                }
                // A simlink can create further simlinks the same way a node can; while running,
                // neither gets the item and the menu stays empty.
                var simlinkView = first as SimlinkView;
                if (simlinkView != null && !running) {
                    var createSimlinkItem = new MenuItem {
                        Header = "Create simlink",
                    };
                    createSimlinkItem.Click += delegate {
                        var newSimlinkView = simlinkView.CreateSimlinkView();
                        AddObjectView(newSimlinkView);
                    };
                    contextMenu = new ContextMenu();
                    contextMenu.Items.Add(createSimlinkItem);
                }
                else if (m_objectsUnderMouse.Single() is IComponentView) {
                    // While running, the same item opens the component read-only.
                    contextMenu = CreateMenuForUserComponent(running ? "View component" : "Edit component");
                }
            }
            else if (m_graph is UserComponentGraph && !m_editDisabled) {
                // The position is taken at the right-click, so the new in-out appears where the
                // menu was opened, not where the item is clicked.
                var position = Mouse.GetPosition(RealCanvas);
                var addInOutItem = new MenuItem {
                        Header = "Add InOut"
                };
                addInOutItem.Click += delegate { 
                    var inOutView = new InOutInnerView(((UserComponentGraph)m_graph).Component.CreateInOut(position));
                    AddInOutView(inOutView);
                };
                contextMenu.Items.Add(addInOutItem);
            }
            RealCanvas.ContextMenu = contextMenu;
        }

        ContextMenu CreateMenuForUserComponent(string header) {
            var menuItem = new MenuItem {Header = header };
            // Single is safe here because the caller checked that exactly one object is under the
            // cursor.
            m_editedComponent = (IComponentView) m_objectsUnderMouse.Single();
            menuItem.Click += EditComponent;
            var tmpMenu = new ContextMenu();
            tmpMenu.Items.Add(menuItem);
            return tmpMenu;
        }

        void EditComponent(object sender, RoutedEventArgs e) {
            try{
                var schema = m_editedComponent.Model.GetUcScheme();
                // Editing is allowed when a MachinationsGraph is not running, or, for other
                // graphs, when editing is not disabled.
                var edit = m_graph is MachinationsGraph ? !((MachinationsGraph)m_graph).Running : !EditDisabled;
                var ucEditor = new UserComponentEditor(
                    schema,
                    edit,
                    m_editedComponent.Model.Name,
                    Schemas.OfType<UserComponent>().Where(uc => !schema.SameSchema(uc)),
                    AlwaysMachinationsGraph);
                if (edit) {
                    ucEditor.Activate();
                    // Editable sessions are modal and acted on after closing; read-only ones open
                    // with Show and change nothing here.
                    if (ucEditor.ShowDialog() == true) {
                        switch (ucEditor.CloseStatus) {
                            case UcEditorClosedState.None:
                                return;
                            case UcEditorClosedState.SaveAsNew:
                                // Save as new: the edited schema gets a new version and file, and
                                // only the instances of the clicked component's schema switch to
                                // it.
                                var newVersion = ucEditor.EditedSchema;
                                newVersion.GenerateNewVersion();
                                newVersion.SaveToComponentsFolder();
                                newVersion.UpdateOuters();
                                ReplaceOneSchema(ucEditor.EditedSchema, m_editedComponent.Model.GetUcScheme());
                                ComponentsChanged?.Invoke();
                                break;
                            case UcEditorClosedState.OverwriteAll:
                                var editedSchema = ucEditor.EditedSchema;
                                var oldSchema = m_editedComponent.Model.GetUcScheme();
                                // Overwrite all: the old template file is replaced and every
                                // schema in the graph that SameSchema matches is swapped for the
                                // edited one.
                                oldSchema.DeleteXmlTemplate();
                                var sameSchemas =
                                    m_graph.UserComponents.Where(uc => uc.SameSchema(editedSchema))
                                        .ToList();
                                editedSchema.Created = DateTime.Now;
                                editedSchema.SaveToComponentsFolder();
                                foreach (var sameSchema in sameSchemas) {
                                    // The clicked component's schema gets the edited schema
                                    // itself; each other match gets its own clone, so no two
                                    // instance groups share one schema object.
                                    if (sameSchema.Equals(oldSchema)) {
                                        editedSchema.UpdateOuters();
                                        ReplaceOneSchema(editedSchema, sameSchema);
                                    }
                                    else {
                                        var modifiedSchema = editedSchema.Clone();
                                        modifiedSchema.UpdateOuters();
                                        ReplaceOneSchema(modifiedSchema, sameSchema);
                                    }
                                }
                                ComponentsChanged?.Invoke();
                                break;
                            case UcEditorClosedState.Delete:
                                // Delete: every view whose schema matches the clicked one is
                                // removed, with BeforeDelete run before DeleteObject, and the
                                // schema's template file is deleted.
                                var schemaViews =
                                    m_views.Values.OfType<IComponentView>()
                                        .Where(cv =>
                                            cv.Model.GetUcScheme()
                                                .SameSchema(m_editedComponent.Model.GetUcScheme()))
                                        .ToList();
                                schemaViews.ForEach(componentView => {
                                    componentView.BeforeDelete();
                                    DeleteObject(componentView);
                                });
                                ucEditor.EditedSchema.DeleteXmlTemplate();
                                ComponentsChanged?.Invoke();
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        // Reached for every status except None, which returned earlier.
                        if(ucEditor.EditedSchema.Type == UserComponentType.Card) CreatedCardsChanged?.Invoke();
                    }
                }
                else {
                    ucEditor.Show();
                }
            }
            catch (Exception) {
                // A failure is shown, so an edit left half done is not taken for a success.
                MessageBox.Show("Akce se nezdařila.", "Error");
            }
        }

        /// <summary>
        /// Each instance of the old schema is replaced by a new instance of the new schema at the
        /// same position; the new view is added before the old one is deleted.
        /// </summary>
        void ReplaceOneSchema(IUserComponentSchema newSchema, IUserComponentSchema oldSchema) {
            // A HashSet makes each membership test constant time while scanning all views.
            var instances = new HashSet<IUserComponentInstance>(oldSchema.GetInstances());
            var oldViews =
                    m_views.Values.OfType<IComponentView>().Where(v => instances.Contains(v.Model)).ToList();
            foreach (var oldView in oldViews) {
                var newView = AddComponentInstanceToGraph(oldView.Position, newSchema.GetNewUcInstance(oldView.Model));
                // The new view is handed to BeforeDelete only when IsSimilar holds for the two
                // models; otherwise BeforeDelete gets null.
                var saveComponent = newView.Model.IsSimilar(oldView.Model) ? newView : null;
                oldView.BeforeDelete(saveComponent);
                DeleteObject(oldView);
            }

        }


        UserComponentView AddComponentInstanceToGraph(Point position, IUserComponentInstance instance) {
            // The instance joins the graph before its view is built.
            instance.AppendToGraph(m_graph);
            var newView = new UserComponentView(instance);
            AddComponentView(newView);
            // The position is set after the view is on the canvas, e.g. the old view's position in
            // ReplaceOneSchema.
            newView.Position = position;
            return newView;
        }

        void CheckSelect() {
            // Checks the select toggle and runs the graph control's button handling, as if the
            // user had pressed it.
            if (m_graphControl?.SelectButton.IsChecked != true) {
                m_graphControl.SelectButton.IsChecked = true;
                m_graphControl.GraphButtonChoose(m_graphControl.SelectButton);
            }
        }

        /// <summary>
        /// Connection drawing takes two or more clicks: the first starts a connection, later clicks
        /// on empty space add bend points and a click on an object attaches the end.
        /// </summary>
        void ConnectionModeLeftDown() {
            if (m_draggedElements.Count == 1 && m_draggedElements.First() is IConnectionView) {
                var connectionView = (IConnectionView) m_draggedElements.First();
                var point = Mouse.GetPosition(RealCanvas);
                LoadElementsUnderMouse();
                var targetView =
                    m_objectsUnderMouse.Except(new[] { connectionView })
                        .FirstOrDefault();
                // Nothing to attach to, so the click adds a point and the drawing goes on.
                if (targetView == null) {
                    connectionView.SetPoint(point);
                }
                else {
                    try {
                        targetView.AddConnection(connectionView, false, true);
                        connectionView.RecalculateEndPoint();
                    }
                    catch (Exception x) {
                        // Only these two exception types delete the connection; any other is
                        // caught and ignored, and the drawing ends below as if the attach had
                        // succeeded.
                        if (x is ArgumentException || x is NotImplementedException) {
                        DeleteObject(connectionView);
                        m_draggedElements.Clear();
                            MessageBox.Show(
                                "Cannot add this connection. " + Environment.NewLine + x.Message,
                                "Error");
                            return;
                    }
                    }
                    m_draggedElements.Clear();
                }
            }
            else {
                var point = Mouse.GetPosition(RealCanvas);
                LoadElementsUnderMouse();
                var sourceView = m_objectsUnderMouse.FirstOrDefault();
                // The view is built from the prototype, and the tool then gets a fresh prototype
                // of the same class, so the next connection does not share this model.
                var baseConnectionView = GraphConnectionType.GetViewFromClass((MachinationsConnection)m_insertedObject, point);
                m_insertedObject = GraphConnectionType.GetConnectionFromClass(((GraphConnection)m_insertedObject).ConnectionClass);
                // The model joins the graph before the start is attached; on a failed attach the
                // connection is deleted and the tool returns to select.
                m_graph.AddElement(baseConnectionView.Model);
                if(sourceView != null) {
                    try {
                        sourceView.AddConnection(baseConnectionView, true, true);
                        baseConnectionView.RecalculateStartPoint();
                    }
                    catch (Exception x) {
                        if (x is ArgumentException || x is NotImplementedException) {
                            DeleteObject(baseConnectionView);
                            m_graphControl.GraphButtonChoose(m_graphControl.SelectButton);
                            return;
                        }
                    }
                }
                AddConnectionView(baseConnectionView);
                // The new connection becomes the only dragged element, so mouse-move moves its
                // free end until the next click.
                m_draggedElements.Add(baseConnectionView);
                SelectObjects(new[] {baseConnectionView});
            }
        }

        /// <summary>
        /// Clicking an existing node switches to select mode and starts dragging it; any other
        /// click places a new node, and the node tool stays active.
        /// </summary>
        void NodeModeLeftDown() {
            LoadElementsUnderMouse();
            var view = m_objectsUnderMouse.OfType<INodeView<MachinationsNode>>().FirstOrDefault();
            if (view != null) {
                SelectFromNoSelectMode(view);
            }
            else {
                var point = Mouse.GetPosition(RealCanvas);
                // The prototype is cloned, so every placed node is independent of it and of other
                // placements.
                var tmpNode = ((GraphElement)m_insertedObject).Clone();
                // The cast to dynamic makes GetViewFromClass pick its overload by the clone's
                // runtime type.
                INodeView<MachinationsNode> baseNodeView = GraphSymbol.GetViewFromClass((dynamic)tmpNode);
                m_graph.AddElement(baseNodeView.Model);
                AddNodeView(baseNodeView);
                baseNodeView.Position = point;
                SelectObjects(new[] {baseNodeView});
            }
        }

        void ComponentModeLeftDown() {
            LoadElementsUnderMouse();
            var view = m_objectsUnderMouse.OfType<IComponentView>().FirstOrDefault();
            if (view != null) {
                SelectFromNoSelectMode(view);
            }
            else {
                var point = Mouse.GetPosition(RealCanvas);
                var schema = (IUserComponentSchema) m_insertedObject;
                // A schema not yet in the graph is cloned first, so the schema chosen in the
                // palette stays unchanged and the graph gets its own copy.
                if (!m_graph.UserComponents.Contains(schema)) {
                    var clonedSchema = schema.Clone();
                    clonedSchema.UpdateOuters();
                    AddComponentInstanceToGraph(point,
                        clonedSchema.GetNewUcInstance());
                    if (schema.Type == UserComponentType.Card) {
                        CreatedCardsChanged.Invoke();
                    }
                }
                else {
                    // A schema already in the graph gets one more instance of the same schema
                    // object.
                    AddComponentInstanceToGraph(point, schema.GetNewUcInstance());
                }
            }
        }

        /// <summary>
        /// Switches to select mode with the clicked view as the only selection and dragged element;
        /// m_dragLast starts the move from the click point.
        /// </summary>
        void SelectFromNoSelectMode(IObjectView view) {
            m_graphControl.GraphButtonChoose(m_graphControl.SelectButton);
            m_draggedElements.Add(view);
            SelectObjects(new[] { view });
            m_dragLast = Mouse.GetPosition(RealCanvas);
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException for a key that is already present, so
        /// registering the same view twice fails before anything reaches the canvas.
        /// </summary>
        void AddObjectView(IObjectView view) {
            m_views.Add(view.UiElement, view);
            foreach (var element in view.GetAllUiElements()) {
                RealCanvas.Children.Add(element);
                SetUiElementDepth(element);
            }
        }

        /// <summary>
        /// Higher ZIndex is drawn on top: text (-1) over lines (-100) over other shapes (-200) over
        /// component bodies (-1000); the select rectangle keeps 0 and covers all of them.
        /// </summary>
        static void SetUiElementDepth(UIElement uiElement) {
            if (uiElement is TextBlock) {
                Panel.SetZIndex(uiElement, -1);
            }
            else if (uiElement is Polyline) {
                Panel.SetZIndex(uiElement, -100);
            }
            else if (uiElement is UserComponentUiElement) {
                Panel.SetZIndex(uiElement, -1000);
            }
            else Panel.SetZIndex(uiElement, -200);
        }

        void SelectModeLeftDown() {
            LoadElementsUnderMouse();
            if (m_objectsUnderMouse.Any() && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) {
                // A Ctrl-click toggles selection: when every object under the mouse is already
                // selected, they are all unselected; otherwise those not yet selected are added.
                if (m_objectsUnderMouse.All(SelectedObjects.Contains)) {
                    m_objectsUnderMouse.ForEach(delegate(IObjectView o) {
                        SelectedObjects.Remove(o);
                        o.Selected = ViewSelectionMode.None;
                    });
                }
                else {
                    SelectedObjects.AddRange(m_objectsUnderMouse.Except(SelectedObjects).ToList());
                    m_objectsUnderMouse.ForEach(o => o.Selected = ViewSelectionMode.Selected);
                    m_componentsSettings.HideSettings(SelectedObjects);
                }
            }
            else {
                // Without Ctrl, a connection under the cursor takes priority over a point view.
                var connection = m_objectsUnderMouse.OfType<IConnectionView>().FirstOrDefault();
                var pointView = m_objectsUnderMouse.OfType<PointObjectView>().FirstOrDefault();
                if (connection != null) {
                    var point = Mouse.GetPosition(RealCanvas);
                    // The click position is passed to the connection before it becomes the dragged
                    // element that mouse-move and left-up work on.
                    connection.ClickOn(point);
                    m_draggedElements.Add(connection);
                    SelectObjects(new[] {(IObjectView) connection});
                    m_dragLast = point;
                    m_dragLast = Mouse.GetPosition(RealCanvas);
                }
                else if (pointView != null) {
                    // Pressing on an already selected view drags the whole selection; pressing on
                    // another one selects only it.
                    if (SelectedObjects.Contains(pointView)) {
                        m_draggedElements.AddRange(SelectedObjects);
                    }
                    else {
                        m_draggedElements.Add(pointView);
                        SelectObjects(new[] {pointView});
                    }
                    m_dragLast = Mouse.GetPosition(RealCanvas);
                }
                else {
                    // Empty space clears the selection and starts a rubber band at the cursor.
                    UnselectObjects();
                    m_selectRectangleDown = Mouse.GetPosition(RealCanvas);
                    Canvas.SetLeft(m_selectRectangle, m_selectRectangleDown.X);
                    Canvas.SetTop(m_selectRectangle, m_selectRectangleDown.Y);
                    m_selectRectangle.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Finishes what left-down started: a connection point drag, a move of views or a
        /// rubber-band selection.
        /// </summary>
        void SelectModeLeftUp() {
            if (m_draggedElements.Any()) {
                if (m_draggedElements.Count == 1 && m_draggedElements.First() is IConnectionView) {
                    var draggedConnection = (IConnectionView)m_draggedElements.First();
                    var current = Mouse.GetPosition(RealCanvas);
                    // No movement since the press counts as a click: an inner point is removed,
                    // while start and end points stay.
                    if (current.Equals(m_dragLast)) {//click
                        if (!draggedConnection.MovingPointIsLast() && !draggedConnection.MovingPointIsFirst()) {
                            draggedConnection.RemovePoint(true);
                        }
                        m_draggedElements.Clear();
                        return;
                    }
                    // The moving point is detached before the hit test, so the connection's old
                    // end does not decide where it attaches.
                    draggedConnection.DetachMovingPoint();
                    LoadElementsUnderMouse();
                    var targetView =
                        m_objectsUnderMouse.Except(new[] { draggedConnection })
                            .FirstOrDefault();
                    // Inner points, and end points released over empty space, only move; an end
                    // point released over a view attaches to it.
                    if (targetView == null || !draggedConnection.MovingPointIsFirst() && !draggedConnection.MovingPointIsLast()) {
                        draggedConnection.MovePoint(current);
                    }
                    else {
                        var isLast = draggedConnection.MovingPointIsLast();
                        try {
                            // The last point attaches as the end and any other as the start, and
                            // the matching end point is then recalculated for the view.
                            targetView.AddConnection(draggedConnection, !isLast, true);
                            if(isLast) draggedConnection.RecalculateEndPoint();
                            else draggedConnection.RecalculateStartPoint();
                        }
                        catch (NotImplementedException) {
                            MessageBox.Show("k tomuto bodu nelze hranu připojit");
                            // On a failed attach the drag ends too, so the point stops following
                            // the mouse.
                            m_draggedElements.Clear();
                            return;
                        }
                    }
                }
                m_draggedElements.Clear();
            }
            else if (m_selectRectangle.Visibility == Visibility.Visible) {
                m_selectRectangle.Visibility = Visibility.Collapsed;
                // An ArgumentException or InvalidOperationException from here reaches the caller's
                // catch.
                SelectObjects(GetSelectedObjects(Mouse.GetPosition(RealCanvas)));
            }
        }

        /// <summary>
        /// Builds the rectangle from the press and release points in either drag direction.
        /// </summary>
        List<IObjectView> GetSelectedObjects(Point selectRectangleUp) {
            var left = Math.Min(m_selectRectangleDown.X, selectRectangleUp.X);
            var right = Math.Max(m_selectRectangleDown.X, selectRectangleUp.X);
            var top = Math.Min(m_selectRectangleDown.Y, selectRectangleUp.Y);
            var bottom = Math.Max(m_selectRectangleDown.Y, selectRectangleUp.Y);
            var selectedViews = new List<IObjectView>();
            // A rectangle under 5 units in either direction selects nothing: from (10,10) to
            // (13,200) is 3 wide, so the list stays empty and SelectObjects clears the selection.
            if (bottom - top < 5 || right - left < 5) return selectedViews;
            m_views.Values
                .OfType<IConnectionView>()
                .ToList()
                .ForEach(
                    delegate(IConnectionView connection) {
                        // A connection is selected when its first or last point lies inside; bend
                        // points are not tested.
                        if (GeometryUtils.IsBetween(left, right, top, bottom, connection.Model.Points.First()) ||
                            GeometryUtils.IsBetween(left, right, top, bottom, connection.Model.Points.Last())) {
                            selectedViews.Add(connection);
                        }
                    });
            selectedViews.AddRange(
                m_views.Values
                    .OfType<PointObjectView>()
                    .Where(
                        pointObjectView => !(pointObjectView is InOutOuterView) && GeometryUtils.IsBetween(left, right, top, bottom, pointObjectView.Position)));
            return selectedViews;
        }

        public void SelectAll() {
            SelectObjects(m_views.Values);
            // The canvas takes the focus from the button, so Ctrl+C reaches its command binding.
            ScrollViewer.Focus();
        }

        /// <summary>
        /// The input is enumerated once into a list; an empty input clears the selection instead.
        /// </summary>
        void SelectObjects(IEnumerable<IObjectView> selected) {
            var enumerable = selected as IList<IObjectView> ?? selected.ToList();
            if (!enumerable.Any()) {
                UnselectObjects();
            }
            else {
                // The old views are marked unselected before the list is replaced, so no view
                // keeps a stale mark.
                SelectedObjects.ForEach(o => o.Selected = ViewSelectionMode.None);
                SelectedObjects.Clear();
                SelectedObjects.AddRange(enumerable);
                SelectedObjects.ForEach(o => o.Selected = ViewSelectionMode.Selected);
                // The settings panel gets the new selection.
                m_componentsSettings.HideSettings(m_selectedObjects);
            }
        }
        public void UnselectObjects() {
            SelectedObjects.ForEach(o => o.Selected = ViewSelectionMode.None);
            SelectedObjects.Clear();
            // Null passes no selection to the settings panel.
            m_componentsSettings.HideSettings(null);
        }
        #region EventInvokations

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// The hit test uses a circle of radius 5 around the cursor rather than a point, so thin
        /// lines near the cursor are hit; the callback receives hits from the topmost visual
        /// downward, so FirstOrDefault on the result takes the topmost view.
        /// </summary>
        void LoadElementsUnderMouse() {
            m_objectsUnderMouse.Clear();
            var point = Mouse.GetPosition(RealCanvas);
            VisualTreeHelper.HitTest(
                RealCanvas,
                null,
                NodesAndConnectionsCallback,
                new GeometryHitTestParameters(new EllipseGeometry(point, 5, 5)));
        }

        /// <summary>
        /// The graph's size was changed from elsewhere, so all four size properties are announced
        /// again for the bindings.
        /// </summary>
        void OnSizeChanged() {
            OnPropertyChanged(nameof(CanvasWidth));
            OnPropertyChanged(nameof(ViewBoxWidth));
            OnPropertyChanged(nameof(CanvasHeight));
            OnPropertyChanged(nameof(ViewBoxHeight));
        }

        /// <summary>
        /// A hit on any Canvas ends the test, so visuals below it are not collected; hits on UI
        /// elements that are not dictionary keys are skipped and the test goes on.
        /// </summary>
        HitTestResultBehavior NodesAndConnectionsCallback(HitTestResult result) {
            var visualHit = result.VisualHit as UIElement;
            if (visualHit != null) {
                if (visualHit is Canvas) {
                    return HitTestResultBehavior.Stop;
                }
                IObjectView objView;
                if (m_views.TryGetValue(visualHit, out objView)) {
                    m_objectsUnderMouse.Add(objView);
                }
                return HitTestResultBehavior.Continue;
            }
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Copies only nodes and connections: the node behind each selected simlink is dropped,
        /// then every element that is neither a node nor a connection is dropped.
        /// </summary>
        void CopyCommand(object sender, ExecutedRoutedEventArgs e) {
            var copiedElements = new List<GraphElement>();
            SelectedObjects.ForEach(so => copiedElements.Add(so.GetModelElement()));
            var simlinks = from o in SelectedObjects
                where o is SimlinkView
                select o as SimlinkView;
            foreach (var simlinkView in simlinks) {
                copiedElements.RemoveAll(n => n.Equals(simlinkView.Model.Node));
            }
            foreach (var o in from c in SelectedObjects
                where !(c.GetModelElement() is MachinationsNode) && !(c.GetModelElement() is MachinationsConnection)
                select c) {
                copiedElements.Remove(o.GetModelElement());
            }
            CopyElements(copiedElements);
        }

        /// <summary>
        /// Builds m_copies as clones whose connections point only at other clones.
        /// </summary>
        void CopyElements(List<GraphElement> copiedElements) {
            m_copies.Clear();
            // Ids are renumbered to list positions, so after this each copied element's Id equals
            // its index in copiedElements and in m_copies. This overwrites the Id on the live
            // source elements too, not only on the clones. Elements outside the copy count as
            // none (-1).
            m_graph.Elements.ForEach(ge => ge.Id = -1);
            for (var i = 0; i < copiedElements.Count; i++) {
                copiedElements[i].Id = i;
            }
            copiedElements.ForEach(ce => m_copies.Add((GraphElement) ce.Clone()));
            foreach (var graphElement in m_copies) {
                // Turn pools and simlinks are cleared on the clones, so the copies carry none of
                // the source's run state or simlinks.
                graphElement.TurnPools.Clear();
                if (graphElement is MachinationsNode) ((MachinationsNode) graphElement).Simlinks.Clear();
            }

            for (var i = 0; i < copiedElements.Count; i++) {
                var connection = copiedElements[i] as MachinationsConnection;
                if (connection != null) {
                    // Both ends inside the copy link clone to clone; an end outside it becomes a
                    // free point at that element's position with Id -1, so copying A and a
                    // connection A to B without B gives a connection from A' to a loose end where
                    // B was.
                    if (connection.Start != null) {
                        if (copiedElements.Contains(connection.Start)) {
                            ((MachinationsConnection) m_copies[i]).ConnectToElement(m_copies[copiedElements.IndexOf(connection.Start)]);
                        }
                        else {
                            ((MachinationsConnection) m_copies[i]).Points.Insert(0, connection.Start.GetPosition());
                            ((MachinationsConnection) m_copies[i]).StartId = -1;
                        }
                    }
                    if (connection.End != null) {
                        if (copiedElements.Contains(connection.End)) {
                            ((MachinationsConnection) m_copies[i]).ConnectToElement(m_copies[copiedElements.IndexOf(connection.End)], false);
                        }
                        else {
                            ((MachinationsConnection)m_copies[i]).Points.Add(connection.End.GetPosition());
                            ((MachinationsConnection)m_copies[i]).EndId = -1;
                        }
                    }
                }
            }
            // Every clone gets CopyShift after the wiring.
            m_copies.ForEach(c => { c.CopyShift(); });
        }

        /// <summary>
        /// Pastes the shared clones into the graph with new views and selects them; if a step after
        /// loading throws, the views already received are deleted.
        /// </summary>
        void PasteCommand(object sender, ExecutedRoutedEventArgs e) {
            var views = new List<IObjectView>();
            try {
                views  = ProgramControlUtils.
                    LoadWithViews(m_graph, this, false, m_copies, new List<IUserComponentSchema>()).
                    ToList();
                SelectObjects(views);
            }
            catch (Exception) {
                views.ForEach(DeleteObject);
            }
            // m_copies is re-cloned from itself, so the next paste creates new objects; ToList is
            // needed because CopyElements clears m_copies before reading the list.
            CopyElements(m_copies.ToList());
        }
    }
}
