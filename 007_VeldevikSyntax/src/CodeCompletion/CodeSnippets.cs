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
        DisplayScaledAlphaImages Images { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether inserted snippet lines take the indentation of the caret line.
        /// </summary>
        bool UseIndent { get; set; }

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
        public DisplayScaledAlphaImages Images { get; set; }

        public bool UseIndent { get; set; }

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
        public CodeSnippetHeader Header { get; } = new CodeSnippetHeader();

        public CodeSnippetCode Code { get; } = new CodeSnippetCode();

        public CodeSnippetDeclarations Declarations { get; } = new CodeSnippetDeclarations();

        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>
    /// The title, shortcut and description of a code snippet.
    /// </summary>
    public class CodeSnippetHeader
    {
        public string Title { get; set; }

        public string Shortcut { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// The code of a snippet; literals stand between two delimiters, e.g. $name$.
    /// </summary>
    public class CodeSnippetCode
    {
        public string Code { get; set; }

        public string Language { get; set; }

        public string Delimiter { get; set; } = SyntaxConsts.DefaultSnippetDelimiter;
    }

    /// <summary>
    /// A group of literals of a snippet.
    /// </summary>
    public interface ICodeSnippetDeclaration
    {
        IList<CodeSnippetLiteral> Literals { get; }
    }

    /// <summary>
    /// The declarations of a snippet.
    /// </summary>
    public class CodeSnippetDeclarations : List<ICodeSnippetDeclaration>
    {
        public ICodeSnippetDeclaration AddDeclaration()
        {
            var result = new CodeSnippetDeclaration();
            Add(result);
            return result;
        }

        private class CodeSnippetDeclaration : ICodeSnippetDeclaration
        {
            public IList<CodeSnippetLiteral> Literals { get; } = new List<CodeSnippetLiteral>();
        }
    }

    /// <summary>
    /// A replaceable part of a snippet.
    /// </summary>
    public class CodeSnippetLiteral
    {
        public string ID { get; set; }

        public string Default { get; set; }

        public string ToolTip { get; set; }
    }
}
