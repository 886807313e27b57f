namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Where the LSP server comes from.
    /// </summary>
    public enum ServerDeploymentMode
    {
        /// <summary>
        /// The server is shipped with the application and deployed to the file system.
        /// </summary>
        Embedded,

        /// <summary>
        /// The server installed on the system is used.
        /// </summary>
        System,

        /// <summary>
        /// The server is in the directory the application names.
        /// </summary>
        ApplicationDefined,
    }
}
