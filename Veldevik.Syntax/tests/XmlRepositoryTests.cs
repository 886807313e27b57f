/*
 * Compiles a small XSD for a library of books and checks that an XML parser bound to it offers
 * schema-driven completion. It covers the root and child elements, attributes not yet written in a
 * tag, enumerated attribute values, and the comment and CDATA snippets. Complete wraps one
 * completion request and returns snippet titles or member names, depending on which kind of
 * provider the parser puts in the args.
 */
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
        /// <summary>
        /// book allows a title followed by an author, plus the attributes isbn, lang and a format
        /// limited to three values.
        /// </summary>
        private const string Xsd =
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='library'><xs:complexType><xs:sequence>" +
            "<xs:element name='book' maxOccurs='unbounded'><xs:complexType><xs:sequence><xs:element name='title'/><xs:element name='author'/></xs:sequence>" +
            "<xs:attribute name='isbn'/><xs:attribute name='lang'/><xs:attribute name='format'><xs:simpleType><xs:restriction base='xs:string'>" +
            "<xs:enumeration value='print'/><xs:enumeration value='ebook'/><xs:enumeration value='audio'/></xs:restriction></xs:simpleType></xs:attribute>" +
            "</xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>";

        // Asks the parser for completion at the position as the editor does: Ctrl+Space, or Ctrl+J (ListMembers) in a tag,
        // where the repository leaves Ctrl+Space to the word completion.
        private static string[] Complete(XmlParserWithSchema parser, Point position, CodeCompletionType type = CodeCompletionType.CompleteWord)
        {
            var args = new CodeCompletionArgs { CompletionType = type };
            // The text of the position's line is passed along with the position itself.
            parser.CodeCompletion(parser.Strings[position.Y], null, position, true, args);
            // Every call made through this helper expects a list to be shown.
            Assert.True(args.NeedShow);
            // Snippet providers are read by header title and member lists by name.
            return args.Provider is ICodeSnippetsProvider snippets ? snippets.Select(x => x.Header.Title).ToArray()
                : ((IListMembers)args.Provider).Select(x => x.Name).ToArray();
        }

        [Fact]
        public void CompletesElementsAttributesValuesAndSnippets()
        {
            var schemas = new XmlSchemaSet();
            schemas.Add(XmlSchema.Read(new StringReader(Xsd), null));
            schemas.Compile();
            var parser = new XmlParserWithSchema { Schema = schemas.Schemas().Cast<XmlSchema>().Single() };
            // An empty document is parsed first, so only the root element and the two snippets are
            // offered.
            TemplateParserTests.Parse(parser, string.Empty);
            Assert.Equal(new[] { "library", "<!--", "<![CDATA[" }, Complete(parser, new Point(0, 0)));
            Assert.Equal(new[] { "comment", "cdata" }, Complete(parser, new Point(0, 0), CodeCompletionType.CodeSnippets));

            TemplateParserTests.Parse(parser, "<library>", "<book format=\"\" >", "<title>T</title>", "", "</book>", "</library>");
            // On the blank line after title, the schema's sequence leaves author as the next
            // element.
            Assert.Equal(new[] { "author", "<!--", "<![CDATA[" }, Complete(parser, new Point(0, 3)));
            // Position (16, 1) is the closing '>' of the book tag, after format is written, so
            // only isbn and lang remain.
            Assert.Equal(new[] { "isbn", "lang" }, Complete(parser, new Point(16, 1), CodeCompletionType.ListMembers));
            // Position (14, 1) lies between the quotes of format, so its three enumerated values
            // come back in schema order.
            Assert.Equal(new[] { "print", "ebook", "audio" }, Complete(parser, new Point(14, 1), CodeCompletionType.ListMembers));
            Assert.Equal(44, ((AlphaImageList)parser.Repository.Images).Images.Count);
        }
    }
}
