using System;
using System.Runtime.InteropServices;

namespace Veldevik.Common
{
    /// <summary>
    /// Operating-system calls that are safe to make on every platform.
    /// </summary>
    public static class OSUtils
    {
        /// <summary>
        /// Gets a boolean value that indicates whether the process runs on Windows.
        /// </summary>
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Hides the caret of the window. Returns false where the system has no such call.
        /// </summary>
        public static bool HideCaret(IntPtr hWnd)
        {
            return IsWindows && NativeMethods.HideCaret(hWnd);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool HideCaret(IntPtr hWnd);
        }
    }
}
