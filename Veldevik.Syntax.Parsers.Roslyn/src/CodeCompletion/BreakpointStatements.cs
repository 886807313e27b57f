using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    /// <summary>
    /// Finds the C# statement where a breakpoint at a position is set, through Roslyn's own breakpoint spans.
    /// </summary>
    public static class CsStatements
    {
        private static readonly BreakpointSpans Spans = new BreakpointSpans(
            "Microsoft.CodeAnalysis.CSharp.Features", "Microsoft.CodeAnalysis.CSharp.EditAndContinue.BreakpointSpans");

        /// <summary>
        /// Gets the span of the statement where a breakpoint at the specified position is set.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="position">The character index.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="breakpointSpan">The span of the statement.</param>
        /// <returns><see langword="true"/> if there is a statement.</returns>
        public static bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken,
            out TextSpan breakpointSpan)
        {
            return Spans.TryGetBreakpointSpan(tree, position, cancellationToken, out breakpointSpan);
        }
    }

    /// <summary>
    /// Finds the Visual Basic statement where a breakpoint at a position is set, through Roslyn's own breakpoint
    /// spans; finds none when Microsoft.CodeAnalysis.VisualBasic.Features cannot be loaded.
    /// </summary>
    public static class VBStatements
    {
        private static readonly BreakpointSpans Spans = new BreakpointSpans(
            "Microsoft.CodeAnalysis.VisualBasic.Features", "Microsoft.CodeAnalysis.VisualBasic.EditAndContinue.BreakpointSpans");

        /// <summary>
        /// Gets the span of the statement where a breakpoint at the specified position is set.
        /// </summary>
        /// <param name="tree">The syntax tree.</param>
        /// <param name="position">The character index.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="breakpointSpan">The span of the statement.</param>
        /// <returns><see langword="true"/> if there is a statement.</returns>
        public static bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken,
            out TextSpan breakpointSpan)
        {
            return Spans.TryGetBreakpointSpan(tree, position, cancellationToken, out breakpointSpan);
        }
    }

    internal class BreakpointSpans
    {
        private readonly Lazy<MethodInfo> method;

        public BreakpointSpans(string assemblyName, string typeName)
        {
            method = new Lazy<MethodInfo>(() =>
            {
                try
                {
                    return Assembly.Load(assemblyName).GetType(typeName)?.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(x => x.Name == "TryGetBreakpointSpan" && x.GetParameters().Length == 4 &&
                            x.GetParameters()[0].ParameterType == typeof(SyntaxTree));
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        public bool TryGetBreakpointSpan(SyntaxTree tree, int position, CancellationToken cancellationToken,
            out TextSpan breakpointSpan)
        {
            breakpointSpan = default;
            if (method.Value == null)
                return false;
            var args = new object[] { tree, position, cancellationToken, null };
            if (!(bool)method.Value.Invoke(null, args))
                return false;
            breakpointSpan = (TextSpan)args[3];
            return true;
        }
    }
}
