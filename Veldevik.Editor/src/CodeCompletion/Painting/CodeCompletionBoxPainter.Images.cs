using Veldevik.Common;

namespace Veldevik.Editor.CodeCompletion.Painting
{
    public abstract partial class CodeCompletionBoxPainter
    {
        /// <summary>
        /// Gets description of image; the painter has none.
        /// </summary>
        protected override ImageDescription GetImageDescription(CodeCompletionBoxPainterImage type)
        {
            throw Check.GetEnumValueNotSupportedException(type);
        }

        /// <summary>
        /// Gets description of image list; the painter has none.
        /// </summary>
        protected override ImageListDescription GetImageListDescription(CodeCompletionBoxPainterImageList type)
        {
            throw Check.GetEnumValueNotSupportedException(type);
        }
    }
}
