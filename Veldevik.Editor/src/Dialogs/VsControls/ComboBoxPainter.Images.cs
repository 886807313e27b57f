namespace Veldevik.Editor.Dialogs.VsControls
{
    using Veldevik.Common;

    public abstract partial class ComboBoxPainter
    {
        /// <summary>
        /// List of types of pen to draw control; the painter draws with brushes only.
        /// </summary>
        public enum PenType
        {
        }

        /// <summary>
        /// List of types of image to draw control; the painter has none.
        /// </summary>
        public enum ImageType
        {
        }

        /// <summary>
        /// List of types of image list to draw control; the painter has none.
        /// </summary>
        public enum ImageListType
        {
        }

        /// <summary>
        /// Gets the description for a given image type.
        /// </summary>
        protected override ImageDescription GetImageDescription(ImageType type)
        {
            throw Check.GetEnumValueNotSupportedException(type);
        }

        /// <summary>
        /// Gets the description for a given image list type.
        /// </summary>
        protected override ImageListDescription GetImageListDescription(ImageListType type)
        {
            throw Check.GetEnumValueNotSupportedException(type);
        }
    }
}
