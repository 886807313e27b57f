using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Veldevik.Common;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// A list of code snippets offered by code completion.
    /// </summary>
    public interface ICodeSnippetsProvider : ICodeCompletionProvider, IEnumerable<CodeSnippet>
    {
        /// <summary>
        /// Gets or sets the images shown beside the snippets.
        /// </summary>
        DisplayScaledAlphaImages Images { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether inserted snippet lines take the indentation of the caret line.
        /// </summary>
        bool UseIndent { get; set; }

        /// <summary>
        /// Adds a snippet.
        /// </summary>
        void Add(CodeSnippet snippet);

        /// <summary>
        /// Adds the snippets of a document in the XML snippet format
        /// (CodeSnippets/CodeSnippet with Header and Snippet/Declarations/Literal and Snippet/Code).
        /// </summary>
        void LoadStream(TextReader reader);
    }

    /// <summary>
    /// A list of code snippets offered by code completion.
    /// </summary>
    public class CodeSnippets : List<CodeSnippet>, ICodeSnippetsProvider
    {
        /// <inheritdoc/>
        public DisplayScaledAlphaImages Images { get; set; }

        /// <inheritdoc/>
        public bool UseIndent { get; set; }

        /// <inheritdoc/>
        public void LoadStream(TextReader reader)
        {
            foreach (var element in XDocument.Load(reader).Descendants().Where(x => x.Name.LocalName == "CodeSnippet"))
            {
                var snippet = new CodeSnippet();
                var header = Child(element, "Header");
                snippet.Header.Title = Child(header, "Title")?.Value;
                snippet.Header.Shortcut = Child(header, "Shortcut")?.Value;
                snippet.Header.Description = Child(header, "Description")?.Value;
                var body = Child(element, "Snippet");
                var code = Child(body, "Code");
                snippet.Code.Code = code?.Value;
                snippet.Code.Language = code?.Attribute("Language")?.Value;
                snippet.Code.Delimiter = code?.Attribute("Delimiter")?.Value ?? SyntaxConsts.DefaultSnippetDelimiter;
                var declarations = Child(body, "Declarations");
                if (declarations != null)
                {
                    var declaration = snippet.Declarations.AddDeclaration();
                    foreach (var literal in declarations.Elements().Where(x => x.Name.LocalName == "Literal"))
                    {
                        declaration.Literals.Add(new CodeSnippetLiteral
                        {
                            ID = Child(literal, "ID")?.Value,
                            Default = Child(literal, "Default")?.Value,
                            ToolTip = Child(literal, "ToolTip")?.Value,
                        });
                    }
                }

                Add(snippet);
            }
        }

        private static XElement Child(XElement element, string name)
        {
            return element?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
        }
    }

    /// <summary>
    /// A code snippet.
    /// </summary>
    public class CodeSnippet
    {
        /// <summary>
        /// Gets the title, shortcut and description of the snippet.
        /// </summary>
        public CodeSnippetHeader Header { get; } = new CodeSnippetHeader();

        /// <summary>
        /// Gets the code of the snippet.
        /// </summary>
        public CodeSnippetCode Code { get; } = new CodeSnippetCode();

        /// <summary>
        /// Gets the literal declarations of the snippet.
        /// </summary>
        public CodeSnippetDeclarations Declarations { get; } = new CodeSnippetDeclarations();

        /// <summary>
        /// Gets or sets the index of the image shown beside the snippet, or -1.
        /// </summary>
        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>
    /// The title, shortcut and description of a code snippet.
    /// </summary>
    public class CodeSnippetHeader
    {
        /// <summary>
        /// Gets or sets the title of the snippet.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the shortcut that inserts the snippet.
        /// </summary>
        public string Shortcut { get; set; }

        /// <summary>
        /// Gets or sets the description of the snippet.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// The code of a snippet; literals stand between two delimiters, e.g. $name$.
    /// </summary>
    public class CodeSnippetCode
    {
        /// <summary>
        /// Gets or sets the code text.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the language of the code.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the string around the literals in the code.
        /// </summary>
        public string Delimiter { get; set; } = SyntaxConsts.DefaultSnippetDelimiter;
    }

    /// <summary>
    /// A group of literals of a snippet.
    /// </summary>
    public interface ICodeSnippetDeclaration
    {
        /// <summary>
        /// Gets the literals.
        /// </summary>
        IList<CodeSnippetLiteral> Literals { get; }
    }

    /// <summary>
    /// The declarations of a snippet.
    /// </summary>
    public class CodeSnippetDeclarations : List<ICodeSnippetDeclaration>
    {
        /// <summary>
        /// Creates a declaration and adds it.
        /// </summary>
        public ICodeSnippetDeclaration AddDeclaration()
        {
            var result = new CodeSnippetDeclaration();
            Add(result);
            return result;
        }

        private class CodeSnippetDeclaration : ICodeSnippetDeclaration
        {
            /// <inheritdoc/>
            public IList<CodeSnippetLiteral> Literals { get; } = new List<CodeSnippetLiteral>();
        }
    }

    /// <summary>
    /// A replaceable part of a snippet.
    /// </summary>
    public class CodeSnippetLiteral
    {
        /// <summary>
        /// Gets or sets the name of the literal in the code.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the default text of the literal.
        /// </summary>
        public string Default { get; set; }

        /// <summary>
        /// Gets or sets the tooltip of the literal.
        /// </summary>
        public string ToolTip { get; set; }
    }
}
