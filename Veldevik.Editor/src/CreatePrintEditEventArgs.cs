namespace Veldevik.Editor
{
    using System;

    /// <summary>
    /// Custom event data for <see cref="SyntaxEdit.CreatePrintEdit"/> event.
    /// </summary>
    public class CreatePrintEditEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets print edit.
        /// </summary>
        public ISyntaxEdit? PrintEdit { get; set; }
    }
}
