using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// The key list of an editor with its bindings hashed by key combination and state.
    /// </summary>
    public class KeyListOptimized : KeyListCore
    {
        private readonly Dictionary<(Keys, int), IKeyData> keys = new Dictionary<(Keys, int), IKeyData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyListOptimized"/> class with all the standard keys of the owner.
        /// </summary>
        public KeyListOptimized(ISyntaxEdit owner)
            : base(owner)
        {
            InitKeysAll();
        }

        /// <inheritdoc/>
        public override IEnumerable<IKeyData> RegisteredKeys => keys.Values;

        /// <inheritdoc/>
        public override void Add(Keys keys, KeyEvent action, KeyEventEx actionEx, object param, int state, int leaveState)
        {
            this.keys[(keys, state)] = new MacroKeyData(keys, action, actionEx, param, state, leaveState);
        }

        /// <inheritdoc/>
        public override void Remove(Keys keys, int state) => this.keys.Remove((keys, state));

        /// <inheritdoc/>
        public override void RemoveState(int state)
        {
            foreach (var key in keys.Keys.Where(x => x.Item2 == state).ToList())
                keys.Remove(key);
        }

        /// <inheritdoc/>
        public override void Clear() => keys.Clear();

        /// <inheritdoc/>
        public override IKeyData GetKeyData(Keys keys, int state)
        {
            return this.keys.TryGetValue((keys, state), out var data) || this.keys.TryGetValue((keys, CommonState), out data) ? data : null;
        }
    }
}
