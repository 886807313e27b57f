using System;
using System.Collections.Generic;

namespace Veldevik.Editor
{
    /// <summary>
    /// Collects the scroll bar annotations of an editor and reports their changes.
    /// </summary>
    public interface IScrollBarAnnotationsSource : IDisposable
    {
        /// <summary>
        /// Attaches the source to the editor; the action is called when the annotations change.
        /// </summary>
        void Initialize(ISyntaxEdit edit, Action annotationsChangedAction);

        /// <summary>
        /// Gets the annotations of the given kinds.
        /// </summary>
        IEnumerable<ScrollBarAnnotation> GetAnnotations(ScrollBarAnnotationKinds kinds);
    }
}
