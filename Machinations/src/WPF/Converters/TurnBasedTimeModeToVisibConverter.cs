/*
 * Binding converter that makes an element visible only when the bound time mode is turn-based,
 * collapsing it for every other mode.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Machinations.FromFlash.machinations.model;

namespace Machinations.WPF.Converters
{
    [ValueConversion(typeof(TimeMode), typeof(Visibility))]
    public class TurnBasedTimeModeToVisibConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((TimeMode)value != TimeMode.TurnBased) return Visibility.Collapsed;
            else return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
