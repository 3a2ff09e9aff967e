/*
 * Draws a register node as a filled square showing its value in white text, and lets the user step
 * that value by clicking. The text is refreshed whenever the model raises Changed and whenever
 * Interactive is switched. Click changes the model's Interaction only for interactive registers.
 * InitShape must run before RefreshText or positioning, because both use the text block it
 * creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Machinations.FromFlash.machinations.model;

namespace Machinations.GUI
{
    public class RegisterView : NodeView<Register>
    {
        private TextBlock m_registerTextBlock;

        public RegisterView(Register node) : base(node)
        {
            node.Changed += (sender, args) => RefreshText();
        }

        public override int Radius
        {
            get { return 30; }
        }

        /// <summary>
        /// The flag maps to the model's activation mode: true means Interactive and false means
        /// Automatic.
        /// </summary>
        public bool Interactive
        {
            get { return m_model.ActivationMode == FromFlash.machinations.model.ActivationMode.Interactive; }
            set
            {
                m_model.ActivationMode = value ? FromFlash.machinations.model.ActivationMode.Interactive : FromFlash.machinations.model.ActivationMode.Automatic;
                RefreshText();
            }
        }

        private double Side => Math.Sqrt(Radius * Radius / 2);

        public override void InitShape()
        {
            var r = new Rectangle
            {
                Fill = new SolidColorBrush(m_model.Color),
                Width = Side,
                Height = Side
            };
            m_uiElement = r;
            m_registerTextBlock = new TextBlock
            {
                Foreground = new SolidColorBrush(Colors.White)
            };
            RefreshText();
        }

        public void RefreshText()
        {
            // The value is shown when the register is interactive or when the value is non-zero;
            // an automatic register holding 0 shows "X".
            m_registerTextBlock.Text = (Interactive || !Interactive && Model.Value != 0) ? Model.Value.ToString() : "X";
        }

        protected override void SetMainUiElementPosition(Point value)
        {
            m_uiElement.SetValue(Canvas.LeftProperty, value.X - Side / 2);
            m_uiElement.SetValue(Canvas.TopProperty, value.Y - Side / 2);
            m_registerTextBlock.SetValue(Canvas.LeftProperty, value.X - Side / 5);
            m_registerTextBlock.SetValue(Canvas.TopProperty, value.Y - Side / 2.5);
        }

        public override void ColorView(Brush brush)
        {
            ((Rectangle) m_uiElement).Fill = brush;
        }

        public override System.Collections.Generic.List<UIElement> GetAllUiElements()
        {
            var result = base.GetAllUiElements();
            result.Add(m_registerTextBlock);
            return result;
        }

        public void Click(Point clicked)
        {
            var register = m_model;
            if (!Interactive)
            {
                return;
            }
            // Canvas Y grows downward. A click above the node's centre therefore adds ValueStep to
            // Interaction, and a click at or below the centre subtracts it.
            if (Position.Y > clicked.Y)
            {
                register.Interaction += register.ValueStep;
            }
            else
            {
                register.Interaction -= register.ValueStep;
            }
        }
    }
}
