using System.Drawing;
using System.Xml.Schema;

using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Completes XML from a compiled schema through <see cref="XmlRepository"/>, at the node of the syntax tree under the caret.
    /// Its resources (XmlParserWithSchema.resources) hold the XML code snippets, one string "CodeSnippets.&lt;language&gt;" each.
    /// </summary>
    public class XmlParserWithSchema : SyntaxParser
    {
        /// <summary>
        /// Gets the repository that completes from <see cref="Schema"/>.
        /// </summary>
        public XmlRepository Repository => (XmlRepository)CompletionRepository;

        /// <summary>
        /// Gets or sets the compiled schema.
        /// </summary>
        public XmlSchema Schema
        {
            get { return Repository.Schema; }
            set { Repository.Schema = value; }
        }

        public override ICodeCompletionRepository CreateRepository()
        {
            return new XmlRepository(CaseSensitive, SyntaxTree);
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "xml";
        }

        public override void ResetOptions()
        {
            Options = SyntaxConsts.DefaultXmlWithSchemaOptions;
        }

        public override bool ShouldSerializeOptions() => Options != SyntaxConsts.DefaultXmlWithSchemaOptions;

        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            Repository.CodeCompletion(text, position, e, GetNodeAt(position) ?? SyntaxTree.Root);
        }
    }
}
