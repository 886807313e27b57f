/*
 * Drives a TestEdit in a shown form with key presses and typed strings, and checks caret moves,
 * selections, edits with undo and redo, two-key chords, outlining and macros. It also checks that
 * the optimized key list finds the same bindings as the plain one. Press takes keys and strings in
 * order, and a string is typed at the caret. Each test builds its own form and text, so no state
 * passes between tests.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class KeyBindingTests
    {
        /// <summary>
        /// Fills the form with the edit, sizes it and shows it, so the control is laid out before
        /// any key is sent.
        /// </summary>
        private static TestEdit Show(Form form, string text)
        {
            var edit = new TestEdit { Dock = DockStyle.Fill, Text = text };
            form.ClientSize = new Size(400, 300);
            form.Controls.Add(edit);
            form.Show();
            return edit;
        }

        [Fact]
        public void CaretAndSelectionKeysMoveAndSelect()
        {
            using var form = new Form();
            var edit = Show(form, "int x = f(a, b);\nsecond line\n  third");
            // From char 0 of "int x = f(a, b);" the caret stops at x (4) and then at = (6), so a
            // lone = counts as a word.
            edit.Press(Keys.Control | Keys.Right, Keys.Control | Keys.Right);
            Assert.Equal(new Point(6, 0), edit.Position);
            edit.Press(Keys.Control | Keys.Left, Keys.Down, Keys.End);
            Assert.Equal(new Point(11, 1), edit.Position);
            // Home from the end of "  third" stops at its first non-blank char, 2, not at 0.
            edit.Press(Keys.Control | Keys.End, Keys.Home);
            Assert.Equal(new Point(2, 2), edit.Position);
            edit.Press(Keys.Home, Keys.Control | Keys.Home, Keys.Right);
            Assert.Equal(new Point(1, 0), edit.Position);

            // At 9 the caret is on '('. Ctrl+] jumps past its ')' at 14 to 15, and with Shift it
            // selects back through the matching '('.
            edit.MoveCaret(new Point(9, 0), false);
            edit.Press(Keys.Control | Keys.OemCloseBrackets);
            Assert.Equal(new Point(15, 0), edit.Position);
            edit.Press(Keys.Control | Keys.Shift | Keys.OemCloseBrackets);
            Assert.Equal("(a, b)", edit.SelectedText);

            edit.MoveCaret(new Point(0, 1), false);
            edit.Press(Keys.Shift | Keys.End);
            Assert.Equal("second line", edit.SelectedText);
            edit.Press(Keys.Control | Keys.R, Keys.Control | Keys.P);
            Assert.Equal(new Point(0, 1), edit.Position);
            Assert.Equal("second line", edit.SelectedText);

            edit.MoveCaret(new Point(0, 1), false);
            edit.Press(Keys.Shift | Keys.Alt | Keys.Right, Keys.Shift | Keys.Alt | Keys.Right, Keys.Shift | Keys.Alt | Keys.Down);
            Assert.Equal("se" + Environment.NewLine + "  ", edit.SelectedText);
            edit.MoveCaret(new Point(3, 1), false);
            edit.Press(Keys.Control | Keys.W);
            Assert.Equal("second", edit.SelectedText);
            edit.Press(Keys.Control | Keys.A);
            Assert.Equal(edit.Text, edit.SelectedText);
            edit.Text = "new";
            Assert.False(edit.HasSelection);
        }

        [Fact]
        public void EditingKeysChangeTheTextAndUndoRestoresIt()
        {
            using var form = new Form();
            var edit = Show(form, "alpha beta\ngamma");
            string Text() => string.Join("|", edit.Source.Lines);

            // Ctrl+Shift+U uppercases the word at the caret and Ctrl+D duplicates the line.
            edit.Press(Keys.Control | Keys.Shift | Keys.U, Keys.Control | Keys.D);
            Assert.Equal("ALPHA beta|ALPHA beta|gamma", Text());
            // Together these swap the copy's two words and move it under "gamma".
            edit.Press(Keys.Control | Keys.Shift | Keys.T, Keys.Shift | Keys.Alt | Keys.T);
            Assert.Equal("ALPHA beta|gamma|beta ALPHA", Text());
            // Ctrl+Back removes "ALPHA" left of the caret, leaving "beta ". Ctrl+Enter opens a
            // line above it for "x". Insert turns on overwrite so "z" replaces the b, and the
            // second Insert turns it off.
            edit.Press(Keys.Control | Keys.Back, Keys.Control | Keys.Enter, "x", Keys.Down, Keys.Home, Keys.Insert, "z", Keys.Insert);
            Assert.Equal("ALPHA beta|gamma|x|zeta ", Text());
            edit.Press(Keys.Control | Keys.A, Keys.Tab);
            Assert.Equal("\tALPHA beta|\tgamma|\tx|\tzeta ", Text());
            // After Shift+Tab takes the tabs away, the next two keys drop the "zeta " line and
            // move "x" above "gamma".
            edit.Press(Keys.Shift | Keys.Tab, Keys.Control | Keys.Shift | Keys.L, Keys.Alt | Keys.Up);
            Assert.Equal("ALPHA beta|x|gamma", Text());
            // Twenty undos are more than the edits made, so the surplus ones leave the starting
            // text as it is. One redo then brings back only the uppercasing.
            edit.Press(Enumerable.Repeat<object>(Keys.Control | Keys.Z, 20).ToArray());
            Assert.Equal("alpha beta|gamma", Text());
            edit.Press(Keys.Control | Keys.Y);
            Assert.Equal("ALPHA beta|gamma", Text());

            // Ctrl+Shift+Right selects "ALPHA " with its trailing space, so cutting it leaves
            // "beta".
            edit.Press(Keys.Control | Keys.Home, Keys.Control | Keys.Shift | Keys.Right, Keys.Control | Keys.X);
            Assert.Equal("beta|gamma", Text());
            edit.Press(Keys.Down, Keys.Control | Keys.V);
            Assert.Equal("beta|ALPHA gamma", Text());
            // Ctrl+L cuts the whole line, so pasting it at the top inserts it as its own line
            // above "beta".
            edit.Press(Keys.Control | Keys.L, Keys.Control | Keys.Home, Keys.Control | Keys.V);
            Assert.Equal("ALPHA gamma|beta", Text());
            edit.Press(Keys.Control | Keys.A, Keys.Control | Keys.C, Keys.Delete, Keys.Control | Keys.V);
            Assert.Equal("ALPHA gamma|beta", Text());
        }

        [Fact]
        public void ChordsCommentAndUncommentAndMoveBetweenBookmarks()
        {
            using var form = new Form();
            var edit = Show(form, "class C\n{\n    int a;\n    int b;\n}");
            edit.Source.Lexer = new CsParser();
            edit.MoveCaret(new Point(0, 2), false);
            edit.Press(Keys.Shift | Keys.Down, Keys.Shift | Keys.Down, Keys.Control | Keys.K, Keys.Control | Keys.C);
            Assert.Equal(new[] { "    //int a;", "    //int b;" }, edit.Source.Lines.Skip(2).Take(2));
            edit.Press(Keys.Control | Keys.K, Keys.Control | Keys.U);
            Assert.Equal(new[] { "    int a;", "    int b;" }, edit.Source.Lines.Skip(2).Take(2));
            edit.Press(Keys.Control | Keys.OemQuestion);
            Assert.Equal("    //int a;", edit.Source.Lines[2]);

            // A chord's second key that is bound to nothing ends the chord.
            edit.Press(Keys.Escape, Keys.Control | Keys.K, Keys.Control | Keys.B, "k");
            Assert.Empty(edit.Source.BookMarks);
            Assert.Equal("    //int b;k", edit.Source.Lines[3]);
            edit.Press(Keys.Control | Keys.K, Keys.Control | Keys.K, Keys.Up, Keys.Up, Keys.Control | Keys.K, Keys.K);
            Assert.Equal(new[] { 1, 3 }, edit.Source.BookMarks.Select(x => x.Line).OrderBy(x => x));
            edit.Press(Keys.Control | Keys.K, Keys.Control | Keys.N);
            Assert.Equal(3, edit.Position.Y);
            edit.Press(Keys.Control | Keys.K, Keys.Control | Keys.N);
            Assert.Equal(1, edit.Position.Y);
            edit.Press(Keys.Control | Keys.K, Keys.Control | Keys.P);
            Assert.Equal(3, edit.Position.Y);
            edit.Press(Keys.Down, Keys.Control | Keys.K, Keys.D4, Keys.Control | Keys.Home, Keys.Control | Keys.D4);
            Assert.Equal(4, edit.Position.Y);
        }

        [Fact]
        public void OutliningKeysCollapseAndExpandTheParsersRanges()
        {
            using var form = new Form();
            var edit = Show(form, "a {\n  color: red;\n  b: c;\n}\nd {\n  e: f;\n}");
            // Setting Lexer reparses the text. On each parse result the source asks the parser for
            // outlining, and its ranges are stored as OutlineRanges.
            edit.Source.Lexer = new CssParser { Options = SyntaxOptions.Outline };
            Assert.Equal(7, edit.DisplayLines.Count);

            edit.Press(Keys.Control | Keys.M, Keys.Control | Keys.M);
            Assert.Equal(4, edit.DisplayLines.Count);
            Assert.True(edit.DisplayLines.IsHidden(2));
            Assert.Equal(4, edit.DisplayLines.DisplayToLine(1));
            edit.Press(Keys.Down);
            Assert.Equal(4, edit.Position.Y);

            edit.Press(Keys.Control | Keys.M, Keys.Control | Keys.L);
            Assert.Equal(7, edit.DisplayLines.Count);
            edit.Press(Keys.Control | Keys.M, Keys.Control | Keys.A);
            Assert.Equal(new[] { 0, 4 }, Enumerable.Range(0, edit.DisplayLines.Count).Select(edit.DisplayLines.DisplayToLine));
            // Alt+F3 then H brings all seven lines back. After it again, Ctrl+M Ctrl+X keeps
            // seven, and Ctrl+M Ctrl+O leaves two.
            edit.Press(Keys.Alt | Keys.F3, Keys.H);
            Assert.Equal(7, edit.DisplayLines.Count);
            edit.Press(Keys.Alt | Keys.F3, Keys.H, Keys.Control | Keys.M, Keys.Control | Keys.X);
            Assert.Equal(7, edit.DisplayLines.Count);
            edit.Press(Keys.Control | Keys.M, Keys.Control | Keys.O);
            Assert.Equal(2, edit.DisplayLines.Count);
        }

        [Fact]
        public void OptimizedKeyListFindsTheSameBindingsInEveryState()
        {
            using var edit = new SyntaxEdit();
            var optimized = new KeyListOptimized(edit);
            Assert.Equal(167, edit.KeyList.EventData.Length);
            Assert.Equal(167, optimized.EventData.Length);
            // Compares bindings by the method behind the action, its parameter and the state it
            // leaves. A key with no binding gives three nulls.
            object Binding(IKeyList list, Keys keys, int state)
            {
                var data = list.GetKeyData(keys, state);
                return (data?.Action?.Method ?? data?.ActionEx?.Method, data?.Param, data?.LeaveState);
            }

            // Every bound key is looked up in every key state, so a state where the two lists
            // disagree fails the test.
            foreach (var data in edit.KeyList.EventData)
            {
                foreach (var state in KeyListCore.AllKeyStates)
                    Assert.Equal(Binding(edit.KeyList, data.Keys, state), Binding(optimized, data.Keys, state));
            }
        }

        [Fact]
        public void RecordedMacroPlaysBackTheSameEdits()
        {
            using var form = new Form();
            var edit = Show(form, "one\ntwo\nthree");
            // Ctrl+Shift+R starts and stops recording. The recorded steps uppercase the first
            // word, append ! and move to the start of the next line.
            edit.Press(Keys.Control | Keys.Shift | Keys.R, Keys.Home, Keys.Control | Keys.Shift | Keys.U, Keys.End, "!", Keys.Down, Keys.Home,
                Keys.Control | Keys.Shift | Keys.R);
            Assert.False(edit.MacroRecording);
            Assert.Equal(new[] { "ONE!", "two", "three" }, edit.Source.Lines);
            // Each playback edits the caret's line and leaves the caret on the next one, so two
            // plays change "two" and "three".
            edit.Press(Keys.Control | Keys.Shift | Keys.P, Keys.Control | Keys.Shift | Keys.P);
            Assert.Equal(new[] { "ONE!", "TWO!", "THREE!" }, edit.Source.Lines);
        }
    }
}
