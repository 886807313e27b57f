/*
 * Event data carrying one Rectangle, set at construction and replaceable by handlers afterwards.
 */
using System;
using System.Drawing;

namespace Veldevik.Editor.TextSource
{
    public class BlockDeletingEventArgs : EventArgs
    {
        public BlockDeletingEventArgs(Rectangle rect)
        {
            Rect = rect;
        }

        public Rectangle Rect { get; set; }
    }
}
