using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents the Roslyn side of a parser: keeps the parser's document in a <see cref="IRoslynSolution"/>
    /// and provides code completion, navigation, formatting and code actions on it.
    /// </summary>
    public class RoslynRepository : CodeCompletionRepository, IRoslynRepository
    {
        private static int untitledCount;

        private readonly ISyntaxParser owner;

        private readonly IRoslynSolution solution;

        private readonly IIndentationProvider indentationProvider = new IndentationProvider();

        private readonly ISignatureHelpProvider signatureHelpProvider = new SignatureHelpProvider();

        private readonly ICodeFixServiceProvider codeFixProvider = new CodeFixServiceProvider();

        private readonly ICodeRefactoringServiceProvider codeRefactoringProvider = new CodeRefactoringServiceProvider();

        private IDisposable internalImages;

        private IDisposable internalImagesHighDpi;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynRepository"/> class.
        /// </summary>
        /// <param name="owner">The parser that owns this repository.</param>
        /// <param name="roslynSolution">The solution that holds the parser's document.</param>
        /// <param name="caseSensitive">Whether the language is case sensitive.</param>
        public RoslynRepository(ISyntaxParser owner, IRoslynSolution roslynSolution, bool caseSensitive)
            : base(caseSensitive, null)
        {
            this.owner = owner;
            solution = roslynSolution;
            LoadImages();
        }

        /// <inheritdoc/>
        public override IDisposable Images => internalImages;

        /// <inheritdoc/>
        public override IDisposable ImagesHighDpi => internalImagesHighDpi;

        /// <summary>
        /// Gets the parser that owns this repository.
        /// </summary>
        public SyntaxParser Owner => owner as SyntaxParser;

        /// <inheritdoc/>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets id of the project that holds the document.
        /// </summary>
        public ProjectId ProjectId
        {
            get
            {
                if (solution == null)
                    return null;
                if (DocumentId != null)
                    return DocumentId.ProjectId;
                return solution.GetProject(ProjectName)?.Id ?? solution.ProjectId;
            }
        }

        /// <inheritdoc/>
        public DocumentId DocumentId { get; set; }

        /// <inheritdoc/>
        public Document Document => DocumentId != null ? solution?.Solution?.GetDocument(DocumentId) : null;

        /// <inheritdoc/>
        public SemanticModel Model => Document?.GetSemanticModelAsync().Result;

        /// <inheritdoc/>
        public virtual DocumentId AddDocument(string fileName, SourceText text)
        {
            if (solution == null)
                return null;
            if (string.IsNullOrEmpty(fileName))
            {
                var language = solution.GetProject(ProjectId)?.Language;
                fileName = string.Format("Untitled{0}{1}", Interlocked.Increment(ref untitledCount),
                    language == LanguageNames.VisualBasic ? ".vb" : ".cs");
            }

            return solution.AddDocument(fileName, text, ProjectId, true);
        }

        /// <inheritdoc/>
        public virtual void ReplaceDocument(DocumentId documentId, SourceText text)
        {
            solution?.ReplaceDocument(documentId, text);
        }

        /// <inheritdoc/>
        public virtual void RemoveDocument()
        {
            if (DocumentId != null)
                solution?.RemoveDocument(DocumentId);
            DocumentId = null;
        }

        /// <summary>
        /// Loads the image strips that the <see cref="ParserConsts"/> image indexes point into.
        /// </summary>
        protected override void LoadImages()
        {
            if (LoadImagesFunc is null)
                return;
            var assembly = typeof(RoslynRepository).Assembly;
            internalImages = LoadImagesFunc(assembly,
                $"Veldevik.Syntax.Parsers.Roslyn.Images.RoslynImagesAlpha{ImagesResourceNameSuffix}.png");
            internalImagesHighDpi = LoadImagesFunc(assembly,
                $"Veldevik.Syntax.Parsers.Roslyn.Images.RoslynImagesAlphaHighDpi{ImagesResourceNameSuffix}.png");
        }

        /// <summary>
        /// Registers the default namespaces of the specified technology for the project.
        /// </summary>
        /// <param name="technology">The technology.</param>
        public virtual void RegisterDefaultNamespaces(TechnologyEnvironment technology = TechnologyEnvironment.WinForms)
        {
        }

        #region Structure

        /// <inheritdoc/>
        public virtual bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements)
        {
            outlineText = string.Empty;
            span = node.Span;
            return false;
        }

        /// <inheritdoc/>
        public virtual bool IsCollapsible(IEnumerable<SyntaxTrivia> triviaList, out string outlineText, out TextSpan span)
        {
            outlineText = string.Empty;
            span = default;
            return false;
        }

        /// <inheritdoc/>
        public virtual bool IsStructureGuideNode(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;
            return false;
        }

        /// <inheritdoc/>
        public virtual bool IsContentDivider(SyntaxNode node, out TextSpan span)
        {
            span = node.Span;
            return false;
        }

        #endregion Structure

        #region Positions

        /// <inheritdoc/>
        public Point GetPositionFromPos(SourceText text, int pos)
        {
            LinePosition position = text.Lines.GetLinePosition(Math.Max(0, Math.Min(pos, text.Length)));
            return new Point(position.Character, position.Line);
        }

        /// <summary>
        /// Converts a text position into a character index.
        /// </summary>
        /// <param name="text">The source text.</param>
        /// <param name="position">The text position.</param>
        /// <returns>The character index, or <c>-1</c> for a position before the text.</returns>
        protected int GetPosFromPosition(SourceText text, Point position)
        {
            if (position.Y < 0)
                return -1;
            if (position.Y >= text.Lines.Count)
                return text.Length;
            TextLine line = text.Lines[position.Y];
            return Math.Min(line.Start + Math.Max(position.X, 0), line.End);
        }

        /// <summary>
        /// Gets the current document with its text and syntax tree.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="text">The document text.</param>
        /// <param name="tree">The syntax tree.</param>
        /// <returns><see langword="true"/> if there is a document.</returns>
        protected bool GetDocumentTextAndTree(out Document document, out SourceText text, out SyntaxTree tree)
        {
            document = Document;
            text = null;
            tree = null;
            if (document == null)
                return false;
            text = document.GetTextAsync().Result;
            tree = document.GetSyntaxTreeAsync().Result;
            return text != null && tree != null;
        }

        /// <summary>
        /// Gets the semantic model and the syntax tree of the current document.
        /// </summary>
        /// <param name="model">The semantic model.</param>
        /// <param name="tree">The syntax tree.</param>
        /// <returns><see langword="true"/> if there is a model.</returns>
        protected bool GetModel(out SemanticModel model, out SyntaxTree tree)
        {
            model = Model;
            tree = model?.SyntaxTree;
            return model != null;
        }

        /// <summary>
        /// Finds the token at the specified position.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="position">The text position.</param>
        /// <param name="token">The token.</param>
        /// <param name="pos">The character index of the position.</param>
        /// <returns><see langword="true"/> if a token is found.</returns>
        protected bool FindTokenAt(SyntaxTree tree, Point position, out SyntaxToken token, out int pos)
        {
            token = default;
            pos = tree != null ? GetPosFromPosition(tree.GetText(), position) : -1;
            if (pos < 0)
                return false;
            token = tree.GetRoot().FindToken(pos);
            return token.RawKind != 0;
        }

        /// <summary>
        /// Finds the node that holds the token at the specified position.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="position">The text position.</param>
        /// <param name="node">The node.</param>
        /// <param name="pos">The character index of the position.</param>
        /// <returns><see langword="true"/> if a node is found.</returns>
        protected bool FindNodeAt(SyntaxTree tree, Point position, out SyntaxNode node, out int pos)
        {
            node = FindTokenAt(tree, position, out var token, out pos) ? token.Parent : null;
            return node != null;
        }

        /// <summary>
        /// Gets the node that holds the token at the specified position of the current document.
        /// </summary>
        /// <param name="position">The text position.</param>
        /// <returns>The node, or <see langword="null"/>.</returns>
        protected SyntaxNode GetNodeAt(Point position)
        {
            var tree = Document?.GetSyntaxTreeAsync().Result;
            return FindNodeAt(tree, position, out var node, out _) ? node : null;
        }

        #endregion Positions

        #region Navigation

        /// <inheritdoc/>
        public virtual ISymbol FindDeclaration(SemanticModel model, Point position, bool declared)
        {
            if (model == null || !FindReferenceToken(model.SyntaxTree, position, out var token, out var pos))
                return null;
            return FindDeclaration(model, token.Parent, declared, pos);
        }

        /// <summary>
        /// Finds the symbol that the specified node refers to or declares.
        /// </summary>
        /// <param name="model">Semantic model.</param>
        /// <param name="node">The node.</param>
        /// <param name="declared">Whether a symbol declared by the node is returned.</param>
        /// <param name="pos">The character index the node was found at, or <c>-1</c>.</param>
        /// <returns>The symbol, or <see langword="null"/>.</returns>
        protected ISymbol FindDeclaration(SemanticModel model, SyntaxNode node, bool declared, int pos)
        {
            if (model == null || node == null)
                return null;
            if (pos >= 0)
                node = GetDeclarationNode(node, pos);
            var info = model.GetSymbolInfo(node);
            var result = info.Symbol ?? info.CandidateSymbols.FirstOrDefault();
            if (result == null && declared)
                result = model.GetDeclaredSymbol(node);
            return result;
        }

        /// <inheritdoc/>
        public virtual async Task<IEnumerable<ReferencedSymbol>> FindReferencesAsync(ISymbol symbol, bool allDocuments,
            CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null)
                return Enumerable.Empty<ReferencedSymbol>();
            var documents = allDocuments ? null : ImmutableHashSet.Create(document);
            return await SymbolFinder.FindReferencesAsync(symbol, document.Project.Solution, documents, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public virtual async Task<IEnumerable<ISymbol>> FindImplementations(ISymbol symbol, CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null)
                return Enumerable.Empty<ISymbol>();
            var solution = document.Project.Solution;
            if (symbol is INamedTypeSymbol type && type.TypeKind == TypeKind.Class)
                return await SymbolFinder.FindDerivedClassesAsync(type, solution, true, null, cancellationToken)
                    .ConfigureAwait(false);
            var result = (await SymbolFinder.FindImplementationsAsync(symbol, solution, null, cancellationToken)
                .ConfigureAwait(false)).ToList();
            if (symbol.IsVirtual || symbol.IsAbstract || symbol.IsOverride)
                result.AddRange(await SymbolFinder.FindOverridesAsync(symbol, solution, null, cancellationToken)
                    .ConfigureAwait(false));
            return result;
        }

        /// <inheritdoc/>
        public virtual IRange GetRangeAt(Point position)
        {
            return GetRangeAt(position, new List<IRange>());
        }

        /// <inheritdoc/>
        public virtual IRange GetRangeAt(Point position, IList<IRange> ranges)
        {
            if (!GetDocumentTextAndTree(out _, out var text, out var tree) || !FindNodeAt(tree, position, out var node, out _))
                return null;
            for (; node != null; node = node.Parent)
            {
                if (IsSyntaxBlockNode(node))
                    ranges.Add(CreateRange(text, node.Span));
            }

            return ranges.FirstOrDefault();
        }

        /// <inheritdoc/>
        public virtual IRange GetDeclarationAt(Point position)
        {
            if (!GetDocumentTextAndTree(out _, out var text, out var tree) || !FindNodeAt(tree, position, out var node, out _))
                return null;
            for (; node != null; node = node.Parent)
            {
                var declaration = node;
                if (IsDeclarationNode(ref declaration))
                    return CreateRange(text, declaration.Span);
            }

            return null;
        }

        /// <inheritdoc/>
        public virtual IRange GetBreakpointStatementAtPosition(Point position)
        {
            if (!GetDocumentTextAndTree(out _, out var text, out var tree))
                return null;
            int pos = GetPosFromPosition(text, position);
            if (pos >= 0 && TryGetBreakpointSpan(tree, pos, CancellationToken.None, out var span))
                return CreateRange(text, span);
            return null;
        }

        /// <summary>
        /// Determines whether the specified token can refer to a symbol.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns><see langword="true"/> if the token can refer to a symbol.</returns>
        protected virtual bool IsValidReferenceToken(SyntaxToken token)
        {
            return true;
        }

        /// <summary>
        /// Gets the node whose symbol stands for the specified node, such as an object creation for its type name.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="pos">The character index the node was found at.</param>
        /// <returns>The node to get the symbol of.</returns>
        protected virtual SyntaxNode GetDeclarationNode(SyntaxNode node, int pos)
        {
            return node;
        }

        /// <summary>
        /// Determines whether the specified node is a declaration; may move to the declaration that holds it.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns><see langword="true"/> if the node is a declaration.</returns>
        protected virtual bool IsDeclarationNode(ref SyntaxNode node)
        {
            return false;
        }

        /// <summary>
        /// Determines whether the specified node is a block of code.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns><see langword="true"/> if the node is a block.</returns>
        protected virtual bool IsSyntaxBlockNode(SyntaxNode node)
        {
            return false;
        }

        /// <summary>
        /// Gets the name of the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The name.</returns>
        protected virtual string GetNodeName(SyntaxNode node)
        {
            var token = node.ChildTokens().FirstOrDefault(x => char.IsLetter(x.ValueText.FirstOrDefault()) || x.ValueText.StartsWith("_"));
            return token.RawKind != 0 ? token.ValueText : node.ToString().Trim();
        }

        /// <summary>
        /// Gets the span of the statement where a breakpoint at the specified position is set.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="position">The character index.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="breakpointSpan">The span of the statement.</param>
        /// <returns><see langword="true"/> if there is a statement.</returns>
        protected virtual bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken,
            out TextSpan breakpointSpan)
        {
            breakpointSpan = default;
            return false;
        }

        /// <summary>
        /// Creates a range of text positions for the specified span.
        /// </summary>
        /// <param name="text">The source text.</param>
        /// <param name="span">The span.</param>
        /// <returns>The range.</returns>
        protected IRange CreateRange(SourceText text, TextSpan span)
        {
            return new Common.Range(GetPositionFromPos(text, span.Start), GetPositionFromPos(text, span.End));
        }

        private bool FindReferenceToken(SyntaxTree tree, Point position, out SyntaxToken token, out int pos)
        {
            if (!FindTokenAt(tree, position, out token, out pos))
                return false;
            if (IsReferenceToken(token, pos))
                return true;
            var prev = tree.GetRoot().FindToken(Math.Max(pos - 1, 0));
            if (pos > 0 && IsReferenceToken(prev, pos - 1))
            {
                token = prev;
                pos--;
                return true;
            }

            return false;
        }

        private bool IsReferenceToken(SyntaxToken token, int pos)
        {
            string text = token.ValueText;
            return token.Span.Contains(pos) && !string.IsNullOrEmpty(text) && IsValidReferenceToken(token) &&
                (char.IsLetterOrDigit(text[0]) || text[0] == '_' || text[0] == '@');
        }

        #endregion Navigation

        #region Code completion

        /// <inheritdoc/>
        public virtual async Task CodeCompletionAsync(Point position, CodeCompletionArgs e, CancellationToken cancellationToken)
        {
            if (!GetDocumentTextAndTree(out var document, out var text, out var tree))
                return;
            int pos = GetPosFromPosition(text, position);
            if (pos < 0)
                return;
            switch (e.CompletionType)
            {
                case CodeCompletionType.None:
                case CodeCompletionType.CodeSnippets:
                    break;
                case CodeCompletionType.ParameterInfo:
                case CodeCompletionType.ExtendedParameterInfo:
                case CodeCompletionType.MethodParameters:
                case CodeCompletionType.MethodInvocation:
                    e.CompletionType = CodeCompletionType.ParameterInfo;
                    FillParameterInfo(document, text, pos, e, cancellationToken);
                    break;
                case CodeCompletionType.TipInfo:
                    FillQuickInfo(document, text, pos, e);
                    break;
                default:
                    if (CanProvideCodeCompletion(tree.GetRoot(cancellationToken), pos))
                        await ListMembersAsync(document, text, pos, e, cancellationToken).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Determines whether code completion may be offered at the specified position.
        /// </summary>
        /// <param name="root">The root node of the document.</param>
        /// <param name="position">The character index.</param>
        /// <returns><see langword="true"/> if code completion may be offered.</returns>
        protected virtual bool CanProvideCodeCompletion(SyntaxNode root, int position)
        {
            return true;
        }

        /// <summary>
        /// Determines whether the code completion list includes code snippets for the specified language.
        /// </summary>
        /// <param name="language">The language name.</param>
        /// <returns><see langword="true"/> if snippets are included.</returns>
        protected virtual bool HasSnippetMembers(string language)
        {
            return false;
        }

        /// <summary>
        /// Gets how the completion list selects its item.
        /// </summary>
        /// <param name="data">The completion list.</param>
        /// <param name="selectedIndex">Index of the best matching item, or <c>-1</c>.</param>
        /// <returns>The focus mode.</returns>
        protected virtual ItemFocusMode CodeCompletionFocusMode(CompletionList data, int selectedIndex)
        {
            return selectedIndex >= 0 ? ItemFocusMode.Selection : ItemFocusMode.LastDisplayed;
        }

        /// <summary>
        /// Gets the name shown for the symbol of the specified node in quick info.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The name.</returns>
        protected virtual string GetQuickInfoName(SyntaxNode node)
        {
            return GetNodeName(node);
        }

        /// <summary>
        /// Fills the list of members that can be typed at the specified position.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="text">The document text.</param>
        /// <param name="pos">The character index.</param>
        /// <param name="e">Code completion arguments.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The task.</returns>
        protected virtual async Task ListMembersAsync(Document document, SourceText text, int pos, CodeCompletionArgs e,
            CancellationToken cancellationToken)
        {
            var service = CompletionService.GetService(document);
            if (service == null)
                return;
            var trigger = e.KeyChar != char.MinValue && !char.IsLetterOrDigit(e.KeyChar) ?
                CompletionTrigger.CreateInsertionTrigger(e.KeyChar) : CompletionTrigger.Invoke;
            var list = await service.GetCompletionsAsync(document, pos, trigger, null, null, cancellationToken)
                .ConfigureAwait(false);
            if (list == null || list.ItemsList.Count == 0)
                return;
            string filter = text.ToString(TextSpan.FromBounds(list.Span.Start, Math.Min(pos, list.Span.End)));
            var items = list.ItemsList.Where(x => string.IsNullOrEmpty(filter) ||
                x.FilterText.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            var best = string.IsNullOrEmpty(filter) ? null :
                service.FilterItems(document, items.ToImmutableArray(), filter).FirstOrDefault();
            var members = new RoslynListMembers();
            foreach (var item in items)
            {
                if (item.Tags.Contains(Microsoft.CodeAnalysis.Tags.WellKnownTags.Snippet) && !HasSnippetMembers(document.Project.Language))
                    continue;
                members.Add(new RoslynListMember(item, service, document));
                if (item == best)
                    members.SelIndex = members.Count - 1;
            }

            members.FocusMode = CodeCompletionFocusMode(list, members.SelIndex);
            e.StartPosition = GetPositionFromPos(text, list.Span.Start);
            e.EndPosition = GetPositionFromPos(text, list.Span.End);
            e.CompletionName = filter;
            e.SelIndex = members.SelIndex;
            e.Provider = members;
        }

        /// <summary>
        /// Fills the signatures of the method called at the specified position.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="text">The document text.</param>
        /// <param name="pos">The character index.</param>
        /// <param name="e">Code completion arguments.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        protected virtual void FillParameterInfo(Document document, SourceText text, int pos, CodeCompletionArgs e,
            CancellationToken cancellationToken)
        {
            var trigger = new SignatureHelpTriggerInfo
            {
                TriggerReason = e.KeyChar != char.MinValue ? SignatureHelpTriggerReason.TypeCharCommand :
                    SignatureHelpTriggerReason.InvokeSignatureHelpCommand,
                TriggerCharacter = e.KeyChar != char.MinValue ? e.KeyChar : (char?)null,
            };
            var items = signatureHelpProvider.GetItems(document, pos, trigger, cancellationToken);
            if (items == null || items.Items.Count == 0)
                return;
            var members = new ParameterInfo();
            foreach (var item in items.Items)
            {
                var member = (ListMember)members.AddListMember();
                member.Name = item.ToDisplayString(false, null);
                member.Description = item.GetDescription();
                member.CurrentParamIndex = items.ArgumentIndex;
                member.Parameters = new ParameterMembers();
                foreach (var parameter in item.Parameters)
                {
                    var parameterMember = member.Parameters.AddParameterMember();
                    parameterMember.Name = parameter.Name;
                    parameterMember.Text = parameter.ToDisplayString(false, null);
                    parameterMember.Description = parameter.GetDescription();
                }
            }

            members.SelIndex = items.SelectedItemIndex ?? 0;
            e.StartPosition = GetPositionFromPos(text, items.ApplicableSpan.Start);
            e.EndPosition = GetPositionFromPos(text, items.ApplicableSpan.End);
            e.SelIndex = members.SelIndex;
            e.Provider = members;
        }

        /// <summary>
        /// Fills the description of the symbol at the specified position.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="text">The document text.</param>
        /// <param name="pos">The character index.</param>
        /// <param name="e">Code completion arguments.</param>
        protected virtual void FillQuickInfo(Document document, SourceText text, int pos, CodeCompletionArgs e)
        {
            var model = document.GetSemanticModelAsync().Result;
            var position = GetPositionFromPos(text, pos);
            var symbol = FindDeclaration(model, position, true);
            if (symbol == null || !FindReferenceToken(model.SyntaxTree, position, out var token, out _))
                return;
            var comment = symbol.GetDocumentationComment();
            var members = new QuickInfo(-1)
            {
                Text = symbol.ToExtendedDisplayString() +
                    (string.IsNullOrEmpty(comment.SummaryText) ? string.Empty : "\r\n" + comment.SummaryText),
            };
            e.StartPosition = GetPositionFromPos(text, token.SpanStart);
            e.EndPosition = GetPositionFromPos(text, token.Span.End);
            e.CompletionName = GetQuickInfoName(token.Parent);
            e.Provider = members;
            e.ToolTip = true;
        }

        #endregion Code completion

        #region Formatting

        /// <inheritdoc/>
        public virtual bool SmartFormat(ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations)
        {
            if (!GetDocumentTextAndTree(out var document, out var text, out var tree))
                return false;
            int pos = GetPosFromPosition(text, position);
            if (pos <= 0)
                return false;
            var token = tree.GetRoot().FindToken(pos - 1);
            SyntaxNode node = token.Parent;
            if (node == null)
                return false;
            if (IsBlockSyntax(node) && node.Parent != null && !IsBlockSyntax(node.Parent))
                node = node.Parent;
            var span = TextSpan.FromBounds(node.GetFirstToken().GetPreviousToken().Span.End, token.Span.End);
            var end = position;
            return FormatSpan(document, text, tree, span, useSpaces, spacesInTab, operations, ref position, ref end);
        }

        /// <inheritdoc/>
        public virtual bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended,
            ITextUndoList operations)
        {
            if (!GetDocumentTextAndTree(out var document, out var text, out var tree))
                return false;
            int startPos = Math.Max(GetPosFromPosition(text, start), 0);
            int endPos = Math.Max(GetPosFromPosition(text, end), startPos);
            if (extended)
            {
                startPos = Math.Max(text.Lines.GetLineFromPosition(startPos).Start - 1, 0);
                endPos = text.Lines.GetLineFromPosition(endPos).End;
            }

            return FormatSpan(document, text, tree, TextSpan.FromBounds(startPos, endPos), useSpaces, spacesInTab,
                operations, ref start, ref end);
        }

        /// <inheritdoc/>
        public virtual string GetSmartIndent(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            if (!GetDocumentTextAndTree(out var document, out var text, out var tree) || index < 0 || index >= text.Lines.Count)
                return null;
            int indent = indentationProvider.GetIndent(document, index, useSpaces, spacesInTab, CancellationToken.None);
            if (indent < 0)
                indent = GetSyntaxIndent(tree, text, index, spacesInTab);
            if (indent < 0 && autoIndent && index > 0)
                indent = GetLineIndent(text, index - 1, spacesInTab);
            if (indent < 0)
                return null;
            return useSpaces || spacesInTab <= 0 ? new string(' ', indent) :
                new string('\t', indent / spacesInTab) + new string(' ', indent % spacesInTab);
        }

        /// <summary>
        /// Formats the specified node within the span and gives the formatted document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="newRoot">The root node to format.</param>
        /// <param name="span">The span to format.</param>
        /// <param name="useSpaces">Whether to indent with spaces.</param>
        /// <param name="spacesInTab">Number of spaces in a tab.</param>
        /// <returns>The formatted document.</returns>
        protected virtual Document CreateFormattedDocument(Document document, SyntaxNode newRoot, TextSpan span,
            bool useSpaces, int spacesInTab)
        {
            string language = document.Project.Language;
            var workspace = document.Project.Solution.Workspace;
            OptionSet options = workspace.Options
                .WithChangedOption(FormattingOptions.UseTabs, language, !useSpaces)
                .WithChangedOption(FormattingOptions.TabSize, language, spacesInTab)
                .WithChangedOption(FormattingOptions.IndentationSize, language, spacesInTab);
            var args = new FormattingOptionsEventArgs(options);
            Owner?.Notify(args);
            return document.WithSyntaxRoot(Formatter.Format(newRoot, span, workspace, args.Options));
        }

        /// <summary>
        /// Gets text changes made before formatting, such as case corrections.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="text">The document text.</param>
        /// <param name="span">The span to format.</param>
        /// <returns>The text changes, or <see langword="null"/>.</returns>
        protected virtual IEnumerable<TextChange> PreProcessFormatChanges(Document document, SyntaxTree tree,
            SourceText text, TextSpan span)
        {
            return null;
        }

        /// <summary>
        /// Determines whether the specified node is a block of statements.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns><see langword="true"/> if the node is a block.</returns>
        protected virtual bool IsBlockSyntax(SyntaxNode node)
        {
            return false;
        }

        /// <summary>
        /// Determines whether the line after the specified token is indented one level deeper.
        /// </summary>
        /// <param name="token">The last token before the line.</param>
        /// <param name="pos">The character index of the line.</param>
        /// <returns><see langword="true"/> if the line is indented.</returns>
        protected virtual bool IsIndentToken(SyntaxToken token, int pos)
        {
            return false;
        }

        /// <summary>
        /// Determines whether the lines inside the specified node are indented one level deeper than the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="pos">The character index of the line.</param>
        /// <returns><see langword="true"/> if the lines are indented.</returns>
        protected virtual bool IsIndentNode(SyntaxNode node, int pos)
        {
            return IsBlockNode(node, pos);
        }

        /// <summary>
        /// Determines whether the specified node is a block that holds the specified position.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="pos">The character index.</param>
        /// <returns><see langword="true"/> if the node is a block.</returns>
        protected virtual bool IsBlockNode(SyntaxNode node, int pos)
        {
            return false;
        }

        /// <summary>
        /// Determines whether the specified token closes a block at the specified position.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="pos">The character index.</param>
        /// <returns><see langword="true"/> if the token closes a block.</returns>
        protected virtual bool IsCloseToken(SyntaxToken token, int pos)
        {
            return false;
        }

        /// <summary>
        /// Gets the indentation of a line from the syntax around it.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="text">The document text.</param>
        /// <param name="index">Line index.</param>
        /// <param name="spacesInTab">Number of spaces in a tab.</param>
        /// <returns>The indentation, or <c>-1</c>.</returns>
        protected virtual int GetSyntaxIndent(SyntaxTree tree, SourceText text, int index, int spacesInTab)
        {
            var line = text.Lines[index];
            string lineText = line.ToString();
            int pos = line.Start + (lineText.Length - lineText.TrimStart().Length);
            var root = tree.GetRoot();
            var token = root.FindToken(pos);
            if (IsCloseToken(token, pos) && token.Parent != null)
                return GetLineIndent(text, text.Lines.GetLineFromPosition(token.Parent.SpanStart).LineNumber, spacesInTab);
            var prev = token.SpanStart < pos ? token : token.GetPreviousToken();
            if (prev.RawKind == 0)
                return -1;
            int prevLine = text.Lines.GetLineFromPosition(prev.SpanStart).LineNumber;
            if (IsIndentToken(prev, pos))
                return GetLineIndent(text, prevLine, spacesInTab) + spacesInTab;
            for (var node = prev.Parent; node != null; node = node.Parent)
            {
                if (node.SpanStart < pos && IsIndentNode(node, pos))
                    return GetLineIndent(text, text.Lines.GetLineFromPosition(node.SpanStart).LineNumber, spacesInTab) + spacesInTab;
            }

            return -1;
        }

        private static int GetLineIndent(SourceText text, int index, int spacesInTab)
        {
            int result = 0;
            foreach (char ch in text.Lines[index].ToString())
            {
                if (ch == '\t' && spacesInTab > 0)
                    result += spacesInTab - (result % spacesInTab);
                else if (ch == ' ')
                    result++;
                else
                    break;
            }

            return result;
        }

        private bool FormatSpan(Document document, SourceText text, SyntaxTree tree, TextSpan span, bool useSpaces,
            int spacesInTab, ITextUndoList operations, ref Point start, ref Point end)
        {
            var preChanges = PreProcessFormatChanges(document, tree, text, span);
            var formatted = CreateFormattedDocument(document, tree.GetRoot(), span, useSpaces, spacesInTab);
            var changes = formatted.GetTextChangesAsync(document).Result.ToList();
            if (preChanges != null)
            {
                foreach (var change in preChanges)
                {
                    if (!changes.Any(x => x.Span.IntersectsWith(change.Span)))
                        changes.Add(change);
                }
            }

            if (changes.Count == 0)
                return false;
            int startPos = GetPosFromPosition(text, start);
            int endPos = GetPosFromPosition(text, end);
            int newStart = startPos;
            int newEnd = endPos;
            foreach (var change in changes.OrderByDescending(x => x.Span.Start))
            {
                operations.Add(new TextUndo(GetPositionFromPos(text, change.Span.Start),
                    GetPositionFromPos(text, change.Span.End), change.NewText));
                int delta = change.NewText.Length - change.Span.Length;
                if (change.Span.End <= startPos)
                    newStart += delta;
                if (change.Span.End <= endPos)
                    newEnd += delta;
            }

            var result = text.WithChanges(changes);
            start = GetPositionFromPos(result, newStart);
            end = GetPositionFromPos(result, newEnd);
            return true;
        }

        #endregion Formatting

        #region Comments and snippets

        /// <inheritdoc/>
        public virtual string GetXmlComment()
        {
            return string.Empty;
        }

        /// <inheritdoc/>
        public virtual bool ProcessAutoComplete(string text, Point position, out string code)
        {
            code = string.Empty;
            return false;
        }

        /// <inheritdoc/>
        public virtual bool ProcessSnippetBody(string text, Point position, out string code)
        {
            code = string.Empty;
            return false;
        }

        #endregion Comments and snippets

        #region Code actions

        /// <inheritdoc/>
        public virtual async Task<IList<ICodeFix>> GetCodeFixesAsync(ISyntaxError error, bool allDocuments,
            CancellationToken cancellationToken)
        {
            var result = new List<ICodeFix>();
            var document = Document;
            if (document == null || !(error?.UserData is Diagnostic diagnostic))
                return result;
            var fixes = await codeFixProvider.GetCodeFixes(document, diagnostic.Location.SourceSpan, diagnostic,
                allDocuments, cancellationToken).ConfigureAwait(false);
            if (fixes != null)
            {
                foreach (var fix in fixes.SelectMany(x => x.Fixes))
                    result.Add(new RoslynCodeAction(this, fix.Action));
            }

            return result;
        }

        /// <inheritdoc/>
        public virtual async Task<bool> HasCodeFixesAsync(ISyntaxError error, bool allDocuments,
            CancellationToken cancellationToken)
        {
            var document = Document;
            if (document == null || !(error?.UserData is Diagnostic diagnostic))
                return false;
            return await codeFixProvider.HasCodeFixes(document, diagnostic.Location.SourceSpan, diagnostic,
                allDocuments, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public virtual async Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(Point startPos, Point endPos,
            bool allDocuments, CancellationToken cancellationToken)
        {
            var result = new List<ICodeRefactor>();
            if (!GetRefactoringSpan(startPos, endPos, out var document, out var span))
                return result;
            var refactorings = await codeRefactoringProvider.GetRefactoringsAsync(document, span, allDocuments,
                cancellationToken).ConfigureAwait(false);
            if (refactorings != null)
            {
                foreach (var action in refactorings.SelectMany(x => x.Actions))
                    result.Add(new RoslynCodeAction(this, action));
            }

            return result;
        }

        /// <inheritdoc/>
        public virtual async Task<bool> HasCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments,
            CancellationToken cancellationToken)
        {
            if (!GetRefactoringSpan(startPos, endPos, out var document, out var span))
                return false;
            return await codeRefactoringProvider.HasCodeRefactors(document, span, allDocuments, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Applies a code action to the solution and gives the changes of the current document.
        /// </summary>
        /// <param name="action">The code action.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The changes of the current document, as edits of its text.</returns>
        protected internal virtual async Task<TextUndoList> ApplyCodeActionAsync(CodeAction action,
            CancellationToken cancellationToken)
        {
            var result = new TextUndoList();
            var document = Document;
            if (document == null)
                return result;
            var text = await document.GetTextAsync(cancellationToken).ConfigureAwait(false);
            foreach (var operation in await action.GetOperationsAsync(cancellationToken).ConfigureAwait(false))
            {
                if (!(operation is ApplyChangesOperation apply))
                    continue;
                var changedSolution = apply.ChangedSolution;
                foreach (var changes in changedSolution.GetChanges(document.Project.Solution).GetProjectChanges())
                {
                    foreach (var id in changes.GetChangedDocuments(true))
                    {
                        var newText = await changedSolution.GetDocument(id).GetTextAsync(cancellationToken).ConfigureAwait(false);
                        if (id == DocumentId)
                        {
                            foreach (var change in newText.GetTextChanges(text).OrderByDescending(x => x.Span.Start))
                                result.Add(new TextUndo(GetPositionFromPos(text, change.Span.Start),
                                    GetPositionFromPos(text, change.Span.End), change.NewText));
                        }
                        else
                            solution.ReplaceDocument(id, newText);
                    }
                }
            }

            return result;
        }

        private bool GetRefactoringSpan(Point startPos, Point endPos, out Document document, out TextSpan span)
        {
            span = default;
            if (!GetDocumentTextAndTree(out document, out var text, out _))
                return false;
            int start = GetPosFromPosition(text, startPos);
            int end = endPos.X < 0 || endPos.Y < 0 ? start : GetPosFromPosition(text, endPos);
            if (start < 0)
                return false;
            span = TextSpan.FromBounds(Math.Min(start, end), Math.Max(start, end));
            return true;
        }

        #endregion Code actions
    }
}
