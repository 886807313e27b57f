using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Veldevik.Syntax.Parsers.Lsp;

namespace Veldevik.Example
{
    /// <summary>
    /// A C/C++ parser on the clangd found on the PATH.
    /// </summary>
    public sealed class ClangdParser : LspParser
    {
        public ClangdParser()
        {
            LanguageExtension = ".cpp";
        }

        /// <summary>
        /// Gets or sets a value indicating whether clangd formats typed text instead of the language's indentation rules.
        /// </summary>
        public bool FormatOnServer { get; set; }

        protected override bool UseTokenizerForSmartFormat => !FormatOnServer;

        protected override LspWorkspace CreateWorkspace()
        {
            var workspace = new LspWorkspace(new ClangdLocator(), "cpp");
            workspace.DeploymentOptions.Mode = ServerDeploymentMode.System;
            return workspace;
        }

        /// <summary>
        /// Finds clangd on the PATH (System) or in a given directory (ApplicationDefined); it is not embedded.
        /// </summary>
        public sealed class ClangdLocator : ServerLocator
        {
            protected override ProcessStartInfo DeployEmbeddedServer(string targetDirectory) => throw new NotSupportedException();

            protected override ProcessStartInfo LocateSystemServer() => new ProcessStartInfo(
                Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator).Select(x => Path.Combine(x, "clangd")).First(File.Exists),
                "--log=error");

            protected override ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory)
                => new ProcessStartInfo(Path.Combine(applicationDefinedServerDirectory, "clangd"), "--log=error");
        }
    }
}
