/*
 * Wraps the two user32 calls behind a platform check made once, so the same code runs on Windows
 * and off it. The nested classes only group named message and style values for callers.
 * NativeMethods is private, so every native call goes through the public wrappers and their check.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Native Windows API. Off Windows, SendMessage does nothing and IsChild walks the managed
    /// control tree.
    /// </summary>
    public static class Win32
    {
        public const int WM_SETREDRAW = 0x000B;

        /// <summary>
        /// Read once when the type is first used. Only Win32NT counts as Windows, so every other
        /// platform takes the managed paths below.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static class TreeViewMessages
        {
            public const int TVM_SETEXTENDEDSTYLE = 0x112C;
        }

        public static class TreeViewStyles
        {
            public const int TVS_EX_DOUBLEBUFFER = 0x0004;
        }

        public static class WindowStyles
        {
            public const int WS_EX_TOPMOST = 0x00000008;
            public const int WS_EX_LAYERED = 0x00080000;
            public const int WS_EX_NOACTIVATE = 0x08000000;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // Off Windows this returns IntPtr.Zero, so a caller can't tell a skipped message from
            // a window that answered zero.
            return IsWindows ? NativeMethods.SendMessage(hWnd, msg, wParam, lParam) : IntPtr.Zero;
        }

        /// <summary>
        /// Gets a boolean value that indicates whether <paramref name="hWnd"/> is a child or
        /// descendant of <paramref name="hWndParent"/>.
        /// </summary>
        public static bool IsChild(IntPtr hWndParent, IntPtr hWnd)
        {
            if (IsWindows)
                return NativeMethods.IsChild(hWndParent, hWnd);

            // The walk starts at the parent of the control that owns hWnd, so a handle is never
            // its own child. A handle with no managed control gives null, and the method returns
            // false.
            for (Control c = Control.FromHandle(hWnd)?.Parent; c != null; c = c.Parent)
            {
                // IsHandleCreated is tested first because reading Handle would create the window
                // of a parent that has none, and such a parent can't match anyway.
                if (c.IsHandleCreated && c.Handle == hWndParent)
                    return true;
            }

            return false;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);
        }
    }
}
