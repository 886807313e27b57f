/*
 * Supplies the Visual Basic behaviour for a Roslyn-backed editor repository: outlining spans for
 * blocks and comments, structure guide lines, content dividers, declaration detection for
 * navigation, XML comment templates, brace and block-end auto-completion, and keyword and
 * identifier case correction during formatting. Most overrides are switches over VB SyntaxKind
 * values that the base RoslynRepository calls while it walks a syntax tree, and the private
 * helpers near the end (FindNameToken, GetCommentSummary, IsCommentArea, GetCode) back those
 * overrides. Completion requests enter through CodeCompletionAsync, which first tries a comment
 * template or a brace insertion and otherwise defers to the base class. Case correction runs in
 * CreateFormattedDocument and PreProcessFormatChanges. Both share the nested CaseCorrection
 * rewriter and the static CorrectKeywordsCase and CorrectIdentifiersCase switches, and both act
 * only when the owner's options include CorrectCodeCase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Common;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represent simple repository for work with Visual Basic sources using roslyn libraries.
    /// </summary>
    public class VbRepository : RoslynRepository
    {
        /// <summary>
        /// Kept alongside the copy passed to the base constructor so RegisterDefaultNamespaces can
        /// reach the solution; it may be null, and that method checks for null before using it.
        /// </summary>
        private readonly IRoslynSolution roslynSolution;
        /// <summary>
        /// Initializes a new instance of the <see
        /// cref="VbRepository"/> class.
        /// </summary>
        public VbRepository(ISyntaxParser owner, IRoslynSolution roslynSolution, bool caseSensitive)
            : base(owner, roslynSolution, caseSensitive)
        {
            this.roslynSolution = roslynSolution;
        }

        /// <summary>
        /// Gets or sets a value indicating whether corrections are applied to keywords.
        /// </summary>
        public static bool CorrectKeywordsCase { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether corrections are applied to identifiers.
        /// </summary>
        public static bool CorrectIdentifiersCase { get; set; } = true;

        /// <summary>
        /// Resolve semantic errors in entered text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="position"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public override bool ProcessAutoComplete(string text, Point position, out string code)
        {
            // Set first so that every false return leaves the caller with an empty string rather
            // than an unassigned value.
            code = String.Empty;
            // Walks up from the node under the caret to the nearest node whose subtree reports any
            // diagnostic, so a missing terminator is found even when the caret sits on an inner
            // token.
            var node = GetIncompleteNode(position);
            if (node != null)
            {
                // Diagnostics are taken from the node, so only problems inside that subtree count,
                // not errors elsewhere in the file.
                var diagnostics = node.GetDiagnostics();
                // Hidden diagnostics carry no user-visible problem and are dropped before
                // counting.
                var errors = diagnostics.Where(t => t.Severity != DiagnosticSeverity.Hidden);
                // The cap is applied before the count check below, so with a positive cap the
                // count seen there is never larger than the cap.
                if (ParserConsts.MaxDiagnosticCount > 0)
                    errors = errors.Take(ParserConsts.MaxDiagnosticCount);
                // Acts only when exactly one visible diagnostic remains; with none or several the
                // method returns false and inserts nothing.
                if (errors.Count() == 1)
                {
                    foreach (var e in errors)
                    {
                        // A lone warning or info diagnostic is skipped; only an error is turned
                        // into closing code by GetCode, whose result and out value are returned
                        // directly.
                        if (e.Severity == DiagnosticSeverity.Error)
                            return GetCode(e, out code);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Provides the SmartFormat functionality for code text.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="useSpaces"></param>
        /// <param name="spacesInTab"></param>
        /// <param name="extended"></param>
        /// <param name="operations"></param>
        /// <returns></returns>
        public override bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            // The caller's end point is saved because the base may move it even when it records no
            // edits.
            var oldEnd = end;
            var result = base.SmartFormat(ref start, ref end, useSpaces, spacesInTab, extended, operations);
            // When formatting produced no undo operations, the original end point is restored, so
            // the caller's selection is left unchanged after a formatting pass that edited
            // nothing.
            if (operations.Count == 0)
                end = oldEnd;
            return result;
        }

        /// <summary>
        /// Gets comment specific for the current language.
        /// </summary>
        /// <returns></returns>
        public override string GetXmlComment()
        {
            // Three apostrophes start a VB documentation comment; CompleteComment uses this
            // string's length to step the completion start back over the typed marker.
            return @"'''";
        }

        /// <summary>
        /// Provides the CodeCompletion functionality for this language.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="e"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public override async Task CodeCompletionAsync(Point position, CodeCompletionArgs e, System.Threading.CancellationToken ct)
        {
            // AutoList and Comment requests try the XML comment template first; Char, String and
            // StringIncluding requests try an automatic closing quote or parenthesis. Any other
            // type, or a helper that returns false, falls through to the base completion.
            switch (e.CompletionType)
            {
                case CodeCompletionType.AutoList:
                case CodeCompletionType.Comment:
                    if (CompleteComment(position, e))
                        return;
                    break;
                case CodeCompletionType.Char:
                case CodeCompletionType.String:
                case CodeCompletionType.StringIncluding:
                    if (CompleteBrace(position, e))
                        return;
                    break;
            }

            // Reached only when neither helper handled the request, so normal member and keyword
            // lists still appear.
            await base.CodeCompletionAsync(position, e, ct);
        }

        /// <summary>
        /// Returns true if node can collapse.
        /// </summary>
        public override bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements)
        {
            // Defaults mean a node that is not collapsible still reports its own span and a "..."
            // outline text.
            outlineText = "...";
            span = node.Span;
            var result = false;
            // An empty span at offset 0 marks "no header found"; in that case the fold later
            // covers the whole node span.
            var start = new TextSpan(0, 0);
            switch (node.Kind())
            {
                case SyntaxKind.SyncLockBlock:
                    var syncLockBlockSyntax = node as SyncLockBlockSyntax;
                    // When the SyncLock header is missing from broken code, no header start is
                    // taken and the whole block is folded.
                    if (!syncLockBlockSyntax.SyncLockStatement.IsMissing)
                        start = syncLockBlockSyntax.SyncLockStatement.SyncLockKeyword.Span;
                    // Statement-level blocks are collapsible only when the caller asks for
                    // statements; declaration blocks further down set result to true regardless.
                    result = checkStatements;
                    break;
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoUntilLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                    var doLoopBlockSyntax = node as DoLoopBlockSyntax;
                    if (!doLoopBlockSyntax.DoStatement.IsMissing)
                        start = doLoopBlockSyntax.DoStatement.DoKeyword.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.ForBlock:
                    var forBlock = (ForBlockSyntax)node;
                    // For loops start the fold after the whole For statement, so the loop variable
                    // and bounds stay visible on the header line.
                    start = forBlock.ForStatement.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.ForEachBlock:
                    var forEachBlock = node as ForEachBlockSyntax;
                    if (!forEachBlock.ForEachStatement.IsMissing)
                        start = forEachBlock.ForEachStatement.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.SelectBlock:
                    var selectBlock = (SelectBlockSyntax)node;
                    // Select and While blocks start the fold after the keyword only, so the rest
                    // of the header line is folded with the body.
                    start = selectBlock.SelectStatement.SelectKeyword.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.TryBlock:
                    var tryBlock = (TryBlockSyntax)node;
                    start = tryBlock.TryStatement.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.WhileBlock:
                    var whileBlock = (WhileBlockSyntax)node;
                    start = whileBlock.WhileStatement.WhileKeyword.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.WithBlock:
                    var withBlock = (WithBlockSyntax)node;
                    // With and Using blocks set no header start, so their fold covers the whole
                    // node span.
                    result = checkStatements;
                    break;
                case SyntaxKind.UsingBlock:
                    var usingBlock = (UsingBlockSyntax)node;
                    result = checkStatements;
                    break;
                case SyntaxKind.MultiLineIfBlock:
                    var multiLineIfBlock = (MultiLineIfBlockSyntax)node;
                    start = multiLineIfBlock.IfStatement.Span;
                    result = checkStatements;
                    break;
                case SyntaxKind.NamespaceBlock:
                    var namespaceBlock = (NamespaceBlockSyntax)node;
                    // Namespaces fold from the end of the namespace name.
                    start = namespaceBlock.NamespaceStatement.Name.Span;
                    result = true;
                    break;
                case SyntaxKind.EnumBlock:
                    var enumBlock = node as EnumBlockSyntax;
                    start = enumBlock.EnumStatement.Span;
                    result = true;
                    break;
                case SyntaxKind.ClassBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                    var typeBlock = (TypeBlockSyntax)node;
                    start = typeBlock.BlockStatement.Span;
                    result = true;
                    break;
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                    var methodBlock = node as MethodBlockBaseSyntax;
                    start = methodBlock.BlockStatement.Span;
                    result = true;
                    break;
                case SyntaxKind.PropertyBlock:
                    var propertyBlock = node as PropertyBlockSyntax;
                    // Properties and events fold from the end of their identifier, so anything on
                    // the header after the name, such as an As clause, is folded with the body.
                    start = propertyBlock.PropertyStatement.Identifier.Span;
                    result = true;
                    break;
                case SyntaxKind.EventBlock:
                    var eventBlock = node as EventBlockSyntax;
                    start = eventBlock.EventStatement.Identifier.Span;
                    result = true;
                    break;
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                    var accessorBlock = node as AccessorBlockSyntax;
                    start = accessorBlock.BlockStatement.Span;
                    result = true;
                    break;
            }
            if (result)
            {
                // Shifts the fold to start after the header and keep the node's end. Example: node
                // span start 10, length 50 (ends at 60); header start 10, length 15 (ends at 25);
                // the new span is start 25, length 50 - (25 - 10) = 35, which ends at 60.
                if (start.Start != 0 || start.Length != 0)
                    span = new TextSpan(start.Start + start.Length, span.Length - (start.Start + start.Length - span.Start));
            }
            return result;
        }

        /// <summary>
        /// Returns true if trivia can collapse.
        /// </summary>
        public override bool IsCollapsible(IEnumerable<SyntaxTrivia> triviaList, out string outlineText,
            out TextSpan span)
        {
            // An empty outline text and empty span are returned when the list holds no comment
            // trivia.
            outlineText = string.Empty;
            var result = false;
            span = new TextSpan(0, 0);
            // -1 marks "no comment seen yet" for the running minimum start and maximum end.
            int minSpanStart = -1, maxSpanEnd = -1;
            foreach (var item in triviaList)
            {
                switch (item.Kind())
                {
                    case SyntaxKind.CommentTrivia:
                    case SyntaxKind.DocumentationCommentTrivia:
                        // A documentation comment replaces the outline text each time one is met,
                        // so the last one wins. A plain comment sets it only while it is still
                        // empty, so the first plain comment is used.
                        if (item.IsKind(SyntaxKind.DocumentationCommentTrivia))
                            outlineText = GetCommentSummary(item);
                        else if (string.IsNullOrEmpty(outlineText))
                            outlineText = GetFirstLineComment(item);
                        result = true;
                        // FullSpan is used so the fold covers each comment's complete extent; the
                        // min and max make the fold span every comment in the list, including
                        // whatever lies between them.
                        minSpanStart = minSpanStart == -1 ? item.FullSpan.Start : Math.Min(minSpanStart, item.FullSpan.Start);
                        maxSpanEnd = maxSpanEnd == -1 ? item.FullSpan.End : Math.Max(maxSpanEnd, item.FullSpan.End);
                        break;
                }
            }
            if (result)
            {
                // A documentation summary can come back empty, and the fold still needs visible
                // text.
                if (string.IsNullOrEmpty(outlineText))
                    outlineText = "...";
                // Example: comments with full spans 0..12 and 14..30 give minSpanStart 0 and
                // maxSpanEnd 30, so the fold is start 0, length 30.
                span = new TextSpan(minSpanStart, maxSpanEnd - minSpanStart);
            }
            return result;
        }

        /// <summary>
        /// Returns true if code is indend area.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="span"></param>
        /// <returns></returns>
        public override bool IsStructureGuideNode(SyntaxNode node, out TextSpan span)
        {
            // The guide span is always the whole node; the return value alone decides whether a
            // guide line is drawn.
            span = node.Span;
            switch (node.Kind())
            {
                case SyntaxKind.ClassBlock:
                    // Declaration blocks draw guides only when the declaration guide-line option
                    // is on.
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var classBlockSyntax = node as ClassBlockSyntax;
                    // A guide is drawn only when the closing End statement exists, so an
                    // unterminated block being typed gets no guide until it is closed.
                    return classBlockSyntax != null && !classBlockSyntax.EndBlockStatement.IsMissing;
                case SyntaxKind.EnumBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var enumBlockSyntax = node as EnumBlockSyntax;
                    return enumBlockSyntax != null && !enumBlockSyntax.EndEnumStatement.IsMissing;
                case SyntaxKind.InterfaceBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var interfaceBlockSyntax = node as InterfaceBlockSyntax;
                    return interfaceBlockSyntax != null && !interfaceBlockSyntax.EndBlockStatement.IsMissing;
                case SyntaxKind.StructureBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var structureBlockSyntax = node as StructureBlockSyntax;
                    return structureBlockSyntax != null && !structureBlockSyntax.EndBlockStatement.IsMissing;
                case SyntaxKind.NamespaceBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var namespaceBlockSyntax = node as NamespaceBlockSyntax;
                    return namespaceBlockSyntax != null && !namespaceBlockSyntax.EndNamespaceStatement.IsMissing;
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var methodBlockSyntax = node as MethodBlockBaseSyntax;
                    return methodBlockSyntax != null && !methodBlockSyntax.EndBlockStatement.IsMissing;
                case SyntaxKind.PropertyBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var propertyBlockSyntax = node as PropertyBlockSyntax;
                    return propertyBlockSyntax != null && !propertyBlockSyntax.EndPropertyStatement.IsMissing;
                case SyntaxKind.EventBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var eventBlockSyntax = node as EventBlockSyntax;
                    return eventBlockSyntax != null && !eventBlockSyntax.EndEventStatement.IsMissing;
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                    if (!ParserConsts.DeclarationGuideLines)
                        return false;
                    var accessorBlockSyntax = node as AccessorBlockSyntax;
                    return accessorBlockSyntax != null && !accessorBlockSyntax.EndBlockStatement.IsMissing;
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoUntilLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                    // Statement blocks are gated by the separate statement guide-line option, so
                    // the two groups can be switched independently.
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var doLoopBlockSyntax = node as DoLoopBlockSyntax;
                    // Do loops close with a Loop statement rather than an End statement, so that
                    // is the terminator checked.
                    return doLoopBlockSyntax != null && !doLoopBlockSyntax.LoopStatement.IsMissing;
                case SyntaxKind.ForBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var forBlock = node as ForBlockSyntax;
                    // For and For Each blocks close with Next, which is the terminator checked
                    // here.
                    return forBlock != null && !forBlock.NextStatement.IsMissing;
                case SyntaxKind.ForEachBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var forEachBlockSyntax = node as ForEachBlockSyntax;
                    return forEachBlockSyntax != null && !forEachBlockSyntax.NextStatement.IsMissing;
                case SyntaxKind.SelectBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var selectBlockSyntax = node as SelectBlockSyntax;
                    return selectBlockSyntax != null && !selectBlockSyntax.EndSelectStatement.IsMissing;
                case SyntaxKind.TryBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var tryBlockSyntax = node as TryBlockSyntax;
                    return tryBlockSyntax != null && !tryBlockSyntax.EndTryStatement.IsMissing;
                case SyntaxKind.MultiLineIfBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var multiLineIfBlockSyntax = node as MultiLineIfBlockSyntax;
                    return multiLineIfBlockSyntax != null && !multiLineIfBlockSyntax.EndIfStatement.IsMissing;
                case SyntaxKind.WhileBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var whileBlockSyntax = node as WhileBlockSyntax;
                    return whileBlockSyntax != null && !whileBlockSyntax.EndWhileStatement.IsMissing;
                case SyntaxKind.UsingBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var usingBlockSyntax = node as UsingBlockSyntax;
                    return usingBlockSyntax != null && !usingBlockSyntax.EndUsingStatement.IsMissing;
                case SyntaxKind.WithBlock:
                    if (!ParserConsts.StatementsGuideLines)
                        return false;
                    var withBlockSyntax = node as WithBlockSyntax;
                    return withBlockSyntax != null && !withBlockSyntax.EndWithStatement.IsMissing;
            }
            // Any kind not listed, such as a module block, never gets a guide.
            return false;
        }

        /// <summary>
        /// Returns true if this node can  contain content divider.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="span"></param>
        /// <returns></returns>
        public override bool IsContentDivider(SyntaxNode node, out TextSpan span)
        {
            // The divider span is the end statement itself.
            span = node.Span;
            switch (node.Kind())
            {
                case SyntaxKind.EndStructureStatement:
                case SyntaxKind.EndInterfaceStatement:
                case SyntaxKind.EndClassStatement:
                case SyntaxKind.EndNamespaceStatement:
                case SyntaxKind.EndSubStatement:
                case SyntaxKind.EndFunctionStatement:
                case SyntaxKind.EndPropertyStatement:
                    // The end statement's parent is the block it closes. A divider is shown after
                    // that block unless the block is the last member before its container's own
                    // End statement.
                    return !IsLastContentNode(node.Parent);
            }
            return false;
        }

        /// <summary>
        /// Register defautl namepsaces associated with current technology (Windows Forms by default).
        /// </summary>
        /// <param name="technology"></param>
        public override void RegisterDefaultNamespaces(TechnologyEnvironment technology = TechnologyEnvironment.WinForms)
        {
            // For a technology value not matched below, namespaces stays null and null is passed
            // on.
            string[] namespaces = null;
            switch (technology)
            {
                case TechnologyEnvironment.WinForms:
                    // The configured list may use commas, spaces or both as separators; empty
                    // entries from repeated separators are removed.
                    namespaces = ParserConsts.DefaultWinFormsNamespaces.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                case TechnologyEnvironment.WPF:
                    namespaces = ParserConsts.DefaultWPFNamespaces.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    break;
            }
            // Namespaces are registered against this repository's project in the shared solution.
            if (roslynSolution != null)
                roslynSolution.RegisterNamespaces(namespaces, ProjectId);
        }

        /// <summary>
        /// Gets value that indicates whether this token can be reference without a dot.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        protected override bool IsValidReferenceToken(SyntaxToken token)
        {
            // Non-keyword tokens qualify, and so do keywords that name predefined types, for
            // example Integer or String; other keywords do not.
            return !SyntaxFacts.IsKeywordKind(token.Kind()) || SyntaxFacts.IsPredefinedType(token.Kind());
        }

        /// <summary>
        /// Tries to get a sensible declaration node for the requested node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        protected override SyntaxNode GetDeclarationNode(SyntaxNode node, int pos)
        {
            // In "New Foo()" the Foo type node is mapped to the whole object creation expression;
            // any other node is returned unchanged.
            var potentialDeclaration = node.Parent as ObjectCreationExpressionSyntax;
            if (potentialDeclaration != null && potentialDeclaration.Type == node)
                return potentialDeclaration;
            return node;
        }

        /// <summary>
        /// Appends closing quote or right bracket if need.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual bool CompleteBrace(Point position, CodeCompletionArgs e)
        {
            Document doc;
            SyntaxTree tree;
            SourceText text;
            if (!GetDocumentTextAndTree(out doc, out text, out tree))
                return false;
            // Column X - 1 is the character just typed before the caret, clamped to 0 at the start
            // of a line.
            var pos = GetPosFromPosition(text, new Point(Math.Max(position.X - 1, 0), position.Y));
            var root = tree.GetRoot();
            // FindToken returns the token whose span contains the offset, which is the token
            // holding the typed character.
            var token = root.FindToken(pos);
            string brace = string.Empty;
            if (token.IsKind(SyntaxKind.StringLiteralToken))
            {
                // The typed quote is treated as an opening quote only when it sits at or before
                // the literal's start; a quote typed inside or at the end of an existing literal
                // adds nothing.
                if (pos <= token.SpanStart)
                    brace = SyntaxConsts.DefaultCaretAndSelectSymbol + "\"";
            }
            else if (token.IsKind(SyntaxKind.OpenParenToken))
            {
                var nextToken = token.GetNextToken(false, false, false, false);
                // A closing parenthesis is added unless one already follows immediately. If a line
                // break follows the open parenthesis, one is added even when the next token is a
                // close parenthesis.
                if (!nextToken.IsKind(SyntaxKind.CloseParenToken) || HasLineBreakAfter(token))
                    brace = SyntaxConsts.DefaultCaretAndSelectSymbol + ")";
            }
            if (!string.IsNullOrEmpty(brace))
            {
                // Start and end are the same point, so the brace is inserted at the caret without
                // replacing any text.
                e.EndPosition = position;
                e.StartPosition = position;
                e.Provider = new BraceInfo();
                (e.Provider as BraceInfo).Brace = brace;
                // The remaining fields are set so the brace provider is applied at once with no
                // delay or item selection.
                e.SelIndex = 0;
                e.Interval = 0;
                e.NeedShow = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds leading comment area for node.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual bool CompleteComment(Point position, CodeCompletionArgs e)
        {
            Document doc;
            SyntaxTree tree;
            SourceText text;
            if (!GetDocumentTextAndTree(out doc, out text, out tree))
                return false;
            // Unlike CompleteBrace, the caret position itself is used here, not the character
            // before it.
            var pos = GetPosFromPosition(text, position);
            var xmlComment = GetXmlComment();
            // The trivia at the caret must be a documentation comment that starts exactly at the
            // caret offset for a template to be offered.
            var trivia = tree.GetRoot().FindTrivia(pos);
            // An empty GetXmlComment result disables templates, and a negative offset means the
            // caret could not be mapped into the text.
            if (xmlComment != string.Empty && pos >= 0 && pos == trivia.SpanStart && IsXmlCommentArea(trivia))
            {
                var token = tree.GetRoot().FindToken(pos);
                // Only a token whose direct parent is a declaration statement, such as a Sub,
                // Function or Class statement, gets a template.
                var declarationStatement = token.Parent as DeclarationStatementSyntax;
                if (declarationStatement != null)
                {
                    var comment = GetCommentTemplateForNode(declarationStatement, xmlComment);
                    if (comment != string.Empty)
                    {
                        e.EndPosition = position;
                        // The start is moved back by the marker length so the template replaces
                        // the typed marker. Example: with the caret at column 7 after typing three
                        // apostrophes, the start becomes column 4.
                        e.StartPosition = new Point(Math.Max(0, position.X - xmlComment.Length), position.Y);
                        e.Provider = new CommentInfo();
                        (e.Provider as CommentInfo).Text = comment;
                        e.SelIndex = 0;
                    }
                }
                // Returns true whenever the caret is in a documentation comment area, even when no
                // template was produced, so the base completion list is not shown inside the
                // comment.
                return true;
            }


            return false;
        }

        /// <summary>
        /// Returns ranges for statements by their common syntax kind.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="node"></param>
        /// <param name="ranges"></param>
        /// <param name="kinds"></param>
        protected virtual void ProcessStatementRange(SourceText text, SyntaxNodeOrToken node, IList<IRange> ranges, SyntaxKind[] kinds)
        {
            // Recurses depth-first through every node and token, so a matching node nested inside
            // another matching node adds its own range as well.
            if (kinds.Contains(node.Kind()))
            {
                AddRange(text, node.Span, ranges);
            }
            foreach (var child in node.ChildNodesAndTokens())
                ProcessStatementRange(text, child, ranges, kinds);
        }

        /// <summary>
        /// Adds range with specified textspan.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="span"></param>
        /// <param name="ranges"></param>
        protected virtual void AddRange(SourceText text, TextSpan span, IList<IRange> ranges)
        {
            // Empty spans produce no range, which keeps zero-width missing nodes out of the list.
            if (span.IsEmpty)
                return;
            // Text offsets are converted to editor points, so each range is stored as line and
            // column pairs.
            var start = GetPositionFromPos(text, span.Start);
            var end = GetPositionFromPos(text, span.End);
            ranges.Add(new Range(start, end));
        }

        /// <summary>
        /// Concats several text blocks.
        /// </summary>
        /// <param name="spans"></param>
        /// <returns></returns>
        protected virtual TextSpan ConcatSpans(TextSpan[] spans)
        {
            // A start of 0 means "not set yet". The first span with a non-zero start fixes the
            // start, and each later span extends the length to its own end. Example: spans (5,3)
            // and (20,4) give start 5 and length 24 - 5 = 19.
            var start = 0;
            var length = 0;
            foreach (var span in spans)
            {
                start = start == 0 ? span.Start : start;
                length = start != 0 ? span.End - start : 0;
            }
            return new TextSpan(start, length);
        }

        /// <summary>
        /// Returns the document with formatted code.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="newRoot"></param>
        /// <param name="span"></param>
        /// <param name="useSpaces"></param>
        /// <param name="spacesInTab"></param>
        /// <returns></returns>
        protected override Document CreateFormattedDocument(Document document, SyntaxNode newRoot, TextSpan span, bool useSpaces, int spacesInTab)
        {
            // Case correction runs only when the owning parser exists and its options include
            // CorrectCodeCase; otherwise the root goes straight to the base formatter.
            if (Owner != null && Owner.Options.HasFlag(SyntaxOptions.CorrectCodeCase))
            {
                var tokens = newRoot.DescendantTokens(span);
                if (tokens.Any())
                {
                    // A document built from the new root gives a semantic model that matches that
                    // tree, which CaseCorrection needs to resolve identifiers.
                    var newDocument = document.WithSyntaxRoot(newRoot);
                    if (!newDocument.TryGetSyntaxRoot(out var documentRoot))
                        documentRoot = newDocument.GetSyntaxRootAsync().Result;
                    if (!newDocument.TryGetSemanticModel(out var semanticModel))
                        semanticModel = newDocument.GetSemanticModelAsync().Result;
                    // Tokens are re-read from the document's own root, because the semantic model
                    // only answers for nodes of the tree it was built from.
                    tokens = documentRoot.DescendantTokens(span);
                    var worker = new CaseCorrection(semanticModel, span);
                    Dictionary<SyntaxToken, SyntaxToken> replacements = new Dictionary<SyntaxToken, SyntaxToken>();
                    foreach (var token in tokens)
                    {
                        var rewriteToken = worker.VisitToken(token);
                        // Only tokens whose text the rewriter changed are recorded, keyed by the
                        // original token.
                        if (rewriteToken != token)
                        {
                            replacements[token] = rewriteToken;
                        }
                    }
                    if (replacements.Count > 0)
                        newRoot = documentRoot.ReplaceTokens(replacements.Keys, (token, x) => replacements[token]);
                }
            }
            // Formatting always continues in the base, whether or not case corrections were made.
            return base.CreateFormattedDocument(document, newRoot, span, useSpaces, spacesInTab);
        }

        /// <summary>
        /// Gets text changes aspecified according to PreProcessFormatChanges overrides.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="tree"></param>
        /// <param name="text"></param>
        /// <param name="span"></param>
        /// <returns></returns>
        protected override IEnumerable<TextChange> PreProcessFormatChanges(
            Document document,
            SyntaxTree tree,
            SourceText text,
            TextSpan span)
        {
            // Stays null when the option is off or no token changes; callers receive null rather
            // than an empty list in that case.
            IList<TextChange> changes = null;
            if (Owner != null && Owner.Options.HasFlag(SyntaxOptions.CorrectCodeCase))
            {
                var root = tree.GetRoot();
                var tokens = root.DescendantTokens(span);
                if (tokens.Any())
                {
                    // The cached semantic model is used when present; otherwise the call blocks
                    // until the model is built.
                    if (!document.TryGetSemanticModel(out var semanticModel))
                        semanticModel = document.GetSemanticModelAsync().Result;
                    var worker = new CaseCorrection(semanticModel, span);
                    foreach (var token in tokens)
                    {
                        var rewriteToken = worker.VisitToken(token);
                        if (rewriteToken != token)
                        {
                            if (changes == null)
                            {
                                changes = new List<TextChange>();
                            }
                            // Each change replaces only the token's span, not its trivia, with the
                            // rewritten token's ValueText, so surrounding spaces and comments are
                            // kept.
                            changes.Add(new TextChange(token.Span, rewriteToken.ValueText));
                        }
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Returns True is specified node last in code block.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected bool IsLastContentNode(SyntaxNode node)
        {
            // The node passed in is a block. Its container must be one of the kinds IsBlockNode
            // accepts; otherwise the result is false.
            SyntaxNode block = node?.Parent;
            if (block != null && this.IsBlockNode(block, node.Span.End))
            {
                var children = block.ChildNodes();
                // The last child of a block is normally its End statement, so being second-to-last
                // means this block is the final member before that End. Example: in a class
                // holding two methods, the second method qualifies.
                if (children.Count() > 1)
                    if (children.ElementAt(children.Count() - 2) == node)
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Returns True if node represent block.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool IsBlockSyntax(SyntaxNode node)
        {
            // Type tests against the VB block syntax classes, including the End block statement
            // and the base classes MethodBlockBaseSyntax and TypeBlockSyntax, so any derived block
            // also passes.
            return node is AccessorBlockSyntax
                || node is CaseBlockSyntax
                || node is ClassBlockSyntax
                || node is ConstructorBlockSyntax
                || node is DoLoopBlockSyntax
                || node is EndBlockStatementSyntax
                || node is EnumBlockSyntax
                || node is EventBlockSyntax
                || node is ForBlockSyntax
                || node is InterfaceBlockSyntax
                || node is MethodBlockBaseSyntax
                || node is MethodBlockSyntax
                || node is ModuleBlockSyntax
                || node is MultiLineIfBlockSyntax
                || node is NamespaceBlockSyntax
                || node is OperatorBlockSyntax
                || node is PropertyBlockSyntax
                || node is SelectBlockSyntax
                || node is StructureBlockSyntax
                || node is SyncLockBlockSyntax
                || node is TryBlockSyntax
                || node is TypeBlockSyntax
                || node is UsingBlockSyntax
                || node is WhileBlockSyntax
                || node is WithBlockSyntax;
        }

        /// <summary>
        /// Returns True if the token at position should be on idend level.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        protected override bool IsIndentNode(SyntaxNode node, int pos)
        {
            // Case and Case Else statements are added to the base indent rules so they line up as
            // indent points inside a Select block.
            return base.IsIndentNode(node, pos) || node.IsKind(SyntaxKind.CaseStatement) || node.IsKind(SyntaxKind.CaseElseStatement);
        }

        /// <summary>
        /// true if the token at the position should be on indent level in the block node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        protected override bool IsBlockNode(SyntaxNode node, int pos)
        {
            // Kind list used for indentation and by IsLastContentNode; it accepts ElseIfBlock and
            // IfStatement, which the outlining and guide-line switches do not.
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                case SyntaxKind.DoUntilLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.ElseIfBlock:
                case SyntaxKind.IfStatement:
                case SyntaxKind.TryBlock:
                case SyntaxKind.MultiLineIfBlock:
                case SyntaxKind.ForBlock:
                case SyntaxKind.ForEachBlock:
                case SyntaxKind.SelectBlock:
                case SyntaxKind.CaseBlock:
                case SyntaxKind.WhileBlock:
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Generates the comment template for the node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        protected virtual string GetCommentTemplateForNode(VisualBasicSyntaxNode node, string comment)
        {
            StringBuilder builder = new StringBuilder();
            // The template is built as a summary start line, a line holding the caret marker, and
            // a summary end line, each prefixed by the comment marker and a space. The tag shapes
            // come from the format strings in ParserConsts.
            builder.Append(comment + " " + string.Format(ParserConsts.XmlTag, "summary"));
            builder.Append("\r\n");
            builder.Append(comment + " " + SyntaxConsts.DefaultCaretSymbol);
            builder.Append("\r\n");
            builder.Append(comment + " " + string.Format(ParserConsts.XmlEndTag, "summary".ToLower()));
            // Parameters and returns entries are added only for method-like statements; type,
            // property and event declarations get the summary alone.
            if (node is MethodBaseSyntax)
            {
                var parameters = ((MethodBaseSyntax)node).ParameterList;
                if (parameters != null)
                {
                    var parametersList = parameters.Parameters;
                    foreach (var parameter in parametersList)
                    {
                        builder.Append("\r\n");
                        // One param line is added per declared parameter, in declaration order,
                        // with the identifier as the name attribute value.
                        builder.Append(comment + " " + string.Format(ParserConsts.XmlComplexTag, "param", "name", parameter.Identifier));
                    }
                }
                // The returns line requires the statement to sit in a method block, since the body
                // statements are read from the parent.
                if (node is MethodStatementSyntax && node.Parent is MethodBlockSyntax)
                {
                    var methodStatements = (node.Parent as MethodBlockSyntax).Statements;
                    foreach (var statement in methodStatements)
                    {
                        // Only the block's direct statements are checked, so a Return nested
                        // inside an If or loop does not add a returns line; the first direct
                        // Return adds exactly one.
                        if (statement is ReturnStatementSyntax)
                        {
                            builder.Append("\r\n");
                            builder.Append(comment + " " + string.Format(ParserConsts.XmlTag, "returns"));
                            builder.Append(string.Format(ParserConsts.XmlEndTag, "returns"));
                            break;
                        }
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Gets a value indicating whether this node representing a declaration that should be presented in a navigation bar.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool IsDeclarationNode(ref SyntaxNode node)
        {
            // Block and member kinds that count as declarations for navigation; for these the node
            // is returned unchanged.
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.EnumMemberDeclaration:
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.DelegateSubStatement:
                case SyntaxKind.DelegateFunctionStatement:
                case SyntaxKind.EventStatement:
                case SyntaxKind.PropertyStatement:
                case SyntaxKind.VariableDeclarator:
                    return true;
                // Method header statements and parameters also count without redirecting the node.
                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                case SyntaxKind.SubNewStatement:
                case SyntaxKind.Parameter:
                    return true;
                case SyntaxKind.StructureStatement:
                case SyntaxKind.InterfaceStatement:
                case SyntaxKind.ClassStatement:
                case SyntaxKind.EnumStatement:
                    // A type header statement is redirected to its enclosing block through the ref
                    // parameter, so the caller receives the ClassBlock rather than the
                    // ClassStatement.
                    if (node.Parent != null)
                    {
                        node = node.Parent;
                        return IsDeclarationNode(ref node);
                    }
                    return false;
                // A declared name inside a parameter is replaced by the parameter node itself.
                case SyntaxKind.ModifiedIdentifier:
                    if (node.Parent != null)
                    {
                        if (node.Parent.IsKind(SyntaxKind.Parameter))
                        {
                            node = node.Parent;
                            return true;
                        }
                        // For other parents the check uses a local copy, so the caller's node
                        // stays the identifier. Example: an identifier in a VariableDeclarator
                        // returns true and the node is not changed.
                        var parent = node.Parent;
                        return IsDeclarationNode(ref parent);
                    }
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Gets a name for a specific node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override string GetNodeName(SyntaxNode node)
        {
            // A name token from FindNameToken gives the plain declared name; for constructors it
            // is the New keyword.
            if (FindNameToken(node, out var token))
                return token.Text;
            // Without a name token the whole node text, trimmed, is used instead.
            return node.ToString().Trim();
        }

        /// <summary>
        /// Gets a value that determines whether code at this point in this langague should include snippet items.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        protected override bool HasSnippetMembers(string language)
        {
            // Snippet items are offered for every language string passed in.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this position can be used for code completion.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        protected override bool CanProvideCodeCompletion(SyntaxNode root, int position)
        {
            // Completion is suppressed inside comments, region directives and string literals.
            return !IsCommentArea(root, position) && !IsStringArea(root, position);
        }

        /// <summary>
        /// Gets the name to be displayed in intellise box for this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override string GetQuickInfoName(SyntaxNode node)
        {
            // When the node is the right-hand name of a member access, the whole access is named
            // instead. Example: hovering WriteLine in Console.WriteLine yields
            // "Console.WriteLine", because FindNameToken has no case for member access and the
            // trimmed node text is used.
            if (node.Parent is MemberAccessExpressionSyntax memberAccessExpression && memberAccessExpression.Name == node)
                return GetQuickInfoName(memberAccessExpression);
            return GetNodeName(node);
        }

        /// <summary>
        /// Gets the value of node is type statement.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool IsSyntaxBlockNode(SyntaxNode node)
        {
            // Kind list for type and statement blocks; unlike IsBlockNode it includes modules,
            // operators, SyncLock and With blocks.
            switch (node.Kind())
            {
                case SyntaxKind.NamespaceBlock:
                case SyntaxKind.ModuleBlock:
                case SyntaxKind.ClassBlock:
                case SyntaxKind.StructureBlock:
                case SyntaxKind.InterfaceBlock:
                case SyntaxKind.EnumBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.SubBlock:
                case SyntaxKind.ConstructorBlock:
                case SyntaxKind.OperatorBlock:
                case SyntaxKind.GetAccessorBlock:
                case SyntaxKind.SetAccessorBlock:
                case SyntaxKind.PropertyBlock:
                case SyntaxKind.EventBlock:
                case SyntaxKind.SyncLockBlock:
                case SyntaxKind.WithBlock:
                case SyntaxKind.WhileBlock:
                case SyntaxKind.SimpleDoLoopBlock:
                case SyntaxKind.DoWhileLoopBlock:
                case SyntaxKind.DoLoopWhileBlock:
                case SyntaxKind.DoLoopUntilBlock:
                case SyntaxKind.TryBlock:
                case SyntaxKind.MultiLineIfBlock:
                case SyntaxKind.ForBlock:
                case SyntaxKind.ForEachBlock:
                case SyntaxKind.SelectBlock:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the code completion window should try to be focused.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="selectedIndex"></param>
        /// <returns></returns>
        protected override ItemFocusMode CodeCompletionFocusMode(CompletionList data, int selectedIndex)
        {
            // A suggestion-mode item in the list takes priority over any selection.
            if (data.SuggestionModeItem != null)
                return ItemFocusMode.Suggestion;
            // A selected index of zero or more focuses the selection; a negative index falls back
            // to the last displayed item.
            return selectedIndex >= 0 ? ItemFocusMode.Selection : ItemFocusMode.LastDisplayed;
        }

        /// <summary>
        /// Returns true if we can add breakpoint at position.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="position"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="breakpointSpan"></param>
        /// <returns></returns>
        protected override bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken, out TextSpan breakpointSpan)
        {
            // Breakpoint placement is delegated entirely to VBStatements.
            return VBStatements.TryGetBreakpointSpan(tree, position, cancellationToken, out breakpointSpan);
        }

        internal static bool HasLineBreakAfter(SyntaxToken token)
        {
            // Only trailing trivia is checked; a CR or LF anywhere in it counts as a line break
            // after the token.
            if (token.HasTrailingTrivia)
            {
                var trailingText = token.TrailingTrivia.ToString();
                return trailingText.Contains("\r") || trailingText.Contains("\n");
            }
            return false;
        }

        /// <summary>
        /// Provide corrections for case of keyword and identifiers.
        /// </summary>
        public class CaseCorrection : VisualBasicSyntaxRewriter
        {
            /// <summary>
            /// The span limits which tokens are rewritten; the model resolves identifiers to their
            /// declared symbols.
            /// </summary>
            private TextSpan span;
            private SemanticModel model;
            /// <summary>
            /// Structured trivia is not visited, so tokens inside documentation comments are never
            /// case-corrected.
            /// </summary>
            public CaseCorrection(SemanticModel model, TextSpan span)
                : base(visitIntoStructuredTrivia: false)
            {
                this.model = model;
                this.span = span;
            }

            public override SyntaxToken VisitToken(SyntaxToken token)
            {
                // Tokens outside the requested span are passed to the base unchanged; Roslyn's
                // IntersectsWith also counts a span that only touches the range at one end.
                if (token.Span.IntersectsWith(this.span))
                {
                    // Reserved and contextual keywords are corrected against their canonical
                    // spelling; identifiers are corrected against the resolved symbol's name.
                    if (SyntaxFacts.IsKeywordKind(token.Kind()) || SyntaxFacts.IsContextualKeyword(token.Kind()))
                        return VisitKeyword(token);
                    else if (token.IsKind(SyntaxKind.IdentifierToken))
                        return VisitIdentifier(token);
                }
                return base.VisitToken(token);
            }

            private SyntaxToken VisitIdentifier(SyntaxToken token)
            {
                // Reads the static switch, so the setting applies to every repository instance at
                // once.
                if (!CorrectIdentifiersCase)
                    return token;
                // Missing tokens from incomplete code have no text to correct.
                if (token.IsMissing)
                    return token;
                // Symbol information is requested for the token's parent node, which is the name
                // expression or declaration that holds the identifier; symbols is null only when
                // no model was supplied.
                var symbols = this.model?.GetSymbolInfo(token.Parent);

                if (symbols == null)
                    return token;
                // An unresolved or ambiguous name has no single symbol, so the name is null and
                // the token is kept.
                var name = symbols?.Symbol?.Name;

                if (!string.IsNullOrWhiteSpace(name))
                {
                    var text = token.ToString();
                    // Rewrites only when the names differ in case alone. Example: "console"
                    // resolving to Console becomes "Console" with the original trivia; a name that
                    // differs in letters, not just case, is left as typed.
                    if (name != text && name.Equals(text, StringComparison.OrdinalIgnoreCase))
                        return SyntaxFactory.Identifier(token.LeadingTrivia, name, token.TrailingTrivia);
                }
                return token;
            }

            private SyntaxToken VisitKeyword(SyntaxToken token)
            {
                // Keyword correction has its own static switch, separate from identifier
                // correction.
                if (!CorrectKeywordsCase)
                    return token;

                if (token.IsMissing)
                    return token;
                var text = token.ToString();
                // The canonical text for the token's kind is fetched from the VB syntax facts.
                var keywordText = SyntaxFacts.GetText(token.Kind());
                // Example: "dim" becomes "Dim", keeping leading and trailing trivia; a token
                // already spelled canonically is returned as is.
                if (!string.IsNullOrWhiteSpace(keywordText) && text != keywordText)
                    return SyntaxFactory.Token(token.LeadingTrivia, token.Kind(), token.TrailingTrivia, keywordText);
                return token;
            }
        }

        /// <summary>
        /// First line from trivia comment.
        /// </summary>
        /// <param name="trivia"></param>
        /// <returns></returns>
        private string GetFirstLineComment(SyntaxTrivia trivia)
        {
            // The full trivia text is split on CR and LF, and only the first piece is used as the
            // outline text.
            var lines = trivia.ToFullString().Split('\r', '\n');
            if (lines.Length > 0)
                return LimitCommentText(lines[0] + " ...");
            return "...";
        }

        private string GetCommentSummary(SyntaxTrivia trivia)
        {
            // With summary display turned off, documentation comments outline as plain "...".
            if (!SyntaxConsts.DisplaySummaryForCommentOutline)
                return "...";
            var lines = trivia.ToFullString().Split('\r', '\n');
            var save = false;
            // Lines are scanned until one contains the summary start tag; the first non-blank line
            // after it is used, and text on the tag line itself is not.
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (save)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Leading comment markers and tag text are trimmed and the result is
                        // prefixed with a fixed summary label. Example: a line reading "''' Loads
                        // data." after the tag line gives "''' <summary> Loads data.".
                        var text = string.Format("''' <summary> {0}", line.Trim().TrimStart("'''").Trim().TrimStart("</summary>"));
                        return LimitCommentText(text);
                    }
                }
                else if (line.Contains("<summary>"))
                {
                    save = true;
                }
            }
            // Reached when no summary tag exists or only blank lines follow it.
            return "...";
        }

        /// <summary>
        /// Cuts comment text beginning with the max length of the available space for this text.
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private string LimitCommentText(string comment)
        {
            // Trimmed first, so surrounding spaces do not count toward the limit. Example with a
            // limit of 10: "Loads all records" is cut to "Loads all " and trimmed, giving "Loads
            // all...".
            var result = comment.Trim();
            if (result.Length > SyntaxConsts.MaxTriviaCommentLength)
                return result.Substring(0, SyntaxConsts.MaxTriviaCommentLength).Trim() + "...";
            return result;
        }

        /// <summary>
        /// Verify whethe the current position is a comment position.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private bool IsCommentArea(SyntaxNode root, int position)
        {
            // FindTrivia returns the trivia at the position, so a position inside a comment or
            // region directive is caught directly.
            var trivia = root.FindTrivia(position);
            if (trivia.IsKind(SyntaxKind.CommentTrivia) ||
                trivia.IsKind(SyntaxKind.RegionDirectiveTrivia) ||
                trivia.IsKind(SyntaxKind.EndRegionDirectiveTrivia) ||
                trivia.IsKind(SyntaxKind.DocumentationCommentTrivia))
                return true;
            else
            {
                var result = false;
                // Otherwise the leading trivia before the found trivia is scanned in order. The
                // most recent comment sets the result to true and a later end of line resets it,
                // so only a comment earlier on the same line counts.
                foreach (var item in trivia.Token.LeadingTrivia.Where(t => t.SpanStart < trivia.SpanStart))
                {
                    switch (item.Kind())
                    {
                        case SyntaxKind.EndOfLineTrivia:
                            result = false;
                            break;
                        case SyntaxKind.DocumentationCommentTrivia:
                        case SyntaxKind.CommentTrivia:
                        case SyntaxKind.DocumentationCommentExteriorTrivia:
                            result = true;
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Verify whethe the current position is a string position.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private bool IsStringArea(SyntaxNode root, int position)
        {
            // Only a position inside a string literal token counts; an interpolated string is not
            // tested here.
            var token = root.FindToken(position);
            return token.IsKind(SyntaxKind.StringLiteralToken);

        }

        private bool IsXmlCommentArea(SyntaxTrivia trivia)
        {
            if (trivia.IsKind(SyntaxKind.DocumentationCommentTrivia))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Search name token for node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="token"></param>
        private bool FindNameToken(SyntaxNode node, out SyntaxToken token)
        {
            // Returns false with a default token when no name token is found.
            var result = false;
            token = default(SyntaxToken);
            switch (node.Kind())
            {
                // Block kinds recurse into their header statement, which holds the identifier.
                case SyntaxKind.ClassBlock:
                    foreach (var child in node.ChildNodes())
                    {
                        if (child.IsKind(SyntaxKind.ClassStatement))
                        {
                            result = FindNameToken(child, out token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.EnumBlock:
                    foreach (var child in node.ChildNodes())
                    {
                        if (child.IsKind(SyntaxKind.EnumStatement))
                        {
                            result = FindNameToken(child, out token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.InterfaceBlock:
                    foreach (var child in node.ChildNodes())
                    {
                        if (child.IsKind(SyntaxKind.InterfaceStatement))
                        {
                            result = FindNameToken(child, out token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.StructureBlock:
                    foreach (var child in node.ChildNodes())
                    {
                        if (child.IsKind(SyntaxKind.StructureStatement))
                        {
                            result = FindNameToken(child, out token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.PropertyBlock:
                    foreach (var child in node.ChildNodes())
                    {
                        if (child.IsKind(SyntaxKind.PropertyStatement))
                        {
                            result = FindNameToken(child, out token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.SubBlock:
                case SyntaxKind.FunctionBlock:
                case SyntaxKind.ConstructorBlock:
                    // This loop does not stop at the first match; a method block has one header
                    // statement, so the result comes from that statement.
                    foreach (var child in node.ChildNodes())
                    {
                        var childKind = child.Kind();
                        switch (childKind)
                        {
                            case SyntaxKind.SubStatement:
                            case SyntaxKind.FunctionStatement:
                            case SyntaxKind.SubNewStatement:
                                result = FindNameToken(child, out token);
                                break;
                        }
                    }
                    break;
                // Variable declarators and parameters take their name from the ModifiedIdentifier
                // child.
                case SyntaxKind.VariableDeclarator:
                case SyntaxKind.Parameter:
                    foreach (var child in node.ChildNodes())
                    {
                        if (child.IsKind(SyntaxKind.ModifiedIdentifier))
                        {
                            result = FindNameToken(child, out token);
                            break;
                        }
                    }
                    break;
                case SyntaxKind.StructureStatement:
                case SyntaxKind.InterfaceStatement:
                case SyntaxKind.ClassStatement:
                case SyntaxKind.EnumStatement:
                case SyntaxKind.SubStatement:
                case SyntaxKind.FunctionStatement:
                case SyntaxKind.DelegateSubStatement:
                case SyntaxKind.DelegateFunctionStatement:
                case SyntaxKind.EventStatement:
                case SyntaxKind.PropertyStatement:
                case SyntaxKind.ModifiedIdentifier:
                    // For statements and modified identifiers, the first identifier token among
                    // the direct child tokens is the declared name.
                    foreach (var child in node.ChildTokens())
                    {
                        if (child.RawKind == (int)SyntaxKind.IdentifierToken)
                        {
                            result = true;
                            token = child;
                            break;
                        }
                    }
                    break;
                case SyntaxKind.SubNewStatement:
                    // Constructors have no identifier token, so the New keyword is returned as
                    // their name token.
                    foreach (var child in node.ChildTokens())
                    {
                        if (child.RawKind == (int)SyntaxKind.NewKeyword)
                        {
                            result = true;
                            token = child;
                            break;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Tries to get a node at the specified position that is incomplete.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private SyntaxNode GetIncompleteNode(Point position)
        {
            // Starts at the node under the editor point and climbs toward the root.
            SyntaxNode node = GetNodeAt(position);
            while (node != null)
            {
                // ContainsDiagnostics covers the whole subtree, so the deepest enclosing node that
                // has any problem is returned; null means the file has no diagnostic on this path.
                if (node.ContainsDiagnostics)
                {
                    return node;
                }
                node = node.Parent;
            }
            return null;
        }

        private bool GetCode(Diagnostic diagnostic, out string code)
        {
            code = String.Empty;
            // Each recognised diagnostic id maps to the closing text that is appended; any unknown
            // id leaves the code empty and the method returns false.
            switch (diagnostic.Id)
            {
                case "BC30026":
                    code += @"End Sub";
                    break;
                case "BC30027":
                    code += @"End Function";
                    break;

                case "BC30081":
                    // The text covered by the diagnostic is extracted to check whether the If
                    // header already contains Then.
                    var text = diagnostic.Location.SourceTree.GetText();
                    text = text.GetSubText(diagnostic.Location.SourceSpan);
                    // The check is case-insensitive and word-bounded, so "then", "Then" and "THEN"
                    // all match, but an identifier such as "thenValue" does not.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(text.ToString(), @"\bthen\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        // Without Then, the method returns at once with Then, a blank line and End
                        // If; this text is not prefixed with the blank lines added below.
                        code = " Then\r\n\r\nEnd If";
                        return true;
                    }
                    else
                    {
                        code += @"End If";
                    }
                    break;
                case "BC30082":
                    code += @"End While";
                    break;
                case "BC30083":
                    code += @"Loop";
                    break;
                case "BC30084":
                    code += @"Next";
                    break;
                case "BC30095":
                    code += @"End Select";
                    break;
                case "BC30185":
                    code += @"End Enum";
                    break;
                case "BC30624":
                    code += @"End Structure";
                    break;
                case "BC30253":
                    code += @"End Interface";
                    break;
                case "BC30384":
                    code += @"End Try";
                    break;
                case "BC30481":
                    code += @"End Class";
                    break;
                case "BC30626":
                    code += @"End Namespace";
                    break;
                case "BC30631":
                    code += @"End Get";
                    break;
                case "BC30633":
                    code += @"End Set";
                    break;
                case "BC36008":
                    code += @"End Using";
                    break;
            }
            // Every other non-empty result gets two line breaks in front. Example: "End Sub"
            // becomes CR LF CR LF "End Sub", which leaves an empty line between the header and the
            // closing statement.
            code = (code != string.Empty) ? "\r\n\r\n" + code : code;
            // True only when closing text was produced.
            return (code != string.Empty);
        }
    }
}
