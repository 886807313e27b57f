using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Loads cursors, colour ones included, from embedded resources.
    /// </summary>
    public static class ColorCursorHelper
    {
        /// <summary>
        /// Loads the cursor resource named in the namespace of the type, from the type's assembly.
        /// </summary>
        public static Cursor LoadFromResource(Type type, string name)
        {
            using (var stream = type.Assembly.GetManifestResourceStream(type, name))
            {
                if (stream == null)
                    throw new ArgumentException(string.Format("Cursor resource {0}.{1} not found.", type.Namespace, name));

                // Cursor(Stream) keeps only two colours on Windows; the system loader keeps them all.
                if (OSUtils.IsWindows)
                {
                    var file = Path.GetTempFileName();
                    try
                    {
                        using (var output = File.Create(file))
                            stream.CopyTo(output);
                        var handle = LoadCursorFromFile(file);
                        if (handle != IntPtr.Zero)
                            return new Cursor(handle);
                    }
                    finally
                    {
                        File.Delete(file);
                    }

                    stream.Position = 0;
                }

                return new Cursor(stream);
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadCursorFromFile(string fileName);
    }
}
