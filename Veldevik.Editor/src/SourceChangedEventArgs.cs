#nullable disable

using Veldevik.Common;
using Veldevik.Editor.TextSource;

namespace Veldevik.Editor
{
    /// <summary>
    /// Provides data for the
    /// <see cref="TextSource.SourceChanged"/> event.
    /// </summary>
    public class SourceChangedEventArgs : PropertyChangedEventArgs<ITextSource>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceChangedEventArgs"/> class.
        /// </summary>
        public SourceChangedEventArgs(ITextSource oldValue, ITextSource newValue)
            : base(oldValue, newValue)
        {
        }
    }
}
