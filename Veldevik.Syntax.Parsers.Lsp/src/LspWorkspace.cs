using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// One LSP server shared by the parsers connected to it. The server starts when a connected parser first needs
    /// the <see cref="LanguageClient"/>, is found by a <see cref="ServerLocator"/> under <see cref="DeploymentOptions"/>,
    /// and shuts down when the last parser disconnects. Published diagnostics go to the parser of their file and
    /// the last ones of each file are kept.
    /// </summary>
    public class LspWorkspace
    {
        private readonly object sync = new();
        private readonly List<LspParser> parsers = new();
        private readonly Dictionary<string, Container<Diagnostic>> diagnostics = new();
        private readonly ServerLocator serverLocator;
        private LanguageClient? languageClient;
        private bool startFailed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspWorkspace"/> class.
        /// </summary>
        /// <param name="serverLocator">Finds the server to start.</param>
        /// <param name="languageID">The LSP language identifier of the documents, e.g. "cpp".</param>
        public LspWorkspace(ServerLocator serverLocator, string languageID)
        {
            this.serverLocator = serverLocator ?? throw new ArgumentNullException(nameof(serverLocator));
            LanguageID = languageID;
            DeploymentOptions = new ServerDeploymentOptions(() => languageClient is not null);
        }

        /// <summary>
        /// Gets the LSP language identifier of the documents.
        /// </summary>
        public string LanguageID { get; }

        /// <summary>
        /// Gets how the server is located; they can be changed only before it starts.
        /// </summary>
        public ServerDeploymentOptions DeploymentOptions { get; }

        /// <summary>
        /// Gets the client of the running server, starting it on first use while a parser is connected;
        /// null when no parser is connected or the server could not be started.
        /// </summary>
        public LanguageClient? LanguageClient
        {
            get
            {
                lock (sync)
                {
                    if (languageClient is null && !startFailed && parsers.Count > 0)
                    {
                        try
                        {
                            var startInfo = serverLocator.GetServerStartInfo(DeploymentOptions);
                            var settings = new InitializeParams
                            {
                                ProcessId = Process.GetCurrentProcess().Id,
                                Capabilities = new ClientCapabilities(),
                            };

                            // Started off the caller's synchronization context, so that a UI thread waiting
                            // here does not hold up the replies.
                            languageClient = Task.Run(() => LanguageClient.StartAsync(startInfo, settings, OnPublishDiagnostics))
                                .GetAwaiter().GetResult();
                        }
                        catch (Exception ex) when (ex is InvalidOperationException or IOException or System.ComponentModel.Win32Exception)
                        {
                            startFailed = true;
                        }
                    }

                    return languageClient;
                }
            }
        }

        /// <summary>
        /// Connects a parser: it receives the diagnostics of its file.
        /// </summary>
        public void ConnectParser(LspParser parser)
        {
            lock (sync)
            {
                if (!parsers.Contains(parser))
                    parsers.Add(parser);
            }
        }

        /// <summary>
        /// Disconnects a parser; after the last one the server is shut down.
        /// </summary>
        public void DisconnectParser(LspParser parser)
        {
            LanguageClient? client = null;
            lock (sync)
            {
                if (parsers.Remove(parser) && parsers.Count == 0)
                {
                    client = languageClient;
                    languageClient = null;
                    startFailed = false;
                    diagnostics.Clear();
                }
            }

            if (client is not null)
            {
                Task.Run(() => client.ShutdownAsync()).Wait(TimeSpan.FromSeconds(5));
                client.Dispose();
            }
        }

        /// <summary>
        /// Sends the last diagnostics published for the parser's file to it.
        /// </summary>
        public void PublishDiagnosticsToParser(LspParser parser)
        {
            Container<Diagnostic>? value = null;
            lock (sync)
            {
                string? fileName = parser.GetFileName();
                if (fileName is not null)
                    diagnostics.TryGetValue(Path.GetFullPath(fileName), out value);
            }

            if (value is not null)
                parser.OnPublishDiagnostics(value);
        }

        /// <summary>
        /// Finds the document of a connected parser by its file name.
        /// </summary>
        /// <returns>The document, or null when no connected parser has that file.</returns>
        public LspDocument? TryGetDocumentByFileName(string fileName)
        {
            LspParser? parser;
            string fullPath = Path.GetFullPath(fileName);
            lock (sync)
                parser = parsers.FirstOrDefault(x => IsFile(x, fullPath));
            return parser?.Document;
        }

        private static bool IsFile(LspParser parser, string fullPath)
        {
            string? fileName = parser.GetFileName();
            return fileName is not null && Path.GetFullPath(fileName) == fullPath;
        }

        private void OnPublishDiagnostics(PublishDiagnosticsParams value)
        {
            string fullPath = Path.GetFullPath(value.Uri.GetFileSystemPath());
            LspParser[] targets;
            lock (sync)
            {
                diagnostics[fullPath] = value.Diagnostics;
                targets = parsers.Where(x => IsFile(x, fullPath)).ToArray();
            }

            foreach (var parser in targets)
                parser.OnPublishDiagnostics(value.Diagnostics);
        }
    }
}
