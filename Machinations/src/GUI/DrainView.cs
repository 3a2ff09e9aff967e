/*
 * Draws a drain node as an outlined triangle pointing down, in the model's colour; ColorView swaps
 * its stroke to recolour it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    class DrainView : NodeView<Drain>
    {
        public DrainView(Drain node) : base(node)
        {
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            // The polygon's points are laid out around its own origin, so putting that origin on
            // the node position centres the triangle there.
            m_uiElement.SetValue(Canvas.LeftProperty, value.X);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y);
        }

        public override int Radius
        {
            get { return 30; }
        }

        public override void InitShape()
        {
            // With Radius 30 and integer division the corners are (-15,-10), (15,-10) and (0,15),
            // so the tip points down, which mirrors the source triangle.
            m_uiElement = new Polygon
            {
                Points =
                    new PointCollection
                        {
                            new Point(-Radius/2, -Radius/3),
                            new Point(Radius/2, -Radius/3),
                            new Point(0, Radius/2)
                        },
                Fill = Brushes.Transparent,
                Stroke = new SolidColorBrush(m_model.Color),
                StrokeThickness = 2.0
            };
        }

        public override void ColorView(Brush brush)
        {
            ((Polygon) m_uiElement).Stroke = brush;
        }
    }
}
