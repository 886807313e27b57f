using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// A fix that a parser offers for a syntax error.
    /// </summary>
    public interface ICodeFix
    {
        string Description { get; }
    }

    /// <summary>
    /// A refactoring that a parser offers for a range of text; it may group child refactorings.
    /// </summary>
    public interface ICodeRefactor
    {
        string ActionName { get; }

        string ActionDescription { get; }

        IEnumerable<ICodeRefactor> Children { get; }
    }

    /// <summary>
    /// A code fix or refactoring that the editor can apply: the changes of the parser's own document
    /// reach the editor as a <see cref="TextChangesEventArgs"/> notification of the parser.
    /// </summary>
    public interface IApplicableCodeAction
    {
        Task<TextUndoList> ApplyAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// A named item shown by a code-completion popup, with optional child items.
    /// </summary>
    public interface ICodeCompletionProviderNamedItem
    {
        string Name { get; }

        string Description { get; }

        object CustomData { get; }

        IList<ICodeCompletionProviderNamedItem> ChildItems { get; }
    }

    /// <summary>
    /// A named item shown by a code-completion popup.
    /// </summary>
    public class CodeCompletionProviderNamedItem : ICodeCompletionProviderNamedItem
    {
        public virtual string Name => string.Empty;

        public virtual string Description => string.Empty;

        public virtual object CustomData => null;

        public virtual IList<ICodeCompletionProviderNamedItem> ChildItems => null;
    }

    /// <summary>
    /// A list of code actions shown by the editor.
    /// </summary>
    public interface ICodeActionItems
    {
    }

    /// <summary>
    /// A code action: a code fix or a refactoring.
    /// </summary>
    public interface ICodeActionItem : ICodeCompletionProviderNamedItem
    {
        ICodeFix CodeFix { get; set; }

        ICodeRefactor CodeRefactor { get; set; }

        ICodeActionItems Parent { get; set; }
    }
}
