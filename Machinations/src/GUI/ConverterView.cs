/*
 * Renders a converter node as a custom-drawn glyph. The view builds a ConverterUiElement from its
 * radius and the model's line thickness and colour, and puts the element's drawing origin on the
 * node position. To recolour, it swaps the element's brush and forces a redraw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    class ConverterView : NodeView<Converter>
    {
        public ConverterView(Converter node) : base(node)
        {
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            // No offset is needed because ConverterUiElement draws around its own (0,0), so the
            // glyph is centred on the position.
            m_uiElement.SetValue(Canvas.LeftProperty, value.X);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y);
        }

        public override int Radius
        {
            get { return 30; }
        }

        public override void InitShape()
        {
            m_uiElement = new ConverterUiElement(Radius, m_model.Thickness, new SolidColorBrush(m_model.Color));
        }

        public override void ColorView(Brush brush)
        {
            ((ConverterUiElement)m_uiElement).Brush = brush;
            // OnRender is the only place the brush is read, so the new colour shows only after
            // invalidation.
            m_uiElement.InvalidateVisual();
        }
    }


    /// <summary>
    /// Converter-specific UI class.
    /// </summary>
    public class ConverterUiElement : UIElement
    {
        private Brush m_brush;
        private int m_radius = 30;
        private double m_thickness = 2.0;

        public ConverterUiElement(int radius, double thickness, Brush brush = null)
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

        /// <summary>
        /// Halves and quarters of the radius use integer division, so radius 30 gives 15 and 7. The
        /// result is a vertical bar at x=0 from -15 to 15, plus a right-pointing triangle with its
        /// back at x=-7 and its tip at (15,0).
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
               new Point(0, -m_radius / 2), new Point(0, m_radius / 2));

            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(-m_radius / 4, -m_radius / 2), new Point(-m_radius / 4, m_radius / 2));

            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(-m_radius / 4, -m_radius / 2), new Point(m_radius / 2, 0));

            drawingContext.DrawLine(new Pen(m_brush, m_thickness),
                new Point(-m_radius / 4, m_radius / 2), new Point(m_radius / 2, 0));

            // This circle has a transparent fill over the full radius, so it draws nothing visible
            // but gives the glyph a round hit-testable area.
            drawingContext.DrawEllipse(Brushes.Transparent, new Pen(Brushes.Transparent, 0), new Point(0,0), m_radius, m_radius);
            base.OnRender(drawingContext);
        }
    }
}
