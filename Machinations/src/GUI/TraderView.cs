/*
 * Renders a trader node as a custom-drawn glyph: two opposed triangles divided by a vertical bar.
 * The view builds a TraderUiElement from its radius and the model's line thickness and colour, and
 * puts the element's drawing origin on the node position. To recolour, it swaps the brush and
 * forces a redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    class TraderView : NodeView<Trader>
    {
        public TraderView(Trader node) : base(node)
        {
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            m_uiElement.SetValue(Canvas.LeftProperty, value.X);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y);
        }

        public override int Radius
        {
            get { return 30; }
        }

        public override void InitShape()
        {
            m_uiElement = new TraderUiElement(Radius, m_model.Thickness, new SolidColorBrush(m_model.Color));
        }

        public override void ColorView(Brush brush)
        {
            ((TraderUiElement)m_uiElement).Brush = brush;
            // OnRender is what reads the brush, so the new colour appears only after invalidation.
            m_uiElement.InvalidateVisual();
        }
    }


    /// <summary>
    /// Trader-specific UI class.
    /// </summary>
    public class TraderUiElement : UIElement
    {
        private Brush m_brush;
        private int m_radius = 30;
        private double m_thickness = 2.0;

        public TraderUiElement(int radius, double thickness, Brush brush = null)
        {
            m_radius = radius;
            m_thickness = thickness;
            m_brush = brush ?? Brushes.Black;
        }

        public Brush Brush
        {
            get { return m_brush; }
            set { m_brush = value; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {

            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(0, -m_radius / 2), new Point(0, m_radius / 2));

            // Dividing the int radius by this double keeps the fraction, so radius 30 gives 12.
            // The other divisions are integer and give 15, 6 and 3.
            double divider = 2.5;

            // Upper-left triangle: a vertical side at x=-12 running from y=-15 to 3, with both of
            // its ends joined to a tip at (12,-6), so it points right.
            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(-m_radius / divider, -m_radius / 2), new Point(-m_radius / divider, m_radius / 10));

            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(-m_radius / divider, -m_radius / 2), new Point(m_radius / divider, -m_radius / 5));

            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(-m_radius / divider, m_radius / 10), new Point(m_radius / divider, -m_radius / 5));

            // Lower-right triangle: a vertical side at x=12 running from y=-3 to 15, with both of
            // its ends joined to a tip at (-12,6), so it points left.
            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(m_radius / divider, -m_radius / 10), new Point(m_radius / divider, m_radius / 2));
            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                    new Point(m_radius / divider, -m_radius / 10), new Point(-m_radius / divider, m_radius / 5));
            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                    new Point(m_radius / divider, m_radius / 2), new Point(-m_radius / divider, m_radius / 5));
            // This circle has a transparent fill over the full radius, so it draws nothing visible
            // but gives the element a hit-testable area.
            drawingContext.DrawEllipse(Brushes.Transparent, new Pen(Brushes.Transparent, 0), new Point(0, 0), m_radius, m_radius);
            base.OnRender(drawingContext);
        }
    }
}
