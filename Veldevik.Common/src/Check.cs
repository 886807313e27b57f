using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Argument checks and the exceptions they raise.
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when the value is null.
        /// </summary>
        public static void NonNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        /// <summary>
        /// Gets the exception to throw for an enumeration value that a switch does not handle.
        /// </summary>
        public static NotSupportedException GetEnumValueNotSupportedException(Enum value)
        {
            return new NotSupportedException(string.Format("The value {0} of {1} is not supported.",
                value, value?.GetType().Name));
        }
    }
}
