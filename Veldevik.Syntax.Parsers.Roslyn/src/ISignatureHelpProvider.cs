using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides signature help items for a position in a document.
    /// </summary>
    public interface ISignatureHelpProvider
    {
        /// <summary>
        /// Gets the signature help items at the specified position.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="position">The character index.</param>
        /// <param name="triggerInfo">What triggered signature help.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The items, or <see langword="null"/>.</returns>
        ISignatureHelpItems GetItems(Document document, int position, SignatureHelpTriggerInfo triggerInfo,
            CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Represents the signatures shown for a call and the argument being typed.
    /// </summary>
    public interface ISignatureHelpItems
    {
        /// <summary>
        /// Gets the signatures.
        /// </summary>
        IList<SignatureHelpItem> Items { get; }

        /// <summary>
        /// Gets the span of the arguments the signatures apply to.
        /// </summary>
        TextSpan ApplicableSpan { get; }

        /// <summary>
        /// Gets the index of the current argument.
        /// </summary>
        int ArgumentIndex { get; }

        /// <summary>
        /// Gets the number of arguments typed.
        /// </summary>
        int ArgumentCount { get; }

        /// <summary>
        /// Gets the name of a named current argument.
        /// </summary>
        string ArgumentName { get; }

        /// <summary>
        /// Gets the index of the signature to select.
        /// </summary>
        int? SelectedItemIndex { get; }
    }
}
