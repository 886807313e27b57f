/*
 * Checks the Visual Basic parser on small parsed samples. It covers colouring, error positions,
 * outlining, guide lines, member dividers, closing of block constructs and keyword case
 * correction.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Roslyn.Tests
{
    public class VbParserTests
    {
        /// <summary>
        /// Turns on outlining, guide lines and syntax errors, which the later assertions read, and
        /// parses the text once; a VbSolution is made when none is given.
        /// </summary>
        internal static VbParser CreateParser(string text, IRoslynSolution solution = null)
        {
            var parser = new VbParser(solution ?? new VbSolution());
            parser.Options |= SyntaxOptions.Outlining | SyntaxOptions.GuideLines | SyntaxOptions.SyntaxErrors;
            parser.Strings = new StringList { Text = text };
            parser.ForceReparseText();
            return parser;
        }

        [Fact]
        public void HighlightsOutlinesAndDividesVisualBasic()
        {
            var parser = CreateParser(string.Join("\n",
                "' note",
                "Class C",
                "    Sub A()",
                "        Dim s As String = \"x\" & y",
                "    End Sub",
                "",
                "    Sub B()",
                "        Do",
                "        Loop While True",
                "    End Sub",
                "End Class"));
            Assert.Equal(4, CsParserTests.Styles(parser, 0)[0]);     // comment
            var line = CsParserTests.Styles(parser, 3);
            Assert.Equal(3, line[8]);                                // keyword
            Assert.Equal(8, line[26]);                               // string

            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            // The undeclared y sits at column 32 of row 3, so the BC30451 range starts there.
            var error = errors.Single(x => x.ErrorCode == "BC30451");
            Assert.Equal(new Point(32, 3), error.Range.StartPoint);

            var ranges = new List<IRange>();
            parser.Outline(ranges);
            // Rows 1, 2 and 6 open the class, Sub A and Sub B.
            Assert.Equal(new[] { 1, 2, 6 }, ranges.Select(x => x.StartPoint.Y).OrderBy(x => x));
            parser.GetStructureGuideLines(ranges);
            // The Do ... Loop While block spans rows 7 and 8.
            Assert.Contains(ranges, x => x.StartPoint.Y == 7 && x.EndPoint.Y == 8);

            var dividers = new List<int>();
            parser.GetContentDividers(dividers);
            Assert.Contains(4, dividers);
            // Row 4 ends Sub A before Sub B follows; row 9 ends the last member, so it gets no
            // divider.
            Assert.DoesNotContain(9, dividers);
        }
        [Fact]
        public void CompletesEndConstructsAndCorrectsCase()
        {
            var parser = CreateParser("Class C\n    Sub M(a As Integer)\n        If a > 0 Then\n    End Sub\nEnd Class");
            // Column 21 is the end of the If line, and the returned code adds a blank line and End
            // If.
            Assert.True(parser.ProcessAutoComplete("        If a > 0 Then", new Point(21, 2), out var code));
            Assert.Equal("\r\n\r\nEnd If", code);
            parser.Strings = new StringList { Text = "Class C\n    Sub M(a As Integer)\n        If a > 0\n    End Sub\nEnd Class" };
            parser.ForceReparseText();
            // When Then is missing, the completion supplies " Then" before the block.
            Assert.True(parser.ProcessAutoComplete("        If a > 0", new Point(16, 2), out code));
            Assert.Equal(" Then\r\n\r\nEnd If", code);

            string text = "Class C\n    sub M()\n        dim x as integer = 1\n    end sub\nEnd Class";
            parser.Strings = new StringList { Text = text };
            parser.Options |= SyntaxOptions.CorrectCodeCase;
            var operations = new TextUndoList();
            Point start = new Point(0, 1), end = new Point(11, 3);
            // The range runs from row 1 to column 11 of row 3, the end of end sub; CorrectCodeCase
            // makes the operations capitalize the lowercase keywords.
            Assert.True(parser.SmartFormat(ref start, ref end, true, 4, false, operations));
            Assert.Equal("Class C\n    Sub M()\n        Dim x As Integer = 1\n    End Sub\nEnd Class",
                CsRepositoryTests.Apply(text, operations));
        }
    }
}
