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
        private class TestEdit : SyntaxEdit
        {
            public void Press(Keys keys) => OnKeyDown(new KeyEventArgs(keys));

            public void Press(char ch) => OnKeyPress(new KeyPressEventArgs(ch));

            public void Type(string text)
            {
                foreach (var ch in text)
                {
                    var e = new KeyEventArgs((Keys)char.ToUpper(ch));
                    OnKeyDown(e);
                    if (!e.SuppressKeyPress)
                        OnKeyPress(new KeyPressEventArgs(ch));
                }
            }
        }

        // Answers quick info with its text, as LspRepository does in HTML.
        private class QuickInfoParser : SyntaxParser
        {
            public string Text;

            public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
            {
                e.Provider = new QuickInfo(-1) { Text = Text };
                e.NeedShow = true;
            }
        }

        private static (TestEdit Edit, Form Form) Show(string text)
        {
            var edit = new TestEdit { Dock = DockStyle.Fill };
            var form = new Form { ClientSize = new Size(500, 300) };
            form.Controls.Add(edit);
            form.Show();
            edit.Text = text;
            return (edit, form);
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

                edit.Press(Keys.G | Keys.Control);
                var gotoLine = form.OwnedForms.OfType<GotoLineDialog>().Single();
                gotoLine.LineNumber = 3;
                gotoLine.AcceptButton.PerformClick();
                Assert.Equal(new Point(0, 2), edit.Position);

                // Incremental search: typed chars extend the search instead of the text, Ctrl+I finds the next match.
                edit.Press(Keys.I | Keys.Control);
                edit.Type("on");
                Assert.Equal(new Point(2, 0), edit.Position);
                edit.Press(Keys.I | Keys.Control);
                Assert.Equal(new Point(4, 1), edit.Position);
                edit.Press(Keys.Escape);
                Assert.False(edit.IncrementalSearch);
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
                edit.Press('}');
                Assert.Equal("    }", edit.Source.Lines[4]);
                Assert.Equal(new Point(5, 4), edit.Position);
                edit.Undo();
                Assert.Equal("        }", edit.Source.Lines[4]);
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
                    return ((Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tip)).Text;
                }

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
                edit.Position = new Point(25, 4);
                edit.Press(Keys.J | Keys.Control);
                var box = edit.CodeCompletionBox;

                // The parser answers in the background, through the text source.
                bool Shown()
                {
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    while (!box.Visible && watch.ElapsedMilliseconds < 20000)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }

                    return box.Visible;
                }

                Assert.True(Shown());
                Assert.True(box.Top > 4 * edit.Font.Height && box.Left > 8 * 23);
                Assert.All(box.Items, x => Assert.StartsWith("Wr", x.Name));
                box.SelectedIndex = box.Items.Select(x => x.Name).ToList().IndexOf("WriteLine");
                edit.Press(Keys.Enter);
                Assert.False(box.Visible);
                Assert.Equal("        System.Console.WriteLine", edit.Source.Lines[4]);

                // A typed completion char of the parser ('.') opens the list too.
                edit.Position = edit.Source.Replace(new Point(22, 4), new Point(32, 4), string.Empty);
                edit.Press('.');
                Assert.True(Shown());
                Assert.Contains(box.Items, x => x.Name == "WriteLine");

                // A typed char accepts the item; the XML repository's closing handler keeps '>' from being typed twice.
                var xml = new Veldevik.Syntax.Parsers.Advanced.XmlParserWithSchema { Schema = XmlSchema.Read(new StringReader("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='root'/></xs:schema>"), null) };
                edit.Source.Lexer = xml;
                edit.Text = "<";
                edit.Position = new Point(1, 0);
                edit.Press(Keys.J | Keys.Control);
                Assert.True(Shown());
                edit.Type("ro>");
                Assert.Equal("<root></root>", edit.Source.Lines[0]);
            }
        }
    }
}
