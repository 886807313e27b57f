using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Represents constants and facts about the platform shared by all parts.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// The delay, in milliseconds, before code completion opens for characters that wait
        /// for more input.
        /// </summary>
        public static int DefaultCodeCompletionDelay = 100;

        /// <summary>
        /// Gets a boolean value that indicates whether the process runs on Windows.
        /// </summary>
        public static readonly bool IsWindows =
            Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Gets a boolean value that indicates whether the components are built for the
        /// cross-platform Veldevik UI; this build is for Windows Forms.
        /// </summary>
        public static readonly bool IsVeldevikUI = false;

        /// <summary>
        /// Gets a boolean value that indicates whether the components are built for .NET MAUI;
        /// this build is for Windows Forms.
        /// </summary>
        public static readonly bool IsMaui = false;

        /// <summary>
        /// Gets a boolean value that indicates whether the process runs on the .NET Framework
        /// (or Mono) rather than on .NET Core or .NET 5 and later.
        /// </summary>
        public static readonly bool IsNetFramework =
            typeof(object).Assembly.GetName().Name == "mscorlib";
    }
}
