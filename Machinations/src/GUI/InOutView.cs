using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.UserComponents;

namespace Machinations.GUI
{
    public abstract class InOutView : PointObjectView
    {
        protected readonly InOutBase m_input;

        protected InOutView(InOutBase input)
        {
            m_input = input;

            // A square outline whose side is Radius, positioned by PointObjectView.
            var border = new Border
            {
                Width = Radius,
                Height = Radius,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(4)
            };
            m_uiElement = border;
            m_textBlock.Text = m_input.Name;
        }

        public override int Radius => 20;

        public override string Label
        {
            get { return m_input.Name; }
            set
            {
                // The label is written back to the model and redrawn only when the name actually
                // changes.
                if (m_input.Name != value)
                {
                    m_input.Name = value;
                    base.Label = value;
                }
            }
        }

        /// <summary>
        /// The model link is made before the views are linked, and base is always called with
        /// withModel true.
        /// </summary>
        public override void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            if (withModel)
                connectionView.Model.ConnectToElement(m_input, start);
            base.AddConnection(connectionView, start);
        }

        public override void ColorView(Brush brush)
        {
            ((Border) m_uiElement).BorderBrush = brush;
        }
        public override Machinations.FromFlash.graph.GraphElement GetModelElement()
        {
            return m_input;
        }

        public override void Dispose()
        {
            m_input.Dispose();
            base.Dispose();
        }
    }
}
