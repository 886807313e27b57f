using System;
using Microsoft.CodeAnalysis.Options;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Event arguments for formatting options.
    /// </summary>
    public class FormattingOptionsEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingOptionsEventArgs"/> class.
        /// </summary>
        /// <param name="options">The option set.</param>
        public FormattingOptionsEventArgs(OptionSet options)
        {
            // Stored as given with no null check; the public setter lets event handlers swap in a
            // different option set.
            Options = options;
        }

        /// <summary>
        /// Gets or sets the option set.
        /// </summary>
        public OptionSet Options { get; set; }
    }
}
