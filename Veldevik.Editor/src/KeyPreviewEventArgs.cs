using System;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class KeyPreviewEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyPreviewEventArgs"/> class.
        /// </summary>
        public KeyPreviewEventArgs(Message m)
        {
            // Message is a structure, so this stores a copy of it. Handled starts as false until a
            // handler sets it.
            Message = m;
        }

        /// <summary>
        /// Gets a Windows message.
        /// </summary>
        public Message Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether event was handled.
        /// </summary>
        public bool Handled { get; set; }
    }
}
