using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents a key binding: a key combination in a key state and the action it runs.
    /// </summary>
    public interface IKeyData
    {
        /// <summary>
        /// Gets the key combination.
        /// </summary>
        Keys Keys { get; }

        /// <summary>
        /// Gets the action without a parameter, or null.
        /// </summary>
        KeyEvent Action { get; }

        /// <summary>
        /// Gets the action run with <see cref="Param"/>, or null.
        /// </summary>
        KeyEventEx ActionEx { get; }

        /// <summary>
        /// Gets the parameter of <see cref="ActionEx"/>.
        /// </summary>
        object Param { get; }

        /// <summary>
        /// Gets the key state in which the binding applies.
        /// </summary>
        int State { get; }

        /// <summary>
        /// Gets the key state after the binding has run.
        /// </summary>
        int LeaveState { get; }
    }
}
