/*
 * Drives a shown editor by simulated keystrokes and checks text, caret and popups: search, replace
 * and go-to-line, smart indent, typing while a parse runs, C#, VB and XML auto-completion,
 * selection formatting, HTML quick info and the completion list. Show builds the form each test
 * disposes; where the parser answers in the background, WaitFor polls while pumping messages.
 * QuickInfoParser answers every completion request with fixed quick-info text, and ErrorContext
 * records exceptions raised by callbacks posted to the UI context.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Schema;
using Veldevik.Editor.Dialogs;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace Veldevik.Editor.Tests
{
    public class SearchAndCompletionTests
    {
        // Answers quick info with its text, as LspRepository does in HTML.
        private class QuickInfoParser : SyntaxParser
        {
            /// <summary>
            /// Set by the test before each request and read when the request arrives.
            /// </summary>
            public string Text;

            public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
            {
                // NeedShow asks the editor to display the provider's text.
                e.Provider = new QuickInfo(-1) { Text = Text };
                e.NeedShow = true;
            }
        }

        /// <summary>
        /// The form is returned so the caller can dispose it, which also disposes the edit it
        /// hosts.
        /// </summary>
        private static (TestEdit Edit, Form Form) Show(string text)
        {
            var edit = new TestEdit { Dock = DockStyle.Fill };
            var form = new Form { ClientSize = new Size(500, 300) };
            form.Controls.Add(edit);
            form.Show();
            edit.Text = text;
            return (edit, form);
        }

        // The parser answers in the background, through the text source.
        private static bool WaitFor(System.Func<bool> done)
        {
            // Polls every 10 ms for at most 20 s, pumping messages so callbacks posted to this
            // thread run; the final check is returned so a timeout yields false for Assert.True.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            return done();
        }

        [Fact]
        public void FindsReplacesAndGoesToLine()
        {
            var (edit, form) = Show("one two\ntwo one\nthree");
            using (form)
            {
                edit.SearchText = "two";
                edit.Press(Keys.F3);
                Assert.Equal(new Point(7, 0), edit.Position);
                Assert.Equal("two", edit.SelectedText);
                Assert.Equal(2, edit.Source.SearchResults.Count);
                edit.Press(Keys.F3);
                Assert.Equal(new Point(3, 1), edit.Position);

                edit.ReplaceText = "2";
                edit.Press(Keys.H | Keys.Control);
                var dialog = form.OwnedForms.OfType<FindReplaceDialog>().Single();
                Assert.Equal("two", dialog.FindWhat);
                dialog.Replace();
                Assert.Equal("2 one", edit.Source.Lines[1]);
                Assert.Equal("two", edit.SelectedText);
                dialog.Close();

                // The dialog's line number counts from 1, so 3 puts the caret on line index 2.
                edit.Press(Keys.G | Keys.Control);
                var gotoLine = form.OwnedForms.OfType<GotoLineDialog>().Single();
                gotoLine.LineNumber = 3;
                gotoLine.AcceptButton.PerformClick();
                Assert.Equal(new Point(0, 2), edit.Position);

                // Incremental search: typed chars extend the search instead of the text, Ctrl+I finds the next match.
                edit.Press(Keys.I | Keys.Control);
                edit.Press("on");
                Assert.Equal(new Point(2, 0), edit.Position);
                edit.Press(Keys.I | Keys.Control);
                Assert.Equal(new Point(4, 1), edit.Position);
                edit.Press(Keys.Escape);
                Assert.False(edit.IncrementalSearch);
                // CR characters are stripped so the check does not depend on the source's
                // line-break style.
                Assert.Equal("one two\n2 one\nthree", edit.Source.Text.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void EnterIndentsTheNewLineAndATypedBraceReindentsItsLine()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                edit.Source.Lexer = new CsParser(new CsSolution());
                edit.UseSpaces = true;
                edit.Text = "class C\n{\n    void M()\n    {\n}";
                edit.Position = new Point(5, 3);
                edit.Press(Keys.Enter);
                Assert.Equal("        ", edit.Source.Lines[4]);
                Assert.Equal(new Point(8, 4), edit.Position);

                // '}' is one of the parser's SmartFormatChars: its line gets the block's indent, which one undo takes back.
                edit.Press("}");
                Assert.Equal("    }", edit.Source.Lines[4]);
                Assert.Equal(new Point(5, 4), edit.Position);
                edit.Undo();
                Assert.Equal("        }", edit.Source.Lines[4]);
            }
        }

        // Keeps what an async void method throws to its context, which WinForms under Mono drops.
        private class ErrorContext : System.Threading.SynchronizationContext
        {
            /// <summary>
            /// Holds the context that was current when the object was built, which the test
            /// restores afterwards.
            /// </summary>
            public readonly System.Threading.SynchronizationContext Inner = Current;
            public System.Exception Error;

            /// <summary>
            /// Every posted callback runs inside a catch, so an exception is stored instead of
            /// reaching the inner context; only the last one is kept.
            /// </summary>
            public override void Post(System.Threading.SendOrPostCallback d, object state) =>
                Inner.Post(x => { try { d(x); } catch (System.Exception e) { Error = e; } }, state);
        }

        [Fact]
        public void TypingCancelsTheParseQuietly()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                var context = new ErrorContext();
                // Installed before the lexer and the text are set, so continuations captured while
                // parsing are posted through it.
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                edit.Source.Lexer = new CsParser(new CsSolution());
                edit.Text = "class C\n{\n    void M()\n    {\n        \n    }\n}";
                edit.Position = new Point(8, 4);
                // Messages are pumped after each char, so each edit can cancel a parse still
                // running from the previous one.
                foreach (var ch in "int a = 1; a++; System.Console.WriteLine(a);")
                {
                    edit.Press(ch.ToString());
                    Application.DoEvents();
                }

                // A fixed 2 s wait lets pending parses finish or fail; the inner context is put
                // back before the assert so a failure does not leave the wrapper installed.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                WaitFor(() => watch.ElapsedMilliseconds > 2000);
                System.Threading.SynchronizationContext.SetSynchronizationContext(context.Inner);
                Assert.Null(context.Error);
            }
        }

        [Fact]
        public void TypedBraceCommentStartAndEventAssignmentAreCompleted()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                // ExtendedCodeCompletion is added to the default options; the completions below
                // are expected only with it.
                edit.Source.Lexer = new CsParser(new CsSolution()) { Options = ParserConsts.DefaultSyntaxOptions | SyntaxOptions.ExtendedCodeCompletion };
                edit.UseSpaces = true;
                edit.Text = "using System;\nclass C\n{\n    event EventHandler Click;\n    \n    void M(int a)\n    {\n        Click +\n    }\n    void N()\n}";
                // (12,9) is the end of "    void N()"; typing '{' adds " }" and the caret ends at
                // (14,9), just before the closing brace.
                edit.Position = new Point(12, 9);
                edit.Press("{");
                Assert.True(WaitFor(() => edit.Source.Lines[9] == "    void N(){ }"));
                Assert.Equal(new Point(14, 9), edit.Position);

                // (4,4) is the blank indented line above M; "///" expands to a summary block plus
                // a param line for a, and the caret goes to the empty summary line at (8,5).
                edit.Position = new Point(4, 4);
                edit.Press("///");
                Assert.True(WaitFor(() => edit.Source.Lines[7] == "    /// <param name=\"a\"></param>"));
                Assert.Equal(new[] { "    /// <summary>", "    /// ", "    /// </summary>" }, edit.Source.Lines.Skip(4).Take(3));
                Assert.Equal(new Point(8, 5), edit.Position);

                // After '+= ' the handler is offered (the typed space does not take it); Tab inserts it.
                edit.Position = new Point(15, 10);
                edit.Press("= ");
                Assert.True(WaitFor(() => edit.CodeCompletionBox.Visible));
                Assert.Equal("C_Click;", edit.CodeCompletionBox.SelectedItem.Name);
                Assert.Equal("        Click += ", edit.Source.Lines[10]);
                edit.Press(Keys.Tab);
                Assert.Equal("        Click += C_Click;", edit.Source.Lines[10]);
                Assert.Equal("    private void C_Click(object sender, EventArgs e)", edit.Source.Lines[13]);
            }
        }

        [Fact]
        public void TypedVbCommentStartAndQuoteAreCompleted()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                edit.Source.Lexer = new VbParser(new VbSolution());
                // The function has one parameter, by, and a return value, so the doc comment is
                // expected to get param and returns lines.
                var text = "Module Mx\n    \n    Function Grow(by As Integer) As Integer\n        Return by\n    End Function\nEnd Module";
                edit.Text = text;
                edit.Position = new Point(4, 1);
                edit.Press("'''");
                Assert.True(WaitFor(() => edit.Source.Lines[5] == "    ''' <returns></returns>"));
                Assert.Equal(new[] { "    ''' <summary>", "    ''' ", "    ''' </summary>", "    ''' <param name=\"by\"></param>" }, edit.Source.Lines.Skip(1).Take(4));
                Assert.Equal(new Point(8, 2), edit.Position);

                edit.Text = text;
                edit.Position = new Point(4, 1);
                // An opening quote gets its closing quote; the caret at (13,1) sits between the
                // two.
                edit.Press("Dim s = \"");
                Assert.True(WaitFor(() => edit.Source.Lines[1] == "    Dim s = \"\""));
                Assert.Equal(new Point(13, 1), edit.Position);
            }
        }

        [Fact]
        public void TypedGreaterAndSlashCloseTheXmlTag()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                // The schema allows library containing book, which has a title element and an isbn
                // attribute.
                edit.Source.Lexer = new Veldevik.Syntax.Parsers.Advanced.XmlParserWithSchema { Schema = XmlSchema.Read(new StringReader("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='library'><xs:complexType><xs:sequence>" +
                    "<xs:element name='book'><xs:complexType><xs:sequence><xs:element name='title'/></xs:sequence><xs:attribute name='isbn'/></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>"), null) };
                string Type(string line, string key, string after = "</library>")
                {
                    edit.Text = "<library>\n" + line + "\n" + after;
                    edit.Position = new Point(line.Length, 1);
                    edit.Press(key);
                    if (edit.CodeCompletionBox.Visible)
                        edit.Press(Keys.Tab);
                    return edit.Source.Lines[1].Insert(edit.Position.X, "|");
                }

                // '>' after an opening tag adds the closing tag with the caret between; '/' closes
                // the tag as empty; when "</book>" already follows, no second closing tag is
                // added.
                Assert.Equal("  <book isbn=\"1\">|</book>", Type("  <book isbn=\"1\"", ">"));
                Assert.Equal("  <book/|>", Type("  <book", "/"));
                Assert.Equal("  <title>|</title>", Type("  <title", ">"));
                Assert.Equal("  <book isbn=\"1\">|", Type("  <book isbn=\"1\"", ">", "</book>\n</library>"));
            }
        }

        [Fact]
        public void FormatSelectionFormatsEachSelectedLine()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                edit.Source.Lexer = new CsParser(new CsSolution());
                edit.UseSpaces = true;
                edit.Text = "class C\n{\n    void M()\n    {\nint   a=1;\n  int b=2;\n    }\n}";
                edit.Select(new Point(0, 4), new Point(10, 5));
                edit.Press(Keys.K | Keys.Control);
                edit.Press(Keys.F | Keys.Control);
                Assert.Equal(new[] { "        int a = 1;", "        int b = 2;" }, edit.Source.Lines.Skip(4).Take(2));
            }
        }

        [Fact]
        public void QuickInfoInHtmlShowsAsText()
        {
            var (edit, form) = Show("x");
            using (form)
            {
                var parser = new QuickInfoParser();
                edit.Source.Lexer = parser;
                string Tip(string answer)
                {
                    parser.Text = answer;
                    edit.Press(Keys.K | Keys.Control);
                    edit.Press(Keys.I | Keys.Control);
                    // The text of the window in which Mono's ToolTip shows it.
                    var tip = typeof(SyntaxEdit).GetField("codeCompletionToolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(edit);
                    // Reads the tooltip's private window field by reflection to get the text
                    // actually shown.
                    return ((Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tip)).Text;
                }

                // <br/> becomes a line break and entities are decoded; <p> blocks are split by a
                // blank line and inline tags dropped; text that is not valid markup, such as
                // "List<T>" and a bare '&', stays as it is.
                Assert.Equal("field x\n\nType: List<int> & more", Tip("field x<br/><br/>Type: List&lt;int&gt; &amp; more"));
                Assert.Equal("field x\n\nType: int", Tip("<p>field <code>x</code></p>\n<p>Type: int</p>\n"));
                Assert.Equal("List<T> a & b", Tip("List<T> a & b"));
            }
        }

        [Fact]
        public void CompletionListShowsAtTheCaretAndInsertsTheChosenItem()
        {
            var (edit, form) = Show(string.Empty);
            using (form)
            {
                edit.Source.Lexer = new CsParser(new CsSolution());
                edit.Text = "class C\n{\n    void M()\n    {\n        System.Console.Wr\n    }\n}";
                // (25,4) is the end of "        System.Console.Wr"; Ctrl+J opens the completion
                // list.
                edit.Position = new Point(25, 4);
                edit.Press(Keys.J | Keys.Control);
                var box = edit.CodeCompletionBox;
                bool Shown() => WaitFor(() => box.Visible);

                Assert.True(Shown());
                Assert.True(box.Top > 4 * edit.Font.Height && box.Left > 8 * 23);
                Assert.All(box.Items, x => Assert.StartsWith("Wr", x.Name));
                box.SelectedIndex = box.Items.Select(x => x.Name).ToList().IndexOf("WriteLine");
                edit.Press(Keys.Enter);
                Assert.False(box.Visible);
                // Enter inserts the chosen item and closes the box.
                Assert.Equal("        System.Console.WriteLine", edit.Source.Lines[4]);

                // A typed completion char of the parser ('.') opens the list too.
                edit.Position = edit.Source.Replace(new Point(22, 4), new Point(32, 4), string.Empty);
                // The Replace above removes ".WriteLine" (columns 22 to 32) and the caret goes to
                // the point it returns, so '.' is typed after "System.Console".
                edit.Press(".");
                Assert.True(Shown());
                Assert.Contains(box.Items, x => x.Name == "WriteLine");

                // A typed char accepts the item; the XML repository's closing handler keeps '>' from being typed twice.
                var xml = new Veldevik.Syntax.Parsers.Advanced.XmlParserWithSchema { Schema = XmlSchema.Read(new StringReader("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='root'/></xs:schema>"), null) };
                // The lexer is swapped on the same edit; with "<" typed the list offers the
                // schema's root element.
                edit.Source.Lexer = xml;
                edit.Text = "<";
                edit.Position = new Point(1, 0);
                edit.Press(Keys.J | Keys.Control);
                Assert.True(Shown());
                // "ro" filters the list to root, and '>' accepts it and closes the tag, giving one
                // '>' in "<root></root>".
                edit.Press("ro>");
                Assert.Equal("<root></root>", edit.Source.Lines[0]);
            }
        }
    }
}
