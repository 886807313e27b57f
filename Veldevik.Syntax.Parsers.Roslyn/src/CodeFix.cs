using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// This class represents a code action produced by <see cref="CodeFixProvider"/>.
    /// </summary>
    public class CodeFix
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFix"/> class.
        /// </summary>
        /// <param name="project">The <see cref="Project"/> to which the diagnostics
        /// and generated code fixes belong.</param>
        /// <param name="action">The <see cref="CodeAction"/> provided by
        /// <see cref="CodeFixProvider"/>.</param>
        /// <param name="diagnostics">The <see cref="Diagnostics"/> that are associated with <paramref name="action"/>.</param>
        public CodeFix(
            Project project,
            CodeAction action,
            IEnumerable<Diagnostic> diagnostics)
        {
            Project = project;
            Action = action;
            Diagnostics = diagnostics;
            PrimaryDiagnostic = System.Linq.Enumerable.FirstOrDefault(diagnostics);
        }

        /// <summary>
        /// Project to which the diagnostics and generated code fixes belong.
        /// </summary>
        public Project Project { get; }

        /// <summary>
        /// Code action provided by <see cref="CodeFixProvider"/>.
        /// </summary>
        public CodeAction Action { get; }

        /// <summary>
        /// The diagnostics that are associated with <see cref="Action"/>.
        /// </summary>
        public IEnumerable<Diagnostic> Diagnostics { get; }

        /// <summary>
        /// The primary diagnostic that can be fixed by the fix created by the provider.
        /// </summary>
        public Diagnostic PrimaryDiagnostic { get; }
    }
}
