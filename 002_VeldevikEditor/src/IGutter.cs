using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents the gutter of the editor.
    /// </summary>
    public interface IGutter
    {
        /// <summary>
        /// Gets the color of the mark of changed, unsaved lines.
        /// </summary>
        Color LineModificatorChangedColor { get; }

        /// <summary>
        /// Gets the color of the mark of changed, saved lines.
        /// </summary>
        Color LineModificatorSavedColor { get; }
    }
}
