using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Veldevik.Syntax.Parsers.Lsp.Tests
{
    /// <summary>
    /// Finds clangd: on the PATH (System) or in a given directory (ApplicationDefined); it is not embedded.
    /// </summary>
    internal sealed class ClangdLocator : ServerLocator
    {
        protected override ProcessStartInfo DeployEmbeddedServer(string? targetDirectory) => throw new NotSupportedException();

        protected override ProcessStartInfo LocateSystemServer()
        {
            string path = Environment.GetEnvironmentVariable("PATH")!.Split(Path.PathSeparator)
                .Select(x => Path.Combine(x, "clangd")).First(File.Exists);
            return new ProcessStartInfo(path, "--log=error");
        }

        protected override ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory)
            => new(Path.Combine(applicationDefinedServerDirectory, "clangd"), "--log=error");
    }

    /// <summary>
    /// A C++ parser on the installed clangd.
    /// </summary>
    internal sealed class ClangdParser : LspParser
    {
        public ClangdParser()
        {
            LanguageExtension = ".cpp";
        }

        public bool FormatOnServer { get; set; }

        protected override bool UseTokenizerForSmartFormat => !FormatOnServer;

        protected override LspWorkspace CreateWorkspace()
        {
            var workspace = new LspWorkspace(new ClangdLocator(), "cpp");
            workspace.DeploymentOptions.Mode = ServerDeploymentMode.System;
            return workspace;
        }
    }
}
