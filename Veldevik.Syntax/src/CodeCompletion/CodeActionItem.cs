/*
 * Wraps either a code fix or a code refactoring as a named completion item, so a completion list
 * can show it and hand back the underlying action. When both are set, the fix takes precedence:
 * Name, Description and CustomData read the fix first. Each settable property stores the new
 * reference and then calls a protected virtual hook that subclasses can override. Nested
 * refactorings are exposed as child items, built as fresh wrappers on every read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Represents a code action item.
    /// </summary>
    public class CodeActionItem : CodeCompletionProviderNamedItem, ICodeActionItem
    {
        private ICodeRefactor? codeRefactor;
        private ICodeFix? codeFix;
        private ICodeActionItems? parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeActionItem"/> class.
        /// </summary>
        public CodeActionItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeActionItem"/> class.
        /// </summary>
        /// <param name="parent">The collection that owns this item.</param>
        public CodeActionItem(ICodeActionItems parent)
            : this()
        {
            // The field is assigned directly, so OnParentChanged is not raised during
            // construction.
            this.parent = parent;
        }

        /// <inheritdoc cref="ICodeActionItem.CodeFix" />
        public virtual ICodeFix? CodeFix
        {
            get
            {
                return codeFix;
            }

            set
            {
                // Interface-typed operands compare by reference, so assigning the same instance
                // again skips the hook; the field is updated before the hook runs, so an override
                // sees the new value.
                if (codeFix != value)
                {
                    codeFix = value;
                    OnCodeFixChanged();
                }
            }
        }

        /// <inheritdoc cref="ICodeActionItem.CodeRefactor" />
        public virtual ICodeRefactor? CodeRefactor
        {
            get
            {
                return codeRefactor;
            }

            set
            {
                // Same rule as CodeFix: only a different reference stores the value and raises
                // OnCodeRefactorChanged.
                if (codeRefactor != value)
                {
                    codeRefactor = value;
                    OnCodeRefactorChanged();
                }
            }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get
            {
                // A fix supplies its Description as the name, while a refactoring supplies
                // ActionName; with neither set, the name is empty.
                if (codeFix != null)
                    return codeFix.Description;
                if (codeRefactor != null)
                    return codeRefactor.ActionName;
                return string.Empty;
            }
        }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                if (codeFix != null)
                    return codeFix.Description;
                if (codeRefactor != null)
                    return codeRefactor.ActionDescription;
                return string.Empty;
            }
        }

        /// <inheritdoc/>
        public override object CustomData => (object?)codeFix ?? codeRefactor!;

        /// <inheritdoc cref="ICodeActionItem.Parent" />
        public virtual ICodeActionItems? Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Setting the same parent again is a no-op, and setting null is allowed.
                if (parent != value)
                {
                    parent = value;
                    OnParentChanged();
                }
            }
        }

        /// <inheritdoc/>
        public override IList<ICodeCompletionProviderNamedItem>? ChildItems
        {
            get
            {
                // Returns null rather than an empty list when there are no children, and callers
                // must handle that.
                if(codeRefactor != null && codeRefactor.Children.Any())
                {
                    List<ICodeCompletionProviderNamedItem>  result = new();

                    foreach(var item in codeRefactor.Children)
                    {
                        // Each child gets a new wrapper with no parent, and its own ChildItems
                        // repeats this one level further down.
                        result.Add(new CodeActionItem { CodeRefactor = item });
                    }

                    return result;
                }

                return null;
            }
        }

        /// <summary>
        /// Called when <see cref="CodeFix"/> was changed.
        /// </summary>
        protected virtual void OnCodeFixChanged()
        {
        }

        /// <summary>
        /// Called when <see cref="CodeRefactor"/> was changed.
        /// </summary>
        protected virtual void OnCodeRefactorChanged()
        {
        }

        /// <summary>
        /// Called when <see cref="Parent"/> was changed.
        /// </summary>
        protected virtual void OnParentChanged()
        {
        }
    }
}
