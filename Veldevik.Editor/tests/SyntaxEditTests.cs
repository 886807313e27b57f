/*
 * Checks SyntaxEdit through rendered bitmaps and public state: parser colouring, scroll-bar
 * annotations for the caret, changes, bookmarks, line styles and syntax errors, tab width for
 * caret and hit test, the global initializer's defaults, the custom cursors, and undo and redo
 * with modified-line regions. Draw renders a control into a new bitmap the caller disposes,
 * HasColor scans it for a dominant colour channel, and Show hosts an edit filling a 400 by 300
 * form that the caller disposes.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class SyntaxEditTests
    {
        private static Bitmap Draw(Control control)
        {
            var bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            return bmp;
        }

        // Text is drawn antialiased: a pixel counts when its dominant channel is the colour's.
        private static bool HasColor(Bitmap bmp, System.Func<Color, int> channel) =>
            Enumerable.Range(0, bmp.Width).Any(x => Enumerable.Range(0, bmp.Height).Any(y =>
            {
                var c = bmp.GetPixel(x, y);
                // The score passes 150 only when the channel stands well above the other two: pure
                // red (255,0,0) scores 510, while any grey or white scores 0.
                return (3 * channel(c)) - c.R - c.G - c.B > 150;
            }));

        private static (SyntaxEdit Edit, Form Form) Show(SyntaxEdit edit)
        {
            var form = new Form { ClientSize = new Size(400, 300) };
            edit.Dock = DockStyle.Fill;
            form.Controls.Add(edit);
            form.Show();
            return (edit, form);
        }

        [Fact]
        public void PaintsTheLinesInTheParsersColours()
        {
            var (edit, form) = Show(new SyntaxEdit());
            using (form)
            {
                // Swapping the source raises SourceChanged with the old and the new source.
                var old = edit.Source;
                var source = new TextSource.TextSource { Lexer = new CssParser() };
                SourceChangedEventArgs changed = null;
                edit.SourceChanged += (s, e) => changed = e;
                edit.Source = source;
                Assert.Same(old, changed.OldValue);
                Assert.Same(source, changed.NewValue);

                // With no text nothing red-dominant is drawn; after CSS text both red and blue
                // pixels must appear.
                using (var before = Draw(edit))
                    Assert.False(HasColor(before, c => c.R));
                edit.Text = "a {\n  color: blue;\n}\n/* note */";
                using (var bmp = Draw(edit))
                {
                    Assert.True(HasColor(bmp, c => c.R));
                    Assert.True(HasColor(bmp, c => c.B));
                }
            }
        }

        [Fact]
        public void ScrollBarShowsAnnotationsOfTheSource()
        {
            // The error colour is set on the concrete SyntaxPaint so the error mark can be
            // recognised as purple.
            var created = new SyntaxEdit();
            ((SyntaxPaint)created.SyntaxPaint).SyntaxErrorsForeColor = Color.Purple;
            var (edit, form) = Show(created);
            using (form)
            {
                var bar = edit.Scrolling.VScrollBar;
                edit.Source.Lexer = new CssParser();
                edit.Text = string.Join("\n", Enumerable.Range(0, 40).Select(i => i == 30 ? "b { color red; }" : "a { color: red; }"));
                edit.Source.Replace(new Point(0, 5), new Point(0, 5), "/**/");
                edit.Source.ToggleBookMark(20, 1);
                edit.LineStyles.Add(new LineStyle { ForeColor = Color.Orange });
                edit.Source.LineStyles.Add(new BookMark(25, 0, 0));
                edit.Position = new Point(0, 10);
                Assert.Contains(edit.Source.SyntaxErrors, e => e.Position.Y == 30);

                var paints = 0;
                bar.PaintOver += (s, e) => paints++;
                // Pixels per line on the track; the divisor is the larger of the line count and
                // the visible line count, e.g. 40 lines and 20 visible lines divide by 40.
                double perLine = (double)bar.TrackRect.Height / System.Math.Max(40, edit.LinesInHeight);
                int third = bar.Width / 3;
                Color At(Bitmap bmp, int x, int line) => bmp.GetPixel(x, (int)(line * perLine));
                using (var bmp = Draw(bar))
                {
                    // Each mark kind is sampled where it is expected: caret and change near the
                    // left edge, bookmark and line style in the middle, error at the right edge.
                    Assert.Equal(EditConsts.DefaultAnnotationCursorPositionColor.ToArgb(), At(bmp, 1, 10).ToArgb());
                    Assert.Equal(EditConsts.DefaultLineModificatorChangedColor.ToArgb(), At(bmp, 1, 5).ToArgb());
                    Assert.Equal(EditConsts.DefaultAnnotationBookmarkColor.ToArgb(), At(bmp, bar.Width / 2, 20).ToArgb());
                    Assert.Equal(Color.Purple.ToArgb(), At(bmp, bar.Width - 2, 30).ToArgb());
                    Assert.Equal(Color.Orange.ToArgb(), At(bmp, bar.Width / 2, 25).ToArgb());
                    Assert.NotEqual(EditConsts.DefaultAnnotationBookmarkColor.ToArgb(), At(bmp, third + 2, 21 + (int)(2 / perLine)).ToArgb());
                }

                // Moving the caret repaints the bar, which the PaintOver counter records.
                edit.Position = new Point(0, 15);
                Assert.True(paints > 0);

                var next = new TextSource.TextSource { Text = string.Join("\n", Enumerable.Repeat("x", 40)) };
                next.ToggleBookMark(3, 0);
                edit.Source = next;
                using (var bmp = Draw(bar))
                {
                    Assert.Equal(EditConsts.DefaultAnnotationBookmarkColor.ToArgb(), At(bmp, bar.Width / 2, 3).ToArgb());
                    Assert.NotEqual(EditConsts.DefaultAnnotationBookmarkColor.ToArgb(), At(bmp, bar.Width / 2, 20).ToArgb());
                    Assert.NotEqual(Color.Purple.ToArgb(), At(bmp, bar.Width - 2, 30).ToArgb());
                }
            }
        }

        [Fact]
        public void ATabReachesTheNextTabStopForTheCaretAndTheHitTest()
        {
            var (edit, form) = Show(new SyntaxEdit { Text = "\t\n    " });
            using (form)
            {
                // The caret is the only dark pixel of a line of white space.
                edit.Focus();
                // Finds the caret as the first pixel darker than half brightness in the 100 px
                // right of the gutter, 2 px below the line's top.
                int Caret(Point position)
                {
                    edit.Position = position;
                    using var bmp = Draw(edit);
                    return Enumerable.Range(edit.GutterWidth, 100).First(x => bmp.GetPixel(x, (position.Y * edit.Font.Height) + 2).GetBrightness() < 0.5);
                }

                int x = Caret(new Point(1, 0));
                Assert.Equal(x, Caret(new Point(4, 1)));
                Assert.Equal(new Point(1, 0), edit.PointToPosition(new Point(x, 2)));
            }
        }

        [Fact]
        public void GlobalEditorInitializerSetsMenuAndLineNumbersWhileBound()
        {
            try
            {
                // While bound, each new SyntaxEdit gets its default menu as context menu and line
                // numbers in the gutter.
                GlobalEditorInitializer.Bind();
                using (var edit = new SyntaxEdit())
                {
                    Assert.Same(edit.DefaultMenu, edit.ContextMenuStrip);
                    Assert.Equal(GutterOptions.PaintLineNumbers, edit.Gutter.Options);
                    Assert.Equal(new[] { "Cu&t", "&Copy", "&Paste", "", "Select &All" }, edit.DefaultMenu.Items.Cast<ToolStripItem>().Select(x => x.Text));
                }

                // Turning both settings off affects edits created afterwards.
                GlobalEditorInitializer.HasLineNumbers = false;
                GlobalEditorInitializer.UseDefaultMenu = false;
                using (var edit = new SyntaxEdit())
                {
                    Assert.Null(edit.ContextMenuStrip);
                    Assert.Equal(GutterOptions.None, edit.Gutter.Options);
                }

                GlobalEditorInitializer.HasLineNumbers = true;
                GlobalEditorInitializer.UseDefaultMenu = true;
                // After Unbind neither default applies, even with both settings back on.
                GlobalEditorInitializer.Unbind();
                using (var edit = new SyntaxEdit())
                {
                    Assert.Null(edit.ContextMenuStrip);
                    Assert.Equal(GutterOptions.None, edit.Gutter.Options);
                }
            }
            finally
            {
                // Restores the static settings and unbinds, so other tests see the defaults even
                // when an assert above fails.
                GlobalEditorInitializer.HasLineNumbers = true;
                GlobalEditorInitializer.UseDefaultMenu = true;
                GlobalEditorInitializer.Unbind();
            }
        }

        [Fact]
        public void EveryCustomCursorLoads()
        {
            // Reads every public static property of the CustomCursors type by reflection; there
            // must be seven, each loading as a 32 by 32 cursor.
            var type = typeof(SyntaxEdit).Assembly.GetType("Veldevik.Editor.CustomCursors");
            var cursors = type.GetProperties().Select(p => (Cursor)p.GetValue(null)).ToArray();
            Assert.Equal(7, cursors.Length);
            Assert.All(cursors, c => Assert.Equal(new Size(32, 32), c.Size));
        }

        [Fact]
        public void TypingUndoAndRedoChangeLinesAndModifiedRegions()
        {
            using var edit = new TestEdit { Text = "one\ntwo\nthree" };
            string Regions() => string.Join(";", edit.Source.ModifiedLineRegions.Select(r => $"{r.StartLineIndex},{r.LineCount},{r.Saved}"));

            edit.Position = new Point(3, 1);
            edit.Press("X\nY");
            Assert.Equal(new[] { "one", "twoX", "Y", "three" }, edit.Source.Lines);
            Assert.Equal("1,2,False", Regions());

            // Saving to a temporary file marks the regions saved; the file is deleted right away
            // since only the flag is checked.
            var file = System.IO.Path.GetTempFileName();
            edit.Source.SaveFile(file);
            System.IO.File.Delete(file);
            Assert.Equal("1,2,True", Regions());
            edit.Press("Z");
            Assert.Equal("1,1,True;2,1,False", Regions());

            // The first undo removes Z and restores the saved region; three more undo Y, the line
            // break and X, after which nothing is left to undo.
            Assert.True(edit.Undo());
            Assert.Equal("1,2,True", Regions());
            Assert.True(edit.Undo() && edit.Undo() && edit.Undo());
            Assert.False(edit.Undo());
            Assert.Equal(new[] { "one", "two", "three" }, edit.Source.Lines);
            Assert.Equal("", Regions());

            Assert.True(edit.Redo());
            Assert.Equal(new[] { "one", "twoX", "three" }, edit.Source.Lines);
            Assert.Equal("1,1,False", Regions());
        }
    }
}
