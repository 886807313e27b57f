using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// A key binding: registered in a key list, or recorded in a macro by <see cref="ISyntaxEdit.RecordKeyData"/>.
    /// </summary>
    public class MacroKeyData : IKeyData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MacroKeyData"/> class.
        /// </summary>
        /// <param name="keys">The key combination.</param>
        /// <param name="action">The action without a parameter, or null.</param>
        /// <param name="actionEx">The action run with <paramref name="param"/>, or null.</param>
        /// <param name="param">The parameter of <paramref name="actionEx"/>.</param>
        /// <param name="state">The key state in which the binding applies.</param>
        /// <param name="leaveState">The key state after the binding has run.</param>
        public MacroKeyData(Keys keys, KeyEvent action, KeyEventEx actionEx, object param, int state, int leaveState)
        {
            Keys = keys;
            Action = action;
            ActionEx = actionEx;
            Param = param;
            State = state;
            LeaveState = leaveState;
        }

        /// <inheritdoc/>
        public Keys Keys { get; }

        /// <inheritdoc/>
        public KeyEvent Action { get; }

        /// <inheritdoc/>
        public KeyEventEx ActionEx { get; }

        /// <inheritdoc/>
        public object Param { get; }

        /// <inheritdoc/>
        public int State { get; }

        /// <inheritdoc/>
        public int LeaveState { get; }

        /// <summary>
        /// Runs the action of the binding.
        /// </summary>
        public void Execute()
        {
            if (Action != null)
                Action();
            else
                ActionEx?.Invoke(Param);
        }
    }
}
