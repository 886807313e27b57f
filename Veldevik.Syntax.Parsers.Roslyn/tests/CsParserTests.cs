/*
 * Checks the C# parser on small sources: highlighting bytes per column, syntax and semantic errors
 * with suppression, outline ranges and structure guide lines. Each test builds its parser through
 * CreateParser and reads results as points, with X as the column and Y as the line.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.CodeAnalysis;
using Veldevik.Common;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Roslyn.Tests
{
    public class CsParserTests
    {
        /// <summary>
        /// Uses a new CsSolution unless one is passed. It adds outlining, guide lines and syntax
        /// errors to the existing options, sets the file name when given, then assigns the text and
        /// forces a reparse so results are ready on return.
        /// </summary>
        internal static CsParser CreateParser(string text, IRoslynSolution solution = null, string fileName = null)
        {
            var parser = new CsParser(solution ?? new CsSolution());
            parser.Options |= SyntaxOptions.Outlining | SyntaxOptions.GuideLines | SyntaxOptions.SyntaxErrors;
            if (fileName != null)
                parser.FileName = fileName;
            parser.Strings = new StringList { Text = text };
            parser.ForceReparseText();
            return parser;
        }

        /// <summary>
        /// Returns the highlighting byte for each of the first 80 columns of a line. The
        /// 80-character string only sizes the buffer ParseText fills, so columns past the line's
        /// text can be checked too, such as column 25 of a 24-character line.
        /// </summary>
        internal static byte[] Styles(SyntaxParser parser, int line)
        {
            string str = new string(' ', 80);
            var data = new StringItemInfo[str.Length];
            parser.ParseText(0, line, str, ref data);
            return data.Select(x => x.Data).ToArray();
        }

        [Fact]
        public void HighlightsTokensByClassification()
        {
            var lines = new[]
            {
                "#region R",
                "using System;",
                "#endregion",
                "// note",
                "class C",
                "{",
                "    string s = \"a\" + 42;",
                "}",
            };
            // The text reaches the parser through a TextSource whose lexer is this parser, so it
            // is reparsed again before styles are read.
            var parser = CreateParser(string.Empty);
            new TextSource { Lexer = parser }.InsertText(string.Join("\n", lines));
            parser.ForceReparseText(false);
            Assert.Equal(9, Styles(parser, 0)[0]);             // preprocessor keyword
            Assert.Equal(8, Styles(parser, 0)[8]);             // preprocessor text
            Assert.Equal(3, Styles(parser, 1)[0]);             // keyword
            Assert.Equal(1, Styles(parser, 1)[6]);             // namespace identifier
            Assert.Equal(4, Styles(parser, 3)[0]);             // comment
            Assert.Equal(13, Styles(parser, 4)[6]);            // type name
            var line = Styles(parser, 6);
            Assert.Equal(3, line[4]);                          // predefined type keyword
            Assert.Equal(8, line[15]);                         // string
            Assert.Equal(2, line[21]);                         // number
            Assert.Equal(0, line[25]);                         // past the end of the line
        }

        [Fact]
        public void ReportsSyntaxAndSemanticErrors()
        {
            var parser = CreateParser(string.Join("\n",
                "class C",
                "{",
                "    void M()",
                "    {",
                "        int x = y",
                "    }",
                "}"));
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            var undeclared = errors.Single(x => x.ErrorCode == "CS0103");
            Assert.Equal(new Point(16, 4), undeclared.Range.StartPoint);
            Assert.Equal(new Point(17, 4), undeclared.Range.EndPoint);
            Assert.Equal(SyntaxErrorType.Error, undeclared.ErrorType);
            Assert.IsAssignableFrom<Diagnostic>(undeclared.UserData);
            var semicolon = errors.Single(x => x.ErrorCode == "CS1002");
            Assert.Equal(new Point(17, 4), semicolon.Range.StartPoint);

            // Suppression takes effect only after a reparse, and the second GetSyntaxErrors call
            // must replace the list's contents, or the earlier CS0103 entry would still be there.
            parser.SuppressedDiagnostics = new[] { "CS0103" };
            parser.ForceReparseText();
            parser.GetSyntaxErrors(errors);
            Assert.DoesNotContain(errors, x => x.ErrorCode == "CS0103");
            Assert.Contains(errors, x => x.ErrorCode == "CS1002");
        }

        [Fact]
        public void OutlinesRegionsDeclarationsCommentsAndGuideLines()
        {
            var parser = CreateParser(string.Join("\n",
                "#region Types",
                "namespace N",
                "{",
                "    /* first",
                "       second */",
                "    class C",
                "    {",
                "        void M()",
                "        {",
                "            if (true)",
                "            {",
                "            }",
                "        }",
                "    }",
                "}",
                "#endregion"));
            var ranges = new List<IRange>();
            parser.Outline(ranges);
            var outlines = ranges.Cast<OutlineRange>().OrderBy(x => x.StartPoint.Y).ToList();
            Assert.Equal(new[] { 0, 1, 3, 5, 7 }, outlines.Select(x => x.StartPoint.Y));
            Assert.Equal("Types", outlines[0].OutlineText);
            Assert.Equal(new Point(10, 15), outlines[0].EndPoint);
            Assert.Equal(new Point(1, 14), outlines[1].EndPoint);
            Assert.Equal(new Point(16, 4), outlines[2].EndPoint);
            Assert.Equal(new[] { 0, 0, 2, 1, 2 }, outlines.Select(x => x.Level));

            parser.GetStructureGuideLines(ranges);
            Assert.Equal(new[] { 1, 5, 7, 9 }, ranges.Select(x => x.StartPoint.Y).OrderBy(x => x));
            Assert.Contains(ranges, x => x.StartPoint == new Point(8, 7) && x.EndPoint == new Point(9, 12));
        }
    }
}
