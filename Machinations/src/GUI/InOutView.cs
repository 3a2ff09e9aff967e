/*
 * Square point view for a user component's input or output: a 20-unit border box with a thick
 * black border, labelled with the element's name. Renaming writes through to the model. Linking
 * ties the connection's model to the element before the view link is recorded, and colouring
 * recolours the border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.UserComponents;

namespace Machinations.GUI
{
    public abstract class InOutView : PointObjectView
    {
        protected readonly InOutBase m_inOut;

        protected InOutView(InOutBase inOut)
        {
            m_inOut = inOut;

            var border = new Border
            {
                Width = Radius,
                Height = Radius,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(4)
            };
            m_uiElement = border;
            m_textBlock.Text = m_inOut.Name;
        }

        public override int Radius => 20;

        public override string Label
        {
            get { return m_inOut.Name; }
            set
            {
                // Only a real change renames the model and moves the label.
                if (m_inOut.Name != value)
                {
                    m_inOut.Name = value;
                    base.Label = value;
                }
            }
        }

        public override void AddConnection(IConnectionView connectionView, bool start, bool withModel = true)
        {
            // The model link goes to the input or output element itself; base then records the
            // view link.
            if (withModel)
                connectionView.Model.ConnectToElement(m_inOut, start);
            base.AddConnection(connectionView, start);
        }

        public override void ColorView(Brush brush)
        {
            ((Border) m_uiElement).BorderBrush = brush;
        }
        public override Machinations.FromFlash.graph.GraphElement GetModelElement()
        {
            return m_inOut;
        }

        public override void Dispose()
        {
            m_inOut.Dispose();
            base.Dispose();
        }
    }
}
