using System;
using System.Text;
using Microsoft.CodeAnalysis.Text;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Represents a source text over a string that belongs to the specified text container, so that a document
    /// opened in a workspace follows the changes of this container.
    /// </summary>
    public class RoslynSourceText : SourceText
    {
        private readonly string source;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynSourceText"/> class.
        /// </summary>
        /// <param name="container">The container that holds this text.</param>
        /// <param name="source">The text.</param>
        public RoslynSourceText(SourceTextContainer container, string source)
            : base(container: container)
        {
            this.source = source ?? string.Empty;
        }

        /// <inheritdoc/>
        public override Encoding Encoding => null;

        /// <inheritdoc/>
        public override int Length => source.Length;

        /// <inheritdoc/>
        public override char this[int position] => source[position];

        /// <inheritdoc/>
        public override void CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count)
        {
            source.CopyTo(sourceIndex, destination, destinationIndex, count);
        }

        /// <inheritdoc/>
        public override string ToString(TextSpan span)
        {
            if (span.End > Length)
                throw new ArgumentOutOfRangeException(nameof(span));
            return span.Start == 0 && span.Length == Length ? source : source.Substring(span.Start, span.Length);
        }
    }
}
