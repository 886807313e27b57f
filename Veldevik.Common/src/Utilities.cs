using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Small general-purpose helpers.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Disposes the object if it is not null and sets the reference to null.
        /// </summary>
        public static void Dispose<T>(ref T obj) where T : class, IDisposable
        {
            if (obj != null)
            {
                obj.Dispose();
                obj = null;
            }
        }

        /// <summary>
        /// Marks an exception that is swallowed on purpose.
        /// </summary>
        public static void Nop(Exception ex)
        {
        }

        /// <summary>
        /// Runs the action the given number of times.
        /// </summary>
        /// <returns>The total run time in milliseconds.</returns>
        public static long RepeatActionAndGetTotalRunTime(int count, Action action)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < count; i++)
                action();
            return watch.ElapsedMilliseconds;
        }
    }
}
