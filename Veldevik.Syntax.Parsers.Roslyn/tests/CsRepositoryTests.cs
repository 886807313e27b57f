/*
 * Exercises the parser's editing services on small C# sources, plus one Visual Basic indent check.
 * Completion, parameter and quick info, fixes and refactorings, formatting, navigation across two
 * files and snippet bodies are covered. Requests go through CodeCompletionArgs that the parser
 * fills, and edits come back as TextUndo ranges that Apply replays on the source text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Xunit;

namespace Veldevik.Syntax.Parsers.Roslyn.Tests
{
    public class CsRepositoryTests
    {
        /// <summary>
        /// Asks the parser to complete at column x of line y and returns the same args, now holding
        /// the provider, selection and positions the parser set.
        /// </summary>
        private static CodeCompletionArgs Complete(RoslynParser parser, CodeCompletionType type, char keyChar, int x, int y)
        {
            var e = new CodeCompletionArgs { CompletionType = type, KeyChar = keyChar };
            parser.CodeCompletion(parser.Strings[y], null, new Point(x, y), e);
            return e;
        }

        /// <summary>
        /// Replays edits in order. Each edit keeps the start line up to Start.X and the end line
        /// from End.X, drops the lines in between, and inserts start + text + end split into lines
        /// again. Later edits see the lines as earlier ones left them. For example, inserting
        /// "using System;\n\n" at (0, 0) turns "class C" into "using System;\n\nclass C".
        /// </summary>
        internal static string Apply(string text, IEnumerable<TextUndo> edits)
        {
            var lines = new StringList { Text = text };
            foreach (var edit in edits)
            {
                string start = lines[edit.Start.Y].Substring(0, edit.Start.X);
                string end = lines[edit.End.Y].Substring(edit.End.X);
                lines.RemoveRange(edit.Start.Y, edit.End.Y - edit.Start.Y + 1);
                lines.InsertRange(edit.Start.Y, new StringList { Text = start + edit.Text + end });
            }

            return lines.Text;
        }

        /// <summary>
        /// Records every event the parser sends, so a test can check which change notifications an
        /// action produced.
        /// </summary>
        private class Notifier : INotifier
        {
            public List<EventArgs> Events { get; } = new List<EventArgs>();

            public void Notification(object sender, EventArgs e) => Events.Add(e);
        }

        [Fact]
        public void CompletesMembersBracesCommentsAndEventHandlers()
        {
            var parser = CsParserTests.CreateParser(string.Join("\n",
                "using System;",
                "class C",
                "{",
                "    event EventHandler Click;",
                "    /// ",
                "    public void M(int a)",
                "    {",
                "        Console.",
                "        ;",
                "        Console.Wr",
                "        ;",
                "        if (a > 0) {",
                "        string s = \"",
                "        }",
                "        Click += ",
                "    }",
                "}"));
            var e = Complete(parser, CodeCompletionType.CharsTyped, '.', 16, 7);
            Assert.True(e.NeedShow);
            var member = ((IListMembers)e.Provider).Single(x => x.Name == "WriteLine");
            Assert.Contains("Console.WriteLine", member.Description);
            Assert.Equal(ParserConsts.MethodIndex, member.ImageIndex);
            Assert.Equal(16, ((AlphaImageList)parser.CompletionRepository.Images).Images.Count);

            // "Wr" began at column 16, which is reported as the start position; every listed
            // member contains "wr" ignoring case.
            e = Complete(parser, CodeCompletionType.CharsTyped, 'r', 18, 9);
            var members = (IListMembers)e.Provider;
            Assert.All(members, x => Assert.Contains("wr", x.Name.ToLower()));
            Assert.StartsWith("Write", members[e.SelIndex].Name);
            Assert.Equal(new Point(16, 9), e.StartPosition);

            Assert.Equal(" `}", ((BraceInfo)Complete(parser, CodeCompletionType.OpenPair, '{', 20, 11).Provider).Brace);
            Assert.Equal("`\"", ((BraceInfo)Complete(parser, CodeCompletionType.OpenPair, '"', 20, 12).Provider).Brace);
            var comment = ((CommentInfo)Complete(parser, CodeCompletionType.XmlCommentBegin, '/', 7, 4).Provider).Text;
            Assert.Equal("/// <summary>\r\n/// |\r\n/// </summary>\r\n/// <param name=\"a\"></param>", comment);

            e = Complete(parser, CodeCompletionType.ListMember, ' ', 17, 14);
            var handler = (RoslynSpecialListMember)((IListMembers)e.Provider)[0];
            Assert.Equal("C_Click;", handler.Name);
            Assert.Contains("private void C_Click(object sender, EventArgs e)", handler.InsertText);
            Assert.Equal(new Point(0, 16), handler.InsertPosition);
        }

        [Fact]
        public void GivesParameterInfoAndQuickInfo()
        {
            var parser = CsParserTests.CreateParser(string.Join("\n",
                "using System;",
                "class C",
                "{",
                "    void M(int a)",
                "    {",
                "        Console.WriteLine(a);",
                "        Math.Max(1, ",
                "    }",
                "}"));
            var e = Complete(parser, CodeCompletionType.CharsTyped, ',', 20, 6);
            var info = Assert.IsType<ParameterInfo>(e.Provider);
            Assert.True(info.Count > 1);
            Assert.All(info, x => Assert.Equal(1, ((ListMember)x).CurrentParamIndex));
            var max = info.Cast<ListMember>().Single(x => x.Name == "int Math.Max");
            Assert.Equal("(int val1, int val2)", max.ParamText);

            e = Complete(parser, CodeCompletionType.TipInfo, '\0', 18, 5);
            var text = ((QuickInfo)e.Provider).Text;
            Assert.StartsWith("void System.Console.WriteLine(int value)\r\nWrites the text representation", text);
            Assert.Equal("Console.WriteLine", e.CompletionName);
        }

        [Fact]
        public void OffersAndAppliesCodeFixesAndRefactorings()
        {
            string text = "class C\n{\n    public int P { get; set; }\n    void M() { Console.WriteLine() }\n}";
            var parser = CsParserTests.CreateParser(text);
            var errors = new List<ISyntaxError>();
            parser.GetSyntaxErrors(errors);
            // For each error, HasCodeFixesAsync must agree with whether GetCodeFixesAsync returned
            // any fix.
            foreach (var error in errors)
            {
                var list = parser.GetCodeFixesAsync(error, false, default).Result;
                Assert.Equal(list.Count > 0, parser.HasCodeFixesAsync(error).Result);
            }

            // Console is undeclared without a using directive. Applying the fix sends exactly one
            // TextChangesEventArgs, whose changes prepend the directive and a blank line.
            var fixes = parser.GetCodeFixesAsync(errors.Single(x => x.ErrorCode == "CS0103"), false, default).Result;
            var fix = (RoslynCodeAction)fixes.Single(x => x.Description == "using System;");
            var notifier = new Notifier();
            parser.AddNotifier(notifier);
            fix.ApplyAsync().Wait();
            var changes = notifier.Events.OfType<TextChangesEventArgs>().Single().Changes;
            Assert.StartsWith("using System;\n\nclass C", Apply(text, changes));

            var refactors = parser.GetCodeRefactorsAsync(new Point(16, 2), new Point(-1, -1), false, default).Result;
            Assert.Contains(refactors, x => x.ActionName == "Convert to full property");
            Assert.True(parser.HasCodeRefactorsAsync(new Point(16, 2), new Point(-1, -1)).Result);
        }

        [Fact]
        public void FormatsAndIndents()
        {
            string text = "class C\n{\nvoid M()\n{\nif (true)\n{\nint x=1;\n  }\n    }\n}";
            var parser = CsParserTests.CreateParser(text);
            var operations = new TextUndoList();
            var end = new Point(3, 7);
            Assert.True(parser.SmartFormat(ref end, true, 4, operations, "}"));
            Assert.Equal(new Point(9, 7), end);
            Assert.Equal("class C\n{\nvoid M()\n{\n        if (true)\n        {\n            int x = 1;\n        }\n    }\n}",
                Apply(text, operations));

            operations.Clear();
            var start = new Point(0, 0);
            end = new Point(1, 9);
            Assert.True(parser.SmartFormat(ref start, ref end, true, 4, false, operations));
            Assert.Equal("class C\n{\n    void M()\n    {\n        if (true)\n        {\n            int x = 1;\n        }\n    }\n}",
                Apply(text, operations));

            parser.Strings = new StringList { Text = "class C\n{\n    void M()\n    {\n\n    }\n}" };
            Assert.Equal("        ", parser.GetSmartIndentString(4, true, true, 4));
            Assert.Equal("\t\t", parser.GetSmartIndentString(4, true, false, 4));
            var vb = VbParserTests.CreateParser("Class C\n    Sub M()\n\n    End Sub\nEnd Class");
            Assert.Equal("        ", vb.GetSmartIndentString(2, true, true, 4));
        }

        [Fact]
        public void FindsDeclarationsReferencesAndImplementations()
        {
            // Both files share one solution, so navigation from a.cs sees b.cs, which is
            // registered only as text.
            var solution = new CsSolution();
            var parser = CsParserTests.CreateParser(string.Join("\n",
                "interface IRunner { void Run(); }",
                "class A : IRunner",
                "{",
                "    public void Run() { }",
                "    void X() { Run(); }",
                "}"), solution, "a.cs");
            solution.RegisterCodeText("b.cs", "class B : IRunner { public void Run() { new A().Run(); } }");
            var location = parser.FindDeclaration(new Point(17, 4));
            Assert.Equal(("a.cs", 3, 16), (location.FileName, location.Line, location.Column));

            var references = new RangeList();
            // With true, the list includes the declaration's own position a.cs(16,3) and both
            // calls; with false, the count drops to 2.
            Assert.Equal(3, parser.FindReferences(new Point(17, 3), references, true));
            Assert.Equal(new[] { "a.cs(16,3)", "a.cs(15,4)", "b.cs(48,0)" },
                references.Cast<IFileRange>().Select(x => $"{x.FileName}({x.StartPoint.X},{x.StartPoint.Y})"));
            Assert.Equal(2, parser.FindReferences(new Point(17, 3), new RangeList(), false));

            references.Clear();
            Assert.Equal(2, parser.FindImplementations(new Point(26, 0), references, true));
            Assert.Equal(new[] { "a.cs", "b.cs" }, references.Cast<IFileRange>().Select(x => x.FileName));
        }

        [Fact]
        public void FillsSnippetBodiesAndNavigates()
        {
            var parser = CsParserTests.CreateParser(string.Join("\n",
                "enum Color { Red, Green }",
                "class S",
                "{",
                "    void M()",
                "    {",
                "        Color c = Color.Red; int i = 0;",
                "        switch (c) { }",
                "        switch (i) { }",
                "    }",
                "}"));
            Assert.True(parser.ProcessSnippetBody("classname", new Point(4, 3), out var code));
            Assert.Equal("S", code);
            Assert.True(parser.ProcessSnippetBody(string.Empty, new Point(17, 6), out code));
            Assert.Equal("case Color.Red: \r\nbreak;\r\ncase Color.Green: \r\nbreak;\r\ndefault:\r\nbreak;", code);
            Assert.False(parser.ProcessSnippetBody(string.Empty, new Point(17, 7), out code));

            var ranges = new List<IRange>();
            // The range found starts at the method, and the list holds the method, then the class.
            // The active statement is only "Color c = Color.Red;", columns 8 to 28.
            Assert.Equal(new Point(4, 3), parser.GetRangeAt(new Point(10, 5), ranges).StartPoint);
            Assert.Equal(new[] { 3, 1 }, ranges.Select(x => x.StartPoint.Y));
            var declaration = parser.GetDeclarationAt(new Point(10, 5));
            Assert.Equal((new Point(4, 3), new Point(5, 8)), (declaration.StartPoint, declaration.EndPoint));
            var statement = parser.GetActiveStatementAt(new Point(10, 5));
            Assert.Equal((new Point(8, 5), new Point(28, 5)), (statement.StartPoint, statement.EndPoint));
        }
    }
}
