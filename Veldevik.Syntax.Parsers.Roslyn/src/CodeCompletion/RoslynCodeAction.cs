using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CodeActions;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Represents a code fix or refactoring offered by Roslyn for the document of a <see cref="RoslynRepository"/>.
    /// </summary>
    public class RoslynCodeAction : ICodeFix, ICodeRefactor, IApplicableCodeAction
    {
        private readonly RoslynRepository repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynCodeAction"/> class.
        /// </summary>
        /// <param name="repository">The repository whose document the action changes.</param>
        /// <param name="action">The Roslyn code action.</param>
        public RoslynCodeAction(RoslynRepository repository, CodeAction action)
        {
            this.repository = repository;
            Action = action;
        }

        /// <summary>
        /// Gets the Roslyn code action.
        /// </summary>
        public CodeAction Action { get; }

        /// <inheritdoc/>
        public string Description => Action.Title;

        /// <inheritdoc/>
        public string ActionName => Action.Title;

        /// <inheritdoc/>
        public string ActionDescription => Action.Title;

        /// <inheritdoc/>
        public IEnumerable<ICodeRefactor> Children =>
            Action.NestedActions.Select(x => new RoslynCodeAction(repository, x)).ToList();

        /// <summary>
        /// Applies the action: other documents of the solution are changed in place, the changes of the
        /// parser's own document are sent to the editor as a <see cref="TextChangesEventArgs"/> notification.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The edits of the parser's document.</returns>
        public async Task<TextUndoList> ApplyAsync(CancellationToken cancellationToken = default)
        {
            var result = await repository.ApplyCodeActionAsync(Action, cancellationToken).ConfigureAwait(false);
            if (result.Count > 0)
                repository.Owner?.Notify(new TextChangesEventArgs(result));
            return result;
        }
    }
}
