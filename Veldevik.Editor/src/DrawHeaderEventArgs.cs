#nullable disable

using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class DrawHeaderEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrawHeaderEventArgs"/> class.
        /// </summary>
        public DrawHeaderEventArgs(string tag)
        {
            // Text is not set here and starts as null, and Handled starts as false.
            Tag = tag;
        }

        /// <summary>
        /// Gets tag.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }
    }
}
