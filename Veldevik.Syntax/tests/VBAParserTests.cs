/*
 * Checks the VBA parser on module-level declarations with their types and modifiers, procedure
 * ranges and parameters, error recovery that keeps later declarations, per-character colouring
 * from ParseText, and nested blocks. In the last case one unclosed block is reported without
 * losing the class and function around it. Parse builds a parser over the given lines and reparses
 * once, Errors collects what GetSyntaxErrors reports, and Attr reads a named attribute as a
 * string, or null when the attribute or its value is missing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class VBAParserTests
    {
        private static VBAParser Parse(params string[] lines)
        {
            var strings = new StringList();
            strings.AddRange(lines);
            var parser = new VBAParser { Strings = strings };
            parser.ReparseText();
            return parser;
        }

        private static List<ISyntaxError> Errors(VBAParser parser)
        {
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            return errors;
        }

        /// <summary>
        /// The attribute is looked up by the enum member's name, so NetNodeType.Type is looked up
        /// as "Type".
        /// </summary>
        private static string Attr(ISyntaxNode node, NetNodeType name) => node.FindAttribute(name.ToString())?.Value?.ToString();

        [Fact]
        public void ModuleGivesDeclarationsWithTypesAndProcedureRanges()
        {
            var parser = Parse(
                "Option Explicit",
                "Dim a As Long",
                "Dim b As New Collection",
                "Private c(1 To 10) As String",
                "Dim d, e As Integer",
                "Sub Foo(ByVal x As Long)",
                "    s = \"x\" & x",
                "End Sub",
                "Function Bar() As Integer",
                "    Bar = 1",
                "End Function");
            var nodes = parser.SyntaxTree.Root.ChildList.ToList();
            Assert.Empty(Errors(parser));
            // Option Explicit gives no node, and "Dim d, e As Integer" gives a single node d with
            // e as its child.
            Assert.Equal(new[] { "a", "b", "c", "d", "Foo", "Bar" }, nodes.Select(n => n.Name));
            Assert.Equal(new[] { "Long", "Collection", "String", "Integer" }, nodes.Take(4).Select(n => Attr(n, NetNodeType.Type)));
            // TypeModifier holds the "As" keyword of the declaration.
            Assert.Equal("As", Attr(nodes[0], NetNodeType.TypeModifier));
            Assert.Equal("Private", Attr(nodes[2], NetNodeType.Modifier));
            Assert.Equal("e", Assert.Single(nodes[3].ChildList).Name);
            // e, listed under d, has no Type attribute of its own.
            Assert.Null(Attr(nodes[3].ChildList.First(), NetNodeType.Type));

            Assert.Equal(NodeType.Sub, nodes[4].NodeType);
            Assert.Equal(new Point(0, 5), nodes[4].Range.StartPoint);
            Assert.Equal(new Point(7, 7), nodes[4].Range.EndPoint);
            var x = Assert.Single(nodes[4].ChildList);
            Assert.Equal(("x", NodeType.Parameter, "Long"), (x.Name, x.NodeType, Attr(x, NetNodeType.Type)));

            Assert.Equal(NodeType.FunctionDeclaration, nodes[5].NodeType);
            Assert.Equal("Integer", Attr(nodes[5], NetNodeType.Type));
            Assert.Equal(new Point(12, 10), nodes[5].Range.EndPoint);
        }

        [Fact]
        public void ErrorIsReportedAtItsPlaceAndParsingGoesOn()
        {
            var parser = Parse(
                "Dim x As",
                "Dim y As New",
                "Dim z As Long = 5",
                "Const k = \"a\" & 1");
            var errors = Errors(parser);
            Assert.Equal(new[] { new Point(8, 0), new Point(12, 1) }, errors.Select(e => e.Position));
            var nodes = parser.SyntaxTree.Root.ChildList.ToList();
            // Every declaration still yields a node, including the two that have errors.
            Assert.Equal(new[] { "x", "y", "z", "k" }, nodes.Select(n => n.Name));
            Assert.Equal("Long", Attr(nodes[2], NetNodeType.Type));
            // The initializer 5 is kept as a Literal node below z.
            Assert.Equal("5", nodes[2].FindNode(NodeType.Literal).Name);
            Assert.Equal("String", Attr(nodes[3], NetNodeType.Type));   // the type of the initializer
        }

        [Fact]
        public void ParseTextColoursReswordsStringsAndComments()
        {
            var parser = new VBAParser();
            string line = "Dim s As String: s = \"a b\" ' note";
            StringItemInfo[] colors = null;
            parser.ParseText(0, 0, line, ref colors);
            // Reads the style of each fragment's first character, with Data holding the style plus
            // one.
            int Style(string text) => colors[line.IndexOf(text)].Data - 1;
            // Dim, As and String share style 2, the identifier s has style 0, the string literal
            // style 7 and the comment style 3.
            Assert.Equal(new[] { 2, 2, 2, 0, 7, 3 }, new[] { "Dim", "As", "String", "s =", "\"a b\"", "' note" }.Select(Style));
            // The comment runs to the end of the line, so its last character also has style 3.
            Assert.Equal(3, colors[line.Length - 1].Data - 1);
        }

        [Fact]
        public void BlocksNestAndAnUnclosedOneIsReportedWithoutLosingTheRest()
        {
            // Covers a single-line If, colon-separated statements, an empty argument, line
            // continuation with "_", Select Case, With, and a While whose If Then has no End If.
            var parser = Parse(
                "Class Shape",
                "    Public Function Area(ByRef w, h)",
                "        If w > 0 Then Area = w * h Else Area = 0",
                "        For Each p In parts: Call p.Draw(1, , 2): Next",
                "        Do While i < 10",
                "            Select Case i",
                "                Case 1, 2: i = i + _",
                "                    1",
                "                Case Else",
                "                    With Me",
                "                        .Name = -Len(\"x\") ^ 2",
                "                    End With",
                "            End Select",
                "        Loop",
                "        While Not False",
                "            If i Then",
                "        Wend",
                "    End Function",
                "End Class");
            var error = Assert.Single(Errors(parser));
            Assert.Equal(new Point(21, 15), error.Position);
            var shape = Assert.Single(parser.SyntaxTree.Root.ChildList);
            Assert.Equal((NodeType.Class, 18), (shape.NodeType, shape.Range.EndPoint.Y));
            var area = Assert.Single(shape.ChildList);
            Assert.Equal(("Area", "Public", 17), (area.Name, Attr(area, NetNodeType.Modifier), area.Range.EndPoint.Y));
            Assert.Equal(new[] { "w", "h" }, area.ChildList.Select(n => n.Name));
        }
    }
}
