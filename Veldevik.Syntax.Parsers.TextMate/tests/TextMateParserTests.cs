/*
 * Checks the TextMate parser and tokenizer, covering both the whole-text and the line-by-line way
 * in. Colouring is done line by line, with state carried between lines. The tests also cover
 * comment tokens and folding, smart indenting, brace closing, word completion with snippets,
 * grammars and themes loaded from files, and the fallback to the file name. Parse sets whole text
 * and reparses, while Colour feeds single lines through ParseText and passes the returned state to
 * the next call.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Xunit;

namespace Veldevik.Syntax.Parsers.TextMate.Tests
{
    public class TextMateParserTests
    {
        private static readonly string DataDir = Path.Combine(Path.GetDirectoryName(typeof(TextMateParserTests).Assembly.Location), "Data");

        /// <summary>
        /// Generic, so the caller gets its own parser type back; the lines become the parser's text
        /// and are parsed at once.
        /// </summary>
        private static T Parse<T>(T parser, params string[] lines)
            where T : TextMateParser
        {
            var strings = new StringList();
            strings.AddRange(lines);
            parser.Strings = strings;
            parser.ReparseText();
            return parser;
        }

        /// <summary>
        /// ParseText fills one entry per character and returns the state at the end of the line,
        /// which the caller threads into the next line; Data is a one-based index into the scheme's
        /// styles, hence the minus one.
        /// </summary>
        private static LexStyle[] Colour(TextMateParser parser, ref int state, string line)
        {
            var data = new StringItemInfo[line.Length];
            state = parser.ParseText(state, 0, line, ref data);
            return data.Select(x => parser.Scheme.Styles[x.Data - 1]).ToArray();
        }

        /// <summary>
        /// Start and end rows of a range, so that folded ranges compare as pairs.
        /// </summary>
        private static int[] Lines(IRange range) => new[] { range.StartPoint.Y, range.EndPoint.Y };

        [Fact]
        public void ParseText_ColoursWithTheThemeAndCarriesCommentsOver()
        {
            var parser = new TextMateParser { FileName = "a.cs" };
            int state = 0;
            var line1 = Colour(parser, ref state, "class A { /* open");
            var line2 = Colour(parser, ref state, "shut */ string s = \"x\";");
            Assert.Equal(ColorHelper.HexToColor("#569CD6"), line1[0].ForeColor);
            // Index 12 lies inside the comment opened at index 10.
            Assert.Equal(ColorHelper.HexToColor("#6A9955"), line1[12].ForeColor);
            // Index 0 of the next line keeps the comment colour because the returned state still
            // holds the comment open.
            Assert.Equal(ColorHelper.HexToColor("#6A9955"), line2[0].ForeColor);
            Assert.Equal(ColorHelper.HexToColor("#CE9178"), line2[20].ForeColor);

            var python = new TextMateParser { FileName = "a.py" };
            state = 0;
            var py = Colour(python, ref state, "def f(): return 'x' # note");
            Assert.Equal(ColorHelper.HexToColor("#569CD6"), py[0].ForeColor);
            // Indices 0, 17 and 22 are def, the x in the string and a character of the comment,
            // and they share the colours of the C# positions above.
            Assert.Equal(ColorHelper.HexToColor("#CE9178"), py[17].ForeColor);
            Assert.Equal(ColorHelper.HexToColor("#6A9955"), py[22].ForeColor);

            // Mapped by name: Monokai, not the OneDark that stands at its number in TextMateSharp.
            parser.ThemeName = ThemeName.Monokai;
            // Reset so the new line starts outside any comment.
            state = 0;
            Assert.Equal(ColorHelper.HexToColor("#66D9EF"), Colour(parser, ref state, "class A { }")[0].ForeColor);
        }

        [Fact]
        public void CommentsAndFolding_ComeFromTheLanguageConfiguration()
        {
            var js = Parse(new TextMateParser { FileName = "a.js" },
                "// #region setup", "function f() {", "    if (x) {", "        y();", "    }", "}", "// #endregion");
            Assert.Equal("//", js.GetSingleLineComment());
            Assert.True(js.GetMultiLineComment(out string start, out string end));
            Assert.Equal(("/*", "*/"), (start, end));
            // Rows 0 to 6 fold on the region markers, and rows 1 to 5 and 2 to 4 fold on the brace
            // pairs of the function and the if.
            Assert.Equal(new[] { new[] { 0, 6 }, new[] { 1, 5 }, new[] { 2, 4 } }, js.FoldedRanges.Select(Lines).OrderBy(x => x[0]));

            // Python has no indentation rules: its markers and its indentation both fold.
            var py = Parse(new TextMateParser { FileName = "a.py" },
                "# region main", "def f():", "    return 1", "# endregion");
            Assert.Equal("#", py.GetSingleLineComment());
            // Rows 0 to 3 fold on the markers, and rows 1 to 2 on the indented body of def.
            Assert.Equal(new[] { new[] { 0, 3 }, new[] { 1, 2 } }, py.FoldedRanges.Select(Lines).OrderBy(x => x[0]));
        }

        [Fact]
        public void SmartIndentAndFormat_FollowTheIndentationRules()
        {
            var parser = Parse(new TextMateParser { FileName = "a.js" }, "  function f() {", "", "      }");
            Assert.Equal(1, parser.GetSmartIndent(1, true));
            // With spaces the indent is the two spaces of row 0 plus four; with tabs, those two
            // spaces are kept and one tab is added.
            Assert.Equal("      ", parser.GetSmartIndentString(1, true, true, 4));
            Assert.Equal("  \t", parser.GetSmartIndentString(1, true, false, 4));

            // The language's closing brackets re-indent their line.
            var pos = new Point(7, 2);
            var operations = new TextUndoList();
            // Typing } at column 7 of row 2 replaces its six leading spaces with the two of row 0,
            // so the caret moves from 7 to 7 - 6 + 2 = 3.
            Assert.True(parser.SmartFormat(ref pos, true, 4, operations, "}"));
            var undo = Assert.Single(operations);
            Assert.Equal((new Point(0, 2), new Point(6, 2), "  "), (undo.Start, undo.End, undo.Text));
            Assert.Equal(3, pos.X);
        }

        [Fact]
        public void AutoCloseAndWordCompletion()
        {
            // Monokai names its rules: a word in a string or comment stays out under a named rule too.
            var parser = Parse(new TextMateParser { FileName = "a.js", ThemeName = ThemeName.Monokai },
                "let total_count = 1; // hidden words", "const s = 'quoted';", "call(", "x = tot_c");

            var e = new CodeCompletionArgs { CompletionType = CodeCompletionType.CharsTyped, KeyChar = '(' };
            // Column 5 is just after the ( typed in call(, and the provider offers its closing
            // brace.
            parser.CodeCompletion(parser.Strings[2], null, new Point(5, 2), e);
            Assert.True(e.NeedShow);
            Assert.Equal("`)", ((BraceInfo)e.Provider).Brace);

            foreach (var type in new[] { CodeCompletionType.CompleteWord, CodeCompletionType.ListMembers })
            {
                e = new CodeCompletionArgs { CompletionType = type };
                // Column 9 ends the partial word tot_c, which begins at column 4; StartPosition
                // marks the text a chosen name replaces.
                parser.CodeCompletion(parser.Strings[3], null, new Point(9, 3), e);
                var names = ((IListMembers)e.Provider).Select(x => x.Name).ToList();
                Assert.Contains("total_count", names);
                Assert.Contains("call", names);
                Assert.Contains("For Loop", names);
                // Words from code and snippet titles are offered, but words in the comment and the
                // string are not.
                Assert.DoesNotContain("hidden", names);
                Assert.DoesNotContain("quoted", names);
                Assert.Equal(new Point(4, 3), e.StartPosition);
            }

            var snippets = parser.CodeSnippets.ToDictionary(x => x.Header.Title);
            Assert.StartsWith("for (let $index$ = 0; $index$ < $array$.length; $index$++) {", snippets["For Loop"].Code.Code);
            // The snippet's declared literals are index and array, matching the $index$ and
            // $array$ placeholders in its code, plus element.
            Assert.Equal(new[] { "index", "array", "element" }, snippets["For Loop"].Declarations[0].Literals.Select(x => x.ID));
            Assert.StartsWith("console.log();", snippets["Log to the console"].Code.Code);
        }

        [Fact]
        public void CustomGrammarFolderAndTheme_LoadAndColour()
        {
            var parser = new TextMateParser();
            Assert.True(parser.LanguageDefinition.LoadGrammarFromPath(Path.Combine(DataDir, "package.json")));
            Assert.True(parser.LanguageDefinition.LoadThemeFromPath(Path.Combine(DataDir, "theme.json")));
            // Loading through LanguageDefinition does not select the theme here, so the test sets
            // Custom itself; the tokenizer's loader takes this step on its own.
            parser.ThemeName = ThemeName.Custom;
            Assert.Equal("#", parser.GetSingleLineComment());

            int state = 0;
            var styles = Colour(parser, ref state, "begin # note");
            Assert.Equal((Color.FromArgb(255, 0, 0), LexFontStyle.Bold), (styles[0].ForeColor, styles[0].FontStyle));
            // Index 0 is the first letter of begin, and index 7 follows the #.
            Assert.Equal(Color.FromArgb(0, 255, 0), styles[7].ForeColor);

            string broken = Path.Combine(Path.GetTempPath(), "VeldevikBrokenPackage.json");
            File.WriteAllText(broken, "{ \"contributes\": { \"grammars\": [");
            // A package file cut off inside the grammars array makes loading return false.
            Assert.False(new TextMateParser().LanguageDefinition.LoadGrammarFromPath(broken));
        }

        [Fact]
        public void Tokenizer_TakesACustomTheme()
        {
            var tokenizer = new TextMateTokenizer { LanguageExtension = ".js" };
            // The tokenizer's loader also switches ThemeName to Custom, so colouring can follow
            // directly.
            Assert.True(tokenizer.LoadThemeFromPath(Path.Combine(DataDir, "theme.json")));
            Assert.Equal(ThemeName.Custom, tokenizer.ThemeName);
            int state = 0;
            Assert.Equal(Color.FromArgb(255, 0, 0), Colour(tokenizer, ref state, "if (x) {}")[0].ForeColor);
        }

        [Fact]
        public void Language_BackToNone_UsesTheFileNameGrammar()
        {
            var parser = new TextMateParser { FileName = "a.py", Language = TextMateLanguage.Js };
            Assert.Equal("//", parser.GetSingleLineComment());
            // With Language back at None, the grammar chosen by FileName applies again, so
            // comments and colours are Python's.
            parser.Language = TextMateLanguage.None;
            Assert.Equal("#", parser.GetSingleLineComment());
            int state = 0;
            Assert.Equal(ColorHelper.HexToColor("#569CD6"), Colour(parser, ref state, "def f(): pass")[0].ForeColor);
        }
    }
}
