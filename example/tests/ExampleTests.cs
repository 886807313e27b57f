/*
 * Checks that the example form loads a file into its editor and picks the parser its extension
 * names, for each case in a table. Each case writes a two-line file into a fresh temporary folder,
 * opens the form on it and compares the lines and the parser type. The C# and clangd cases also
 * poll until syntax errors appear, and the clangd case until they go after an edit. A missing file
 * falls back to the C# sample.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Syntax.Parsers.Advanced;
using Veldevik.Syntax.Parsers.TextMate;
using Xunit;

namespace Veldevik.Example.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// Polls the condition for up to 20 seconds, pumping window messages and sleeping 10 ms
        /// between checks.
        /// </summary>
        private static bool WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            // A last check, so a condition met right at the deadline still counts; a timeout
            // returns false.
            return done();
        }

        [Fact]
        public void ShowsTheFileWithTheParserOfItsExtension()
        {
            var cases = new (string Ext, Type Parser)[]
            {
                (".cs", typeof(Syntax.Parsers.Roslyn.CsParser)), (".vb", typeof(Syntax.Parsers.Roslyn.VbParser)),
                (".css", typeof(CssParser)), (".tt", typeof(T4Parser)), (".aspx", typeof(ASPNETParser)),
                (".bas", typeof(VBAParser)), (".cpp", typeof(ClangdParser)), (".py", typeof(TextMateParser)),
            };
            // A new folder for each run keeps runs from sharing files.
            string dir = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                foreach (var (ext, parser) in cases)
                {
                    string file = Path.Combine(dir, "a" + ext);
                    // The second line carries the extension, so each case has its own text, split
                    // into exactly two lines.
                    File.WriteAllText(file, "first line\nsecond " + ext);
                    using (var form = new ExampleForm(file))
                    {
                        form.Show();
                        Assert.Equal(new[] { "first line", "second " + ext }, form.Edit.Source.Lines.ToArray());
                        Assert.IsType(parser, form.Edit.Source.Lexer);
                        if (ext == ".cs")
                            Assert.True(WaitFor(() => form.Edit.Source.SyntaxErrors.Any()), "Roslyn finds the errors");
                        if (parser == typeof(ClangdParser))
                        {
                            // The server's errors reach the editor's source; an edit reaches the server, with the parser's default options too: the errors go once the text is fixed.
                            var source = form.Edit.Source;
                            Assert.True(WaitFor(() => source.SyntaxErrors.Any()));
                            source.Lexer.ResetOptions();
                            // The range runs from the origin to the largest point to take in the
                            // whole text, which becomes a program without errors.
                            source.Replace(Point.Empty, new Point(int.MaxValue, int.MaxValue), "int main() { return 0; }");
                            Assert.True(WaitFor(() => !source.SyntaxErrors.Any()));
                        }
                    }
                }

                // The title reports the missing file, and the sample shows with the parser for its
                // .cs name.
                using (var form = new ExampleForm(Path.Combine(dir, "missing.txt")))
                {
                    Assert.Contains("not found", form.Text);
                    Assert.Contains("class Greeter", form.Edit.Text);
                    Assert.IsType<Syntax.Parsers.Roslyn.CsParser>(form.Edit.Source.Lexer);
                }
            }
            finally
            {
                // Deletes every test file, even after a failed assertion.
                Directory.Delete(dir, true);
            }
        }
    }
}
