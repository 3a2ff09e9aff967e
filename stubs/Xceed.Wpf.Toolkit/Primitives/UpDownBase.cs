// Stand-in for the Xceed.Wpf.Toolkit package, which the package registry here does not serve:
// only the members that Machinations uses, written from its callers.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// A text box that edits a number kept between Minimum and Maximum. Up and Down keys and the
    /// mouse wheel step it by one.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>) d).ShowValue(), (d, v) => ((UpDownBase<T>) d).Clamp((T) v)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(T), typeof(UpDownBase<T>),
            new PropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public T Value
        {
            get { return (T) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected UpDownBase(T maximum)
        {
            Maximum = maximum;
            ShowValue();
        }

        /// <summary>The number that the text holds, or null when it holds none.</summary>
        protected abstract T Parse(string text);

        protected abstract T Add(T value, int step);

        private T Clamp(T value)
        {
            var comparer = Comparer<T>.Default;
            if (value == null) return value;
            if (Minimum != null && comparer.Compare(value, Minimum) < 0) return Minimum;
            if (Maximum != null && comparer.Compare(value, Maximum) > 0) return Maximum;
            return value;
        }

        private void ShowValue()
        {
            var text = Value?.ToString() ?? "";
            if (Text != text) Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            var value = Parse(Text);
            if (value != null) Value = value;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            else base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// This stub steps the value on any wheel turn that reaches the box, with no focus check;
        /// in the Xceed toolkit the default MouseWheelActiveTrigger is FocusedMouseOver, so the
        /// wheel changes the value only while the control has keyboard focus.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Step(e.Delta > 0 ? 1 : -1);
            e.Handled = true;
        }

        private void Step(int step)
        {
            Value = Value == null ? Clamp(Add(Minimum, 0)) : Add(Value, step);
            ShowValue();
        }
    }
}
