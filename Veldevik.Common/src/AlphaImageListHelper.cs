using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Veldevik.Common
{
    public static class AlphaImageListHelper
    {
        /// <summary>
        /// Cuts a PNG strip from the assembly's manifest resources into square frames (height x
        /// height), left to right. A missing resource gives an empty list.
        /// </summary>
        public static AlphaImageList LoadImageListFromStrip(Assembly assembly, string resourceName)
        {
            var frames = new List<Image>();
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return new AlphaImageList(frames, Size.Empty);

                using (var strip = new Bitmap(stream))
                {
                    var size = new Size(strip.Height, strip.Height);
                    try
                    {
                        for (int x = 0; x + size.Width <= strip.Width; x += size.Width)
                            frames.Add(strip.Clone(new Rectangle(new Point(x, 0), size), strip.PixelFormat));

                        return new AlphaImageList(frames, size);
                    }
                    finally
                    {
                        foreach (var frame in frames)
                            frame.Dispose();
                    }
                }
            }
        }
    }
}
