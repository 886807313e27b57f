/*
 * Provides C# editor support on top of a Roslyn-based repository base class: outlining regions for
 * syntax nodes and comment trivia, structure guide lines, snippet placeholder expansion, and
 * specialised completions for brace pairing, XML documentation templates and event handler stubs.
 * CodeCompletionAsync is the entry point for completion. It gives CompleteComment, CompleteBrace
 * or CompleteSpecialListMembers the first chance, depending on the completion type, and falls back
 * to the base implementation when none of them handles the request. The event-handler path chains
 * IsEventAssignment, FindUniqueSymbolNameAndPos and GetMethodTemplateForEvent, then wires
 * SpecialMembers_ClosePopup so the generated method is inserted when the popup is accepted. Syntax
 * trees, source text and semantic models are always obtained fresh through base helpers such as
 * GetModel, GetDocumentTextAndTree and FindTokenAt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using System.Threading;
using Veldevik.Common;
using System.Threading.Tasks;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents class for navigating C# code and for providing of
    /// code completion list for C# language.
    /// </summary>
    public class CsRepository : RoslynRepository
    {
        private readonly IRoslynSolution roslynSolution;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsRepository"/> class.
        /// </summary>
        /// <param name="owner">Owner of this class.</param>
        /// <param name="roslynSolution"><see cref="IRoslynSolution"/> that allow manages a project in a
        /// Roslyn workspace.</param>
        /// <param name="caseSensitive">If <b>true</b> parser provider will be case sensitive.</param>
        public CsRepository(
            ISyntaxParser owner,
            IRoslynSolution roslynSolution,
            bool caseSensitive)
            : base(owner, roslynSolution, caseSensitive)
        {
            this.roslynSolution = roslynSolution;
        }

        /// <inheritdoc/>
        public override bool IsCollapsible(
            SyntaxNode node,
            out string outlineText,
            out TextSpan span,
            bool checkStatements)
        {
            // The result is built in two steps. The switch picks outlineSpan, the part of the
            // header that stays visible when collapsed, and decides whether the kind is
            // collapsible. The shared step at the end then moves the start of span to just after
            // outlineSpan. Kinds not listed in the switch are never collapsible.
            outlineText = "...";  // What to show when outline is collapsed
            // Starts as the whole node; only the IfStatement case shortens it before the final
            // trimming.
            span = node.Span; // node to be collapsed

            bool ret = false;
            // The zero-length span at offset 0 acts as a "no header found" marker; the final
            // trimming is skipped while it is still in place.
            var outlineSpan = new TextSpan(0, 0);
            switch (node.Kind())
            {
            // For a class the visible header runs through the base list when there is one, so
            // "class A : B" stays visible and the collapsed region starts right after "B".
            case SyntaxKind.ClassDeclaration:
                var cl = (ClassDeclarationSyntax)node;
                outlineSpan = cl.Identifier.Span;
                if (cl.BaseList != null)
                    outlineSpan = cl.BaseList.Span;
                ret = true;
                break;
            case SyntaxKind.StructDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.EnumDeclaration:
            if (node is BaseListSyntax)
                {
                var ds = (BaseListSyntax)node;
                outlineSpan = ds.Types.Span;
                ret = true;
                }
            else
                {
                // Struct, interface and enum declarations use the same rule as classes: the header
                // ends at the identifier, or at the base list when one is present.
                var dl = (BaseTypeDeclarationSyntax)node;
                outlineSpan = dl.Identifier.Span;
                if (dl.BaseList != null)
                    outlineSpan = dl.BaseList.Span;
                ret = true;
                }

            break;

            // Statement kinds keep only their keyword visible, and they are collapsible only when
            // the caller passes checkStatements, so statement outlining can be switched off
            // without affecting declarations.
            case SyntaxKind.DoStatement:
                var doStatement = (DoStatementSyntax)node;
                outlineSpan = doStatement.DoKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.ForStatement:
                var forStatement = (ForStatementSyntax)node;
                outlineSpan = forStatement.ForKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.ForEachStatement:
                var forEachStatement = (ForEachStatementSyntax)node;
                outlineSpan = forEachStatement.ForEachKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.LockStatement:
                var lockStatement = (LockStatementSyntax)node;
                outlineSpan = lockStatement.LockKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.UsingStatement:
                var usingStatement = (UsingStatementSyntax)node;
                outlineSpan = usingStatement.UsingKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.SwitchStatement:
                var switchStatement = (SwitchStatementSyntax)node;
                outlineSpan = switchStatement.SwitchKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.TryStatement:
                var tryStatement = (TryStatementSyntax)node;
                outlineSpan = tryStatement.TryKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.WhileStatement:
                var whileStatement = (WhileStatementSyntax)node;
                outlineSpan = whileStatement.WhileKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.IfStatement:
                var ifStatement = (IfStatementSyntax)node;
                // The header extends to the closing parenthesis of the condition, so "if (x > 0)"
                // stays visible; in incomplete code where ')' is missing, it falls back to the
                // 'if' keyword.
                if (!ifStatement.CloseParenToken.IsMissing)
                    outlineSpan = ifStatement.CloseParenToken.Span;
                else
                    outlineSpan = ifStatement.IfKeyword.Span;
                // When an else clause follows, the region is cut back to end at the end of the
                // then-statement. For example, an if spanning 10..80 with its statement ending at
                // 50 becomes 10..50, leaving the else clause to be outlined on its own by the
                // ElseClause case.
                if (ifStatement.Else != null)
                {
                    if (!ifStatement.Statement.IsMissing)
                    {
                    span = new TextSpan(
                            span.Start,
                            ifStatement.Statement.Span.End - span.Start)
                            ;
                    }
                }

                ret = checkStatements;
                break;
            case SyntaxKind.ElseClause:
                var elseClause = (ElseClauseSyntax)node;
                // An "else if" is not outlined as an else clause; the nested if statement gets its
                // own region through the IfStatement case, so the same text is not folded twice.
                if (elseClause.Statement.Kind() == SyntaxKind.IfStatement)
                    return false;
                outlineSpan = elseClause.ElseKeyword.Span;
                ret = checkStatements;
                break;
            case SyntaxKind.NamespaceDeclaration:
                var ns = (NamespaceDeclarationSyntax)node;
                outlineSpan = ns.Name.Span;
                ret = true;
                break;
            // A base list computes a header but returns false, so it never forms a region of its
            // own and the trimming step is skipped.
            case SyntaxKind.BaseList:
                var bs = (BaseListSyntax)node;
                outlineSpan = bs.Types.Span;
                ret = false;
                break;
            // Method-like members keep everything through the parameter list visible, so the
            // region starts right after ')' and covers any constraint clauses as well as the body.
            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.DestructorDeclaration:
            case SyntaxKind.ConstructorDeclaration:
                var ms = (BaseMethodDeclarationSyntax)node;
                outlineSpan = ms.ParameterList.Span;
                ret = true;
                break;
            case SyntaxKind.LocalFunctionStatement:
                var ls = (LocalFunctionStatementSyntax)node;
                outlineSpan = ls.ParameterList.Span;
                ret = true;
                break;
            case SyntaxKind.PropertyDeclaration:
                var pr = (PropertyDeclarationSyntax)node;
                outlineSpan = pr.Identifier.Span;
                ret = true;
                break;
            // An indexer header ends at 'this', or at its bracketed parameter list when there is
            // one.
            case SyntaxKind.IndexerDeclaration:
                var indexer = (IndexerDeclarationSyntax)node;
                outlineSpan = indexer.ThisKeyword.Span;
                if (indexer.ParameterList != null)
                    outlineSpan = indexer.ParameterList.Span;
                ret = true;
                break;
            case SyntaxKind.EventDeclaration:
                var ev = (EventDeclarationSyntax)node;
                outlineSpan = ev.Identifier.Span;
                ret = true;
                break;
            case SyntaxKind.GetAccessorDeclaration:
            case SyntaxKind.SetAccessorDeclaration:
            case SyntaxKind.AddAccessorDeclaration:
            case SyntaxKind.RemoveAccessorDeclaration:
                if (node is ParameterListSyntax)
                {
                    var ps = (ParameterListSyntax)node;
                    outlineSpan = ps.Span;
                }
                else
                {
                    // Accessors keep only their keyword ('get', 'set', 'add' or 'remove') visible.
                    var acs = (AccessorDeclarationSyntax)node;
                    outlineSpan = acs.Keyword.Span;
                }

                ret = true;
                break;
            default:
                return false;
            }

            // The span start becomes the end of the header and the length shrinks by the same
            // amount, so the region end does not move. For example, a class spanning 100..200 with
            // identifier at 106..111 gives start 111 and length 100 - (111 - 100) = 89, ending at
            // 200.
            if (ret && (outlineSpan.Start != 0 || outlineSpan.Length != 0))
                span = new TextSpan(
                    outlineSpan.Start + outlineSpan.Length,
                    span.Length - ((outlineSpan.Start + outlineSpan.Length) - span.Start))
                    ;
            return ret;
        }

        /// <inheritdoc/>
        public override bool IsCollapsible(
            IEnumerable<SyntaxTrivia> triviaList,
            out string outlineText,
            out TextSpan span)
        {
            outlineText = "...";  // What to show when outline is collapsed
            bool ret = false;
            span = new TextSpan(0, 0);
            // The -1 values mark "no comment seen yet"; start and end then widen to cover all
            // matching trivia, including whatever non-comment trivia lies between them.
            int start = -1;
            int end = -1;
            foreach (var trivia in triviaList)
            {
                switch (trivia.Kind())
                {
                default:
                    break;
                case SyntaxKind.SingleLineDocumentationCommentTrivia:
                case SyntaxKind.MultiLineDocumentationCommentTrivia:
                case SyntaxKind.MultiLineCommentTrivia:
                    outlineText = trivia.IsKind(SyntaxKind.MultiLineCommentTrivia)
                        ? GetFirstLineComment(trivia)
                        : GetCommentSummary(trivia);

                    ret = true;
                    start = start == -1 ? trivia.FullSpan.Start
                        : Math.Min(start, trivia.FullSpan.Start);
                    end = end == -1 ? trivia.FullSpan.End
                        : Math.Max(end, trivia.FullSpan.End);
                    break;
                }
            }

            if (ret)
            {
                // Example: a doc comment at 40..90 and a block comment at 95..120 give a span of
                // 40..120, showing the first line of the block comment as its text.
                span = new TextSpan(
                    start, end - start);
            }

            return ret;
        }

        /// <inheritdoc/>
        public override bool IsStructureGuideNode(SyntaxNode node, out TextSpan span)
        {
            // A guide line is reported only when both braces of the relevant block are present, so
            // incomplete code draws no guides. Declarations are gated by
            // ParserConsts.DeclarationGuideLines and statements by
            // ParserConsts.StatementsGuideLines; span defaults to the whole node.
            span = node.Span;
            switch (node.Kind())
            {
            case SyntaxKind.ClassDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                ClassDeclarationSyntax classNode = node as ClassDeclarationSyntax;
                return classNode != null && !classNode.OpenBraceToken.IsMissing &&
                    !classNode.CloseBraceToken.IsMissing;

            case SyntaxKind.StructDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                StructDeclarationSyntax structNode = node as StructDeclarationSyntax;
                return structNode != null && !structNode.OpenBraceToken.IsMissing &&
                    !structNode.CloseBraceToken.IsMissing;

            case SyntaxKind.InterfaceDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                InterfaceDeclarationSyntax interfaceNode = node as InterfaceDeclarationSyntax;
                return interfaceNode != null && !interfaceNode.OpenBraceToken.IsMissing &&
                    !interfaceNode.CloseBraceToken.IsMissing;

            // Local functions are not gated by the declaration setting. An expression-bodied local
            // function has no Body, so it gets no guide.
            case SyntaxKind.LocalFunctionStatement:
                var ls = (LocalFunctionStatementSyntax)node;
                BlockSyntax lb = ls?.Body;
                return lb != null && !lb.IsMissing && !lb.OpenBraceToken.IsMissing &&
                    !lb.CloseBraceToken.IsMissing;
            case SyntaxKind.EnumDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                EnumDeclarationSyntax enumNode = node as EnumDeclarationSyntax;
                return enumNode != null && !enumNode.OpenBraceToken.IsMissing &&
                    !enumNode.CloseBraceToken.IsMissing;

            case SyntaxKind.NamespaceDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                NamespaceDeclarationSyntax namespaceNode = node as NamespaceDeclarationSyntax;
                return namespaceNode != null && !namespaceNode.OpenBraceToken.IsMissing &&
                    !namespaceNode.CloseBraceToken.IsMissing;

            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.DestructorDeclaration:
            case SyntaxKind.ConstructorDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                BaseMethodDeclarationSyntax methodNode = node as BaseMethodDeclarationSyntax;
                // Expression-bodied methods and constructors have a null Body and therefore get no
                // guide.
                return methodNode != null && methodNode.Body != null &&
                    !methodNode.Body.OpenBraceToken.IsMissing &&
                    !methodNode.Body.CloseBraceToken.IsMissing;

            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.EventDeclaration:
            case SyntaxKind.IndexerDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                BasePropertyDeclarationSyntax property = node as BasePropertyDeclarationSyntax;
                // Expression-bodied properties and indexers have no accessor list and get no
                // guide; a property written as "{ get; set; }" has braces and does.
                return property != null && property.AccessorList != null &&
                    !property.AccessorList.OpenBraceToken.IsMissing &&
                    !property.AccessorList.CloseBraceToken.IsMissing;

            case SyntaxKind.GetAccessorDeclaration:
            case SyntaxKind.SetAccessorDeclaration:
            case SyntaxKind.AddAccessorDeclaration:
            case SyntaxKind.RemoveAccessorDeclaration:
                if (!ParserConsts.DeclarationGuideLines)
                    return false;
                var accessor = node as AccessorDeclarationSyntax;
                return accessor != null && accessor.Body != null &&
                    !accessor.Body.OpenBraceToken.IsMissing &&
                    !accessor.Body.CloseBraceToken.IsMissing;

            case SyntaxKind.DoStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                DoStatementSyntax doStatement = node as DoStatementSyntax;
                BlockSyntax doStatementBlock =
                    (doStatement?.Statement) as BlockSyntax;
                // The span is clipped to the end of the loop block, which leaves out the trailing
                // "while (...);" of the do statement.
                if (doStatementBlock != null)
                    span = new TextSpan(span.Start, doStatementBlock.Span.End - span.Start);
                return doStatementBlock != null && !doStatementBlock.OpenBraceToken.IsMissing &&
                    !doStatementBlock.CloseBraceToken.IsMissing;

            case SyntaxKind.ForStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                ForStatementSyntax forStatement = node as ForStatementSyntax;
                BlockSyntax forStatementBlock =
                    (forStatement?.Statement) as BlockSyntax;
                return forStatementBlock != null && !forStatementBlock.OpenBraceToken.IsMissing &&
                    !forStatementBlock.CloseBraceToken.IsMissing;
            case SyntaxKind.ForEachStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                ForEachStatementSyntax forEachStatement = node as ForEachStatementSyntax;
                BlockSyntax forEachStatementBlock =
                    forEachStatement?.Statement as BlockSyntax;
                return forEachStatementBlock != null && !forEachStatementBlock.OpenBraceToken.IsMissing &&
                    !forEachStatementBlock.CloseBraceToken.IsMissing;
            case SyntaxKind.SwitchStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                SwitchStatementSyntax switchStatement = node as SwitchStatementSyntax;
                return switchStatement != null && !switchStatement.OpenBraceToken.IsMissing &&
                    !switchStatement.CloseBraceToken.IsMissing;

            case SyntaxKind.TryStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                TryStatementSyntax tryStatement = node as TryStatementSyntax;
                // Only the try block is covered; catch and finally clauses get their own guides
                // through their separate cases.
                if (tryStatement != null)
                    span = tryStatement.Block.Span;
                return tryStatement != null && tryStatement.Block != null &&
                    !tryStatement.Block.OpenBraceToken.IsMissing &&
                    !tryStatement.Block.CloseBraceToken.IsMissing;

            case SyntaxKind.CatchClause:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                CatchClauseSyntax catchClause = node as CatchClauseSyntax;
                return catchClause != null && catchClause.Block != null &&
                    !catchClause.Block.OpenBraceToken.IsMissing &&
                    !catchClause.Block.CloseBraceToken.IsMissing;

            case SyntaxKind.FinallyClause:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                FinallyClauseSyntax finallyClause = node as FinallyClauseSyntax;
                return finallyClause != null && finallyClause.Block != null &&
                    !finallyClause.Block.OpenBraceToken.IsMissing &&
                    !finallyClause.Block.CloseBraceToken.IsMissing;

            case SyntaxKind.WhileStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                WhileStatementSyntax whileStatement = node as WhileStatementSyntax;
                BlockSyntax whileStatementBlock =
                    (whileStatement?.Statement) as BlockSyntax;
                return whileStatementBlock != null && !whileStatementBlock.OpenBraceToken.IsMissing &&
                    !whileStatementBlock.CloseBraceToken.IsMissing;

            case SyntaxKind.IfStatement:
                if (!ParserConsts.StatementsGuideLines)
                    return false;
                // An if that sits directly inside an else clause ("else if") gets no guide of its
                // own.
                var elseCl = node.Parent as ElseClauseSyntax;
                if (elseCl != null)
                    return false;
                var ifStatement = node as IfStatementSyntax;
                BlockSyntax ifStatementBlock =
                    (ifStatement?.Statement) as BlockSyntax;
                return ifStatementBlock != null && !ifStatementBlock.OpenBraceToken.IsMissing &&
                    !ifStatementBlock.CloseBraceToken.IsMissing;
            }

            // Any kind not listed above never gets a guide line.
            return false;
        }

        /// <inheritdoc/>
        public override string GetXmlComment()
        {
            // CompleteComment uses this prefix both to detect the documentation trigger and to
            // build the template; an empty prefix disables that completion.
            return "///";
        }

        /// <inheritdoc/>
        public override bool ProcessSnippetBody(string text, Point position, out string code)
        {
            // Two placeholder texts are handled. "classname" expands to the name of the enclosing
            // type. An empty text expands to a full set of enum cases inside a switch. Any other
            // text returns false and leaves code empty.
            code = string.Empty;
            if (text == "classname")
            {
                if (!GetModel(out var model, out var tree))
                    return false;
                if (FindTokenAt(tree, position, out var tok, out var pos))
                {
                    var node = tok.Parent;
                    var declNode = FindContainingDeclaration(node);
                    if (declNode != null)
                    {
                        // FindContainingDeclaration returns only class, struct or interface nodes,
                        // so the cast to TypeDeclarationSyntax yields the type's identifier.
                        var declText = (declNode as TypeDeclarationSyntax)?.Identifier.Text;
                        if (declText != null)
                        {
                            code = declText;
                            return true;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(text))
            {
                if (!GetModel(out var model, out var tree))
                    return false;
                // The lookup is one column left of the cursor, clamped at column 0, so it finds
                // the token just before the caret.
                if (FindNodeAt(tree, new Point(Math.Max(position.X - 1, 0), position.Y),
                    out var node, out var pos))
                {
                    var sym = FindDeclaration(model, node, true, -1) as ILocalSymbol;
                    // Cases are generated only when the node resolves to a local variable and is
                    // the direct child of a switch statement, that is, the switch's own
                    // expression.
                    if (sym != null && node.Parent.IsKind(SyntaxKind.SwitchStatement))
                    {
                        var typeSym = sym.Type as INamedTypeSymbol;
                        if (typeSym != null && typeSym.TypeKind == TypeKind.Enum)
                        {
                            // The enum type is printed in its shortest form valid at pos, so case
                            // labels read "Color.Red" rather than a fully qualified name.
                            var symTypeName = typeSym.ToMinimalDisplayString(model, pos);
                            foreach (var m in typeSym.MemberNames)
                            {
                                // Member names beginning with '.' or ending with '_' are left out
                                // of the generated cases. For enum Color { Red, Green }, the
                                // result is "case Color.Red: \r\nbreak;\r\ncase Color.Green:
                                // \r\nbreak;\r\ndefault:\r\nbreak;".
                                if (m.StartsWith("."))
                                    continue;
                                if (m.EndsWith("_"))
                                    continue;
                                code += string.Format("case {0}.{1}: \r\nbreak;\r\n", symTypeName, m);
                            }

                            // The default label is added only when at least one case was produced;
                            // an enum with no usable members still returns true, with empty code.
                            if (code != string.Empty)
                                code += "default:\r\nbreak;";
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public override async Task CodeCompletionAsync(Point position, CodeCompletionArgs e,
            CancellationToken ct)
        {
            // Each specialised handler is tried only for its own completion types. Returning true
            // from a handler ends the request; otherwise control falls through to the base
            // completion, which also handles every other type.
            switch (e.CompletionType)
            {
            case CodeCompletionType.XmlCommentBegin:
            case CodeCompletionType.XmlComment:
                if (CompleteComment(position, e))
                    return;
                break;
            case CodeCompletionType.OpenPair:
            case CodeCompletionType.ExtendedListMembers:
                if (CompleteBrace(position, e))
                    return;
                break;
            case CodeCompletionType.ListMember:
            case CodeCompletionType.ListMembersNonDot:
                if (CompleteSpecialListMembers(position, e))
                    return;
                break;
            }

            await base.CodeCompletionAsync(position, e, ct);
        }

        /// <inheritdoc/>
        protected override bool IsValidReferenceToken(SyntaxToken token)
        {
            // Keywords are rejected as reference tokens, except predefined type keywords such as
            // 'int' or 'string'.
            return !SyntaxFacts.IsKeywordKind(token.Kind()) || SyntaxFacts.IsPredefinedType(token.Kind());
        }

        /// <inheritdoc/>
        protected override SyntaxNode GetDeclarationNode(SyntaxNode node, int pos)
        {
            // When the node is the type name in "new Foo(...)", the whole object creation
            // expression is returned to the caller instead of the bare type name.
            var typeNode = node.Parent as ObjectCreationExpressionSyntax;
            if (typeNode != null && typeNode.Type == node) return typeNode;
            return node;
        }

        /// <summary>
        /// Completes brace when user typed open brace by the user.
        /// </summary>
        /// <param name="position">Position of the cursor.</param>
        /// <param name="e"><see cref="CodeCompletionArgs"/> arguments.</param>
        /// <returns><b>true</b> if this method handled completion; otherwise, <b>false</b>.</returns>
        protected virtual bool CompleteBrace(Point position, CodeCompletionArgs e)
        {
            Document doc;
            SyntaxTree tree;
            SourceText text;
            if (!GetDocumentTextAndTree(out doc, out text, out tree))
                return false;
            // The position one column left of the cursor is the character just typed, clamped at
            // column 0.
            int pos = GetPosFromPosition(text,
                new Point(Math.Max(position.X - 1, 0), position.Y));
            SyntaxNode root = tree.GetRoot();
            SyntaxToken token = root.FindToken(pos);

            string brace = string.Empty;

            // An opening brace that belongs to an interpolation inside an interpolated string is
            // excluded from pairing.
            if (token.IsKind(SyntaxKind.OpenBraceToken) &&
                !token.Parent.IsKind(SyntaxKind.Interpolation))
            {
                SyntaxToken nextToken = token.GetNextToken(false, false, false, false);
                // The closing character is added when the next token is not already the matching
                // closer, or when a line break follows the opener. For example, typing "{" right
                // before an existing "}" on the same line inserts nothing. The inserted text
                // carries the caret marker so the caret lands between the pair.
                if (!nextToken.IsKind(SyntaxKind.CloseBraceToken) ||
                    CsRepository.HasTextAfterToken(token))
                    brace = " " + SyntaxConsts.DefaultCaretAndSelectSymbol + "}";
            }
            else if (token.IsKind(SyntaxKind.OpenBracketToken))
            {
                SyntaxToken nextToken = token.GetNextToken(false, false, false, false);
                if (!nextToken.IsKind(SyntaxKind.CloseBracketToken) ||
                    CsRepository.HasTextAfterToken(token))
                    brace = SyntaxConsts.DefaultCaretAndSelectSymbol + "]";
            }
            else if (token.IsKind(SyntaxKind.OpenParenToken))
            {
                SyntaxToken nextToken = token.GetNextToken(false, false, false, false);
                if (!nextToken.IsKind(SyntaxKind.CloseParenToken) ||
                    CsRepository.HasTextAfterToken(token))
                    brace = SyntaxConsts.DefaultCaretAndSelectSymbol + ")";
            }
            else if (token.IsKind(SyntaxKind.StringLiteralToken))
            {
                // The quote is paired only when the caret is at the literal's opening quote; for a
                // verbatim literal the quote sits one character after the '@', hence SpanStart +
                // 1.
                if (pos <= token.SpanStart || token.IsVerbatimStringLiteral() &&
                    pos == token.SpanStart + 1)
                    brace = SyntaxConsts.DefaultCaretAndSelectSymbol + "\"";
            }
            else if (token.IsKind(SyntaxKind.CharacterLiteralToken))
            {
                // A character literal is paired only when the caret is at its opening quote.
                if (pos <= token.SpanStart)
                    brace = SyntaxConsts.DefaultCaretAndSelectSymbol + "'";
            }

            if (!string.IsNullOrEmpty(brace))
            {
                // The completion is zero-width at the cursor. Smart indentation is requested only
                // when the key typed was '{', not for brackets, parentheses or quotes.
                e.EndPosition = position;
                e.StartPosition = position;
                e.Provider = new BraceInfo();
                ((BraceInfo)e.Provider).Brace = brace;
                e.SelIndex = 0;
                e.Interval = 0;
                e.NeedShow = true;
                e.NeedSmartIndent = e.KeyChar == '{';
                return true;
            }

            return false;
        }

        /// <summary>
        /// Completes comment when user typed '///' to get C# XML documentation text.
        /// </summary>
        /// <param name="position">Position of the cursor.</param>
        /// <param name="e"><see cref="CodeCompletionArgs"/> arguments.</param>
        /// <returns><b>true</b> if this method handled completion; otherwise, <b>false</b>.</returns>
        protected virtual bool CompleteComment(Point position, CodeCompletionArgs e)
        {
            Document doc;
            SyntaxTree tree;
            SourceText text;
            if (!GetDocumentTextAndTree(out doc, out text, out tree))
                return false;
            // Unlike brace completion, the cursor position itself is used, not one column to the
            // left.
            int pos = GetPosFromPosition(text, position);
            SyntaxNode root = tree.GetRoot();
            string xmlComment = GetXmlComment();
            SyntaxTrivia trivia = root.FindTrivia(pos);
            // The trivia found at the cursor must start exactly at the cursor position and be a
            // documentation comment, and the prefix must be non-empty.
            if (xmlComment != string.Empty && pos >= 0 && pos == trivia.SpanStart
                && IsXmlCommentArea(trivia))
            {
                SyntaxToken token = root.FindToken(pos);
                // A template is produced only when the token at the cursor is the first token of
                // the enclosing member declaration, so the doc comment sits directly above a
                // member.
                if (token.Parent?.AncestorsAndSelf().OfType<MemberDeclarationSyntax>().FirstOrDefault() is MemberDeclarationSyntax node && node.GetFirstToken() == token)
                {
                    string commentTemplate = GetCommentTemplateForNode(node, xmlComment);
                    if (!string.IsNullOrEmpty(commentTemplate))
                    {
                        e.EndPosition = position;
                        // The start is moved back by the prefix length so the template replaces
                        // the typed "///"; with X = 11 and a three-character prefix, the
                        // replacement starts at column 8.
                        e.StartPosition = new Point(Math.Max(0, position.X - xmlComment.Length),
                            position.Y);
                        e.Provider = new CommentInfo();
                        ((CommentInfo)e.Provider).Text = commentTemplate;
                        e.SelIndex = 0;
                    }
                }

                // true is returned even when no template was produced, so the base completion does
                // not run inside a documentation comment.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the cursor is placed inside an event subscription ('+=') expression.
        /// </summary>
        /// <param name="tree">Code file.</param>
        /// <param name="position">Position of the cursor.</param>
        /// <returns><b>true</b> if the cursor is inside an event subscription expression; otherwise, <b>false</b></returns>
        protected virtual bool IsEventAssignment(SyntaxTree tree, Point position)
        {
            // The token left of the cursor counts only if its direct parent is a "+=" assignment,
            // typically the "+=" operator that was just typed.
            if (FindTokenAt(
                    tree,
                    new Point(Math.Max(position.X - 1, 0), position.Y),
                    out SyntaxToken token,
                    out int pos))
            {
                var assign = token.Parent as AssignmentExpressionSyntax;
                return assign != null && assign.Kind() == SyntaxKind.AddAssignmentExpression;
            }

            return false;
        }

        /// <summary>
        /// Completes similar events when user pressed '+=' symbols for event.
        /// </summary>
        /// <param name="position">Position of the cursor.</param>
        /// <param name="e"><see cref="CodeCompletionArgs"/> arguments.</param>
        /// <returns><b>true</b> if this method handled completion; otherwise, <b>false</b>.</returns>
        protected virtual bool CompleteSpecialListMembers(Point position, CodeCompletionArgs e)
        {
            // The semantic model is needed to resolve the left side of "+=" to an event symbol;
            // without a model the request falls back to the base completion.
            if (!GetModel(out SemanticModel model, out SyntaxTree tree))
                return false;
            if (!IsEventAssignment(tree, position))
                return false;
            // The token lookup is repeated here to reach the assignment node that
            // IsEventAssignment only tested.
            if (FindTokenAt(
                tree,
                new Point(Math.Max(position.X - 1, 0), position.Y),
                out SyntaxToken token,
                out int pos))
            {
                var assign = token.Parent as AssignmentExpressionSyntax;
                if (assign != null && assign.Kind() == SyntaxKind.AddAssignmentExpression)
                {
                    var expr = assign.Left;
                    var sym = FindDeclaration(model, expr, true, -1);
                    var decl = FindContainingDeclaration(expr) as TypeDeclarationSyntax;
                    // The suggestion is offered only when the left side resolves to an event and
                    // the expression lies inside a class, struct or interface.
                    if (sym is IEventSymbol && decl != null)
                    {
                        var list = new RoslynListMembers();
                        var item = new RoslynSpecialListMember(null);
                        string symName = sym.Name;
                        int symPos = expr.Span.End;
                        bool isStatic = false;
                        // The handler name is built as TypeName_EventName, for example
                        // "Form1_Click" for a Click event inside Form1.
                        symName = string.Format("{0}_{1}",
                            decl.Identifier.Text, symName);
                        item.Description = StringConsts.PressTabToInsertDelegate;
                        // When a unique name and an insert position are found, the handler body is
                        // prepared for insertion at column 0 of the line after the enclosing
                        // member. The ClosePopup handler is wired only in that case, so accepting
                        // the item can insert the method.
                        if (FindUniqueSymbolNameAndPos(model, expr, ref symName, ref isStatic, ref symPos))
                        {
                            item.InsertText = GetMethodTemplateForEvent(model, sym, symName, symPos, isStatic);
                            SourceText text = expr.SyntaxTree.GetText();
                            Point pt = GetPositionFromPos(text, symPos);
                            pt.X = 0;
                            pt.Y += 1;
                            item.InsertPosition = pt;
                            list.ClosePopup += SpecialMembers_ClosePopup;
                        }

                        // The list item's text is the handler name followed by ';', which
                        // completes the "+=" statement, for example "Form1_Click;".
                        item.Name = symName + ";";
                        list.Add(item);
                        list.SelIndex = 0;
                        list.UseHtmlFormatting = false;
                        e.Provider = list;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds unique symbol name for specified node.
        /// </summary>
        /// <param name="model">Semantic model.</param>
        /// <param name="node">Node where symbol is declared.</param>
        /// <param name="symbolName">Source symbol and destination result.</param>
        /// <param name="isStatic">If <b>true</b>, symbol can be used in static context.</param>
        /// <param name="position">Position of the cursor.</param>
        /// <returns><b>true</b> if this method found unique name; otherwise, <b>false</b>.</returns>
        protected bool FindUniqueSymbolNameAndPos(
            SemanticModel model,
            SyntaxNode node,
            ref string symbolName,
            ref bool isStatic,
            ref int position)
        {
            // The walk goes up from node until it reaches a class, struct or interface. At each
            // step, span takes the span of the node just left, so at the end span covers the
            // member directly inside the type. methodNode ends up as the outermost method,
            // constructor, destructor, property or indexer on the path.
            string orgSymName = symbolName;
            TextSpan span = node.Span;
            SyntaxNode methodNode = null;
            SyntaxNode typeNode = null;
            while (node != null)
            {
                if (node.IsKind(SyntaxKind.ClassDeclaration)
                    || node.IsKind(SyntaxKind.StructDeclaration)
                    || node.IsKind(SyntaxKind.InterfaceDeclaration))
                {
                    typeNode = node;
                    break;
                }

                switch (node.Kind())
                {
                case SyntaxKind.MethodDeclaration:
                case SyntaxKind.DestructorDeclaration:
                case SyntaxKind.ConstructorDeclaration:
                case SyntaxKind.PropertyDeclaration:
                case SyntaxKind.IndexerDeclaration:
                    methodNode = node;
                    break;
                }

                span = node.Span;
                node = node.Parent;
            }

            // Without an enclosing class, struct or interface, no name or position is produced and
            // the ref arguments keep their values, except symbolName, which is unchanged as well.
            if (node == null)
                return false;
            // The handler is made static when the enclosing method-like member is static, so it
            // can be referenced from that context.
            if (methodNode != null)
            {
                var methodSym = FindDeclaration(model, methodNode, true, -1);
                if (methodSym != null)
                    isStatic = methodSym.IsStatic;
            }

            var typeSym = FindDeclaration(model, typeNode, true, -1) as ITypeSymbol;
            if (typeSym != null)
            {
                int n = 1;
                // Digits are appended until the type has no member with that name. For example, if
                // Form1_Click exists the name becomes Form1_Click1, and if that exists too,
                // Form1_Click2.
                while (typeSym.GetMembers(symbolName).Any())
                {
                    symbolName = orgSymName + n.ToString();
                    n++;
                }
            }

            // The position is the end of the member that contains the "+=" expression; for a
            // method ending at offset 500 it is 500.
            position = span.End;
            return true;
        }

        /// <summary>
        /// Finds containing declaration where specified symbol is declared.
        /// </summary>
        /// <param name="node">Node where symbol is declared.</param>
        /// <returns><see cref="SyntaxNode"/>if declaration is found; otherwise, <b>null</b>.
        /// </returns>
        protected SyntaxNode FindContainingDeclaration(SyntaxNode node)
        {
            // Returns the nearest class, struct or interface at or above node, including node
            // itself, or null when there is none. Other type kinds such as enums are not matched.
            while (node != null)
            {
                if (node.IsKind(SyntaxKind.ClassDeclaration)
                    || node.IsKind(SyntaxKind.StructDeclaration)
                    || node.IsKind(SyntaxKind.InterfaceDeclaration))
                {
                    return node;
                }

                node = node.Parent;
            }

            return null;
        }

        /// <inheritdoc/>
        protected override bool IsDeclarationNode(ref SyntaxNode node)
        {
            // The node is only classified here, even though it is passed by reference.
            switch (node.Kind())
            {
            case SyntaxKind.EventDeclaration:
            case SyntaxKind.NamespaceDeclaration:
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.StructDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.DelegateDeclaration:
            case SyntaxKind.EnumMemberDeclaration:
            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.DestructorDeclaration:
            case SyntaxKind.ConstructorDeclaration:
            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.IndexerDeclaration:
            case SyntaxKind.VariableDeclarator:
            case SyntaxKind.Parameter:
                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        protected override bool IsSyntaxBlockNode(SyntaxNode node)
        {
            // These kinds, and no others, are treated as block-forming nodes.
            switch (node.Kind())
            {
            case SyntaxKind.DoStatement:
            case SyntaxKind.ForStatement:
            case SyntaxKind.ForEachStatement:
            case SyntaxKind.IfStatement:
            case SyntaxKind.NamespaceDeclaration:
            case SyntaxKind.TryStatement:
            case SyntaxKind.SwitchStatement:
            case SyntaxKind.WhileStatement:
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.StructDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.DestructorDeclaration:
            case SyntaxKind.ConstructorDeclaration:
            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.EventDeclaration:
            case SyntaxKind.IndexerDeclaration:
            case SyntaxKind.GetAccessorDeclaration:
            case SyntaxKind.SetAccessorDeclaration:
            case SyntaxKind.AddAccessorDeclaration:
            case SyntaxKind.RemoveAccessorDeclaration:
                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        protected override string GetNodeName(SyntaxNode node)
        {
            // Listed declaration kinds and identifier names return the text of their first direct
            // identifier token. A namespace recurses on its name, which for a dotted name such as
            // "A.B" falls to the default branch and returns "A.B".
            switch (node.Kind())
            {
            case SyntaxKind.NamespaceDeclaration:
                return GetNodeName(((NamespaceDeclarationSyntax)node).Name);
            case SyntaxKind.IdentifierName:
            case SyntaxKind.EnumDeclaration:
            case SyntaxKind.ClassDeclaration:
            case SyntaxKind.StructDeclaration:
            case SyntaxKind.InterfaceDeclaration:
            case SyntaxKind.DelegateDeclaration:
            case SyntaxKind.MethodDeclaration:
            case SyntaxKind.PropertyDeclaration:
            case SyntaxKind.VariableDeclarator:
            case SyntaxKind.Parameter:
                foreach (var tok in node.ChildTokens())
                {
                    if (tok.RawKind == (int)SyntaxKind.IdentifierToken)
                        return tok.Text;
                }

                // Reached only when none of the direct child tokens is an identifier; the base
                // implementation then supplies the name.
                break;
            default:
                // Any other node is named by its own source text with surrounding whitespace
                // trimmed.
                return node.ToString().Trim();
            }

            return base.GetNodeName(node);
        }

        /// <inheritdoc/>
        protected override bool CanProvideCodeCompletion(SyntaxNode root, int position)
        {
            // Completion is suppressed inside comments, region directives and plain string
            // literals.
            return !IsCommentArea(root, position) && !IsStringArea(root, position);
        }

        /// <summary>
        /// Gets words template for specified syntax node.
        /// </summary>
        /// <param name="node">Member  to get template.</param>
        /// <param name="comment">XML comment string.</param>
        /// <returns>Words template for specified syntax node.</returns>
        protected virtual string GetCommentTemplateForNode(
            CSharpSyntaxNode node,
            string comment)
        {
            // The template has a summary block with the caret marker on its middle line, one param
            // line per parameter of a method, constructor or destructor, and a returns line only
            // for ordinary methods with a non-void return type. Lines are joined with "\r\n", and
            // the result has no trailing line break.
            var builder = new StringBuilder();
            builder.Append(comment + " " +
                string.Format(ParserConsts.XmlTag, "summary"));
            builder.Append("\r\n");
            builder.Append(comment + " " + SyntaxConsts.DefaultCaretSymbol);
            builder.Append("\r\n");
            builder.Append(comment + " " +
                string.Format(ParserConsts.XmlEndTag, "summary"));
            if (node is BaseMethodDeclarationSyntax method)
            {
                var parameters = method.ParameterList;
                if (parameters != null)
                {
                    SeparatedSyntaxList<ParameterSyntax> result =
                        parameters.Parameters;
                    foreach (ParameterSyntax parameter in result)
                    {
                        builder.Append("\r\n");
                        builder.Append(comment + " " +
                            string.Format(ParserConsts.XmlComplexTag, "param",
                            "name", parameter.Identifier));
                    }
                }

                if (node is MethodDeclarationSyntax methodNode)
                {
                    // method node
                    TypeSyntax returnType = methodNode.ReturnType;
                    // Constructors and destructors never reach this branch. A method returning a
                    // non-void type gets opening and closing returns tags on the same line.
                    if (returnType != null && !IsVoidType(returnType))
                    {
                        builder.Append("\r\n");
                        builder.Append(comment + " " +
                            string.Format(ParserConsts.XmlTag, "returns"));
                        builder.Append(string.Format(ParserConsts.XmlEndTag, "returns"));
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets template for specified event.
        /// </summary>
        /// <param name="model">Semantic model.</param>
        /// <param name="symbol">Event symbol.</param>
        /// <param name="symbolName">Event name.</param>
        /// <param name="symbolPos">Event source position.</param>
        /// <param name="isStatic">If <b>true</b>, symbol can be used in static context.</param>
        /// <returns><see cref="string"/>if template is generated; otherwise, an empty string.
        /// </returns>
        protected virtual string GetMethodTemplateForEvent(
            SemanticModel model,
            ISymbol symbol,
            string symbolName,
            int symbolPos,
            bool isStatic)
        {
            // The generated method copies the signature of the event's delegate. The first
            // parameter of the event's add accessor carries the delegate type, and that delegate's
            // Invoke method supplies the return type and parameters.
            var eventSym = symbol as IEventSymbol;
            var methodSym = eventSym?.AddMethod;
            if (methodSym != null)
            {
                var builder = new StringBuilder();
                builder.AppendLine();
                var paramSym = methodSym.Parameters.FirstOrDefault();
                var invokeSym = (paramSym.Type as INamedTypeSymbol)?.DelegateInvokeMethod;
                // If the parameter type has no delegate Invoke method, the add accessor itself
                // supplies the signature.
                invokeSym = invokeSym ?? methodSym;
                // Types are printed in minimal form at symbolPos. For an EventHandler event named
                // Form1_Click, the result is a blank line, then "private void Form1_Click(object
                // sender, EventArgs e)", then an empty pair of braces, each on its own line.
                builder.Append("private " + (isStatic ? "static " : string.Empty) +
                    invokeSym.ReturnType.ToMinimalDisplayString(model, symbolPos) + " ");
                builder.Append(symbolName);
                builder.Append("(");
                for (int i = 0; i < invokeSym.Parameters.Length; i++)
                {
                    if (i != 0)
                        builder.Append(", ");
                    var parameter = invokeSym.Parameters[i];
                    builder.Append(parameter.Type.ToMinimalDisplayString(model, symbolPos) + " " +
                        parameter.Name);
                }

                builder.Append(")");
                builder.AppendLine();
                builder.Append("{");
                builder.AppendLine();
                builder.Append("}");
                builder.AppendLine();
                return builder.ToString();
            }

            return string.Empty;
        }

        /// <inheritdoc/>
        protected override bool IsBlockSyntax(SyntaxNode node)
        {
            return node is BlockSyntax;
        }

        /// <inheritdoc/>
        protected override bool IsIndentToken(SyntaxToken token, int pos)
        {
            // Decides whether the line after a statement header should be indented as the body of
            // a brace-less statement. Only the listed tokens qualify, and only when their trailing
            // trivia contains a line break.
            if (token.IsKind(SyntaxKind.CloseParenToken) ||
                    token.IsKind(SyntaxKind.CatchKeyword) ||
                    token.IsKind(SyntaxKind.ElseKeyword) ||
                    token.IsKind(SyntaxKind.TryKeyword) ||
                    token.IsKind(SyntaxKind.FinallyKeyword) ||
                    token.IsKind(SyntaxKind.UncheckedKeyword) ||
                    token.IsKind(SyntaxKind.CheckedKeyword) ||
                    token.IsKind(SyntaxKind.FixedKeyword) ||
                    token.IsKind(SyntaxKind.ColonToken))
            {
                SyntaxTriviaList list = token.TrailingTrivia;
                if (list.ToString().Contains("\n"))
                {
                    // The position must lie inside the trailing trivia, after its start and no
                    // further than its end, so the check applies only right after the header.
                    if (list.Span.Start < pos && !(list.Span.End < pos))
                    {
                        SyntaxNode node = token.Parent;
                        // After the closing parenthesis of a statement header, indentation is
                        // needed when the embedded statement is not a block or its opening brace
                        // is missing. For example, "if (x)" followed by Enter indents the next
                        // line.
                        if (token.IsKind(SyntaxKind.CloseParenToken))
                        {
                            BlockSyntax childNode = null;
                            switch (node.Kind())
                            {
                            case SyntaxKind.IfStatement:
                                var ifStatement = node as IfStatementSyntax;
                                childNode =
                                    (ifStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.ForStatement:
                                var forStatement = node as ForStatementSyntax;
                                childNode =
                                    (forStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.ForEachStatement:
                                var forEachStatement = node as ForEachStatementSyntax;
                                childNode =
                                    (forEachStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.WhileStatement:
                                var whileStatement = node as WhileStatementSyntax;
                                childNode =
                                    (whileStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.DoStatement:
                                var doStatement = node as DoStatementSyntax;
                                childNode =
                                    (doStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.SwitchStatement:
                                var switchStatement = node as SwitchStatementSyntax;
                                // A switch is the exception: it indents after ')' only while its
                                // opening brace is missing.
                                return switchStatement != null && switchStatement.OpenBraceToken.IsMissing;
                            case SyntaxKind.CatchDeclaration:
                                var decl = node as CatchDeclarationSyntax;
                                // For a catch with a declaration, ')' belongs to the declaration,
                                // so the block is taken from the parent catch clause.
                                childNode = (decl?.Parent as CatchClauseSyntax)?.Block;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.LockStatement:
                                var lockStatement = node as LockStatementSyntax;
                                childNode =
                                    (lockStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            case SyntaxKind.FixedStatement:
                                var fixedStatement = node as FixedStatementSyntax;
                                childNode =
                                    (fixedStatement?.Statement) as BlockSyntax;
                                return childNode == null || childNode.OpenBraceToken.IsMissing;
                            }
                        }
                        else if (token.IsKind(SyntaxKind.ElseKeyword) && node.IsKind(SyntaxKind.ElseClause))
                        {
                            var elseClause = node as ElseClauseSyntax;
                            var childNode = elseClause?.Statement as BlockSyntax;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.TryKeyword) && node.IsKind(SyntaxKind.TryStatement))
                        {
                            var tryCl = node as TryStatementSyntax;
                            var childNode = tryCl?.Block;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.CatchKeyword) && node.IsKind(SyntaxKind.CatchClause))
                        {
                            var catchCl = node as CatchClauseSyntax;
                            var childNode = catchCl?.Block;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.FinallyKeyword) && node.IsKind(SyntaxKind.FinallyClause))
                        {
                            var finallyCl = node as FinallyClauseSyntax;
                            var childNode = finallyCl?.Block;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.UncheckedKeyword) && node.IsKind(SyntaxKind.UncheckedStatement))
                        {
                            // Roslyn uses CheckedStatementSyntax for both checked and unchecked
                            // statements, which is why the same cast appears in both branches.
                            var checkedCl = node as CheckedStatementSyntax;
                            var childNode = checkedCl?.Block;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.CheckedKeyword) && node.IsKind(SyntaxKind.CheckedStatement))
                        {
                            var checkedCl = node as CheckedStatementSyntax;
                            var childNode = checkedCl?.Block;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.FixedKeyword) && node.IsKind(SyntaxKind.FixedStatement))
                        {
                            var fixedStatement = node as FixedStatementSyntax;
                            var childNode =
                                (fixedStatement?.Statement) as BlockSyntax;
                            return childNode == null || childNode.OpenBraceToken.IsMissing;
                        }
                        else if (token.IsKind(SyntaxKind.ColonToken))
                        {
                            // After a case or default label's colon, the following line is
                            // indented whenever the colon is present.
                            if (node.IsKind(SyntaxKind.CaseSwitchLabel))
                            {
                                var caseLabel = node as CaseSwitchLabelSyntax;
                                return caseLabel != null && !caseLabel.ColonToken.IsMissing;
                            }

                            if (node.IsKind(SyntaxKind.DefaultSwitchLabel))
                            {
                                var defaultLabel = node as DefaultSwitchLabelSyntax;
                                return defaultLabel != null && !defaultLabel.ColonToken.IsMissing;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <inheritdoc/>
        protected override bool IsBlockNode(SyntaxNode node, int pos)
        {
            // A node counts as a block only when its opening brace exists in the source;
            // properties and events also need an accessor list.
            if (node is BlockSyntax)
                return !((BlockSyntax)node).OpenBraceToken.IsMissing;
            if (node is ClassDeclarationSyntax)
                return !((ClassDeclarationSyntax)node).OpenBraceToken.IsMissing;
            if (node is InterfaceDeclarationSyntax)
                return !((InterfaceDeclarationSyntax)node).OpenBraceToken.IsMissing;
            if (node is NamespaceDeclarationSyntax)
                return !((NamespaceDeclarationSyntax)node).OpenBraceToken.IsMissing;
            if (node is PropertyDeclarationSyntax)
            {
                var decl = node as PropertyDeclarationSyntax;
                return decl.AccessorList != null ? !decl.AccessorList.OpenBraceToken.IsMissing : false;
            }

            if (node is EventDeclarationSyntax)
            {
                var decl = node as EventDeclarationSyntax;
                return decl.AccessorList != null ? !decl.AccessorList.OpenBraceToken.IsMissing : false;
            }

            if (node is SwitchStatementSyntax)
            {
                SyntaxToken token = ((SwitchStatementSyntax)node).OpenBraceToken;
                // For a switch, the opening brace must also lie at or before pos.
                return !token.IsMissing && !(token.SpanStart > pos);
            }

            return false;
        }

        /// <inheritdoc/>
        protected override bool TryGetBreakpointSpan(
            SyntaxTree tree,
            int position,
            CancellationToken cancellationToken,
            out TextSpan breakpointSpan)
        {
            // Breakpoint placement is delegated entirely to CsStatements.
            return CsStatements.TryGetBreakpointSpan(tree, position, cancellationToken, out breakpointSpan);
        }

        /// <inheritdoc/>
        protected override bool IsCloseToken(SyntaxToken token, int pos)
        {
            // A token counts as a closing token only when it starts exactly at pos and its value
            // text is "}".
            return token.Span.Start == pos && token.ValueText == "}";
        }

        /// <inheritdoc/>
        protected override string GetQuickInfoName(SyntaxNode node)
        {
            // When the node is the name part of a member access, the whole access is named
            // instead; for "list.Count" with node "Count", the result is "list.Count" through the
            // default branch of GetNodeName.
            var expr = node.Parent as MemberAccessExpressionSyntax;
            if (expr != null && expr.Name == node) return GetQuickInfoName(expr);
            return GetNodeName(node);
        }

        /// <summary>
        /// Modifies trivia comment text according to settings.
        /// </summary>
        /// <param name="comment">Comment text.</param>
        /// <returns>Modified comment text.</returns>
        private string LimitCommentText(string comment)
        {
            // The text is trimmed, cut to SyntaxConsts.MaxTriviaCommentLength characters, trimmed
            // again and given "..."; with a limit of 10, "abcdefghijklm" becomes "abcdefghij...".
            string text = comment.Trim();
            if (text.Length > SyntaxConsts.MaxTriviaCommentLength)
                return text.Substring(0, SyntaxConsts.MaxTriviaCommentLength).Trim() + "...";
            return text;
        }

        /// <summary>
        /// Gets first text line of trivia text.
        /// </summary>
        /// <param name="trivia">Trivia symbol.</param>
        /// <returns>Text string..</returns>
        private string GetFirstLineComment(SyntaxTrivia trivia)
        {
            var lines = trivia.ToFullString().Split(new char[] { '\r', '\n' });
            if (lines.Length > 0)
                return LimitCommentText(lines[0] + " ...");
            return "...";
        }

        /// <summary>
        /// Gets summary text of trivia.
        /// </summary>
        /// <param name="trivia">Trivia symbol.</param>
        /// <returns>Text string..</returns>
        private string GetCommentSummary(SyntaxTrivia trivia)
        {
            // When SyntaxConsts.DisplaySummaryForCommentOutline is off, every documentation
            // comment collapses to plain "...".
            if (!SyntaxConsts.DisplaySummaryForCommentOutline)
                return "...";
            var lines = trivia.ToFullString().Split(new char[] { '\r', '\n' });
            bool start = false;
            // The scan looks for the first line containing "<summary>" and then takes the next
            // non-blank line; text on the same line as "<summary>" is not used. The empty entries
            // produced by splitting "\r\n" are skipped as blank.
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (start)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // The chosen line is trimmed and passed through TrimStart with "///" and
                        // then "</summary>". The result is prefixed with "/// <summary> " and
                        // length-limited.
                        string bld = string.Format("/// <summary> {0}", line.Trim().TrimStart("///")
                            .Trim().TrimStart("</summary>"));
                        return LimitCommentText(bld);
                    }
                }
                else
                {
                    if (line.Contains("<summary>"))
                        start = true;
                }
            }

            // A comment without a summary line, or with nothing after it, collapses to "...".
            return "...";
        }

        /// <summary>
        /// Determines whether position is in  comment area.
        /// </summary>
        /// <param name="root"><see cref="SyntaxNode"/>root node.</param>
        /// <param name="position">Position in source code.</param>
        /// <returns><b>true</b> if position is in comment area; otherwise, <b>false</b>.</returns>
        /// <remarks>You can use this function to prevent code completion in comment area.</remarks>
        private bool IsCommentArea(SyntaxNode root, int position)
        {
            // First the trivia at the position is checked directly: comments, documentation
            // comments and region directives all count.
            SyntaxTrivia trivia = root.FindTrivia(position);
            SyntaxKind kind = trivia.Kind();
            if (kind == SyntaxKind.SingleLineCommentTrivia ||
                kind == SyntaxKind.SingleLineDocumentationCommentTrivia ||
                kind == SyntaxKind.MultiLineCommentTrivia ||
                kind == SyntaxKind.MultiLineDocumentationCommentTrivia ||
                kind == SyntaxKind.RegionDirectiveTrivia)
                return true;

            bool inComment = false;
            // Otherwise, the leading trivia of the owning token before that trivia is scanned. A
            // // comment or documentation exterior that no end-of-line follows means the position
            // is still on the comment's line, for example at its end.
            foreach (SyntaxTrivia leadTrivia in trivia.Token.LeadingTrivia
                .Where(t => t.SpanStart < trivia.SpanStart))
            {
                switch (leadTrivia.Kind())
                {
                case SyntaxKind.EndOfLineTrivia:
                    inComment = false;
                    break;

                case SyntaxKind.SingleLineCommentTrivia:
                case SyntaxKind.DocumentationCommentExteriorTrivia:
                    inComment = true;
                    break;
                }
            }

            return inComment;
        }

        /// <summary>
        /// Closes popup for specified event.
        /// </summary>
        /// <param name="sender">Sender this event.</param>
        /// <param name="e"><see cref="ClosingEventArgs"/> arguments.</param>
        private void SpecialMembers_ClosePopup(object sender, ClosingEventArgs e)
        {
            // Only a key (TAB) inserts the handler; a typed char goes on typing.
            e.Accepted &= e.KeyChar == '\0';
            // Nothing is inserted unless the popup was accepted with a provider and a selected
            // item.
            if (!(e.Accepted && e.Provider != null) || e.Provider.SelectedItem == null)
                return;
            // Items in this list are RoslynSpecialListMember instances, created in
            // CompleteSpecialListMembers.
            var item = e.Provider.SelectedItem as RoslynSpecialListMember;
            // The stored handler text and insert position are passed to the editor, which is asked
            // to format the inserted code.
            e.UseTextAndInsertText = !string.IsNullOrEmpty(item.InsertText);
            e.InsertPosition = item.InsertPosition;
            e.NeedSmartFormat = true;
        }

        /// <summary>
        /// Determines whether position is in string area.
        /// </summary>
        /// <param name="root"><see cref="SyntaxNode"/>root node.</param>
        /// <param name="position">Position in source code.</param>
        /// <returns><b>true</b> if position is in string area; otherwise, <b>false</b>.</returns>
        /// <remarks>You can use this function to prevent code completion in string area.</remarks>
        private bool IsStringArea(SyntaxNode root, int position)
        {
            // Only regular string literal tokens count; interpolated strings are made of other
            // token kinds, so completion stays available inside them.
            SyntaxToken token = root.FindToken(position);
            return token.IsKind(SyntaxKind.StringLiteralToken);
        }

        /// <summary>
        /// Determines whether position is in XML  comment area.
        /// </summary>
        /// <param name="trivia"><see cref="SyntaxTrivia"/> trivia symbol.</param>
        /// <returns><b>true</b> if position is in XML comment area; otherwise, <b>false</b>.</returns>
        private bool IsXmlCommentArea(SyntaxTrivia trivia)
        {
            if (trivia.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia)
                || trivia.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
                return true;
            return false;
        }

        /// <summary>
        /// Determines whether syntax type declaration is void.
        /// </summary>
        /// <param name="syntax"><see cref="TypeSyntax"/> declaration.</param>
        /// <returns><b>true</b> if syntax type declaration is void; otherwise, <b>false</b>.</returns>
        private bool IsVoidType(TypeSyntax syntax)
        {
            // Only direct child tokens are checked, so the plain "void" keyword matches but a
            // pointer type "void*" does not.
            foreach (SyntaxToken token in syntax.ChildTokens())
            {
                if (token.IsKind(SyntaxKind.VoidKeyword)) return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether specified token has end of string symbol (enter) at the end of trivia.
        /// </summary>
        /// <param name="token">Token to test.</param>
        /// <returns><b>true</b> if specified token has end of string symbol(s) at the end of trivia;
        /// otherwise, <b>false</b>.</returns>
        internal static bool HasTextAfterToken(SyntaxToken token)
        {
            // Returns true when the token's trailing trivia contains a line break, that is,
            // nothing else follows the token on its line. CompleteBrace uses this to add a closer
            // after a "{" at the end of a line even if the next token, on a later line, is already
            // "}".
            if (token.HasTrailingTrivia)
            {
                string tr = token.TrailingTrivia.ToString();
                return tr.Contains("\r")
                    || tr.Contains("\n");
            }

            return false;
        }
    }
}
