using System;

namespace Veldevik.Common
{
    /// <summary>
    /// States of a control or of a part of it, as painters see them.
    /// </summary>
    [Flags]
    public enum ControlState
    {
        /// <summary>
        /// No state.
        /// </summary>
        DefaultState = 0,

        /// <summary>
        /// Enabled and in no other state.
        /// </summary>
        Normal = 1 << 0,

        /// <summary>
        /// Enabled.
        /// </summary>
        Enabled = 1 << 1,

        /// <summary>
        /// The mouse is over it.
        /// </summary>
        Hovered = 1 << 2,

        /// <summary>
        /// Pressed or checked.
        /// </summary>
        Pressed = 1 << 3,

        /// <summary>
        /// Has the focus.
        /// </summary>
        Focused = 1 << 4,

        /// <summary>
        /// Disabled.
        /// </summary>
        Disabled = 1 << 5,
    }
}
