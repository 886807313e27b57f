using System;
using System.Collections.Generic;

namespace Veldevik.Editor
{
    /// <summary>
    /// Event args for CodeEditor.ScrollBarCustomAnnotations event.
    /// </summary>
    public class ScrollBarCustomAnnotationsEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the collection of annotations that need to be painted.
        /// </summary>
        public IEnumerable<ScrollBarAnnotationPaintData> Annotations { get; set; }
    }
}
