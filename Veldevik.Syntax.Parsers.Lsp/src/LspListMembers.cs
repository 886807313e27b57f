namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Implements <see cref="IListMembers"/> interface for LSP.
    /// </summary>
    public class LspListMembers : Syntax.CodeCompletion.ListMembers
    {
        /// <inheritdoc/>
        public override bool NeedSort => false;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspListMembers"/> class.
        /// </summary>
        public LspListMembers()
        {
        }
    }
}
