using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents the Roslyn side of a parser: its document in the solution and the services working on it.
    /// </summary>
    public interface IRoslynRepository
    {
        /// <summary>
        /// Gets or sets the name of the project that holds the document; the default project when empty.
        /// </summary>
        string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets id of the document.
        /// </summary>
        DocumentId DocumentId { get; set; }

        /// <summary>
        /// Gets the current document.
        /// </summary>
        Document Document { get; }

        /// <summary>
        /// Gets the semantic model of the current document.
        /// </summary>
        SemanticModel Model { get; }

        /// <summary>
        /// Adds the document to the solution.
        /// </summary>
        /// <param name="fileName">The file name of the document.</param>
        /// <param name="text">The document text.</param>
        /// <returns>Id of the document added.</returns>
        DocumentId AddDocument(string fileName, SourceText text);

        /// <summary>
        /// Replaces the text of the document.
        /// </summary>
        /// <param name="documentId">Id of the document.</param>
        /// <param name="text">The new text.</param>
        void ReplaceDocument(DocumentId documentId, SourceText text);

        /// <summary>
        /// Removes the document from the solution.
        /// </summary>
        void RemoveDocument();

        /// <summary>
        /// Fills the code completion arguments for the specified position.
        /// </summary>
        /// <param name="position">Position in the text.</param>
        /// <param name="e">Code completion arguments.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The task.</returns>
        Task CodeCompletionAsync(Point position, CodeCompletionArgs e, CancellationToken cancellationToken);

        /// <summary>
        /// Finds the symbol referenced or declared at the specified position.
        /// </summary>
        /// <param name="model">Semantic model.</param>
        /// <param name="position">Position in the text.</param>
        /// <param name="declared">Whether a symbol declared at the position is returned.</param>
        /// <returns>The symbol, or <see langword="null"/>.</returns>
        ISymbol FindDeclaration(SemanticModel model, Point position, bool declared);

        /// <summary>
        /// Finds references to the specified symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="allDocuments">Whether to search all documents or only the current one.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The referenced symbols with their locations.</returns>
        Task<IEnumerable<ReferencedSymbol>> FindReferencesAsync(ISymbol symbol, bool allDocuments,
            CancellationToken cancellationToken);

        /// <summary>
        /// Finds implementations of the specified symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The implementing symbols.</returns>
        Task<IEnumerable<ISymbol>> FindImplementations(ISymbol symbol, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the range of the innermost block at the specified position.
        /// </summary>
        /// <param name="position">Position in the text.</param>
        /// <returns>The range, or <see langword="null"/>.</returns>
        IRange GetRangeAt(Point position);

        /// <summary>
        /// Gets the ranges of all blocks that hold the specified position, innermost first.
        /// </summary>
        /// <param name="position">Position in the text.</param>
        /// <param name="ranges">Receives the ranges.</param>
        /// <returns>The innermost range, or <see langword="null"/>.</returns>
        IRange GetRangeAt(Point position, IList<IRange> ranges);

        /// <summary>
        /// Gets the range of the declaration at the specified position.
        /// </summary>
        /// <param name="position">Position in the text.</param>
        /// <returns>The range, or <see langword="null"/>.</returns>
        IRange GetDeclarationAt(Point position);

        /// <summary>
        /// Gets the range of the statement where a breakpoint at the specified position is set.
        /// </summary>
        /// <param name="position">Position in the text.</param>
        /// <returns>The range, or <see langword="null"/>.</returns>
        IRange GetBreakpointStatementAtPosition(Point position);

        /// <summary>
        /// Converts a character index into a text position.
        /// </summary>
        /// <param name="text">The source text.</param>
        /// <param name="pos">The character index.</param>
        /// <returns>The text position.</returns>
        Point GetPositionFromPos(SourceText text, int pos);

        /// <summary>
        /// Formats the code that ends at the specified position.
        /// </summary>
        /// <param name="position">Position in the text.</param>
        /// <param name="useSpaces">Whether to indent with spaces.</param>
        /// <param name="spacesInTab">Number of spaces in a tab.</param>
        /// <param name="operations">Receives the text changes.</param>
        /// <returns><see langword="true"/> if the text was changed.</returns>
        bool SmartFormat(ref Point position, bool useSpaces, int spacesInTab, ITextUndoList operations);

        /// <summary>
        /// Formats the code in the specified range.
        /// </summary>
        /// <param name="start">Start of the range.</param>
        /// <param name="end">End of the range.</param>
        /// <param name="useSpaces">Whether to indent with spaces.</param>
        /// <param name="spacesInTab">Number of spaces in a tab.</param>
        /// <param name="extended">Whether the range is extended to whole statements.</param>
        /// <param name="operations">Receives the text changes.</param>
        /// <returns><see langword="true"/> if the text was changed.</returns>
        bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended,
            ITextUndoList operations);

        /// <summary>
        /// Gets the indentation of the specified line.
        /// </summary>
        /// <param name="index">Line index.</param>
        /// <param name="autoIndent">Whether to fall back to the indentation of the previous line.</param>
        /// <param name="useSpaces">Whether to indent with spaces.</param>
        /// <param name="spacesInTab">Number of spaces in a tab.</param>
        /// <returns>The indentation string, or <see langword="null"/>.</returns>
        string GetSmartIndent(int index, bool autoIndent, bool useSpaces, int spacesInTab);

        /// <summary>
        /// Gets the start of a documentation comment line.
        /// </summary>
        /// <returns>The comment start, or an empty string.</returns>
        string GetXmlComment();

        /// <summary>
        /// Gets the code that completes the construct at the specified position.
        /// </summary>
        /// <param name="text">The current line.</param>
        /// <param name="position">Position in the text.</param>
        /// <param name="code">The code to insert.</param>
        /// <returns><see langword="true"/> if there is code to insert.</returns>
        bool ProcessAutoComplete(string text, Point position, out string code);

        /// <summary>
        /// Gets the code that fills a snippet field at the specified position.
        /// </summary>
        /// <param name="text">The snippet field function.</param>
        /// <param name="position">Position in the text.</param>
        /// <param name="code">The code to insert.</param>
        /// <returns><see langword="true"/> if there is code to insert.</returns>
        bool ProcessSnippetBody(string text, Point position, out string code);

        /// <summary>
        /// Gets code fixes for the specified error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="allDocuments">Whether fixes may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The code fixes.</returns>
        Task<IList<ICodeFix>> GetCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken);

        /// <summary>
        /// Gets code refactorings for the specified range.
        /// </summary>
        /// <param name="startPos">Start of the range.</param>
        /// <param name="endPos">End of the range.</param>
        /// <param name="allDocuments">Whether refactorings may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The code refactorings.</returns>
        Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments,
            CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether there are code fixes for the specified error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="allDocuments">Whether fixes may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see langword="true"/> if there are code fixes.</returns>
        Task<bool> HasCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether there are code refactorings for the specified range.
        /// </summary>
        /// <param name="startPos">Start of the range.</param>
        /// <param name="endPos">End of the range.</param>
        /// <param name="allDocuments">Whether refactorings may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see langword="true"/> if there are code refactorings.</returns>
        Task<bool> HasCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments,
            CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether the specified node can be collapsed.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="outlineText">The text shown for the collapsed node.</param>
        /// <param name="span">The span to collapse.</param>
        /// <param name="checkStatements">Whether statements are collapsed too.</param>
        /// <returns><see langword="true"/> if the node can be collapsed.</returns>
        bool IsCollapsible(SyntaxNode node, out string outlineText, out TextSpan span, bool checkStatements);

        /// <summary>
        /// Determines whether the specified comments can be collapsed.
        /// </summary>
        /// <param name="triviaList">The trivia.</param>
        /// <param name="outlineText">The text shown for the collapsed comment.</param>
        /// <param name="span">The span to collapse.</param>
        /// <returns><see langword="true"/> if the comments can be collapsed.</returns>
        bool IsCollapsible(IEnumerable<SyntaxTrivia> triviaList, out string outlineText, out TextSpan span);

        /// <summary>
        /// Determines whether the specified node gets a structure guide line.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="span">The span of the guide line.</param>
        /// <returns><see langword="true"/> if the node gets a guide line.</returns>
        bool IsStructureGuideNode(SyntaxNode node, out TextSpan span);

        /// <summary>
        /// Determines whether the specified node ends a member that a content divider follows.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="span">The span of the node.</param>
        /// <returns><see langword="true"/> if a divider follows the node.</returns>
        bool IsContentDivider(SyntaxNode node, out TextSpan span);
    }
}
