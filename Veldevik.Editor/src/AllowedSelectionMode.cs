using System;

namespace Veldevik.Editor
{
    /// <summary>
    /// Specifies allowed values for
    /// <see cref="Veldevik.Editor.TextEdit.AllowedSelectionMode">
    /// TextEdit.AllowedSelectionMode
    /// </see> property.
    /// </summary>
    [Flags]
    public enum AllowedSelectionMode
    {
        /// <summary>
        /// No selection..
        /// </summary>
        None = 0,

        /// <summary>
        /// Stream selection mode is allowed.
        /// </summary>
        Stream = 1,

        /// <summary>
        /// Block selection mode is allowed.
        /// </summary>
        Block = 2,
    }
}
