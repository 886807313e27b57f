using System.IO;
using System.Drawing;
using System.Linq;
using System.Xml.Schema;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class XmlRepositoryTests
    {
        private const string Xsd =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='root'><xs:complexType><xs:sequence>" +
            "<xs:element name='head' minOccurs='0'/><xs:element name='item' maxOccurs='unbounded'><xs:complexType>" +
            "<xs:attribute name='id' type='xs:string'/><xs:attribute name='name' type='xs:string'/><xs:attribute name='kind'><xs:simpleType><xs:restriction base='xs:string'>" +
            "<xs:enumeration value='a'/><xs:enumeration value='b'/></xs:restriction></xs:simpleType></xs:attribute>" +
            "</xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>";

        // <root>
        // <item id="1" kind="a">
        private static ISyntaxNode Element(ISyntaxNode parent, string name, Point position, Point tagEnd)
        {
            var node = new SyntaxNode(position, name, (int)XmlNodeType.Element);
            node.AddAttribute(new SyntaxAttribute(tagEnd, XmlLexerToken.ElementName.ToString(), null));
            parent.AddChild(node);
            return node;
        }

        private static string[] Names(CodeCompletionArgs args) =>
            ((IListMembers)args.Provider).Select(x => x.Name).ToArray();

        [Fact]
        public void CompletesElementsAttributesValuesAndClosingTags()
        {
            var parser = new XmlParserWithSchema();
            var schemas = new XmlSchemaSet();
            schemas.Add(XmlSchema.Read(new StringReader(Xsd), null));
            schemas.Compile();
            parser.Schema = schemas.Schemas().Cast<XmlSchema>().Single();
            var root = Element(parser.SyntaxTree.Root, "root", new Point(0, 0), new Point(5, 0));
            var item = Element(root, "item", new Point(0, 1), new Point(21, 1));
            var attributes = new SyntaxNode(new Point(6, 1), string.Empty, (int)XmlNodeType.Attribute);
            item.AddChild(attributes);
            attributes.AddChild(new SyntaxNode(new Point(6, 1), "id", (int)XmlNodeType.Value));
            var kind = new SyntaxNode(new Point(13, 1), "kind", (int)XmlNodeType.Value);
            kind.AddAttribute(new SyntaxAttribute(new Point(18, 1), XmlNodeType.Value.ToString(), "\"a\""));
            attributes.AddChild(kind);

            // After <item>, the sequence allows only more items: head must come first.
            var args = new CodeCompletionArgs { CompletionType = CodeCompletionType.CompleteWord };
            parser.Repository.CodeCompletion(string.Empty, new Point(0, 2), args, root);
            Assert.True(args.NeedShow);
            Assert.Equal(new[] { "item", "<!--", "<![CDATA[" }, Names(args));
            Assert.Equal("<item>|</item>", ((IListMembers)args.Provider)[0].InsertText);

            // Inside the tag: the attributes not used yet.
            args = new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = ' ' };
            parser.Repository.CodeCompletion("<item id=\"1\" kind=\"a\">", new Point(12, 1), args, item);
            Assert.Equal(new[] { "name" }, Names(args));
            Assert.Equal("name=\"|\"", ((IListMembers)args.Provider)[0].InsertText);

            // In the attribute value: the enumeration values.
            args = new CodeCompletionArgs { CompletionType = CodeCompletionType.Invoke };
            parser.Repository.CodeCompletion("<item id=\"1\" kind=\"a\">", new Point(19, 1), args, kind);
            Assert.Equal(new[] { "a", "b" }, Names(args));
            Assert.Equal(new Point(19, 1), args.StartPosition);
            Assert.Equal(new Point(20, 1), args.EndPosition);

            // Typing '>' closes the tag.
            args = new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = '>' };
            parser.Repository.CodeCompletion("<item id=\"1\" kind=\"a\">", new Point(22, 1), args, item);
            Assert.Equal(new[] { "|</item>" }, Names(args));
            Assert.True(args.NeedShow);

            var snippets = parser.CodeSnippets;
            Assert.Equal(new[] { "comment", "cdata" }, snippets.Select(x => x.Header.Title));
            Assert.Equal("<!-- $text$ -->", snippets.First().Code.Code);
            Assert.Equal(44, ((AlphaImageList)parser.Repository.Images).Images.Count);
        }
    }
}
