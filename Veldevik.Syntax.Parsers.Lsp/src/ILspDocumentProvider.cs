namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Gives the LSP document that requests to the server refer to.
    /// </summary>
    public interface ILspDocumentProvider
    {
        /// <summary>
        /// Gets the open document, or null when there is none.
        /// </summary>
        LspDocument? Document { get; }
    }
}
