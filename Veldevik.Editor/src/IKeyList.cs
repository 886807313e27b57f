using System.Windows.Forms;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents a table of key bindings; see <see cref="KeyListCore"/>.
    /// </summary>
    public interface IKeyList
    {
        /// <summary>
        /// Gets the binding of the key combination in the key state, or null.
        /// </summary>
        IKeyData GetKeyData(Keys keys, int state);
    }
}
