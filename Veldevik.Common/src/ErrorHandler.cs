using System.Diagnostics;

namespace Veldevik.Common
{
    /// <summary>
    /// Reports errors that the components handle themselves.
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// Reports an error message through the trace listeners.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="source">The object the error comes from, or <see langword="null"/>.</param>
        public static void Error(string message, object source = null)
        {
            Trace.TraceError(source != null ? string.Format("{0}: {1}", source, message) : message);
        }
    }
}
