using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Microsoft.CodeAnalysis;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Defines a C# parser for the code editor and other components.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class CsParser : RoslynParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CsParser"/> class. .
        /// </summary>
        public CsParser()
            : this(Roslyn.CodeCompletion.CsSolution.DefaultSolution)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsParser"/> class. .
        /// </summary>
        /// <param name="roslynSolution">The initial value for the
        /// <see cref="IRoslynParser.RoslynSolution"/> property.</param>
        public CsParser(IRoslynSolution roslynSolution)
            : base(roslynSolution)
        {
            RoslynSolution = roslynSolution;
        }

        /// <summary>
        /// Creates a code completion repository.
        /// </summary>
        /// <returns>A code completion repository.</returns>
        public override ICodeCompletionRepository CreateRepository()
        {
            var result = new CodeCompletion.CsRepository(this, RoslynSolution, true);
            result.ProjectName = ProjectName;
            return result;
        }

        /// <summary>
        /// Sets a value to the <see cref="SmartFormatChars"/> property that specifies the default value.
        /// </summary>
        public override void ResetSmartFormatChars()
        {
            SmartFormatChars = ParserConsts.DefaultCsSmartFormatChars.ToCharArray();
        }

        /// <summary>
        /// This method resets the <see cref="CodeCompletionChars" /> property to its default value.
        /// </summary>
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = ParserConsts.DefaultCsExtendedCodeCompletionChars.ToCharArray();
        }

        /// <summary>
        /// Resets the <see cref="AutoIndentChars"/> property
        /// to its default value.
        /// </summary>
        public override void ResetAutoIndentChars()
        {
            AutoIndentChars = ParserConsts.DefaultCsAutoIndentChars.ToCharArray();
        }

        #region ICodeCompletionParserExtensions Implementations

        /// <summary>
        /// Should the <see cref="SmartFormatChars"/> property be serialized.
        /// </summary>
        /// <returns></returns>
        public override bool ShouldSerializeSmartFormatChars()
        {
            return new string(SmartFormatChars) != ParserConsts.DefaultCsSmartFormatChars;
        }

        /// <summary>
        /// Should the <see cref="CodeCompletionChars"/> property be serialized.
        /// </summary>
        /// <returns></returns>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            return new string(CodeCompletionChars) !=
                ParserConsts.DefaultCsExtendedCodeCompletionChars;
        }

        /// <summary>
        /// Should the <see cref="AutoIndentChars"/> property be serialized.
        /// </summary>
        /// <returns></returns>
        public override bool ShouldSerializeAutoIndentChars()
        {
            return new string(AutoIndentChars) !=
                ParserConsts.DefaultCsAutoIndentChars;
        }

        /// <summary>
        /// Gets the type of completion for the char.
        /// </summary>
        /// <param name="ch">The char.</param>
        /// <returns><see cref="CodeCompletionType"/> value.</returns>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            switch (ch)
            {
                case '>':
                    return CodeCompletionType.ListMembers;
                case '\'':
                case '"':
                case '{':
                    if ((Options & SyntaxOptions.ExtendedCodeCompletion) != 0)
                        return CodeCompletionType.ExtendedListMembers;
                    return CodeCompletionType.None;
                case '(':
                case '[':
                    if ((Options & SyntaxOptions.ExtendedCodeCompletion) != 0)
                        return CodeCompletionType.ExtendedParameterInfo;
                    return CodeCompletionType.ParameterInfo;
                case ' ':
                case '=':
                    return CodeCompletionType.ListMembersNonDot;
                case '/':
                    return CodeCompletionType.XmlComment;
                case '<':
                    return CodeCompletionType.XmlTag;
                default: break;
            }
            return base.GetCompletionType(ch);
        }

        /// <summary>
        /// Gets the definition of single line comment text in C#
        /// </summary>
        /// <returns>a string containing "//"</returns>
        public override string GetSingleLineComment()
        {
            return "//";
        }
        #endregion ICodeCompletionParserExtensions Implementations

        /// <summary>
        /// Sets languages name for style settings
        /// </summary>
        protected override void InitLanguage()
        {
            Scheme.FileType = "c#";
        }

        #region Outlining

        #region protected methods

        /// <summary>
        /// Computes fold-able regions.
        /// </summary>
        /// <param name="ranges">The ranges.</param>
        /// <param name="resolver">The resolver.</param>
        /// <param name="node">The node.</param>
        /// <param name="level">The level.</param>
        protected override void OutlineRegions(
            IList<IRange> ranges, SpanResolver resolver, SyntaxNode node, int level)
        {
            IList<Microsoft.CodeAnalysis.Text.TextSpan> stack =
                new List<Microsoft.CodeAnalysis.Text.TextSpan>();
            IList<string> stackText = new List<string>();
            int stackIndex = -1;
            string text = "...";
            var trivias = node.DescendantTrivia();
            foreach (var trivia in trivias)
            {
                if (trivia.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.RegionDirectiveTrivia))
                {
                    stackIndex++;
                    level++;
                    stack.Add(trivia.Span);
                    text = GetOutlineText(trivia);
                    stackText.Add(text);
                }
                if (trivia.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.EndRegionDirectiveTrivia))
                {
                    if (stackIndex >= 0 && stackIndex < stack.Count)
                    {
                        var span = new Microsoft.CodeAnalysis.Text.TextSpan(
                            stack[stackIndex].Start, trivia.Span.End - stack[stackIndex].Start);
                        text = stackText[stackIndex];
                        stack.RemoveAt(stackIndex);
                        stackText.RemoveAt(stackIndex);
                        stackIndex--;
                        level--;
                        var loc = resolver.GetLineSpan(span);
                        ranges.Add(new OutlineRange(
                            new System.Drawing.Point(loc.StartLinePosition.Character,
                            loc.StartLinePosition.Line),
                            new System.Drawing.Point(loc.EndLinePosition.Character,
                            loc.EndLinePosition.Line), level, text));
                    }
                }
            }
        }
        #endregion protected methods

        #region private methods

        private string GetOutlineText(SyntaxTrivia trivia)
        {
            string result = trivia.ToString().Replace("#region", string.Empty).Trim();
            return result != string.Empty ? result : "#region";
        }
        #endregion private methods
        #endregion Outlining

        #region CsTokenizer
        /// <summary>
        /// C# code tokenizer
        /// </summary>
        public class CsTokenizer : Tokenizer
        {
            /// <summary>
            /// initializes a new instance of the <see cref="CsTokenizer"/> class.
            /// </summary>
            /// <param name="parser">initial value for the Parser object</param>
            public CsTokenizer(RoslynParser parser) : base(parser)
            {
            }
        }

        #endregion CsTokenizer
    }
}
