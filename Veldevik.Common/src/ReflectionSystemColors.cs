using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// System colours read when they are needed, so a theme change is seen.
    /// </summary>
    public static class ReflectionSystemColors
    {
        /// <summary>
        /// Gets the colour of text in controls.
        /// </summary>
        public static Color ControlText => SystemColors.ControlText;
    }
}
