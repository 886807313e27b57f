namespace Veldevik.Editor
{
    using System;

    /// <summary>
    /// Provides data for the URL jump event.
    /// </summary>
    public class UrlJumpEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UrlJumpEventArgs"/> class.
        /// </summary>
        public UrlJumpEventArgs(string text, bool handled)
        {
            // Handled has no default here, so every caller supplies its starting value.
            Text = text;
            Handled = handled;
        }

        /// <summary>
        /// Gets text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }
    }
}
