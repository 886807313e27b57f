/*
 * Turns on visual styles, then runs the example form on the first argument's file, or on the
 * sample when there is none.
 */
using System;
using System.Windows.Forms;

namespace Veldevik.Example
{
    /// <summary>
    /// Starts the example: <c>Example.exe [FILE]</c>.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm(args.Length > 0 ? args[0] : null));
        }
    }
}
