/*
 * Draws an end-condition node as an outlined square with a smaller filled square centred inside
 * it, both in the model's colour. InitShape must create both rectangles before any positioning or
 * recolouring. GetAllUiElements adds the inner square to the base list so that it is shown, and
 * ColorView recolours the outer stroke and the inner fill together.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    class EndConditionView : NodeView<EndCondition>
    {
        private Rectangle m_innerRectangle;

        public EndConditionView(EndCondition node) : base(node)
        {
        }

        public override int Radius => 25;

        /// <summary>
        /// The integer step 25*25/2 gives 312, so Side is about 17.66, which makes a square whose
        /// diagonal is close to Radius.
        /// </summary>
        double Side => Math.Sqrt(Radius * Radius / 2);

        protected override void SetMainUiElementPosition(System.Windows.Point value)
        {
            m_uiElement.SetValue(Canvas.LeftProperty, value.X - Side / 2);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y - Side / 2);
            // Offsetting by a quarter of Side centres the half-size inner square, leaving it about
            // 4.4 in from each outer edge.
            m_innerRectangle.SetValue(Canvas.LeftProperty, value.X - Side / 4);
            m_innerRectangle.SetValue(Canvas.TopProperty, value.Y - Side / 4);
        }

        public override void InitShape()
        {
            m_uiElement = new Rectangle
            {
                Stroke = new SolidColorBrush(m_model.Color),
                Fill = new SolidColorBrush(Colors.Transparent),
                Width = Side,
                Height = Side
            };
            m_innerRectangle = new Rectangle
            {
                Fill = new SolidColorBrush(m_model.Color),
                Width = Side / 2,
                Height = Side / 2
            };
        }

        public override System.Collections.Generic.List<System.Windows.UIElement> GetAllUiElements()
        {
            var result = base.GetAllUiElements();
            result.Add(m_innerRectangle);
            return result;
        }

        public override void ColorView(Brush brush)
        {
            ((Rectangle)m_uiElement).Stroke = brush;
            m_innerRectangle.Fill = brush;
        }
    }
}
