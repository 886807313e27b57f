/*
 * Tests a ClangdParser against a real clangd server over a file a.cpp in a temporary directory.
 * The class registers itself as the parser's notifier, so every notification lands in one queue.
 * Open writes the file, sets up the parser and waits for the first published diagnostics. WaitFor
 * polls until a check passes, and Complete sends a completion request and waits for its args to
 * come back as a notification. The tests cover diagnostics, completion, signature help and hover,
 * declarations and references, workspace scopes, formatting, folding and colouring, and locating
 * the server; Dispose disposes the parsers and deletes the directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Editor.TextSource;
using Veldevik.Example;
using Veldevik.Syntax.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Lsp.Tests
{
    public sealed class LspParserTests : INotifier, IDisposable
    {
        private static readonly string[] Program =
        {
            "struct Point { int x; int y; int sum(int a, int b) { return a + b; } };",
            "int twice(int v) { return v * 2; }",
            "int main() {",
            "  Point p;",
            "  p.x = twice(3);",
            "  return p.sum(p.x, 2);",
            "}",
        };

        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own directory and its
        /// own a.cpp.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lsp" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<LspParser> parsers = new();
        /// <summary>
        /// Notifications may come in from other threads while the test thread polls, hence a
        /// concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<EventArgs> notifications = new();

        public void Notification(object sender, EventArgs e) => notifications.Enqueue(e);

        public void Dispose()
        {
            foreach (var parser in parsers)
                parser.Dispose();
            Directory.Delete(dir, true);
        }

        private ClangdParser Open(params string[] lines)
        {
            string path = Path.Combine(dir, "a.cpp");
            File.WriteAllLines(path, lines);
            // The parser keeps an AsyncOperation open to post to the UI thread; xunit's context would wait for it to end.
            SynchronizationContext.SetSynchronizationContext(null);
            var parser = new ClangdParser();
            parsers.Add(parser);
            parser.AddNotifier(this);
            var strings = new StringList();
            strings.AddRange(lines);
            parser.Strings = strings;
            parser.FileName = path;

            // The server has parsed the file once it publishes its diagnostics.
            WaitFor(() => notifications.OfType<SyntaxParserEventArgs>().Any(x => x.First == -1), x => x);
            return parser;
        }

        /// <summary>
        /// Returns the last value even after the 30 seconds run out, so the assertion that follows
        /// fails on that value rather than on a timeout.
        /// </summary>
        private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
        {
            var watch = Stopwatch.StartNew();
            T value;
            while (!done(value = get()) && watch.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(50);
            return value;
        }

        private static List<ISyntaxError> Errors(LspParser parser)
        {
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            return errors;
        }

        [Fact]
        public void Diagnostics_ComeFromTheServerAndGoWhenTheTextIsFixed()
        {
            var parser = Open("int main() {", "  return zzz_value;", "}");
            // zzz_value runs from char 9 to 18 in "  return zzz_value;", so the range ends just
            // before the semicolon.
            var error = Assert.Single(WaitFor(() => Errors(parser), x => x.Count > 0));
            Assert.Equal((new Point(9, 1), new Point(18, 1)), (error.Range.StartPoint, error.Range.EndPoint));
            Assert.Equal(("undeclared_var_use", SyntaxErrorType.Error), (error.ErrorCode, error.ErrorType));
            Assert.Contains("zzz_value", error.Description);

            // The line is replaced in the parser's strings only, and the test then waits until the
            // server's diagnostics for the new text leave no errors.
            parser.Strings[1] = "  return 0;";
            parser.StopParsing();
            parser.Outline();
            Assert.Empty(WaitFor(() => Errors(parser), x => x.Count == 0));
        }

        private CodeCompletionArgs Complete(LspParser parser, Point position, CodeCompletionArgs e)
        {
            // As an editor asks: for a typed char only if the parser takes it to start completion; the answer comes as a notification.
            int interval = 0;
            // A typed char that the parser does not accept as a completion trigger fails the test
            // here, before any request is sent.
            Assert.True(e.CompletionType != CodeCompletionType.CharsTyped || parser.IsCodeCompletionChar(e.KeyChar, 0, ref interval));
            parser.CodeCompletion(parser.Strings[position.Y], null, position, e);
            // The same args object comes back as the notification, so the test waits until it
            // turns up in the queue.
            return WaitFor(() => notifications.Contains(e) ? e : null, x => x is not null)!;
        }

        [Fact]
        public void Completion_ParameterInfoAndHover()
        {
            var parser = Open(Program);

            var e = Complete(parser, new Point(4, 4), new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = '.' });
            // A member is named by the protocol's filter text (clangd's labels begin with a space) and shows its label.
            var members = ((IListMembers)e.Provider).Cast<ListMember>().ToList();
            Assert.Contains(members, x => (x.Name, x.InsertText) == ("x", "x"));
            Assert.Contains(members, x => x.Name == "sum" && x.DisplayText.Trim().StartsWith("sum("));
            Assert.Equal(new Point(4, 4), e.StartPosition);

            e = Complete(parser, new Point(20, 5), new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = ',' });
            var signature = (ListMember)Assert.Single((IListMembers)e.Provider);
            Assert.True(e.ToolTip);
            Assert.Equal((2, 1), (signature.Parameters.Count, signature.CurrentParamIndex));
            Assert.Contains("sum", signature.Name);

            // Quick info as the editor asks for it (TipInfo).
            e = Complete(parser, new Point(19, 0), new CodeCompletionArgs { CompletionType = CodeCompletionType.TipInfo });
            var info = (QuickInfo)e.Provider;
            Assert.StartsWith("field x", info.Text);
            Assert.Equal(4, info.ImageIndex);
        }

        [Fact]
        public async Task Definition_AndReferences()
        {
            var parser = Open(Program);
            var location = await parser.FindDeclarationAsync(new Point(9, 4));
            Assert.Equal((parser.FileName, 1, 4), (location!.FileName, location.Line, location.Column));

            foreach (bool allDocuments in new[] { true, false })
            {
                var references = new RangeList();
                Assert.Equal(3, await parser.FindReferencesAsync(new Point(19, 0), references, allDocuments));
                Assert.Equal(new[] { 0, 4, 5 }, references.Select(x => x.StartPoint.Y).OrderBy(x => x));
            }
        }

        [Fact]
        public void AnotherScope_OpensTheDocumentOnItsServer()
        {
            var parser = Open(Program);
            var first = parser.Workspace;
            // Setting a new scope moves the parser to another workspace. The declaration found
            // afterwards shows that the document was opened on that workspace's server too.
            parser.WorkspaceScope = new LspWorkspaceScope();
            Assert.NotSame(first, parser.Workspace);
            Assert.NotNull(parser.FindDeclarationAsync(new Point(9, 4)).Result);
        }

        [Fact]
        public void Formatting_ChangesTheTextThroughTheParser()
        {
            var parser = Open("int f(){return 1;}", "int g() {", "return 2;", "}");
            parser.FormatOnServer = true;
            parser.SmartFormatChars = new[] { '\n' };
            // The caret is at the start of "return 2;", as if Enter had just been typed there. The
            // expected edit, at the end of "int g() {", is a line break with two spaces of indent.
            var pos = new Point(0, 2);
            parser.SmartFormat(ref pos, true, 4, new TextUndoList(), "\n");
            var changes = WaitFor(() => notifications.OfType<TextChangesEventArgs>().ToList(), x => x.Count > 0);
            Assert.Contains(Assert.Single(changes).Changes, x => x.Start == new Point(9, 1) && x.Text == "\n  ");

            // The editor's text takes the server's edits, each made on the text before them all.
            var source = new TextSource { FileName = parser.FileName, Text = parser.Strings!.Text };
            source.Lexer = parser;
            source.AddNotifier(this);
            Point start = new(0, 0), end = new(1, 3);
            parser.SmartFormat(ref start, ref end, true, 4, false, new TextUndoList());
            // The text source reports the applied edits as a NotifyEventArgs with the Edit state,
            // which is what the test waits for.
            WaitFor(() => notifications.OfType<Editor.NotifyEventArgs>().Any(x => (x.State & NotifyState.Edit) != 0), x => x);
            Assert.Equal("int f() { return 1; }\nint g() { return 2; }", source.Text);
        }

        [Fact]
        public void Folding_FallsBackToTheParserAndTheTokenizerColours()
        {
            var parser = Open(Program);
            parser.Options |= SyntaxOptions.Outline;
            parser.Outline();
            // clangd offers no folding ranges: the tokenizer folds the language's blocks.
            var range = Assert.Single(WaitFor(() => notifications.OfType<OutliningEventArgs>().FirstOrDefault(), x => x is not null)!.Ranges);
            Assert.Equal((2, 5), (range.StartPoint.Y, range.EndPoint.Y));

            var data = new StringItemInfo[Program[2].Length];
            // data gets one entry per char of "int main() {". data[0] is the "i" of the keyword
            // int, and its Data picks the style from the scheme.
            parser.ParseText(0, 2, Program[2], ref data);
            Assert.Equal(ColorHelper.HexToColor("#569CD6"), parser.Scheme!.Styles[data[0].Data - 1].ForeColor);
        }

        [Fact]
        public void ServerLocatorAndDeploymentOptions()
        {
            var locator = new ClangdParser.ClangdLocator();
            var options = new ServerDeploymentOptions(() => false) { Mode = ServerDeploymentMode.System };
            // System mode needs clangd to be installed, and the test checks that the located file
            // exists.
            Assert.True(File.Exists(locator.GetServerStartInfo(options).FileName));
            options.Mode = ServerDeploymentMode.ApplicationDefined;
            // ApplicationDefined mode throws while no directory is set, and throws
            // DirectoryNotFoundException once a missing directory is named.
            Assert.Throws<InvalidOperationException>(() => locator.GetServerStartInfo(options));
            options.ApplicationDefinedServerDirectory = Path.Combine(dir, "none");
            Assert.Throws<DirectoryNotFoundException>(() => locator.GetServerStartInfo(options));

            var workspace = Open(Program).Workspace;
            Assert.NotNull(workspace.LanguageClient);
            // Reading LanguageClient starts the server. From then on the options' guard reports a
            // running client, and changing the mode throws.
            Assert.ThrowsAny<Exception>(() => workspace.DeploymentOptions.Mode = ServerDeploymentMode.ApplicationDefined);
        }
    }
}
