using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Specifies a set of values that are used to specify auto completion options.
    /// </summary>
    [Flags]
    public enum CodeCompletionOptions
    {
        /// <summary>
        /// Specifies no value.
        /// </summary>
        None = 0,

        /// <summary>
        /// If True, 'auto complete' does not perform when alphabetic and number chars are typed.
        /// </summary>
        IgnoreChars = 1,

        /// <summary>
        /// If True, caret position moves to specified end of text when invalid position set.
        /// </summary>
        InvalidPosMoveEnd = 2,

        /// <summary>
        /// If True, auto completion and IntelliSense display interval is limited by the
        /// <see cref="TextEdit.CodeCompletionStartTimeout"/> property.
        /// </summary>
        KeyPressInterval = 4
    }
}
