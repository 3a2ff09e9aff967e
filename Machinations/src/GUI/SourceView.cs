/*
 * Draws a source node as an outlined triangle pointing up, in the model's colour; ColorView swaps
 * its stroke to recolour it.
 */
using Machinations.FromFlash.machinations.model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Machinations.GUI
{
    class SourceView : NodeView<Source>
    {
        public SourceView(Source node) : base(node)
        {
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            // The polygon's points surround its own origin, so putting that origin on the node
            // position centres the triangle there.
            m_uiElement.SetValue(Canvas.LeftProperty, value.X);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y);
        }

        public override int Radius
        {
            get { return 30; }
        }

        public override void InitShape()
        {
            // With Radius 30 and integer division the corners are (-15,10), (15,10) and (0,-15),
            // which is the drain triangle flipped so it points up.
            Polygon poly = new Polygon
            {
                Points =
                    new PointCollection
                        {
                            new Point(-Radius/2, Radius/3),
                            new Point(Radius/2, Radius/3),
                            new Point(0, -Radius/2)
                        },
                Fill = Brushes.Transparent,
                Stroke = new SolidColorBrush(m_model.Color),
                StrokeThickness = 2.0
            };

            m_uiElement = poly;
        }

        public override void ColorView(Brush brush)
        {
            ((Polygon)m_uiElement).Stroke = brush;
        }
    }
}
