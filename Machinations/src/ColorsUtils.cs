/*
 * Holds shared default colors and a text brush, and converts colors to and from text: ToNiceString
 * names eight common colors, and GetColorFromString parses color text.
 */
using System;
using System.Windows.Media;

namespace Machinations {
    public static class ColorsUtils {
        public static Color DefaultColor = Colors.DarkSeaGreen;
        public static Color TransparentColor = Colors.Transparent;
        public static Color InitColor = Colors.Black;

        /// <summary>
        /// Each of the eight named colors is matched by exact value; any other color, even one
        /// close to a listed color, falls through to Color.ToString, which gives its hex form.
        /// </summary>
        public static string ToNiceString(this Color color) {
            if (color.Equals(Colors.Black))
                return "Black";
            if (color.Equals(Colors.Red))
                return "Red";
            if (color.Equals(Colors.Blue))
                return "Blue";
            if (color.Equals(Colors.Green))
                return "Green";
            if (color.Equals(Colors.Pink))
                return "Pink";
            if (color.Equals(Colors.Yellow))
                return "Yellow";
            if (color.Equals(Colors.Gray))
                return "Gray";
            if (color.Equals(Colors.White))
                return "White";

            return color.ToString();
        }

        public static Brush ConnectionTextBrush = new SolidColorBrush(Colors.AntiqueWhite);

        public static Color GetColorFromString(string colorString) {
            Color color;
            try {
                color = (Color) ColorConverter.ConvertFromString(colorString);
            } catch (FormatException) {
                color = Colors.Black;
            }

            return color;
        }
    }
}
