/*
 * Exercises the T4 and ASP.NET template parsers. Each test fills a parser's strings and reparses,
 * then checks the syntax tree, the C# or VB code embedded in it, per-line colouring with its
 * carried state, and code completion. Parse and All are shared helpers, and the XML repository
 * tests also use Parse. Styles colours one line from a given state and writes back the state the
 * parser returns, so consecutive calls continue where the previous line left off.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class TemplateParserTests
    {
        /// <summary>
        /// Replaces the parser's strings with a new list before reparsing, so calling it again on
        /// the same parser reparses only the new lines; it returns the same parser so calls can be
        /// chained.
        /// </summary>
        internal static T Parse<T>(T parser, params string[] lines) where T : SyntaxParser
        {
            parser.Strings = new StringList();
            foreach (var line in lines)
                parser.Strings.Add(line);
            parser.ReparseText();
            return parser;
        }

        /// <summary>
        /// Flattens the tree below a node in pre-order, with each child followed by all of its
        /// descendants; the node itself is left out.
        /// </summary>
        private static ISyntaxNode[] All(ISyntaxNode node) =>
            node.ChildList.SelectMany(x => new[] { x }.Concat(All(x))).ToArray();

        private static int[] Styles(SyntaxParser parser, ref int state, string line)
        {
            // Starts from an empty array rather than null; Take trims the colour entries to the
            // line's length before Data minus one is read as the style.
            var colors = new StringItemInfo[0];
            state = parser.ParseText(state, 0, line, ref colors);
            return colors.Take(line.Length).Select(x => x.Data - 1).ToArray();
        }

        [Fact]
        public void T4WithCSharpBlocks()
        {
            var parser = Parse(new T4Parser(),
                "<#@ template language=\"C#\" #>",
                "<#@ import namespace=\"System.IO\" #>",
                "<#-- note --#>",
                "<#",
                "class Foo",
                "{",
                "    int Count { get; set; }",
                "    void Bar() { }",
                "}",
                "#>",
                "Now: <#= DateTime.Now #>");
            var root = parser.SyntaxTree.Root;
            var nodes = All(root);
            // Of the named Element nodes, there is one per directive: "template" and "import".
            Assert.Equal(new[] { "template", "import" }, nodes.Where(x => x.NodeType == (int)XmlNodeType.Element && x.Name != "").Select(x => x.Name));
            // The node returned by FindNode(9) has a single child, the import's namespace value
            // with its quotes kept.
            Assert.Equal("\"System.IO\"", Assert.Single(root.FindNode(9).ChildList).Name);
            var block = nodes.First(x => x.NodeType == 8);
            // The block's language attribute is "CS", not the "C#" written in the directive.
            Assert.Equal("CS", block.FindAttribute("language").Value);
            var foo = Assert.Single(block.ChildList, x => x.NodeType == NodeType.Class);
            Assert.Equal(("Foo", new Point(0, 4), new Point(1, 8)), (foo.Name, foo.Position, foo.Range.EndPoint));
            Assert.Equal(new[] { "Count", "Bar" }, foo.ChildList.Select(x => x.Name));
            Assert.Equal(new Point(4, 7), foo.ChildList.Last().Position);
            Assert.Equal(2, nodes.Count(x => x.NodeType == 8));
            Assert.Empty(root.ErrorList);

            int state = 0;
            // Each Styles call from state 0 starts a fresh line outside any block; the first three
            // characters of a directive all get style 8.
            Assert.Equal(new[] { 8, 8, 8 }, Styles(parser, ref state, "<#@ template language=\"C#\" #>").Take(3));
            state = 0;
            var comment = Styles(parser, ref state, "<#-- note --#>");
            // The comment's delimiters get style 8 and its text style 3: characters 0 and 13 are
            // its outer '<' and '>', and character 6 lies inside "note".
            Assert.Equal((8, 3, 8), (comment[0], comment[6], comment[13]));
            state = 0;
            Styles(parser, ref state, "<#");
            // An opening "<#" with no close on the same line leaves state 20, and the next line,
            // passed that state, is coloured as code.
            Assert.Equal(20, state);
            // Carrying state 20 into "class Foo" gives its first character style 26.
            Assert.Equal(24 + 2, Styles(parser, ref state, "class Foo")[0]);
            Styles(parser, ref state, "x <#--");
            // An unclosed "<#--" after code moves the state to 26, and the next line would receive
            // that state.
            Assert.Equal(26, state);

            parser.BackDirectiveColor = Color.Pink;
            // Setting BackDirectiveColor writes through to the back colour of scheme style 8, the
            // style the directive characters got above.
            Assert.Equal(Color.Pink, parser.Scheme.Styles[8].BackColor);
        }

        [Fact]
        public void T4WithVisualBasicBlocks()
        {
            var parser = Parse(new T4Parser(),
                "<#@ template language=\"VB\" #>",
                "<#+",
                "Public Class Foo",
                "    Private count As Integer",
                "    Public Function Bar(x As String) As Date",
                "        Return Now",
                "    End Function",
                "End Class",
                "#>");
            // The "<#+" block is parsed as VB, because the template directive sets that language.
            var block = All(parser.SyntaxTree.Root).Single(x => x.NodeType == 8);
            Assert.Equal("VB", block.FindAttribute("language").Value);
            var foo = Assert.Single(block.ChildList, x => x.NodeType == NodeType.Class);
            Assert.Equal(new Point(0, 2), foo.Position);
            // The class's children are the field and the function, each with a Type taken from its
            // As clause.
            Assert.Equal(new[] { ("count", "Integer"), ("Bar", "Date") },
                foo.ChildList.Select(x => (x.Name, (string)x.FindAttribute("Type").Value)));
            int state = 10;
            // Starting from state 10 instead of 0, "Public" is coloured with style 14.
            Assert.Equal(12 + 2, Styles(parser, ref state, "Public Class Foo")[0]);
        }

        [Fact]
        public void CompletesInsideCodeBlocksAndAttributeValues()
        {
            var parser = Parse(new T4Parser(),
                "<#@ template language=\"C#\" #>",
                "<# var d = DateTime. #>",
                "<# var w = Widget. #>",
                "<a href=\"");
            var e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = '.' };
            // Position (20, 1) is just past the dot after DateTime, so the list offers DateTime's
            // members, such as Now and Parse.
            parser.CodeCompletion(string.Empty, null, new Point(20, 1), false, e);
            var members = (IListMembers)e.Provider;
            Assert.True(e.NeedShow);
            Assert.Contains(members, x => x.Name == "Now");
            Assert.Contains(members, x => x.Name == "Parse");

            // Builds an in-memory assembly with a public type Widget and one static method Spin, a
            // type the parser cannot resolve until the assembly is registered.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Widgets"), AssemblyBuilderAccess.Run);
            var type = assembly.DefineDynamicModule("Widgets").DefineType("Widget", TypeAttributes.Public);
            type.DefineMethod("Spin", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = '.' };
            parser.CodeCompletion(string.Empty, null, new Point(18, 2), false, e);
            // Before registration Widget is unknown and no list is shown; the same args object is
            // then reused for the request after RegisterAssembly, which lists Spin.
            Assert.False(e.NeedShow);
            parser.RegisterAssembly(assembly);
            parser.CodeCompletion(string.Empty, null, new Point(18, 2), false, e);
            Assert.Contains((IListMembers)e.Provider, x => x.Name == "Spin");

            // Position (9, 3) is just inside the unfinished href value; word completion there
            // switches the type to AttributeValue and offers the five block openers.
            e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CompleteWord, StartPosition = new Point(9, 3) };
            parser.CodeCompletion(string.Empty, null, new Point(9, 3), false, e);
            Assert.Equal(CodeCompletionType.AttributeValue, e.CompletionType);
            Assert.Equal(new[] { "<#", "<#=", "<#+", "<#@", "<#--" }, ((IListMembers)e.Provider).Select(x => x.Name));
        }

        [Fact]
        public void AspNetPageWithServerScript()
        {
            var parser = Parse(new ASPNETParser(),
                "<%@ Page Language=\"C#\" %>",
                "<html>",
                "<script runat=\"server\">",
                "  void Page_Load(object sender, EventArgs e) { }",
                "</script>",
                "<% if (a > b) Response.Write(1); %>",
                "</html>");
            // The server script block sits under the script element, which sits under html, and
            // Page_Load inside it is found as a function declaration.
            var root = parser.SyntaxTree.Root;
            var html = root.ChildList.Single(x => x.Name == "html");
            var script = html.ChildList.Single(x => x.Name == "script");
            var block = Assert.Single(script.ChildList, x => x.NodeType == 8);
            var method = Assert.Single(block.ChildList, x => x.NodeType == NodeType.FunctionDeclaration);
            Assert.Equal(("Page_Load", new Point(2, 3)), (method.Name, method.Position));
            Assert.Equal(new Point(35, 5), html.ChildList.Single(x => x.NodeType == (int)XmlNodeType.Element && x.Position == new Point(0, 5)).Range.EndPoint);
            // The '>' inside the server expression raises no error anywhere in the tree.
            Assert.Empty(All(root).SelectMany(x => x.ErrorList));

            int state = 0;
            var styles = Styles(parser, ref state, "<% a > b %>");
            // The delimiters at both ends of a one-line server block get style 5, and the state
            // returns to 0 once "%>" closes the block.
            Assert.Equal((5, 5, 5, 5), (styles[0], styles[1], styles[9], styles[10]));
            Assert.Equal(0, state);
        }

        [Fact]
        public void HtmlTagsAttributesAndUnclosedTag()
        {
            var parser = Parse(new ASPNETParser(),
                "<div id=\"main\" class='box'>",
                "  <p>Hello <br> world</p>",
                "  <img src=\"a.png\"/>",
                "  <span>open",
                "</div>");
            // div is the only top-level element; its first Attribute node groups the attributes,
            // each keeping the quotes it was written with.
            var div = Assert.Single(parser.SyntaxTree.Root.ChildList, x => x.NodeType == (int)XmlNodeType.Element);
            Assert.Equal("div", div.Name);
            var attributes = div.ChildList.First(x => x.NodeType == (int)XmlNodeType.Attribute).ChildList;
            Assert.Equal(new[] { ("id", "\"main\""), ("class", "'box'") },
                attributes.Select(x => (x.Name, (string)x.FindAttribute("Value").Value)));
            // br is nested inside p, not listed among div's elements.
            Assert.Equal(new[] { "p", "img", "span" }, div.ChildList.Where(x => x.NodeType == (int)XmlNodeType.Element).Select(x => x.Name));
            var p = div.ChildList.Single(x => x.Name == "p");
            Assert.Contains(p.ChildList, x => x.Name == "br");
            Assert.Contains(p.ChildList, x => x.NodeType == (int)XmlNodeType.CloseTag);
            var errors = All(parser.SyntaxTree.Root).Where(x => x.HasErrors).Select(x => x.Name).ToArray();
            // Only the unclosed span is flagged; br without a close tag and the self-closing img
            // are not.
            Assert.Equal(new[] { "span" }, errors);

            var e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = '<' };
            // Typing '<' at (3, 1) offers element names, including div.
            parser.CodeCompletion(string.Empty, null, new Point(3, 1), false, e);
            Assert.Contains((IListMembers)e.Provider, x => x.Name == "div");
            e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CompleteWord };
            // (5, 0) lies inside the div tag after its name, so word completion there offers
            // attribute names such as class.
            parser.CodeCompletion(string.Empty, null, new Point(5, 0), false, e);
            Assert.Contains((IListMembers)e.Provider, x => x.Name == "class");
        }
    }
}
