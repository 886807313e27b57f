using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// This class is similar to <see cref="CodeRefactoringProvider"/>.
    /// </summary>
    public class CodeRefactoring
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeRefactoring" /> class.
        /// </summary>
        ///
        /// <param name="provider">The code refactoring provider associated with this set of <see cref="CodeFix"/>.</param>
        /// <param name="textSpan">The span to which this code refactoring is applicable.</param>
        /// <param name="actions">The individual code actions.</param>
        public CodeRefactoring(object provider, TextSpan textSpan, IEnumerable<CodeAction> actions)
        {
            Provider = provider;
            TextSpan = textSpan;
            Actions = actions;
        }

        /// <summary>
        /// An <see cref="object"/> which can be cast to the code refactoring provider associated
        /// with this set of <see cref="CodeRefactoring"/>.
        /// </summary>
        public object Provider { get; }

        /// <summary>
        /// The span to which this code refactoring is applicable.
        /// </summary>
        public TextSpan TextSpan { get; }

        /// <summary>
        /// The individual code actions.
        /// </summary>
        public IEnumerable<CodeAction> Actions { get; }
    }
}
