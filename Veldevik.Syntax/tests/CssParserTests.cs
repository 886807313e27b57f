/*
 * Feeds a small stylesheet through the CSS parser in two ways. A full reparse builds a syntax
 * tree, outline ranges and errors. Line-by-line ParseText calls give per-character styles and a
 * state that is carried from one line to the next. The sample opens with a comment that spans two
 * lines, nests a rule inside a rule and leaves its last rule unclosed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Advanced;
using Xunit;

namespace Veldevik.Syntax.Tests
{
    public class CssParserTests
    {
        /// <summary>
        /// Assertions address these rows with (column, line) points, so editing a row shifts the
        /// expected positions.
        /// </summary>
        private static readonly string[] Css =
        {
            "/* header",
            "   comment */ body, h1 > p {",
            "  border: 1px solid #fff;",
            "  .inner { width: 50% }",
            "}",
            "a { color: red;",
        };

        [Fact]
        public void ParsesRulesNestedRulesAndReportsMissingBrace()
        {
            var parser = new CssParser { Strings = new StringList() };
            foreach (var line in Css)
                parser.Strings.Add(line);
            parser.ReparseText();

            var root = parser.SyntaxTree.Root;
            var rules = root.ChildList.Where(x => x.NodeType == CssParserTag.ObjectDeclaration).ToList();
            Assert.Equal(2, rules.Count);
            // The first rule's selector list holds "body" and "h1"; the child combinator makes "p"
            // a child of "h1" rather than a third selector.
            var selectors = Assert.Single(rules[0].ChildList, x => x.NodeType == CssParserTag.SelectorList).ChildList.ToList();
            Assert.Equal(new[] { "body", "h1" }, selectors.Select(x => x.Name));
            Assert.Equal("p", selectors[1].ChildList.Single().Name);
            var border = rules[0].ChildList.Single(x => x.NodeType == CssParserTag.Property);
            Assert.Equal("border", border.Name);
            Assert.Equal("1px solid #fff", border.ChildList.Single().Name);
            Assert.Equal(new Point(2, 2), border.Position);
            var inner = rules[0].ChildList.Single(x => x.NodeType == CssParserTag.ObjectDeclaration);
            Assert.Equal("50%", inner.ChildList.Single(x => x.NodeType == CssParserTag.Property).ChildList.Single().Name);
            Assert.Equal(new Point(1, 4), rules[0].Range.EndPoint);
            // The header comment and the rule fold; the comment starts collapsed.
            var outline = new List<IRange>();
            parser.Outline(outline);
            // Each tuple is (start line, end line, Visible).
            Assert.Equal(new[] { (0, 1, false), (1, 4, true) },
                outline.Cast<OutlineRange>().Select(x => (x.StartPoint.Y, x.EndPoint.Y, x.Visible)));

            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            var error = Assert.Single(errors);
            Assert.Equal(new Point(15, 5), error.Position);
            Assert.Equal("Close_brace Expected", error.Description);
        }

        [Fact]
        public void ColoursLinesByTokenStyle()
        {
            var parser = new CssParser();
            var styles = new int[Css.Length][];
            int state = 0;
            for (int i = 0; i < Css.Length; i++)
            {
                StringItemInfo[] colors = null;
                state = parser.ParseText(state, i, Css[i], ref colors);
                // The tests read Data minus one as each character's style index.
                styles[i] = colors.Select(x => x.Data - 1).ToArray();
            }

            Assert.Equal(3, styles[0][3]);              // comment
            Assert.Equal(3, styles[1][5]);              // comment continued
            Assert.Equal(14, styles[1][15]);            // selector "body"
            Assert.Equal(12, styles[2][3]);             // property name
            Assert.Equal(13, styles[2][11]);            // property value "1px solid"
            Assert.Equal(5, styles[2][8]);              // ':'
            Assert.Equal(1, state);                     // still inside the unclosed rule
        }
    }
}
