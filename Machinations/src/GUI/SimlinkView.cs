/*
 * Small round view that gives an existing node view a second position on the canvas. It takes its
 * colour, model element and inhibited state from the shared node and keeps its position and
 * connections in a SimlinkModel. It also mirrors selection and highlight into the node's real
 * view. Connections attached here are linked in the model to the node itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public class SimlinkView : PointObjectView
    {
        private readonly INodeView<MachinationsNode> m_realView;
        private readonly SimlinkModel m_model;

        public SimlinkView(INodeView<MachinationsNode> realView, SimlinkModel model)
        {
            m_realView = realView;
            m_model = model;
            // A CornerRadius equal to the 20-unit size turns the square border into a circle.
            m_uiElement = new Border()
            {
                CornerRadius = new CornerRadius(Radius),
                Width = Radius,
                Height = Radius,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(model.Node.Color),
                BorderThickness = new Thickness(2)
            };
        }

        public override Point Position
        {
            get { return m_position; }
            set
            {
                // Unchanged positions are ignored, so connections are not re-clipped and the model
                // is not rewritten.
                if (!value.Equals(m_position))
                {
                    base.Position = value;
                    m_model.Position = value;
                }
            }
        }

        public SimlinkModel Model => m_model;

        public override string Label
        {
            get { return m_textBlock.Text; }
            set
            {
                // Non-empty labels get an "l:" prefix, so "Gold" shows as "l:Gold"; an empty label
                // stays empty.
                if (value == "" )
                    base.Label = "";
                else
                    base.Label = "l:" + value;
                UpdateLabelPosition();

            }
        }

        public override Color BaseColor => m_model.Node.Color;

        public override ViewSelectionMode Selected
        {
            set
            {
                base.Selected = value;
                // Forwards only when the real view differs, which stops an endless back-and-forth
                // if the real view mirrors the change back here.
                if(m_realView.Selected != m_selected)
                    m_realView.Selected = value;
            }
        }

        public override ViewHighlightMode Highlighted
        {
            set
            {
                base.Highlighted = value;
                if (m_realView.Highlighted != m_highlighted)
                    m_realView.Highlighted = value;
            }
        }

        public INodeView<MachinationsNode> RealView => m_realView;

        public override int Radius => 20;

        public override void ColorView(Brush brush)
        {
            ((Border)m_uiElement).BorderBrush = brush;
        }
        public override Machinations.FromFlash.graph.GraphElement GetModelElement()
        {
            return m_model.Node;
        }

        public override void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            // With withModel false only the view links are recorded. Otherwise the connection also
            // joins the simlink model's list, and its model end is tied to the node itself.
            base.AddConnection(connectionView, start);
            if (!withModel) return;
            m_model.Connections.Add(connectionView.Model);
            connectionView.Model.ConnectToElement(m_model.Node, start);

        }

        public override void RemoveConnection(IConnectionView connection, bool start)
        {
            base.RemoveConnection(connection, start);
            // Base has already unlinked the model end; this also drops the connection from the
            // simlink model's list.
            m_model.Connections.Remove(connection.Model);

        }

        public override void Dispose()
        {
            base.Dispose();
            m_model.Dispose();
        }

        protected override Brush GetBrushForNormalSelection()
        {
            if (Model.Node.Inhibited)
                return Brushes.LightGray;
            return new SolidColorBrush(Model.Node.Color);
        }

        public SimlinkView CreateSimlinkView()
        {
            // Asks the real view for a new simlink and places it 20 units below this one.
            var simlinkView = m_realView.CreateSimlinkView(null);
            simlinkView.Position = new Point(Position.X, Position.Y + 20);
            return simlinkView;
        }
    }
}
