using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Veldevik.Editor;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Advanced;
using Veldevik.Syntax.Parsers.TextMate;

namespace Veldevik.Example
{
    /// <summary>
    /// A form with one editor that shows a file (or a sample), coloured and checked by the parser its extension names.
    /// </summary>
    public class ExampleForm : Form
    {
        private const string SampleName = "Sample.cs";

        private const string Sample =
            "using System;\n\n" +
            "namespace Sample\n{\n" +
            "    // Try typing, Ctrl+Z, Ctrl+Space...\n" +
            "    public class Greeter\n    {\n" +
            "        public string Greet(string name)\n        {\n" +
            "            return \"Hello, \" + name + \"!\";\n" +
            "        }\n    }\n}\n";

        /// <summary>
        /// Initializes a new instance of the <see cref="ExampleForm"/> class.
        /// </summary>
        /// <param name="fileName">The file to show; null or a missing file shows the sample.</param>
        public ExampleForm(string fileName)
        {
            ClientSize = new Size(800, 600);
            Edit = new SyntaxEdit { Dock = DockStyle.Fill };
            Controls.Add(Edit);
            bool found = fileName != null && File.Exists(fileName);
            Text = (found ? Path.GetFullPath(fileName) : fileName == null ? SampleName
                : "File not found: " + fileName + " - showing " + SampleName) + " - Veldevik example";

            // The parser comes first, so that it gets the text with its file name (a language server opens it then).
            Edit.Source.FileName = found ? Path.GetFullPath(fileName) : SampleName;
            Edit.Source.Lexer = CreateParser(Edit.Source.FileName);
            if (found)
                Edit.Source.LoadFile(Edit.Source.FileName);
            else
                Edit.Text = Sample;
        }

        /// <summary>
        /// Gets the editor.
        /// </summary>
        public SyntaxEdit Edit { get; }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The parser may hold a running language server.
            if (disposing)
                Edit.Source.Lexer?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the parser for a file by its extension.
        /// </summary>
        private static SyntaxParser CreateParser(string fileName)
        {
            SyntaxParser parser;
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".cs": parser = new Syntax.Parsers.Roslyn.CsParser(); break;
                case ".vb": parser = new Syntax.Parsers.Roslyn.VbParser(); break;
                case ".css": parser = new CssParser(); break;
                case ".tt": parser = new T4Parser(); break;
                case ".aspx": parser = new ASPNETParser(); break;
                case ".bas": parser = new VBAParser(); break;
                case ".cpp":
                case ".h": parser = new ClangdParser { ThemeName = nameof(ThemeName.LightPlus) }; break;
                default: parser = new TextMateParser { FileName = fileName, ThemeName = ThemeName.LightPlus }; break;
            }

            parser.Options |= SyntaxOptions.SyntaxErrors | SyntaxOptions.Outlining;
            return parser;
        }
    }
}
