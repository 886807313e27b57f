/*
 * Paints editor widgets into bitmaps and checks chosen pixels against expected RGB values: the
 * surfaces of the completion box painter, the category filter strip of the completion box, and a
 * combo box that is either a native control or painted by a known theme. Pixel positions are
 * chosen to fall inside one painted region each, so every assert pins one colour of one state. The
 * assembly-wide attribute makes xUnit run every test of this assembly one at a time, so tests that
 * show forms and paint do not run side by side.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor.CodeCompletion;
using Veldevik.Editor.CodeCompletion.Painting;
using Veldevik.Editor.Dialogs.VsControls;
using Veldevik.Syntax.CodeCompletion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Veldevik.Editor.Tests
{
    public class PaintingTests
    {
        /// <summary>
        /// Drops the alpha byte so comparisons can use 0xRRGGBB literals, e.g. opaque white ToArgb
        /// 0xFFFFFFFF becomes 0xFFFFFF.
        /// </summary>
        internal static int Rgb(Color c) => c.ToArgb() & 0xFFFFFF;

        [Fact]
        public void CompletionBoxPainterPaintsInThemeColors()
        {
            using var painter = new CodeCompletionBoxPainterVS2017Blue();
            using var bmp = new Bitmap(100, 60);
            using (var g = Graphics.FromImage(bmp))
            {
                // A black background makes any pixel the painter leaves alone read back as
                // 0x000000, which the check at (50,25) relies on.
                g.Clear(Color.Black);
                painter.PaintBackground(g, new Rectangle(0, 0, 100, 20));
                painter.PaintButtonBackground(ControlState.Normal, g, new Rectangle(0, 20, 10, 10));
                painter.PaintButtonBackground(ControlState.Hovered, g, new Rectangle(10, 20, 10, 10));
                painter.PaintButtonBackground(ControlState.Pressed, g, new Rectangle(20, 20, 10, 10));
                painter.PaintItemFocusRectangle(g, new Rectangle(40, 20, 20, 10));
                // The text area is filled white first so that antialiased text leaves pixels whose
                // red channel lies strictly between 0 and 128, which the Contains check looks for.
                g.FillRectangle(Brushes.White, 0, 30, 100, 30);
                painter.PaintNoSuggestionsText(g, "No suggestions", new Rectangle(0, 30, 100, 30));
            }

            // Row 0 must have the same colour GetBorderColor returns below, and row 10 the white
            // interior.
            Assert.Equal(0xE5C365, Rgb(bmp.GetPixel(50, 0)));
            Assert.Equal(0xFFFFFF, Rgb(bmp.GetPixel(50, 10)));
            // A normal button paints white; hovered and pressed share one highlight colour.
            Assert.Equal(0xFFFFFF, Rgb(bmp.GetPixel(5, 25)));
            Assert.Equal(0xC4D5FF, Rgb(bmp.GetPixel(15, 25)));
            Assert.Equal(0xC4D5FF, Rgb(bmp.GetPixel(25, 25)));
            // x=40 is the left edge of the focus rectangle and gets the accent colour, while x=50
            // inside it must stay black, so the focus rectangle is only an outline.
            Assert.Equal(0x007ACC, Rgb(bmp.GetPixel(40, 25)));
            Assert.Equal(0x000000, Rgb(bmp.GetPixel(50, 25)));
            Assert.Contains(Enumerable.Range(30, 30).SelectMany(y => Enumerable.Range(0, 100).Select(x => bmp.GetPixel(x, y))),
                c => c.R > 0 && c.R < 128);
            Assert.Equal(Color.FromArgb(0xE5, 0xC3, 0x65), painter.GetBorderColor());
            // The measured size must exceed the margin's horizontal total, so the text itself adds
            // width.
            Assert.True(painter.MeasureNoSuggestionsText("No suggestions").Width > painter.NoSuggestionsTextMargin.Horizontal);
        }

        [Fact]
        public void CategoryFilterToolStripShowsCategoriesAndReportsSelection()
        {
            using var painter = new CodeCompletionBoxPainterVS2017Blue();
            // The strip receives its painter through a delegate, not as an instance.
            using var strip = new CodeCompletionBoxCategoryFilterToolStrip(() => painter);
            using var direct = new Bitmap(16, 16);
            using var alpha = new Bitmap(16, 16);
            // The four categories cover the image cases: an explicit Image, an index of 0 into the
            // alpha image list, an index of -1, and neither; the asserts below expect the image,
            // the list's first image, no image and some image in that order.
            var classes = new CodeCompletionCategory("Classes", "Classes") { Image = direct };
            var methods = new CodeCompletionCategory("Method", "Methods", "Methods", 0);
            var fields = new CodeCompletionCategory("Field", "Fields", "Fields", -1);
            var other = new CodeCompletionCategory("Other", "Other");
            using var alphaImages = new AlphaImageList(new Image[] { alpha }, new Size(16, 16));
            strip.CategoryAlphaImages = alphaImages;
            strip.SetAvailableCategories(new[] { classes, methods, fields, other });

            // Cast throws if any item is not a ToolStripButton, so this also checks that each
            // category yields one button and nothing else.
            var buttons = strip.Items.Cast<ToolStripButton>().ToArray();
            Assert.Equal(4, buttons.Length);
            Assert.Same(direct, buttons[0].Image);
            Assert.Same(alphaImages.Images[0], buttons[1].Image);
            Assert.Null(buttons[2].Image);
            Assert.NotNull(buttons[3].Image);
            Assert.Equal("Methods", buttons[1].ToolTipText);

            // Counting events separates a user click, which raises the event once, from assigning
            // SelectedCategoryFilters, which must raise nothing.
            var raised = 0;
            strip.SelectedCategoryFiltersChanged += (s, e) => raised++;
            buttons[1].PerformClick();
            Assert.Equal(1, raised);
            Assert.Equal(new[] { methods }, strip.SelectedCategoryFilters);

            strip.SelectedCategoryFilters = new[] { classes, other };
            Assert.Equal(1, raised);
            // Checked states follow the assigned list in category order: classes and other on,
            // methods and fields off.
            Assert.Equal(new[] { true, false, false, true }, buttons.Select(b => b.Checked));

            // The strip is hosted in a shown form before DrawToBitmap so it has a handle and
            // laid-out button bounds.
            using var form = new Form();
            form.Controls.Add(strip);
            form.Show();
            using var bmp = new Bitmap(strip.Width, strip.Height);
            strip.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            // One pixel inside each button: the checked classes button shows the highlight colour,
            // the unchecked methods button stays white.
            Assert.Equal(0xC4D5FF, Rgb(bmp.GetPixel(buttons[0].Bounds.Left + 1, buttons[0].Bounds.Top + 1)));
            Assert.Equal(0xFFFFFF, Rgb(bmp.GetPixel(buttons[1].Bounds.Left + 1, buttons[1].Bounds.Top + 1)));
        }

        [Fact]
        public void VsComboBoxIsPlainOrPaintedByItsTheme()
        {
            using var form = new Form();
            var combo = new VsComboBox { Width = 120, PlaceholderText = "Search" };
            var other = new Button();
            form.Controls.AddRange(new Control[] { other, combo });
            form.Show();
            // Focus is moved to the other button, so the combo is painted without focus in the
            // checks below.
            form.ActiveControl = other;
            combo.Items.AddRange(new object[] { "one", "two" });

            // Without a theme the native inner ComboBox is visible and the text box hidden; a
            // known theme swaps the two.
            Assert.True(combo.InnerComboBox.Visible);
            Assert.False(combo.InnerTextBox.Visible);
            combo.SelectedIndex = 1;
            Assert.Equal("two", combo.Text);

            combo.SetKnownTheme(VsComboBox.KnownTheme.Light);
            Assert.False(combo.InnerComboBox.Visible);
            Assert.True(combo.InnerTextBox.Visible);
            // In themed mode Text follows the inner text box, and selecting an item writes that
            // item's text into the box.
            combo.InnerTextBox.Text = "typed";
            Assert.Equal("typed", combo.Text);
            combo.SelectedIndex = 0;
            Assert.Equal("one", combo.InnerTextBox.Text);

            // Recomputes the drop-down button the control is expected to use: width is at least 17
            // and forced odd by |1 (17 stays 17, 18 becomes 19), inset by a 1 px border; the arrow
            // point is the button's horizontal centre at (height - 3) / 2.
            var buttonWidth = System.Math.Max(SystemInformation.VerticalScrollBarWidth, 17) | 1;
            var button = new Rectangle(combo.Width - buttonWidth, 1, buttonWidth - 1, combo.Height - 2);
            var arrow = new Point(button.Left + (button.Width / 2), button.Top + ((button.Height - 3) / 2));
            using (var bmp = TestPainter.PaintToBitmap(combo))
            {
                // (0,0) is the border and (5,5) the text area; the arrow's top point is dark and
                // the pixel 4 below it is button background.
                Assert.Equal(0xCCCEDB, Rgb(bmp.GetPixel(0, 0)));
                Assert.Equal(0xFFFFFF, Rgb(bmp.GetPixel(5, 5)));
                Assert.Equal(0x000000, Rgb(bmp.GetPixel(arrow.X, arrow.Y)));
                Assert.Equal(0xFFFFFF, Rgb(bmp.GetPixel(arrow.X, arrow.Y + 4)));
            }

            // IsError shows as a red border pixel.
            combo.IsError = true;
            using (var bmp = TestPainter.PaintToBitmap(combo))
                Assert.Equal(0xFF0000, Rgb(bmp.GetPixel(0, 0)));

            // The dark theme gives its own border, text area, button background and light arrow
            // colours.
            combo.SetKnownTheme(VsComboBox.KnownTheme.Dark);
            combo.IsError = false;
            using (var bmp = TestPainter.PaintToBitmap(combo))
            {
                Assert.Equal(0x9D9D9D, Rgb(bmp.GetPixel(0, 0)));
                Assert.Equal(0x383838, Rgb(bmp.GetPixel(5, 5)));
                Assert.Equal(0x515151, Rgb(bmp.GetPixel(arrow.X, arrow.Y + 4)));
                Assert.Equal(0xDCDCDC, Rgb(bmp.GetPixel(arrow.X, arrow.Y)));
            }

            // DropDownList makes the inner text box read-only; DroppedDown set while that box has
            // focus must read back true, and the placeholder stays unchanged.
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            Assert.True(combo.InnerTextBox.ReadOnly);
            combo.InnerTextBox.Focus();
            combo.DroppedDown = true;
            Assert.True(combo.DroppedDown);
            combo.DroppedDown = false;
            Assert.Equal("Search", combo.PlaceholderText);
        }
    }
}
