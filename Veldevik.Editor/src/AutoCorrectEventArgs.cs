using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class AutoCorrectEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets word.
        /// </summary>
        public string? Word { get; set; }

        /// <summary>
        /// Gets or sets correct word.
        /// </summary>
        public string? CorrectWord { get; set; }

        /// <summary>
        /// Gets or sets has correction.
        /// </summary>
        public bool HasCorrection { get; set; }
    }
}
