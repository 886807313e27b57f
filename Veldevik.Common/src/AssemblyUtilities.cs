using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Helpers for assemblies and the types they hold.
    /// </summary>
    public static class AssemblyUtilities
    {
        /// <summary>
        /// Creates an instance of <paramref name="type"/> with its parameterless constructor,
        /// public or not.
        /// </summary>
        /// <param name="type">The type to create.</param>
        /// <returns>The new instance, or <see langword="null"/> if the type is
        /// <see langword="null"/> or cannot be created.</returns>
        public static object SafeCreateInstance(Type type)
        {
            if (type == null)
                return null;
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (Exception ex)
            {
                Utilities.Nop(ex);
                return null;
            }
        }
    }
}
