using System;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// Scaling of logical (96 DPI) sizes to the screen DPI.
    /// </summary>
    public static class DisplayScaling
    {
        private static float? screenFactor;

        /// <summary>
        /// When set, replaces the factor read from the screen (for example in tests); null uses the screen DPI.
        /// </summary>
        public static float? FactorOverride { get; set; }

        /// <summary>
        /// Gets the scale factor: screen DPI / 96.
        /// </summary>
        public static float Factor
        {
            get
            {
                if (FactorOverride != null)
                    return FactorOverride.Value;

                if (screenFactor == null)
                    screenFactor = GetScreenFactor();

                return screenFactor.Value;
            }
        }

        /// <summary>
        /// Gets a boolean value that indicates whether the screen is not at 96 DPI.
        /// </summary>
        public static bool NeedsScaling => Factor != 1.0f;

        public static int AutoScale(int value)
        {
            return (int)Math.Round(value * Factor);
        }

        public static Size AutoScale(Size size)
        {
            return new Size(AutoScale(size.Width), AutoScale(size.Height));
        }

        /// <summary>
        /// Scales a size that is already meant for scale factor <paramref name="scaleFrom"/>.
        /// </summary>
        public static Size AutoScale(Size size, float scaleFrom)
        {
            return new Size((int)Math.Round(size.Width * Factor / scaleFrom),
                (int)Math.Round(size.Height * Factor / scaleFrom));
        }

        private static float GetScreenFactor()
        {
            try
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX / 96f;
                }
            }
            catch (Exception ex)
            {
                Utilities.Nop(ex);
                return 1.0f;
            }
        }
    }
}
