using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Paints annotations over the vertical scroll bar of an editor.
    /// </summary>
    public interface IScrollBarAnnotations : IDisposable
    {
        /// <summary>
        /// Attaches the annotations to the editor.
        /// </summary>
        void Initialize(ISyntaxEdit edit);
    }
}
