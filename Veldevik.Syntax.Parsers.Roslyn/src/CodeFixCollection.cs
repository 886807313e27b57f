using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// This class is similar to <see cref="CodeFixProvider"/>.
    /// </summary>
    public class CodeFixCollection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFixCollection" /> class.
        /// </summary>
        /// <param name="provider">The code fix provider associated with this set of <see cref="CodeFix"/>.</param>
        /// <param name="textSpan">The span to which this code fix is applicable.</param>
        /// <param name="fixes">The individual code fixes.</param>
        public CodeFixCollection(object provider, TextSpan textSpan, IEnumerable<CodeFix> fixes)
        {
            Provider = provider;
            TextSpan = textSpan;
            Fixes = fixes;
        }

        /// <summary>
        /// The code fix provider associated with this set of <see cref="CodeFix"/>.
        /// </summary>
        public object Provider { get; }

        /// <summary>
        /// The span to which this code fix is applicable.
        /// </summary>
        public TextSpan TextSpan { get; }

        /// <summary>
        /// The fixes available for this selection and provider.
        /// </summary>
        public IEnumerable<CodeFix> Fixes { get; }
    }
}
