namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// LSP document associated with the open file.
    /// </summary>
    public class LspDocument
    {
        /// <summary>
        /// Create document associated with the open file.
        /// </summary>
        public LspDocument(
            string fileName,
            OmniSharp.Extensions.LanguageServer.Client.LanguageClient client,
            IStringList strings)
        {
            // No argument is checked here; null values are stored as given and only surface where
            // FileName, Client or Strings are read.
            FileName = fileName;
            Client = client;
            Strings = strings;
        }

        /// <summary>
        /// Gets the file name for this document.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets the connected LSP client.
        /// </summary>
        public OmniSharp.Extensions.LanguageServer.Client.LanguageClient Client { get; }

        /// <summary>
        /// Gets the list of strings of this document.
        /// </summary>
        public IStringList Strings { get; }
    }
}
