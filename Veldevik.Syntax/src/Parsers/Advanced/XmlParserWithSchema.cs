using System.Drawing;
using System.Xml.Schema;

using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Completes XML from a compiled schema through <see cref="XmlRepository"/>, at the node of the syntax tree under the caret.
    /// The tree is the one <see cref="HtmlParser"/> builds, with the document as root (<see cref="XmlNodeType.Text"/>) and the '&gt;'
    /// of each open tag marked by an <see cref="XmlLexerToken.ElementName"/> attribute on its element.
    /// Its resources (XmlParserWithSchema.resources) hold the XML code snippets, one string "CodeSnippets.&lt;language&gt;" each.
    /// </summary>
    public class XmlParserWithSchema : HtmlParser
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

        /// <summary>
        /// Sets the typed chars that reach <see cref="XmlRepository"/>: '&lt;' lists elements, '&gt;' and '/' close the tag.
        /// </summary>
        public override void ResetCodeCompletionChars() => CodeCompletionChars = "<>/".ToCharArray();

        public override void ReparseText()
        {
            SyntaxTree.Root.NodeType = (int)XmlNodeType.Text;
            base.ReparseText();
        }

        /// <summary>
        /// Lists the code snippets, or what the schema allows at the position; a tag with no name yet completes in its parent.
        /// </summary>
        public override void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            if (e.CompletionType == CodeCompletionType.CodeSnippets)
            {
                base.CodeCompletion(text, textData, position, e);
                return;
            }

            var node = GetNodeAt(position) ?? SyntaxTree.Root;
            Repository.CodeCompletion(text, position, e, node.NodeType == (int)XmlNodeType.Element && node.Name == string.Empty ? node.Parent : node);
        }

        protected override bool ParseBody()
        {
            if (Token == (int)HtmlLexerToken.Greater && SyntaxTree.Current.NodeType == (int)XmlNodeType.Element)
                SyntaxTree.Current.AddAttribute(new SyntaxAttribute(TokenPosition, XmlLexerToken.ElementName.ToString(), null));
            return base.ParseBody();
        }
    }
}
