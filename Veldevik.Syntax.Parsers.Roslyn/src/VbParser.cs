/*
 * Adapts the Roslyn-based parser to Visual Basic: it maps typed characters to completion kinds,
 * supplies VB default options and character sets, and builds the repository and tokenizer. It also
 * walks a syntax tree to collect divider lines and #Region outline ranges. Each Reset method and
 * its ShouldSerialize partner use the same default constant, so a value that still equals its
 * default is not serialized.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Represents Microsoft Visual Basic code parser with Microsoft Roslyn engine.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class VbParser : RoslynParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VbParser"/> class.
        /// </summary>
        public VbParser()
            : this(VbSolution.DefaultSolution)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VbParser"/> class.
        /// </summary>
        /// <param name="roslynSolution">The Roslyn solution.</param>
        public VbParser(IRoslynSolution roslynSolution)
            : base(roslynSolution)
        {
            // The solution is kept so that CreateRepository can pass it to each new VbRepository.
            RoslynSolution = roslynSolution;
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // Any character not listed here falls through to the base parser's mapping.
            switch (ch)
            {
                case ' ':
                case '=':
                case '<':
                    return CodeCompletionType.Type;
                case ',':
                    return CodeCompletionType.MethodParameters;
                case '>':
                    return CodeCompletionType.MethodDeclaration;
                case '\'':
                    return CodeCompletionType.Comment;
                case '"':
                    // The CodeCompletion flag in Options decides the result. With the flag set, a
                    // quote yields StringIncluding; without it, String.
                    return (Options & SyntaxOptions.CodeCompletion) != 0 ?
                        CodeCompletionType.StringIncluding : CodeCompletionType.String;
                case '(':
                    // With CodeCompletion enabled an opening parenthesis starts method-invocation
                    // completion; otherwise it is treated like a comma and shows parameters.
                    return (Options & SyntaxOptions.CodeCompletion) != 0 ?
                        CodeCompletionType.MethodInvocation : CodeCompletionType.MethodParameters;
            }

            return base.GetCompletionType(ch);
        }

        /// <inheritdoc/>
        public override void ResetOptions() => Options = ParserConsts.DefaultVbSyntaxOptions;

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            // ProjectName is copied so that the repository resolves symbols against the same
            // project as this parser.
            return new VbRepository(this, RoslynSolution, false)
            {
                ProjectName = ProjectName,
            };
        }

        /// <inheritdoc/>
        public override void ResetSmartFormatChars()
        {
            SmartFormatChars = ParserConsts.DefaultVbSmartFormatChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultVbExtendedCodeCompletionChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override void ResetAutoIndentChars()
        {
            AutoIndentChars = ParserConsts.DefaultVbAutoIndentChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeSmartFormatChars()
        {
            // Compares the array's string form with the default. Right after ResetSmartFormatChars
            // this returns false, so only customized values are written out.
            return new string(SmartFormatChars) != ParserConsts.DefaultVbSmartFormatChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) != ParserConsts.DefaultVbExtendedCodeCompletionChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeAutoIndentChars()
        {
            return new string(AutoIndentChars) != ParserConsts.DefaultVbAutoIndentChars;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeOptions()
        {
            return Options != ParserConsts.DefaultVbSyntaxOptions;
        }

        /// <inheritdoc/>
        public override string GetSingleLineComment()
        {
            // VB single-line comments start with an apostrophe, returned as a one-character
            // string.
            return '\''.ToString();
        }

        /// <inheritdoc/>
        public override bool SupportsContentDividers() => true;

        /// <inheritdoc/>
        protected override void InitLanguage()
        {
            Scheme.FileType = "vb";
        }

        /// <inheritdoc/>
        protected override RoslynParser.Tokenizer CreateTokenizer()
        {
            return new VbTokenizer(this);
        }

        /// <inheritdoc/>
        protected override void ProcessDividers(IList<int> dividers, SpanResolver resolver, SyntaxNode? node)
        {
            // A null node ends this branch of the recursion.
            if (node is null)
                return;
            // The node's own divider is recorded before any of its children, at the zero-based
            // line where the divider span starts.
            if (Repository.IsContentDivider(node, out var span))
            {
                var position = resolver.GetLineSpan(span);
                dividers.Add(position.StartLinePosition.Line);
            }

            // For Function and Sub blocks only the End statement is visited. The method body is
            // skipped, so no dividers are collected from nodes inside it.
            if (node.IsKind(SyntaxKind.FunctionBlock) || node.IsKind(SyntaxKind.SubBlock))
            {
                ProcessDividers(dividers, resolver, ((Microsoft.CodeAnalysis.VisualBasic.Syntax.MethodBlockBaseSyntax)node).EndBlockStatement);
                return;
            }
            var children = node.ChildNodes();
            foreach (var ch in children)
            {
                ProcessDividers(dividers, resolver, ch);
            }
        }

        /// <inheritdoc/>
        protected override void OutlineRegions(IList<IRange> ranges, SpanResolver resolver, SyntaxNode? node, int level)
        {
            // started and texts are parallel lists used as a stack of open regions, and stackIndex
            // points at the top entry.
            var started = new List<TextSpan>();
            var texts = new List<string>();
            var stackIndex = -1;
            var text = "...";
            // The caller must pass a non-null node, since the null-forgiving access dereferences
            // it directly.
            IEnumerable<SyntaxTrivia> trivias = node!.DescendantTrivia();
            foreach (var trivia in trivias)
            {
                // Each #Region pushes its span and label and raises level by one for everything it
                // encloses.
                if (trivia.IsKind(SyntaxKind.RegionDirectiveTrivia))
                {
                    stackIndex++;
                    level++;
                    started.Add(trivia.Span);
                    text = GetOutlineText(trivia);
                    texts.Add(text);
                }

                if (trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia))
                {
                    // An #End Region with no open region leaves stackIndex at -1 and is ignored. A
                    // #Region that is never closed produces no range.
                    if (stackIndex >= 0 && stackIndex < started.Count)
                    {
                        // The range runs from the start of the matching #Region to the end of the
                        // #End Region. For example, a #Region starting at 10 and an #End Region
                        // ending at 90 give Start 10 and Length 80.
                        var span = new TextSpan(started[stackIndex].Start, trivia.Span.End - started[stackIndex].Start);
                        text = texts[stackIndex];
                        started.RemoveAt(stackIndex);
                        texts.RemoveAt(stackIndex);
                        stackIndex--;
                        // level is lowered before the range is added. With an incoming level L, an
                        // outer region is reported at L and a region nested one deep at L+1.
                        level--;
                        var position = resolver.GetLineSpan(span);
                        // Point takes the column first and the line second.
                        ranges.Add(new OutlineRange(
                            new Point(position.StartLinePosition.Character, position.StartLinePosition.Line),
                            new Point(position.EndLinePosition.Character, position.EndLinePosition.Line),
                            level,
                            text));
                    }
                }
            }
        }

        private string GetOutlineText(SyntaxTrivia trivia)
        {
            // Removes "#region" case-insensitively, then trims and drops the quotes, so #Region
            // "Helpers" becomes Helpers.
            var text = System.Text.RegularExpressions.Regex.Replace(trivia.ToString(), "#region", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                .Trim().Replace("\"", string.Empty);
            // A region with no label falls back to "#region" as its outline text.
            return text != string.Empty ? text : "#region";
        }

        /// <summary>
        /// VB tokenizer.
        /// </summary>
        public class VbTokenizer : RoslynParser.Tokenizer
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="VbTokenizer" /> class.
            /// </summary>
            /// <param name="parser">The parser.</param>
            public VbTokenizer(RoslynParser parser)
                : base(parser)
            {
            }
        }
    }
}
