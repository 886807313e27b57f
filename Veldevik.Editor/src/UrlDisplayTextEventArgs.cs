namespace Veldevik.Editor
{
    using System;

    /// <summary>
    /// Provides data for the ShowDisplayText event.
    /// </summary>
    public class UrlDisplayTextEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UrlDisplayTextEventArgs"/> class.
        /// </summary>
        public UrlDisplayTextEventArgs(string text, bool handled = false)
        {
            // DisplayText is not set here and stays null until a handler assigns it.
            Text = text;
            Handled = handled;
        }

        /// <summary>
        /// Gets text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets display text.
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }
    }
}
