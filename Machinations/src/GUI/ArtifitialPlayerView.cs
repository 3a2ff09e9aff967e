/*
 * Draws an artificial-player node as an outlined square with the text "AP" inside, both in the
 * model's colour. InitShape creates the square and the text block, and it must run before
 * positioning or recolouring because both of those use the text block. GetAllUiElements adds the
 * text block to the base list so that it appears next to the square, and ColorView recolours both
 * together.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    class ArtifitialPlayerView : NodeView<ArtificialPlayer>
    {
        private TextBlock m_artifitialPlayerTextBlock;

        public ArtifitialPlayerView(ArtificialPlayer node) : base(node)
        {
        }

        public override int Radius => 25;

        /// <summary>
        /// Side of a square whose diagonal is close to Radius. The product is divided as integers
        /// first: 25*25/2 is 312, so Side is about 17.66.
        /// </summary>
        double Side => Math.Sqrt(Radius * Radius / 2);

        protected override void SetMainUiElementPosition(System.Windows.Point value)
        {
            m_uiElement.SetValue(Canvas.LeftProperty, value.X - Side / 2);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y - Side / 2);
            // The text starts Side/5 (about 3.5) left of and Side/2.5 (about 7.1) above the
            // centre, so the short label sits roughly in the middle of the square.
            m_artifitialPlayerTextBlock.SetValue(Canvas.LeftProperty, value.X - Side / 5);
            m_artifitialPlayerTextBlock.SetValue(Canvas.TopProperty, value.Y - Side / 2.5);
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
            m_artifitialPlayerTextBlock = new TextBlock
            {
                Text = "AP",
                FontSize = Radius / 3,
                Foreground = new SolidColorBrush(m_model.Color),
            };
        }

        public override System.Collections.Generic.List<System.Windows.UIElement> GetAllUiElements()
        {
            var result = base.GetAllUiElements();
            result.Add(m_artifitialPlayerTextBlock);
            return result;
        }

        public override void ColorView(Brush brush)
        {
            ((Rectangle)m_uiElement).Stroke = brush;
            m_artifitialPlayerTextBlock.Foreground = brush;
        }
    }
}
