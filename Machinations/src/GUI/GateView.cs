/*
 * Draws a gate node as an outlined diamond, made from a square rotated 45 degrees; recolouring
 * swaps its stroke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public class GateView : NodeView<Gate>
    {
        public GateView(Gate node) : base(node)
        {
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            m_uiElement.SetValue(Canvas.LeftProperty, value.X);
            // The rotation turns about the square's top-left corner, so that corner becomes the
            // top vertex of the diamond. Placing it Radius/2 (15) above the node centres the
            // diamond's vertical diagonal, about 30 long, on the position.
            m_uiElement.SetValue(Canvas.TopProperty, value.Y - Radius / 2);
        }

        public override int Radius
        {
            get { return 30; }
        }

        public override void InitShape()
        {
            Rectangle rect = new Rectangle();
            // 900/2 is 450, so side is about 21.21 and its diagonal is about 30, which equals
            // Radius.
            double side = Math.Sqrt(Radius * Radius / 2);
            rect.Width = side;
            rect.Height = side;
            rect.Fill = Brushes.Transparent;
            rect.Stroke = new SolidColorBrush(m_model.Color);
            rect.StrokeThickness = 2.0;
            rect.RenderTransform = new RotateTransform(45);
            m_uiElement = rect;
        }

        public override void ColorView(Brush brush)
        {
            ((Rectangle)m_uiElement).Stroke = brush;
        }
    }
}
