using System;

#nullable disable

namespace Veldevik.Editor
{
    /// <summary>
    /// Custom event data for <see cref="IEditContext.PasteText"/> event.
    /// </summary>
    public class PasteTextEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PasteTextEventArgs"/> class.
        /// </summary>
        public PasteTextEventArgs(string text, SelectionType selType)
        {
            // The text is stored as given, with no null check. Handlers may replace either value
            // through the public setters. Handled starts as false.
            Text = text;
            SelType = selType;
        }

        /// <summary>
        /// Gets text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets a <see cref="SelectionType"/> value.
        /// </summary>
        public SelectionType SelType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }
    }
}
