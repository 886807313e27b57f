using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.Tests
{
    /// <summary>
    /// An editor that the tests drive with keys, as a user does.
    /// </summary>
    internal class TestEdit : SyntaxEdit
    {
        // Sends keys, and the chars of strings: '\n' as Enter, any other as KeyDown and then KeyPress unless the key press is suppressed.
        public void Press(params object[] keys)
        {
            foreach (var key in keys)
            {
                if (key is Keys)
                    OnKeyDown(new KeyEventArgs((Keys)key));
                foreach (var ch in key as string ?? string.Empty)
                {
                    var e = new KeyEventArgs(ch == '\n' ? Keys.Enter : char.IsLetter(ch) ? (Keys)char.ToUpper(ch) : Keys.None);
                    OnKeyDown(e);
                    if (ch != '\n' && !e.SuppressKeyPress)
                        OnKeyPress(new KeyPressEventArgs(ch));
                }
            }
        }
    }

    /// <summary>
    /// Paints a control through its OnPaint into a bitmap of its size (only a control may invoke another's paint).
    /// </summary>
    internal class TestPainter : Control
    {
        public static Bitmap PaintToBitmap(Control control)
        {
            var bmp = new Bitmap(control.Width, control.Height);
            using (var g = Graphics.FromImage(bmp))
            using (var painter = new TestPainter())
                painter.InvokePaint(control, new PaintEventArgs(g, control.ClientRectangle));
            return bmp;
        }
    }
}
