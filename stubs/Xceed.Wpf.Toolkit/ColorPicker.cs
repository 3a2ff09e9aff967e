// Stand-in for the Xceed.Wpf.Toolkit package, which the package registry here does not serve:
// only the members that Machinations uses, written from its callers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A button painted in the selected colour; a click opens the system colour dialog.
    /// </summary>
    public class ColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ColorPicker) d).ShowColor()));

        public Color? SelectedColor
        {
            get { return (Color?) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ColorPicker()
        {
            MinHeight = 20;
            ShowColor();
        }

        private void ShowColor()
        {
            Background = SelectedColor.HasValue ? new SolidColorBrush(SelectedColor.Value) : null;
            Content = SelectedColor?.ToString();
        }

        protected override void OnClick()
        {
            base.OnClick();
            var color = SelectedColor ?? Colors.Black;
            using (var dialog = new Forms.ColorDialog
            {
                FullOpen = true,
                Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)
            })
            {
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                    SelectedColor = Color.FromArgb(color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
            }
        }
    }
}
