/*
 * Shows a user component as a square that holds a scaled snapshot of its internal graph, with the
 * outer in/out points placed on its border. UserComponentView keeps its position and the model's
 * in step, and places each InOutOuterView where the line from the graph's centre to that in/out
 * meets the border. Before deletion it moves the component's connections to a replacement view.
 * UserComponentUiElement draws the internal graph on a painting canvas, crops the resulting
 * bitmap, and fills its background with the brush that ColorView swaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Machinations.UserComponents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Machinations.FromFlash.graph;
using System.Windows.Ink;
using Machinations.FromFlash.machinations.model;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Machinations.GUI
{
    /// <summary>
    /// Graphical UI representation.
    /// </summary>
    public class UserComponentView : PointObjectView, IComponentView, IObjectView<IUserComponentInstance>
    {
        private IUserComponentInstance m_model;

        /// <summary>
        /// There is one outer view per OuterInOut, kept in the model's order. BeforeDelete relies
        /// on that order when it moves connections.
        /// </summary>
        private List<InOutOuterView> m_inOutOuterViews;

        /// <summary>
        /// Raised after the outer in/out views are rebuilt. The call made from the constructor
        /// reaches no handlers, because none can be attached yet.
        /// </summary>
        public event Action InOutChanged;

        public UserComponentView(IUserComponentInstance component)
        {
            m_model = component;
            component.ComponentChanged += OnComponentChanged;
            m_uiElement = new UserComponentUiElement(component.Radius, component.InternalGraph, m_model.Color);

            m_textBlock.Text = m_model.Name;
            UpdateLabelPosition();

            // The list must exist before UpdateInOutViews runs, since that method clears it and
            // then refills it.
            m_inOutOuterViews = new List<InOutOuterView>();
            UpdateInOutViews();

            // A change in the inhibited state clears the highlight, and the model's select and
            // unselect events are mirrored into the view's selection.
            component.InhibitedChanged +=
                () =>
                {
                    Selected = ViewSelectionMode.None;
                };
            m_model.OnSelect += () => { Selected = ViewSelectionMode.Selected; };
            m_model.OnUnselect += () => { Selected = ViewSelectionMode.None; };
        }

        public override string Label
        {
            get { return m_model.Name; }
            set { m_model.Name = value; }
        }

        public override Point Position
        {
            get { return m_model.Position; }
            set
            {
                // The model is written first because both the Position getter and PointOnEdge read
                // it. That way the in/out views are placed around the new position.
                m_model.Position = value;
                UpdateInOutViewsPositions();
                base.Position = value;
            }
        }

        public IUserComponentInstance Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        public List<InOutOuterView> InOutOuterViews
        {
            get { return m_inOutOuterViews; }
            set { m_inOutOuterViews = value; }
        }

        public override GraphElement GetModelElement()
        {
            return (GraphElement) m_model;
        }

        public override int Radius
        {
            get
            {
                return m_model.Radius;
            }
        }

        protected override Brush GetBrushForNormalSelection()
        {
            return Model.Inhibited ? Brushes.LightGray : new SolidColorBrush(m_model.Color);
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            // The element is Radius wide and tall, so shifting it by integer Radius/2 centres it;
            // Radius 60 puts its left edge 30 left of the position.
            m_uiElement.SetValue(Canvas.LeftProperty, value.X - Radius / 2);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y - Radius / 2);
        }

        protected override void UpdateLabelPosition()
        {
            // The label moves 3 left per character to roughly centre it, and sits 0.6*Radius below
            // the centre, just past the square's bottom edge at 0.5*Radius.
            m_textBlock.SetValue(Canvas.LeftProperty, Model.Position.X - m_textBlock.Text.Length * 3);
            m_textBlock.SetValue(Canvas.TopProperty, Model.Position.Y + Radius * 0.6);
        }

        /// <summary>
        ///     Removes references to views after deletion of this view.
        /// </summary>
        /// <param name="replaceView">The new view of this component.</param>
        public void BeforeDelete(IComponentView replaceView = null)
        {
            // Outer views are matched by index, so replaceView needs at least as many of them, in
            // the same order.
            for (int i = 0; i < InOutOuterViews.Count; i++)
            {
                var inOutOuterView = InOutOuterViews[i];
                bool inputInOut = inOutOuterView.Model.Input;
                // An input in/out is the end of its connections, so the connections are removed
                // and re-added with start false; an output in/out uses start true.
                var connections = inputInOut ? inOutOuterView.InputConnections : inOutOuterView.OutputConnections;
                // This loop ends only because RemoveConnection takes conn out of this list.
                while (connections.Any())
                {
                    var conn = connections.First();
                    inOutOuterView.RemoveConnection(conn, !inputInOut);
                    inOutOuterView.Model.OuterConnections.Clear();
                    // When replaceView is null, the whole call is skipped and the connection is
                    // only detached; in either case its end point is recomputed afterwards.
                    replaceView?.InOutOuterViews[i].AddConnection(conn, !inputInOut, true);
                    conn.RecalculateEndPoint(false);
                }
            }

            // Connections attached directly to the component move the same way, incoming as ends
            // and outgoing as starts; with no replaceView the lists are simply emptied.
            m_inputConnections.ForEach(c => replaceView?.AddConnection(c, false, true));
            m_inputConnections.Clear();
            m_outputConnections.ForEach(c => replaceView?.AddConnection(c, true, true));
            m_outputConnections.Clear();
        }

        public override void RemoveConnection(IConnectionView connection, bool start)
        {
            base.RemoveConnection(connection, start);
            // After the view-side removal, the matching end of the model connection is also
            // detached from this component.
            connection.Model.DisconnectElement(start);
        }

        internal void UpdateInOutViewsPositions()
        {
            // Each outer in/out is projected from the internal graph's centre onto the square's
            // border, keeping its direction from the centre.
            Point center = m_model.InternalGraph.GetCenter();
            m_inOutOuterViews.ForEach(v => v.Position = PointOnEdge(center, v.Model.Position));
        }

        public override void ColorView(Brush brush)
        {
            ((UserComponentUiElement) m_uiElement).Brush = brush;
            m_uiElement.InvalidateVisual();
        }

        public override void Dispose()
        {
            base.Dispose();
            m_model.Dispose();
        }

        public List<UIElement> GetInOutsUiElements()
        {
            return m_inOutOuterViews.SelectMany(v => v.GetAllUiElements()).ToList();
        }

        public override void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            base.AddConnection(connectionView, start);
            // When withModel is false, only the view lists change and the model connection is left
            // as it is.
            if (withModel)
                connectionView.Model.ConnectToElement((GraphElement) Model, start);
        }

        // -- Private methods.

        private void OnComponentChanged()
        {
            // The snapshot is redrawn only when the model's graph is no longer equal to the one
            // already drawn; after that the element is resized to the current Radius.
            UserComponentUiElement userCompPresenter = (UserComponentUiElement) m_uiElement;
            if (!userCompPresenter.Graph.Equals(m_model.InternalGraph))
                userCompPresenter.ChangeGraph(m_model.InternalGraph);

            userCompPresenter.Width = userCompPresenter.Height = Radius;
            // Assigning Position to itself reruns the setter, which repositions the in/out views
            // and the centred element for the new Radius.
            Position = Position;
        }

        private Point PointOnEdge(Point center, Point inOutPosition)
        {
            Point translatedPoint = new Point(inOutPosition.X - center.X, inOutPosition.Y - center.Y);
            Point onEdgePoint;
            var halfRadius = Radius / 2;
            // Both sides are scaled by the same halfRadius, so in effect this compares |Y| with
            // |X|. A mostly horizontal offset lands on the left or right edge.
            if (Math.Abs(halfRadius * translatedPoint.Y) <= Math.Abs(halfRadius * translatedPoint.X))
            {
                // Scales the offset so its larger axis equals halfRadius; with Radius 60 and
                // offset (20, 10) the point is (30, 15).
                // A point at the center has no direction and stays at the center.
                onEdgePoint = new Point(Math.Sign(translatedPoint.X) * halfRadius,
                    translatedPoint.X == 0 ? 0 : Math.Sign(translatedPoint.X) * (halfRadius * translatedPoint.Y) / translatedPoint.X);
            }
            else
            {
                // In this branch |Y| is larger than |X|, so Y is never zero. With Radius 60 and
                // offset (10, -20) the result is (15, -30), on the top edge.
                onEdgePoint = new Point(Math.Sign(translatedPoint.Y) * (halfRadius * translatedPoint.X) / translatedPoint.Y,
                    Math.Sign(translatedPoint.Y) * halfRadius);
            }
            return new Point(onEdgePoint.X + Position.X, onEdgePoint.Y + Position.Y);
        }

        private void UpdateInOutViews()
        {
            m_inOutOuterViews.Clear();
            // An empty internal graph gets no outer views, and its centre is never requested.
            if (m_model.InternalGraph.Elements.Any())
            {
                Point center = m_model.InternalGraph.GetCenter();
                foreach (OuterInOut inOutModel in m_model.OuterInOuts)
                {
                    Point point = PointOnEdge(center, inOutModel.Position);
                    InOutOuterView newView = new InOutOuterView(inOutModel, point);
                    m_inOutOuterViews.Add(newView);
                }
            }
            InOutChanged?.Invoke();
        }
    }




    /// <summary>
    /// Canvas for drawing the component, can not be hit test visible becouse of wpf.
    /// </summary>
    public class UserComponentUiElement : Border
    {
        private Brush m_brush;
        private Machinations.WPF.PaintingCanvas m_paintingCanvas;
        private Graph m_graph;
        private Viewbox m_viewBox;

        public UserComponentUiElement(int radius, Graph graph, Color color)
        {
            m_graph = graph;
            Width = radius;
            Height = radius;
            m_paintingCanvas = new Machinations.WPF.PaintingCanvas();
            // The canvas is reset and given the graph, and made hit-test invisible, before
            // CreateImage draws the views onto it.
            m_paintingCanvas.Reset();
            m_paintingCanvas.Initialize(m_graph, null, null);
            m_paintingCanvas.IsHitTestVisible = false;
            m_viewBox = new Viewbox
            {
                Child = CreateImage()
            };
            Child = m_viewBox;
            m_brush = new SolidColorBrush(color);
        }

        public Brush Brush
        {
            get { return m_brush; }
            set { m_brush = value; }
        }

        public Graph Graph
        {
            get { return m_graph; }
        }

        public void ChangeGraph(Graph graph)
        {
            m_graph = graph;
            m_paintingCanvas.Reset(graph);
            m_viewBox.Child = CreateImage();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Setting Background here makes a brush swapped by ColorView take effect on the next
            // render.
            Background = m_brush;
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Creates Image of the underlying graph with properly picked graphviews.
        /// </summary>
        /// <returns>UIElement containing the rendered image.</returns>
        private Image CreateImage()
        {
            // Maps each model element to its created view; the second pass uses this map to wire
            // connections.
            var createdViews = new Dictionary<GraphElement, IObjectView>();
            // Create all views.
            m_graph.Elements.ForEach(e =>
                {
                    ProgramControlUtils.CreateViews(e, m_paintingCanvas, createdViews, m_graph.Elements, true);
                });
            // Connections are wired in a separate pass because the views at both of their ends
            // must exist first.
            m_graph.Elements.ForEach(e =>
            {
                var conn = e as MachinationsConnection;
                if (conn != null)
                    ProgramControlUtils.ConnectConnections(conn, m_graph.Elements, createdViews, false);
            }
            );
            Image image;
            CroppedBitmap croppedBitmap;
            try
            {
                croppedBitmap = new CroppedBitmap(m_paintingCanvas.CreateBitmap(), m_graph.GetRectangle());
                image = new Image { Source = croppedBitmap };
            }
                
            catch (ArgumentException)
            {

                // If the bitmap or the crop rectangle is rejected, a message box is shown and an
                // empty Image is returned, so the Viewbox still gets a child.
                MessageBox.Show("nepovedlo se nacist obrazek komponenty");
                image = new Image();
            }

            return image;
        }
    }
}
