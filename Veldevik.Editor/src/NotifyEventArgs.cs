using System;
using Veldevik.Editor.TextSource;

#nullable disable

namespace Veldevik.Editor
{
    /// <summary>
    /// Custom event data for <see cref="TextSource"/> notification events.
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NotifyEventArgs"/> class.
        /// </summary>
        public NotifyEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="NotifyEventArgs"/> class.
        /// </summary>
        public NotifyEventArgs(
            NotifyState state,
            int first,
            int last,
            bool update)
        {
            // The parameterless constructor leaves State at its default, both line values at zero
            // and Update false.
            State = state;
            // The first and last values are stored as passed, and nothing checks that first is not
            // greater than last.
            FirstChanged = first;
            LastChanged = last;
            Update = update;
        }

        /// <summary>
        /// Gets state value.
        /// </summary>
        public NotifyState State { get; set; }

        /// <summary>
        /// Gets first changed value.
        /// </summary>
        public int FirstChanged { get; set; }

        /// <summary>
        /// Gets last changed value.
        /// </summary>
        public int LastChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether update is required.
        /// </summary>
        public bool Update { get; set; }
    }
}
