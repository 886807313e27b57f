using System;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Provides scaled, high-DPI aware access to <see cref="AlphaImageList"/> images for WinForms display.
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
    public class DisplayScaledAlphaImages : IDisposable
    {
        /// <summary>
        /// Both functions are called on every property read, often more than once per read, so they
        /// should be cheap and return the same list each time.
        /// </summary>
        private readonly Func<AlphaImageList> getImagesFunc;
        private readonly Func<AlphaImageList> getImagesHighDpiFunc;
        /// <summary>
        /// These lazily built clones belong to this object; ClearCache and Dispose free them, so
        /// controls must not keep them past either call.
        /// </summary>
        private AlphaImageList imagesHighDpiScaled;
        private AlphaImageList imagesScaled;

        public DisplayScaledAlphaImages(Func<AlphaImageList> getImagesFunc,
            Func<AlphaImageList> getImagesHighDpiFunc)
        {
            this.getImagesFunc = getImagesFunc;
            this.getImagesHighDpiFunc = getImagesHighDpiFunc;
        }

        /// <summary>
        /// Both properties return null when neither input list is available.
        /// </summary>
        public AlphaImageList ImagesNotScaled => GetImagesEffective(false);

        public virtual AlphaImageList Images => GetImagesEffective(true);

        private AlphaImageList InputImages => getImagesFunc();

        private AlphaImageList InputImagesHighDpi => getImagesHighDpiFunc();

        private AlphaImageList ImagesHighDpiScaled
        {
            get
            {
                // A null high-DPI input is not cached, so the function is asked again on the next
                // read.
                if (imagesHighDpiScaled == null && InputImagesHighDpi != null)
                {
                    imagesHighDpiScaled =
                        DisplayImageScaling.CloneAndAutoScaleImageList(InputImagesHighDpi, 2.0f);
                }

                return imagesHighDpiScaled;
            }
        }

        private AlphaImageList ImagesScaled
        {
            get
            {
                if (imagesScaled == null)
                {
                    var inputImages = InputImages;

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
        /// If the high-DPI list is missing or its count differs from the normal list, both
        /// properties return the auto-scaled normal list, so an index never refers to a list of
        /// different length.
        /// </summary>
        private AlphaImageList GetImagesEffective(bool scaled)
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

            // Without scaling the caller gets the input list itself, which this object never
            // disposes.
            if (!DisplayScaling.NeedsScaling)
                return InputImages;

            // Images gets the high-DPI list re-scaled with scaleFrom 2.0, while ImagesNotScaled
            // gets it unchanged.
            return scaled ? ImagesHighDpiScaled : InputImagesHighDpi;
        }
    }
}
