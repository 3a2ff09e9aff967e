/*
 * Shows a delay node as a round bordered box that holds one or two hourglass symbols. The text is
 * chosen when the shape is built and again on each Changed event of the model, so it follows edits
 * to the delay type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public class DelayView : NodeView<Delay>
    {
        private TextBlock m_waitTextBlock;
        const string Hourglass = "⌛";

        public DelayView(Delay node) : base(node)
        {
            m_model.Changed += ModelOnChanged;
        }

        public override int Radius
        {
            get { return 25; }
        }

        public override void InitShape()
        {
            m_waitTextBlock = new TextBlock
            {
                Text = DecideText(),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };
            var border = new Border
            {
                CornerRadius = new CornerRadius(Radius),
                Width = Radius,
                Height = Radius,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(m_model.Color),
                BorderThickness = new Thickness(m_model.Thickness),
                Child = m_waitTextBlock,
            };
            m_uiElement = border;
        }

        private void ModelOnChanged(object sender, EventArgs eventArgs)
        {
            m_waitTextBlock.Text = DecideText();
        }

        private string DecideText()
        {
            // Only the exact string "normal" gives a single hourglass; any other delay type gives
            // two.
            return Model.DelayType == "normal" ? Hourglass : Hourglass + Hourglass;
        }
    }
}
