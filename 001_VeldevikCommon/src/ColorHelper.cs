using System.Drawing;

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
