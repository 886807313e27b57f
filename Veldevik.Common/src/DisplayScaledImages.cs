using System;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Provides scaled, high-DPI aware access to <see cref="ImageList"/> images for WinForms display.
    /// 
    /// ⚠️ IMPORTANT:
    /// <list type="bullet">
    ///   <item>
    ///     Use <see cref="Images"/> when the image content <b>represents a size</b> in AlphaControls
    ///     (for example: <i>Width=100px, Height=200px</i>).
    ///   </item>
    ///   <item>
    ///     Use <see cref="ImagesNotScaled"/> when the image is a <b>symbol</b>, <b>icon</b>,
    ///     or pictogram generally sized by logical units (e.g. “16pt”),
    ///     and scaling pixel content would corrupt its proportions or appearance.
    ///   </item>
    /// </list>
    /// 
    /// 💡 Rule of thumb:
    /// If doubling the number of pixels makes sense → use <see cref="Images"/>.
    /// If it only makes the image look “sharper” → use <see cref="ImagesNotScaled"/>.
    /// </summary>
    public class DisplayScaledImages : IDisposable
    {
        /// <summary>
        /// The functions run on every property read, often more than once, so they should be cheap
        /// and keep returning the same ImageList.
        /// </summary>
        private readonly Func<ImageList> getImagesFunc;
        private readonly Func<ImageList> getImagesHighDpiFunc;
        private ImageList imagesHighDpiScaled;
        /// <summary>
        /// These cached clones belong to this class; ClearCache or Dispose frees them, which
        /// invalidates any reference a control still holds.
        /// </summary>
        private ImageList imagesScaled;

        public DisplayScaledImages(Func<ImageList> getImagesFunc,
            Func<ImageList> getImagesHighDpiFunc)
        {
            this.getImagesFunc = getImagesFunc;
            this.getImagesHighDpiFunc = getImagesHighDpiFunc;
        }

        public ImageList ImagesNotScaled => GetImagesEffective(false);

        public virtual ImageList Images => GetImagesEffective(true);

        private ImageList InputImages => getImagesFunc();

        private ImageList InputImagesHighDpi => getImagesHighDpiFunc();

        private ImageList ImagesHighDpiScaled
        {
            get
            {
                if (imagesHighDpiScaled == null && InputImagesHighDpi != null)
                {
                    imagesHighDpiScaled =
                        DisplayImageScaling.CloneAndAutoScaleImageList(InputImagesHighDpi, 2.0f);
                }

                return imagesHighDpiScaled;
            }
        }

        private ImageList ImagesScaled
        {
            get
            {
                if (imagesScaled == null)
                {
                    var inputImages = InputImages;

                    // A null input is not cached, so the next read asks the function again.
                    if (inputImages == null)
                        return null;

                    imagesScaled = DisplayImageScaling.CloneAndAutoScaleImageList(inputImages);
                }

                return imagesScaled;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Clears the cache of scaled images, forcing re-creation of all scaled images when requested.
        /// </summary>
        public void ClearCache()
        {
            if (imagesScaled != null)
            {
                imagesScaled.Dispose();
                imagesScaled = null;
            }

            if (imagesHighDpiScaled != null)
            {
                imagesHighDpiScaled.Dispose();
                imagesHighDpiScaled = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Utilities.Dispose(ref imagesScaled);
                Utilities.Dispose(ref imagesHighDpiScaled);
            }
        }

        /// <summary>
        /// A missing high-DPI list, or one whose Images.Count differs, makes both properties return
        /// the auto-scaled normal list whatever the scaled flag says.
        /// </summary>
        private ImageList GetImagesEffective(bool scaled)
        {
            if (InputImages != null && InputImagesHighDpi == null)
            {
                return ImagesScaled;
            }

            if (InputImages != null && InputImagesHighDpi != null
                && InputImages.Images.Count != InputImagesHighDpi.Images.Count)
            {
                return ImagesScaled;
            }

            // When no scaling is needed the input list is returned as is and is never disposed
            // here.
            if (!DisplayScaling.NeedsScaling)
                return InputImages;

            // Images re-scales the high-DPI list from 2.0 and ImagesNotScaled returns it unscaled;
            // both are null if that list is null.
            return scaled ? ImagesHighDpiScaled : InputImagesHighDpi;
        }
    }
}
