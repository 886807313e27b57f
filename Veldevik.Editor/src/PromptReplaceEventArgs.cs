using System;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class PromptReplaceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PromptReplaceEventArgs"/> class.
        /// </summary>
        public PromptReplaceEventArgs(
            string text,
            bool handled,
            DialogResult dialogResult,
            bool yesToAll)
        {
            // Unlike most other event data here, Handled is taken from the caller, so the caller
            // supplies the starting state of all four values.
            Text = text;
            Handled = handled;
            DialogResult = dialogResult;
            YesToAll = yesToAll;
        }

        /// <summary>
        /// Gets or sets text.
        /// </summary>
        public string? Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets or sets dialog result.
        /// </summary>
        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user pressed "Yes to All".
        /// </summary>
        public bool YesToAll { get; set; }
    }
}
