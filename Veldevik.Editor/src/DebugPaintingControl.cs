/*
 * While DebugPainting is on, logs invalidations, paints and key events to Debug output and
 * outlines recorded invalidated rectangles in red after the base paint. Rectangles pile up across
 * paints until Ctrl+Shift+Alt+F12 clears them and repaints the whole control without recording
 * that invalidation. The key and invalidate hooks are Conditional("DEBUG"), so in other builds
 * their calls are dropped and no rectangles are recorded, while the OnPaint logging depends only
 * on the flag.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Veldevik.Common;

namespace Veldevik.Editor
{
    /// <summary>
    /// Helper class derived from <b>Control</b> class that provides debug output when it is
    /// repainted. Useful for testing and performance analyzing.
    /// </summary>
    public class DebugPaintingControl : UnifiedControl
    {
        /// <summary>
        /// Static, so one switch covers every instance; on by default.
        /// </summary>
        public static bool DebugPainting = true;
        /// <summary>
        /// Cleared only by the hotkey, so outlines from earlier invalidations keep being drawn on
        /// later paints.
        /// </summary>
        private readonly List<Rectangle> invalidatedRegions = new List<Rectangle>();
        /// <summary>
        /// Set only around the hotkey's own Invalidate call, so that full-control invalidation is
        /// not drawn as an outline.
        /// </summary>
        private bool invalidatedRegionsSuppressed;

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            DebugOnInvalidated(e);
            base.OnInvalidated(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            DebugOnKeyDown(e);
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            DebugOnKeyPress(e);
            base.OnKeyPress(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DebugPainting)
            {
                Debug.WriteLine("Paint started");
                Debug.Indent();
            }

            // Outlines are drawn after the base paint so they sit on top of the content.
            base.OnPaint(e);

            if (DebugPainting)
            {
                foreach (Rectangle rect in invalidatedRegions)
                {
                    e.Graphics.DrawRectangle(Pens.Red, rect);
                }

                Debug.Unindent();
                Debug.WriteLine("Paint finished");
            }
        }

        [Conditional("DEBUG")]
        private void DebugOnKeyPress(KeyPressEventArgs e)
        {
            // For example, 'a' logs "KeyPress: KeyChar='a' (0x0061)".
            Debug.WriteLineIf(DebugPainting, string.Format(
                "KeyPress: KeyChar='{0}' (0x{1:X4})", e.KeyChar, (int)e.KeyChar));
        }

        [Conditional("DEBUG")]
        private void DebugOnKeyDown(KeyEventArgs e)
        {
            // Needs F12 with Shift, Control and Alt all held.
            if (e.KeyCode == Keys.F12 && DebugPainting && e.Shift && e.Control && e.Alt)
            {
                this.invalidatedRegions.Clear();
                invalidatedRegionsSuppressed = true;
                try
                {
                    // Invalidate raises OnInvalidated before returning, so the flag is still set
                    // there; finally resets it even if that throws.
                    this.Invalidate();
                }
                finally
                {
                    invalidatedRegionsSuppressed = false;
                }
            }

            Debug.WriteLineIf(DebugPainting, string.Format(
                "KeyDown: KeyCode={0}, Modifiers={1}", e.KeyCode, e.Modifiers));
        }

        [Conditional("DEBUG")]
        private void DebugOnInvalidated(InvalidateEventArgs e)
        {
            if (DebugPainting)
            {
                Debug.WriteLine(string.Format("Invalidated: {0}", e.InvalidRect));

                if (!invalidatedRegionsSuppressed)
                    this.invalidatedRegions.Add(e.InvalidRect);
            }
        }
    }
}
