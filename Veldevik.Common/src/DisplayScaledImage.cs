using System;
using System.Drawing;

namespace Veldevik.Common
{
    /// <summary>
    /// Provides scaled, high-DPI aware access to <see cref="Image"/> for WinForms display.
    /// 
    /// ⚠️ IMPORTANT:
    /// <list type="bullet">
    ///   <item>
    ///     Use <see cref="Image"/> when the image content <b>represents a size</b> in AlphaControls
    ///     (for example: <i>Width=100px, Height=200px</i>).
    ///   </item>
    ///   <item>
    ///     Use <see cref="ImageNotScaled"/> when the image is a <b>symbol</b>, <b>icon</b>,
    ///     or pictogram generally sized by logical units (e.g. “16pt”),
    ///     and scaling pixel content would corrupt its proportions or appearance.
    ///   </item>
    /// </list>
    /// 
    /// 💡 Rule of thumb:
    /// If doubling the number of pixels makes sense → use <see cref="Image"/>.
    /// If it only makes the image look “sharper” → use <see cref="ImageNotScaled"/>.
    /// </summary>
    public class DisplayScaledImage : IDisposable
    {
        private readonly DisplayScaledImagesByKey<int> imagesByKey;

        public DisplayScaledImage(Func<Image> getImageFunc,
            Func<Image> getImageHighDpiFunc)
        {
            // This wraps the keyed cache with the fixed key 0, and both functions ignore the key,
            // so each cache holds at most one clone.
            imagesByKey = new DisplayScaledImagesByKey<int>(
                _ => getImageFunc(), _ => getImageHighDpiFunc());
        }

        public Image ImageNotScaled => imagesByKey.GetImageNotScaled(0);

        public virtual Image Image => imagesByKey.GetImage(0);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the cached clones are disposed; images returned by the two functions stay with
            // their owner.
            if (disposing)
                imagesByKey.Dispose();
        }
    }
}
