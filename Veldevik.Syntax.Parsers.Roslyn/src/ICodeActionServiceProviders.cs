using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides code fixes for diagnostics of a document.
    /// </summary>
    public interface ICodeFixServiceProvider
    {
        /// <summary>
        /// Gets the code fixes for the diagnostic.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="textSpan">The span of the diagnostic.</param>
        /// <param name="diagnostic">The diagnostic.</param>
        /// <param name="allDocuments">Whether fixes may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The code fixes by provider.</returns>
        Task<IEnumerable<CodeFixCollection>> GetCodeFixes(Document document, TextSpan textSpan, Diagnostic diagnostic,
            bool allDocuments, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether there are code fixes for the diagnostic.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="textSpan">The span of the diagnostic.</param>
        /// <param name="diagnostic">The diagnostic.</param>
        /// <param name="allDocuments">Whether fixes may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see langword="true"/> if there are code fixes.</returns>
        Task<bool> HasCodeFixes(Document document, TextSpan textSpan, Diagnostic diagnostic, bool allDocuments,
            CancellationToken cancellationToken);
    }

    /// <summary>
    /// Provides code refactorings for a span of a document.
    /// </summary>
    public interface ICodeRefactoringServiceProvider
    {
        /// <summary>
        /// Gets the code refactorings for the span.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="textSpan">The span.</param>
        /// <param name="allDocuments">Whether refactorings may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The code refactorings by provider.</returns>
        Task<IEnumerable<CodeRefactoring>> GetRefactoringsAsync(Document document, TextSpan textSpan, bool allDocuments,
            CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether there are code refactorings for the span.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="textSpan">The span.</param>
        /// <param name="allDocuments">Whether refactorings may change other documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns><see langword="true"/> if there are code refactorings.</returns>
        Task<bool> HasCodeRefactors(Document document, TextSpan textSpan, bool allDocuments,
            CancellationToken cancellationToken);
    }

    /// <summary>
    /// Computes the indentation of a line of a document.
    /// </summary>
    public interface IIndentationProvider
    {
        /// <summary>
        /// Gets the indent column of the line.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="line">Line index.</param>
        /// <param name="useSpaces">Whether to indent with spaces.</param>
        /// <param name="spacesInTab">Number of spaces in a tab.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The indent column, or <c>-1</c>.</returns>
        int GetIndent(Document document, int line, bool useSpaces, int spacesInTab, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the indent column of the line, indenting with 4 spaces.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="line">Line index.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The indent column, or <c>-1</c>.</returns>
        int GetIndent(Document document, int line, CancellationToken cancellationToken);
    }
}
