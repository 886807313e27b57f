/*
 * Event data carrying a file name and text source for activation handlers; both stay settable
 * after construction.
 */
using System;

namespace Veldevik.Editor.TextSource
{
    public class ActivateEventArgs : EventArgs
    {
        public ActivateEventArgs(string fileName, ITextSource source)
        {
            FileName = fileName;
            Source = source;
        }

        public string FileName { get; set; }

        public ITextSource Source { get; set; }
    }
}
