using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Platform values read from controls.
    /// </summary>
    public static class PlatformUtils
    {
        /// <summary>
        /// Gets the scale of the control's display against 96 DPI (1 at 96 DPI, 2 at 192 DPI).
        /// </summary>
        public static float GetDpiScale(Control control)
        {
            using (var g = control.CreateGraphics())
                return g.DpiX / 96f;
        }
    }
}
