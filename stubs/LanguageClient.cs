// Stands in for OmniSharp.Extensions.LanguageServer.Client.LanguageClient, from the OmniSharp.Extensions.LanguageClient
// package that no registry here serves. It runs a language server process and talks JSON-RPC with it over its standard
// streams through the served OmniSharp.Extensions.JsonRpc; it offers the members the Lsp part calls: ServerSettings and
// TextDocument (same request names), plus starting, shutdown and exit.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using OmniSharp.Extensions.JsonRpc;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Serialization;

namespace OmniSharp.Extensions.LanguageServer.Client
{
    /// <summary>
    /// A client of one language server process.
    /// </summary>
    public sealed class LanguageClient : IDisposable
    {
        private readonly Process process;
        private readonly JsonRpcServer rpc;

        private LanguageClient(Process process, JsonRpcServer rpc, InitializeResult serverSettings)
        {
            this.process = process;
            this.rpc = rpc;
            ServerSettings = serverSettings;
            TextDocument = new TextDocumentClient(rpc);
        }

        /// <summary>
        /// Gets what the server answered to initialize, with its capabilities.
        /// </summary>
        public InitializeResult ServerSettings { get; }

        /// <summary>
        /// Gets the text document requests and notifications.
        /// </summary>
        public TextDocumentClient TextDocument { get; }

        /// <summary>
        /// Starts the server, connects to its standard input and output (its error output is read and dropped),
        /// sends initialize and initialized, and hands each publishDiagnostics notification to a callback.
        /// </summary>
        public static async Task<LanguageClient> StartAsync(
            ProcessStartInfo startInfo,
            InitializeParams clientSettings,
            Action<PublishDiagnosticsParams> onPublishDiagnostics,
            CancellationToken cancellationToken = default)
        {
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            var process = Process.Start(startInfo) ?? throw new InvalidOperationException(startInfo.FileName);
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();

            try
            {
                var rpc = await JsonRpcServer.From(
                    options => options
                        .WithInput(process.StandardOutput.BaseStream)
                        .WithOutput(process.StandardInput.BaseStream)
                        .WithSerializer(new LspSerializer(ClientVersion.Lsp3))
                        .OnNotification<PublishDiagnosticsParams>("textDocument/publishDiagnostics", onPublishDiagnostics),
                    cancellationToken).ConfigureAwait(false);
                var result = await rpc.SendRequest(clientSettings, cancellationToken).ConfigureAwait(false);
                rpc.SendNotification("initialized", new InitializedParams());
                return new LanguageClient(process, rpc, result);
            }
            catch
            {
                if (!process.HasExited)
                    process.Kill();
                process.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Asks the server to shut down, then tells it to exit.
        /// </summary>
        public async Task ShutdownAsync(CancellationToken cancellationToken = default)
        {
            await rpc.SendRequest("shutdown").ReturningVoid(cancellationToken).ConfigureAwait(false);
            rpc.SendNotification("exit");
        }

        /// <summary>
        /// Closes the connection; a server that has not exited a moment later is killed.
        /// </summary>
        public void Dispose()
        {
            if (!process.WaitForExit(2000))
                process.Kill();
            rpc.Dispose();
            process.Dispose();
        }
    }

    /// <summary>
    /// The textDocument requests and notifications of a <see cref="LanguageClient"/>.
    /// </summary>
    public sealed class TextDocumentClient
    {
        private readonly IResponseRouter router;

        internal TextDocumentClient(IResponseRouter router)
        {
            this.router = router;
        }

        public void DidOpenTextDocument(DidOpenTextDocumentParams @params) => router.SendNotification(@params);

        public void DidChangeTextDocument(DidChangeTextDocumentParams @params) => router.SendNotification(@params);

        public void DidCloseTextDocument(DidCloseTextDocumentParams @params) => router.SendNotification(@params);

        public Task<CompletionList> RequestCompletion(CompletionParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<SignatureHelp?> RequestSignatureHelp(SignatureHelpParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<Hover?> RequestHover(HoverParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<LocationOrLocationLinks?> RequestDefinition(DefinitionParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<LocationContainer?> RequestReferences(ReferenceParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<DocumentHighlightContainer?> RequestDocumentHighlight(DocumentHighlightParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<TextEditContainer?> RequestDocumentRangeFormatting(DocumentRangeFormattingParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<TextEditContainer?> RequestDocumentOnTypeFormatting(DocumentOnTypeFormattingParams @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);

        public Task<Container<FoldingRange>?> RequestFoldingRange(FoldingRangeRequestParam @params, CancellationToken cancellationToken = default)
            => router.SendRequest(@params, cancellationToken);
    }
}
