using System.Windows.Forms;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// Represents the UI that filters the completion box by category.
    /// </summary>
    public interface ICompletionBoxCategoryFilterUI
    {
        /// <summary>
        /// Gets the control that represents this UI.
        /// </summary>
        Control Control { get; }
    }
}
