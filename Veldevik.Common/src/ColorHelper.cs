using System.Drawing;
using System.Globalization;

namespace Veldevik.Common
{
    /// <summary>
    /// Colour conversions and tests.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Creates an opaque colour from an 0xRRGGBB value.
        /// </summary>
        public static Color FromRgb(int rgb)
        {
            return Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        /// <summary>
        /// Creates a colour from "#RGB", "#RRGGBB" or "#RRGGBBAA" (as TextMate themes give them); any other value gives Color.Empty.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            string s = (hex ?? string.Empty).TrimStart('#');
            if (s.Length == 3)
                s = new string(new[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            if ((s.Length != 6 && s.Length != 8) || !int.TryParse(s.Substring(0, 6), NumberStyles.HexNumber, null, out int rgb))
                return Color.Empty;
            int alpha = s.Length == 8 && int.TryParse(s.Substring(6), NumberStyles.HexNumber, null, out int a) ? a : 255;
            return Color.FromArgb(alpha, FromRgb(rgb));
        }

        /// <summary>
        /// Gets a boolean value that indicates whether the colour's perceived luminance is below the middle.
        /// </summary>
        public static bool IsDark(Color color)
        {
            return (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) < 128;
        }

        /// <summary>
        /// Gets the HTML form of a colour: its known name, or #RRGGBB.
        /// </summary>
        public static string ColorToHtml(this Color color)
        {
            return ColorTranslator.ToHtml(color);
        }
    }
}
