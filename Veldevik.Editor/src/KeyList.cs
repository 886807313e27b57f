using System.Collections.Generic;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// The key list of an editor: its bindings in a list searched in order.
    /// </summary>
    public class KeyList : KeyListCore
    {
        private readonly List<IKeyData> keys = new List<IKeyData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyList"/> class with all the standard keys of the owner.
        /// </summary>
        public KeyList(ISyntaxEdit owner)
            : base(owner)
        {
            InitKeysAll();
        }

        /// <inheritdoc/>
        public override IEnumerable<IKeyData> RegisteredKeys => keys;

        /// <inheritdoc/>
        public override void Add(Keys keys, KeyEvent action, KeyEventEx actionEx, object param, int state, int leaveState)
        {
            Remove(keys, state);
            this.keys.Add(new MacroKeyData(keys, action, actionEx, param, state, leaveState));
        }

        /// <inheritdoc/>
        public override void Remove(Keys keys, int state) => this.keys.RemoveAll(x => x.Keys == keys && x.State == state);

        /// <inheritdoc/>
        public override void RemoveState(int state) => keys.RemoveAll(x => x.State == state);

        /// <inheritdoc/>
        public override void Clear() => keys.Clear();

        /// <inheritdoc/>
        public override IKeyData GetKeyData(Keys keys, int state)
        {
            return this.keys.Find(x => x.Keys == keys && x.State == state)
                ?? this.keys.Find(x => x.Keys == keys && x.State == CommonState);
        }
    }
}
