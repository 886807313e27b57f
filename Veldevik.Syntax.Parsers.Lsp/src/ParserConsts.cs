namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Defaults of the LSP parsers.
    /// </summary>
    internal static class ParserConsts
    {
        /// <summary>
        /// The default delay in milliseconds between a text change and the reparse.
        /// </summary>
        public static int DefaultSyntaxInterval = 200;
    }
}
