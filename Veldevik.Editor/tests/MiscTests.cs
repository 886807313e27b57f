/*
 * Runs four small editor helpers in isolation and checks their results: splitting and listing key
 * codes, cloning theme colours, resetting per-character draw state, and the outline a debug
 * control paints around an invalidated area.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class MiscTests
    {
        [Fact]
        public void EditUtilitiesSplitsAndListsKeys()
        {
            // A key value combining a key code with modifier flags must split into the bare code
            // and the modifier mask, e.g. S|Control|Shift gives (S, Control|Shift).
            Assert.Equal((Keys.S, Keys.Control | Keys.Shift), EditUtilities.SplitKeys(Keys.S | Keys.Control | Keys.Shift));
            Assert.Equal(Keys.OemClear, EditUtilities.GetMaxKeyCode());
            // The listed codes must hold real keys such as A, but neither the KeyCode mask value
            // nor a modifier flag such as Control.
            var codes = EditUtilities.GetAllKeyCodes().ToList();
            Assert.Contains(Keys.A, codes);
            Assert.DoesNotContain(Keys.KeyCode, codes);
            Assert.DoesNotContain(Keys.Control, codes);
        }

        [Fact]
        public void VisualThemeColorsCloneCopiesEveryColor()
        {
            var colors = new VisualThemeColors();
            // Reflection picks every public Color property, so a colour added later is covered
            // without changing the test; each gets a distinct value, e.g. property 2 gets red 2,
            // green 253, blue 7.
            var props = typeof(VisualThemeColors).GetProperties().Where(p => p.PropertyType == typeof(Color)).ToArray();
            for (int i = 0; i < props.Length; i++)
                props[i].SetValue(colors, Color.FromArgb(i, 255 - i, 7));

            var clone = colors.Clone();
            // NotSame together with equal values per property means Clone returned a separate
            // object with every colour copied.
            Assert.NotSame(colors, clone);
            Assert.All(props, p => Assert.Equal(p.GetValue(colors), p.GetValue(clone)));
        }

        [Fact]
        public void DrawInfoResetRestoresStartValues()
        {
            var info = new DrawInfo { Text = "x", Selection = true, Char = 3, Line = 4, GutterImage = 5, Page = 6 };
            info.Reset();
            // All seven values are compared as one object array so a single failure shows every
            // field; Style.Data must come back as the byte 255.
            Assert.Equal(new object[] { "", false, -1, -1, -1, -1, (byte)255 },
                new object[] { info.Text, info.Selection, info.Char, info.Line, info.GutterImage, info.Page, info.Style.Data });
        }

        [Fact]
        public void DebugPaintingControlOutlinesInvalidatedRectangles()
        {
            using var control = new DebugPaintingControl { Size = new Size(50, 50), BackColor = Color.White };
            control.CreateControl();
            // The rectangle spans 10 to 30 on both axes: (10,20) lies on its left edge and (30,30)
            // on its bottom-right corner, so both must be red, while the centre (20,20) must not
            // be, showing only an outline is drawn.
            control.Invalidate(new Rectangle(10, 10, 20, 20));
            using var bmp = TestPainter.PaintToBitmap(control);
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 20).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(30, 30).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
        }
    }
}
