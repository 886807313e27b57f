using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Provides scaled, high-DPI aware access to images for WinForms display using a key.
    /// 
    /// ⚠️ IMPORTANT:
    /// <list type="bullet">
    ///   <item>
    ///     Use <see cref="GetImage"/> when the image content <b>represents a size</b> in AlphaControls
    ///     (for example: <i>Width=100px, Height=200px</i>).
    ///   </item>
    ///   <item>
    ///     Use <see cref="GetImageNotScaled"/> when the image is a <b>symbol</b>, <b>icon</b>,
    ///     or pictogram generally sized by logical units (e.g. “16pt”),
    ///     and scaling pixel content would corrupt its proportions or appearance.
    ///   </item>
    /// </list>
    /// 
    /// 💡 Rule of thumb:
    /// If doubling the number of pixels makes sense → use <see cref="GetImage"/>.
    /// If it only makes the image look “sharper” → use <see cref="GetImageNotScaled"/>.
    /// </summary>
    public class DisplayScaledImagesByKey<TKey> : IDisposable
    {
        private readonly GetImageFunc getImageFunc;
        private readonly GetImageFunc getImageHighDpiFunc;
        /// <summary>
        /// There is one cached clone per key, kept until Dispose; with no ClearCache, the cache
        /// grows with the number of distinct keys requested.
        /// </summary>
        private readonly Dictionary<TKey, Image> imagesHighDpiScaled = new Dictionary<TKey, Image>();
        private readonly Dictionary<TKey, Image> imagesScaled = new Dictionary<TKey, Image>();

        public DisplayScaledImagesByKey(GetImageFunc getImageFunc,
            GetImageFunc getImageHighDpiFunc)
        {
            this.getImageFunc = getImageFunc;
            this.getImageHighDpiFunc = getImageHighDpiFunc;
        }

        public Image GetImageNotScaled(TKey key) => GetImageEffective(key, false);

        public virtual Image GetImage(TKey key) => GetImageEffective(key, true);

        /// <summary>
        /// This is called with the requested key and may return null for keys that have no image.
        /// </summary>
        public delegate Image GetImageFunc(TKey key);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var kvp in imagesScaled)
                    kvp.Value.Dispose();
                imagesScaled.Clear();

                foreach (var kvp in imagesHighDpiScaled)
                    kvp.Value.Dispose();
                imagesHighDpiScaled.Clear();
            }
        }

        private Image GetInputImage(TKey key) => getImageFunc(key);

        private Image GetInputImageHighDpi(TKey key) => getImageHighDpiFunc(key);

        private Image GetImageHighDpiScaled(TKey key)
        {
            // The dictionary lookup throws ArgumentNullException for a null key.
            if (!imagesHighDpiScaled.TryGetValue(key, out var result))
            {
                var input = GetInputImageHighDpi(key);
                // Null inputs are not stored, so the function is called again on the next request
                // for that key.
                if (input != null)
                {
                    result = DisplayImageScaling.CloneAndAutoScaleImage(input, 2.0f);
                    imagesHighDpiScaled.Add(key, result);
                }
            }

            return result;
        }

        private Image GetImageScaled(TKey key)
        {
            if (!imagesScaled.TryGetValue(key, out var result))
            {
                var input = GetInputImage(key);
                if (input != null)
                {
                    result = DisplayImageScaling.CloneAndAutoScaleImage(input);
                    imagesScaled.Add(key, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Both functions run on every call, and unlike the list classes there is no count check,
        /// so each key decides on its own whether a high-DPI image exists.
        /// </summary>
        private Image GetImageEffective(TKey key, bool scaled)
        {
            var inputImage = GetInputImage(key);
            var inputImageHighDpi = GetInputImageHighDpi(key);

            if (inputImage != null && inputImageHighDpi == null)
            {
                return GetImageScaled(key);
            }

            // Without scaling the caller receives the source image itself, which is neither cached
            // nor disposed here.
            if (!DisplayScaling.NeedsScaling)
                return inputImage;

            var result = GetImageHighDpiScaled(key);

            // The scaled clone is built and cached even when only the unscaled high-DPI image is
            // returned.
            return scaled ? result : inputImageHighDpi;
        }
    }
}
