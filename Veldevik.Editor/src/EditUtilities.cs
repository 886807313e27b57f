namespace Veldevik.Editor
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    ///     Provides members that are used by the editor.
    /// </summary>
    public static class EditUtilities
    {
        /// <summary>
        /// Cache for GetMaxKeyCode; it stays null until the first call fills it.
        /// </summary>
        private static Keys? maxKeyCode;

        /// <summary>
        /// Returns the specified Keys value split by KeyCode and Modifiers.
        /// </summary>
        /// <param name="keys">A key value.</param>
        /// <returns>A key value split by KeyCode and Modifiers.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static (Keys KeyCode, Keys Modifiers) SplitKeys(Keys keys)
        {
            // The KeyCode mask keeps the key and the Modifiers mask keeps Shift, Control and Alt,
            // so Control | S splits into (S, Control).
            return (KeyCode: keys & Keys.KeyCode, Modifiers: keys & Keys.Modifiers);
        }

        /// <summary>
        /// Returns a maximum Keys value without modifiers.
        /// </summary>
        /// <returns>A maximum <see cref="Keys"/> value without modifiers.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Keys GetMaxKeyCode()
        {
            // The maximum is computed only on the first call and then read from the cache.
            if (!maxKeyCode.HasValue)
            {
                Keys max = GetAllKeyCodes().Max();
                maxKeyCode = max;
                return max;
            }

            return maxKeyCode.GetValueOrDefault();
        }

        /// <summary>
        /// Gets key codes.
        /// </summary>
        public static IEnumerable<Keys> GetAllKeyCodes()
        {
            // The mask value KeyCode itself is dropped, because it is larger than every real key
            // and would otherwise be the maximum.
            return System
            .Enum.GetValues(typeof(Keys))
            .Cast<Keys>()
            .Where(k => (k & Keys.Modifiers) == 0 && k != Keys.KeyCode);
        }
    }
}
