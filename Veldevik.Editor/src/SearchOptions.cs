using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Specifies how the editor searches its text.
    /// </summary>
    [Flags]
    public enum SearchOptions
    {
        /// <summary>
        /// Case-insensitive search for the plain text, forwards.
        /// </summary>
        None = 0,

        /// <summary>
        /// Letters must match in case.
        /// </summary>
        MatchCase = 1,

        /// <summary>
        /// Only whole words match.
        /// </summary>
        WholeWord = 2,

        /// <summary>
        /// The search text is a regular expression.
        /// </summary>
        RegularExpressions = 4,

        /// <summary>
        /// Find next searches backwards.
        /// </summary>
        SearchUp = 8,
    }
}
