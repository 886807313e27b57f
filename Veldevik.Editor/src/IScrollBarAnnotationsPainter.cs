using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Paints scroll bar annotations.
    /// </summary>
    public interface IScrollBarAnnotationsPainter : IDisposable
    {
        /// <summary>
        /// Paints the annotations of the request.
        /// </summary>
        void Paint(ScrollBarAnnotationsPaintRequest request);
    }
}
