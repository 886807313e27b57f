/*
 * Connects an editor syntax parser to a Language Server Protocol client. A TextMate tokenizer
 * handles coloring, indentation and, by default, on-type formatting. Requests to the server handle
 * declarations, references, folding, range formatting, completion and diagnostics. UpdateDocument
 * keeps the server's copy of the text current: it opens the file on the workspace's client and
 * sends the full text with a rising version on every call, and file name, workspace, load and
 * prepare changes all route through it. Each request kind has its own cancellation source, and
 * results reach the editor through Notify. Derived classes supply the workspace through
 * CreateWorkspace and may override tokenizer creation, diagnostic conversion and folding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Lsp.Detail;
using Veldevik.Syntax.Parsers.TextMate;
using OmniSharp.Extensions.JsonRpc.Server;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp
{
    /// <summary>
    /// Represents the base class for LSP powered parsers.
    /// </summary>
    /// <remarks>
    /// Use it as base class to support any programming language.
    /// </remarks>
    public abstract class LspParser : SyntaxParser, ILspDocumentProvider
    {
        /// <summary>
        /// There is one cancellation source per request kind: completion, references, declaration
        /// and outline. Starting a request cancels the pending one of the same kind, and
        /// StopParsing cancels and clears all four. Declaration and reference lookups create a
        /// source only when the caller passes no token of its own.
        /// </summary>
        private CancellationTokenSource? completionTokenSource;
        private CancellationTokenSource? referenceTokenSource;
        private CancellationTokenSource? declarationTokenSource;
        private CancellationTokenSource? outlineTokenSource;
        /// <summary>
        /// This becomes true once DidOpen has been sent for the current document. Prepare (on save,
        /// load or new) and Outline (after StopParsing) clear it, which makes UpdateDocumentCore
        /// close the file on the server and open it again with full text.
        /// </summary>
        private bool opened;
        /// <summary>
        /// This is the version sent with each change notification. It is reset to 0 on every open,
        /// so the first change after an open carries 1.
        /// </summary>
        private int version;
        /// <summary>
        /// StopParsing sets this and UpdateDocument clears it. Outline resends the document only
        /// while it is set.
        /// </summary>
        private bool needUpdate;
        /// <summary>
        /// This holds the document built by the last UpdateDocument. It is null when there is no
        /// file name or no language client, and in that case every read of Document tries the
        /// update again.
        /// </summary>
        private LspDocument? document;
        /// <summary>
        /// This is the latest diagnostic set, replaced as a whole on each publish. GetSyntaxErrors
        /// converts it on demand, so it stays visible until the server publishes again.
        /// </summary>
        private Diagnostic[]? publishedDiagnostics;
        /// <summary>
        /// The Strings setter captures this once, on the thread that first assigns Strings.
        /// OnPublishDiagnostics posts its notification through it and throws while it is still
        /// null.
        /// </summary>
        private AsyncOperation? uiThreadOperation;
        /// <summary>
        /// When OnPublishDiagnosticsFilterRequired is true, only the first publish after each
        /// UpdateDocument notifies listeners. UpdateDocument clears this flag so the next publish
        /// gets through.
        /// </summary>
        private bool publishDiagnosticsProcessed;
        private LspWorkspaceScope? workspaceScope;
        /// <summary>
        /// InitLexer creates this, and Dispose nulls it. While it is null, members that depend on
        /// it fall back to neutral results: parse state unchanged, zero indent, empty theme name,
        /// false from theme loading.
        /// </summary>
        private TextMateTokenizer? tokenizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LspParser"/> class.
        /// </summary>
        protected LspParser()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LspParser"/> class.
        /// </summary>
        /// <param name="container">The container that contains the component.</param>
        protected LspParser(IContainer? container)
            : base(container)
        {
        }

        /// <inheritdoc/>
        public override ILexScheme? Scheme
        {
            get => tokenizer?.Scheme;
            // An assignment made before the tokenizer exists is dropped, not kept for later.
            set
            {
                if (tokenizer is not null)
                    tokenizer.Scheme = value;
            }
        }

        /// <inheritdoc/>
        /// <remarks>
        /// Returns empty string when the tokenizer is not created.
        /// On assignment, only the theme provided by
        /// the TextMate package are supported.
        /// </remarks>
        public string ThemeName
        {
            get
            {
                // The getter returns the enum member's name, which is the same form the setter
                // parses and ShouldSerializeThemeName compares against.
                return tokenizer is not null
                    ? tokenizer.ThemeName.ToString()
                    : string.Empty;
            }

            set
            {
                if (tokenizer is null)
                    return;

                // A value that does not parse as a ThemeName is ignored silently.
                // OnThemeNameChanged runs only when the parsed theme differs from the current one,
                // so assigning the current theme again raises nothing.
                if (Enum.TryParse<ThemeName>(value, out var v))
                {
                    if (tokenizer.ThemeName != v)
                    {
                        tokenizer.ThemeName = v;
                        OnThemeNameChanged();
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override IStringList? Strings
        {
            get => base.Strings;
            set
            {
                // AsyncOperationManager.CreateOperation captures the current synchronization
                // context. Creating it here means diagnostics published later are posted back to
                // the thread that set Strings. It is created only once, even if Strings is
                // assigned many times.
                uiThreadOperation ??= AsyncOperationManager.CreateOperation(null);

                // Assigning the same list object again does nothing. A different list, including
                // null, goes to the tokenizer and starts a reparse.
                if (!ReferenceEquals(Strings, value))
                {
                    base.Strings = value;

                    if (tokenizer is not null)
                        tokenizer.Strings = value;
                    ReparseText();
                }
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        public LspRepository? Repository => (LspRepository?)CompletionRepository;

        /// <inheritdoc/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspDocument? Document
        {
            get
            {
                // The first read sends the document to the server. If UpdateDocument yields null
                // (no file name or no client), later reads keep retrying, and each retry resets
                // the diagnostics flag.
                if (document is null)
                    UpdateDocument();
                return document;
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspWorkspace Workspace
        {
            get
            {
                // A workspace lives in its scope, so parsers given the same scope share one
                // workspace and its language client.
                var scope = WorkspaceScope;
                LspWorkspace? result = scope.Workspace;

                // The first parser to ask creates the workspace, runs the scope's initializer on
                // it, stores it in the scope and then connects itself. Later reads just return the
                // stored workspace.
                if (result is null)
                {
                    result = CreateWorkspace();
                    // The initializer sees the workspace before it is published in the scope and
                    // before any parser is connected to it.
                    scope.WorkspaceInitializer?.Invoke(result);
                    scope.Workspace = result;
                    result.ConnectParser(this);
                }

                return result;
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LspWorkspaceScope WorkspaceScope
        {
            get
            {
                // Until a scope is assigned, each parser gets its own new scope, so no workspace
                // is shared by default.
                workspaceScope ??= new();
                return workspaceScope;
            }

            set
            {
                // Null is rejected, because Workspace and the Dispose path depend on a scope being
                // present.
                if (value is null)
                    throw new ArgumentNullException();
                if (workspaceScope == value)
                    return;

                // The old workspace is read before the swap. Reading Workspace after the swap
                // creates one in the new scope if that scope has none yet.
                LspWorkspace? oldWorkspace = workspaceScope?.Workspace;
                workspaceScope = value;
                LspWorkspace newWorkspace = Workspace;
                // The change handler runs only when the workspace object actually differs. For
                // example, two scopes holding the same workspace cause no reconnect and no resend.
                if (oldWorkspace != newWorkspace)
                    OnWorkspaceChanged(oldWorkspace, newWorkspace);
            }
        }

        /// <inheritdoc/>
        public override string FileName
        {
            get => base.FileName;
            set
            {
                // Only a changed name resends the document. UpdateDocumentCore then closes the
                // previous file on the same client and opens the new one.
                if (base.FileName != value)
                {
                    base.FileName = value;
                    UpdateDocument();
                }
            }
        }

        /// <inheritdoc/>
        public override char[]? SmartFormatChars
        {
            get => base.SmartFormatChars;
            set
            {
                // The characters are copied to the tokenizer as well, so tokenizer-based smart
                // formatting reacts to the same keys this parser checks in SmartFormat.
                base.SmartFormatChars = value;
                if (tokenizer is not null)
                    tokenizer.SmartFormatChars = value;
            }
        }

        /// <summary>
        /// Gets whether to extends outlining ranges to overlap with adjacent ranges.
        /// </summary>
        protected virtual bool ExtendedRanges => false;

        /// <summary>
        /// Gets tokenizer that is used to parse text.
        /// </summary>
        protected TextMateTokenizer? Tokenizer => tokenizer;

        /// <summary>
        /// Gets or sets the default language extension for new documents.
        /// </summary>
        protected virtual string LanguageExtension
        {
            // Without a tokenizer, the getter yields an empty string and the setter does nothing.
            get => tokenizer is not null ? tokenizer.LanguageExtension : string.Empty;
            set
            {
                // The InitTokenizer hook runs only on a real change, so derived classes can reload
                // grammar-related state there.
                if (tokenizer is not null && tokenizer.LanguageExtension != value)
                {
                    tokenizer.LanguageExtension = value;
                    InitTokenizer();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parser needs to filter published diagnostics.
        /// </summary>
        /// <remarks>
        /// Used for LSP implementations, where publishing diagnostics result in change
        /// in content of the document.
        /// </remarks>
        protected virtual bool OnPublishDiagnosticsFilterRequired => false;

        /// <summary>
        /// Gets whether to use lexer (tokenizer) <see cref="SyntaxParser.SmartFormat(ref Point, bool, int, ITextUndoList, string)"/>
        /// method, instead of using LSP workspace services for smart formatting purposes.
        /// </summary>
        protected virtual bool UseTokenizerForSmartFormat => true;

        /// <summary>
        /// Gets LSP client.
        /// </summary>
        protected LanguageClient? LanguageClient
            => Workspace.LanguageClient;

        /// <inheritdoc/>
        public bool LoadThemeFromPath(string path)
        {
            // This returns false when no tokenizer exists; otherwise it returns the tokenizer's
            // own result.
            return tokenizer is not null && tokenizer.LoadThemeFromPath(path);
        }

        /// <inheritdoc/>
        public bool LoadThemeFromStream(Stream stream)
        {
            return tokenizer is not null && tokenizer.LoadThemeFromStream(stream);
        }

        /// <inheritdoc/>
        public override int ParseText(
            int state,
            int line,
            string str,
            ref StringItemInfo[]? colorData)
        {
            // Without a tokenizer, the incoming state is returned unchanged and colorData is left
            // as it was, so the line keeps its previous coloring data.
            return tokenizer is not null
                ? tokenizer.ParseText(state, line, str, ref colorData)
                : state;
        }

        /// <inheritdoc/>
        public override void ResetOptions()
        {
            // The reset value is SyntaxOptions.UseAllHighlights, not the base class default.
            Options = SyntaxOptions.UseAllHighlights;
        }

        /// <inheritdoc/>
        public override void Prepare(
            string fileName,
            IStringList lines,
            ISyntaxTree syntaxTree,
            bool useThread,
            PrepareReason reason = PrepareReason.None)
        {
            // The base preparation runs first. On save, load or new, clearing opened makes the
            // next update close and reopen the file, so the server receives a fresh open with the
            // full text.
            base.Prepare(fileName, lines, syntaxTree, useThread, reason);

            if (reason is PrepareReason.Save or PrepareReason.Load or PrepareReason.New)
            {
                opened = false;
                UpdateDocument();
            }
        }

        /// <inheritdoc/>
        public override int GetSmartIndent(int index, bool autoIndent)
        {
            // Without a tokenizer the indent is 0. ReparseIfNeeded brings the tokenizer up to date
            // first, because UpdateDocument only marks it dirty.
            if (tokenizer is null)
                return 0;
            tokenizer.ReparseIfNeeded();
            return tokenizer.GetSmartIndent(index, autoIndent);
        }

        /// <inheritdoc/>
        public override string? GetSmartIndentString(
            int index,
            bool autoIndent,
            bool useSpaces,
            int spacesInTab)
        {
            // This mirrors GetSmartIndent but returns null instead of 0 when there is no
            // tokenizer.
            if (tokenizer is null)
                return null;
            tokenizer.ReparseIfNeeded();
            return tokenizer.GetSmartIndentString(index, autoIndent, useSpaces, spacesInTab);
        }

        /// <inheritdoc/>
        public override bool SmartFormat(
            ref Point pos,
            bool useSpaces,
            int spacesInTab,
            ITextUndoList? operations,
            string key = "")
        {
            // Only keys whose first character is in SmartFormatChars trigger formatting; any other
            // key, or an empty key, returns true with no change.
            if (!string.IsNullOrEmpty(key) && SmartFormatChars.Contains(key[0]))
            {
                // On the tokenizer path the edit happens synchronously and its result is returned.
                // On the server path the request is started without awaiting, so true comes back
                // before any edit. The server's edits arrive later as a TextChangesEventArgs
                // notification.
                if (UseTokenizerForSmartFormat)
                {
                    if (tokenizer is null)
                        return false;
                    tokenizer.ReparseIfNeeded();
                    return tokenizer.SmartFormat(ref pos, useSpaces, spacesInTab, operations, key);
                }

                // skip waiting
                SmartFormatAsync(pos, key, useSpaces, spacesInTab);
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool SmartFormat(
            ref Point start,
            ref Point end,
            bool useSpaces,
            int spacesInTab,
            bool extended,
            ITextUndoList operations)
        {
            // Range formatting always goes to the server and returns true at once. The server's
            // edits are delivered later through Notify, once the request completes.
            SmartFormatAsync(
                start,
                end,
                useSpaces,
                spacesInTab);
            return true;
        }

        /// <inheritdoc/>
        public override void StopParsing(bool discard = false)
        {
            // The base stop runs first. Each pending request is then cancelled and its source
            // cleared, so the next request creates a fresh source.
            base.StopParsing(discard);

            referenceTokenSource?.Cancel();
            referenceTokenSource = null;

            declarationTokenSource?.Cancel();
            declarationTokenSource = null;

            outlineTokenSource?.Cancel();
            outlineTokenSource = null;

            completionTokenSource?.Cancel();
            completionTokenSource = null;

            // This marks the server copy as possibly stale, so the next Outline call resends the
            // document before asking for folding ranges.
            needUpdate = true;
        }

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository receives this parser as its document provider. The Repository
            // property casts CompletionRepository back to LspRepository, so this is the only kind
            // it expects.
            return new LspRepository(CaseSensitive, this);
        }

        /// <inheritdoc/>
        public override void ResetParseInterval()
        {
            // This pairs with ShouldSerializeParseInterval: the interval is serialized only when
            // it differs from ParserConsts.DefaultSyntaxInterval.
            ParseInterval = ParserConsts.DefaultSyntaxInterval;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeParseInterval()
        {
            return ParseInterval != ParserConsts.DefaultSyntaxInterval;
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // The fixed characters are checked before CodeCompletionChars. That means '(' or ','
            // always yields Params and '<' always yields Tags, even if they also appear in that
            // list. Any other listed character yields Full, and anything else falls to the base
            // class.
            if (ch is '.')
                return CodeCompletionType.Full;
            if (ch is '(' or ',')
                return CodeCompletionType.Params;
            if (ch is '<')
                return CodeCompletionType.Tags;

            if (Array.IndexOf(CodeCompletionChars, ch) >= 0)
                return CodeCompletionType.Full;

            return base.GetCompletionType(ch);
        }

        /// <inheritdoc/>
        public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            // The style byte and interval are not consulted. Any character that GetCompletionType
            // maps to something other than None counts as a completion trigger.
            return GetCompletionType(ch) != CodeCompletionType.None;
        }

        /// <inheritdoc/>
        public override async Task<SymbolLocation?> FindDeclarationAsync(
            Point position,
            bool includeNonSource = false,
            CancellationToken cancellationToken = default)
        {
            // A pending lookup is cancelled first. A new source is created only when the caller
            // gave no token, so a caller-supplied token leaves the old, already cancelled source
            // stored.
            if (declarationTokenSource is not null)
                declarationTokenSource.Cancel();

            if (cancellationToken == CancellationToken.None)
            {
                declarationTokenSource = new();
                cancellationToken = declarationTokenSource.Token;
            }

            // Reading Document here may itself send the document to the server when none has been
            // built yet.
            if (LanguageClient is null || Document is null)
                return null;

            LocationOrLocationLinks? definitions = null;

            try
            {
                definitions = await LanguageClient.TextDocument.RequestDefinition(
                    new()
                    {
                        TextDocument = Document.FileName,
                        Position = new(position.Y, position.X),
                    },
                    cancellationToken);
            }
            catch (RequestException)
            {
                // Do nothing.
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }

            // Server errors and cancellation leave definitions null, so the result is null. When
            // several locations come back, only the first is converted.
            if (definitions is null || !definitions.Any())
                return null;
            return definitions.First().LspLocationToSymbolLocation();
        }

        /// <inheritdoc/>
        public override async Task<int> FindReferencesAsync(
            Point position,
            IRangeList references,
            bool allDocuments,
            CancellationToken cancellationToken = default)
        {
            // As with declarations, the pending search is cancelled, and a new source is stored
            // only when the caller supplies no token.
            if (referenceTokenSource is not null)
                referenceTokenSource.Cancel();

            if (cancellationToken == CancellationToken.None)
            {
                referenceTokenSource = new();
                cancellationToken = referenceTokenSource.Token;
            }

            await FindReferencesCoreAsync(
                position,
                references,
                allDocuments,
                cancellationToken);

            // The list is never cleared here, so the count includes any ranges it already held.
            // For example, two existing ranges plus three found gives 5.
            return references.Count;
        }

        /// <inheritdoc/>
        public override async void CodeCompletion(
            string text,
            StringItemInfo[]? textData,
            Point position,
            CodeCompletionArgs e)
        {
            // The method is async void: the caller regains control at the first await, and results
            // reach the editor only through Notify inside DoCodeCompletionAsync.
            if (completionTokenSource is not null)
                completionTokenSource.Cancel();
            completionTokenSource = new();
            await DoCodeCompletionAsync(position, e, completionTokenSource.Token, e.AllowAsync);
        }

        /// <summary>
        /// Do code completion.
        /// </summary>
        /// <param name="position">Position in source text.</param>
        /// <param name="e">Code completion arguments.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="async">Whether completion is allowed to run asynchronously.</param>
        /// <returns>Awaitable task.</returns>
        public async Task DoCodeCompletionAsync(
            Point position,
            CodeCompletionArgs e,
            CancellationToken cancellationToken,
            bool async)
        {
            try
            {
                // The type is computed from the arguments by the base overload. None ends the
                // completion before any server request is made.
                e.CompletionType = GetCompletionType(e);
                if (e.CompletionType == CodeCompletionType.None)
                    return;

                // The start position is captured before the request so it can be compared
                // afterwards, to detect whether the repository moved it.
                Point startPos = e.StartPosition;

                // When the editor reports changes, the full text is resent so the server completes
                // against current content.
                if (e.NeedReparse)
                    UpdateDocument();

                // Getting completion items
                try
                {
                    // CreateRepository always produces an LspRepository, so the cast behind
                    // Repository holds. Cancelling only this request is swallowed here, so the
                    // provider setup below still runs on whatever the repository filled in.
                    await Repository!.CodeCompletionAsync(position, e, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }

                // The cases set the popup delay: snippets, tags, full and single-qualifier lists
                // open with no delay, parameter hints keep the interval they came with, and any
                // other type waits SyntaxConsts.DefaultCompletionDelay.
                switch (e.CompletionType)
                {
                case CodeCompletionType.Snippets:
                    e.Provider = CodeSnippets;
                    e.Interval = 0;
                    break;

                case CodeCompletionType.Tags:
                    e.Interval = 0;
                    break;

                case CodeCompletionType.SingleQualifier:
                case CodeCompletionType.Full:
                {
                    // "Show" description popup setting
                    if (e.Provider is IListMembers members)
                    {
                        members.ShowDescriptions = true;
                        members.ShowResults = false;
                        members.ShowQualifiers = false;

                        // A member is preselected only for a single qualifier with a name, only
                        // when the list already has a selection or the start position moved during
                        // the request. For example, an unchanged start and SelIndex -1 leaves the
                        // selection alone.
                        if (e.CompletionType == CodeCompletionType.SingleQualifier &&
                            !string.IsNullOrEmpty(e.CompletionName))
                        {
                            // Find member to complete.
                            int idx = 0;
                            if (members.Count > 0 && FindMember(
                                e.CompletionName,
                                members,
                                out idx))
                            {
                                if (members.SelIndex >= 0
                                    || !e.StartPosition.Equals(startPos))
                                {
                                    e.SelIndex = idx;
                                }
                            }
                        }
                    }

                    // Both list kinds show immediately, whether or not a member was preselected.
                    e.Interval = 0;
                    break;
                }

                // Parameter hints switch off qualifiers just like member lists, but the interval
                // is left untouched.
                case CodeCompletionType.Params:
                    if (e.Provider is IListMembers listMembers)
                    {
                        // Show params hint
                        listMembers.ShowParams = true;
                        listMembers.ShowQualifiers = false;
                    }

                    break;

                default:
                    e.Interval = SyntaxConsts.DefaultCompletionDelay;
                    break;
                }

                // The popup is requested only when a provider exists and holds at least one item.
                // An empty server result therefore raises no notification at all.
                e.NeedShow = e.Provider is not null && e.Provider.Count > 0;

                // Notify about completion event
                if (e.NeedShow)
                    Notify(e);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc/>
        public override bool SupportsAdvancedFormatting()
        {
            // Always false here; derived classes may override it.
            return false;
        }

        /// <inheritdoc/>
        public override async void Outline()
        {
            // When the server offers no folding ranges, a stale copy is resent if needed and
            // outlining falls back to the base class, without any cancellation source.
            if (!SupportsOutlining())
            {
                if (needUpdate)
                    UpdateDocument();
                base.Outline();
                return;
            }

            // A pending folding request is cancelled so an older answer cannot overwrite a newer
            // one.
            if (outlineTokenSource is not null)
                outlineTokenSource.Cancel();
            outlineTokenSource = new();
            var cancellationToken = outlineTokenSource.Token;

            // After StopParsing, the document is reopened rather than just changed, giving the
            // server a full fresh copy before folding.
            if (needUpdate)
            {
                opened = false;
                UpdateDocument();
            }

            // A null result, from a missing provider, an error or cancellation, notifies nothing,
            // so the previous outline stays on screen.
            var ranges = await OutlineAsync(cancellationToken);
            if (ranges is not null)
                Notify(new OutliningEventArgs(ranges));
        }

        /// <inheritdoc/>
        public override int Outline(IList<IRange> ranges)
        {
            // Reached when the server offers no folding ranges: the tokenizer folds the language's blocks.
            tokenizer?.ReparseIfNeeded();
            // Without a tokenizer, the base class's outlining fills the list instead.
            return tokenizer is not null ? tokenizer.Outline(ranges) : base.Outline(ranges);
        }

        /// <inheritdoc/>
        public virtual bool ShouldSerializeThemeName()
        {
            // SolarizedDark is treated as the default theme, so only a different theme name is
            // serialized.
            return ThemeName != Veldevik.Syntax.Parsers.TextMate.ThemeName.SolarizedDark.ToString();
        }

        internal string? GetFileName()
        {
            // An empty name maps to null, which is how UpdateDocumentCore recognizes a document
            // that cannot be sent yet.
            var result = FileName;
            if (result == string.Empty)
                return null;
            return result;
        }

        /// <summary>
        /// Called when there are some errors published from LSP server.
        /// </summary>
        /// <param name="diagnostics">List of errors in form of diagnostics.</param>
        /// <remarks>
        /// To synchronously access <see cref="SyntaxParser"/> use
        /// <see cref="AsyncOperation"/> class to post callback.
        /// </remarks>
        protected virtual internal void OnPublishDiagnostics(
            Container<Diagnostic> diagnostics)
        {
            // The diagnostics are stored immediately on the calling thread. Only the notification
            // is posted to the captured context, and it reads the stored array later through
            // GetSyntaxErrors.
            publishedDiagnostics = diagnostics.ToArray();

            // This throws if Strings has never been assigned, because only the Strings setter
            // creates the operation.
            if (uiThreadOperation is null)
                throw new InvalidOperationException();

            uiThreadOperation.Post((_) =>
            {
                // Without filtering, every publish notifies. With filtering, only the first
                // publish after the last UpdateDocument does; later ones are stored but stay
                // silent until the document is sent again.
                if (!OnPublishDiagnosticsFilterRequired || !publishDiagnosticsProcessed)
                {
                    publishDiagnosticsProcessed = true;
                    Notify(new SyntaxParserEventArgs(
                        true,
                        false,
                        -1,
                        -1));
                }
            }, null);
        }

        /// <summary>
        /// Called when theme is changed.
        /// </summary>
        protected virtual void OnThemeNameChanged()
        {
            // This runs only from the ThemeName setter, after the theme has actually changed.
            Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
        }

        /// <inheritdoc/>
        protected override void AfterLoad()
        {
            // Resending after load moves the document to the current workspace's client, closing
            // or reopening it as UpdateDocumentCore decides.
            base.AfterLoad();

            // to make sure that LanguageClient is not for the removed workspace.
            UpdateDocument();
        }

        /// <summary>
        /// Creates the LSP workspace used by this parser.
        /// </summary>
        /// <returns>Newly created workspace.</returns>
        protected abstract LspWorkspace CreateWorkspace();

        /// <summary>
        /// Called when <see cref="Workspace"/> is changed.
        /// </summary>
        /// <param name="oldValue">Old workspace.</param>
        /// <param name="newValue">New workspace.</param>
        protected virtual void OnWorkspaceChanged(LspWorkspace? oldValue, LspWorkspace? newValue)
        {
            // The old workspace is disconnected before the new one is connected. The document is
            // then resent, which opens the file on the new workspace's client because the client
            // differs.
            oldValue?.DisconnectParser(this);
            newValue?.ConnectParser(this);

            UpdateDocument();
        }

        /// <summary>
        /// Sends current document to LSP server.
        /// </summary>
        /// <remarks>
        /// Does nothing if <see cref="FileName"/> is not set (empty string).
        /// On the first call opens document on LSP server.
        /// On every call updates document on LSP server.
        /// </remarks>
        protected virtual void UpdateDocument()
        {
            // Both flags are reset before sending, so the first publish answering this update is
            // let through and Outline no longer sees the copy as stale.
            publishDiagnosticsProcessed = false;
            needUpdate = false;
            LspDocument? oldDocument = document;
            // The result may be null, which leaves Document empty until a file name and client
            // exist.
            document = UpdateDocumentCore();
            // The tokenizer is only marked dirty here. The indent, format and outline calls
            // reparse it lazily through ReparseIfNeeded.
            if (tokenizer is not null)
                tokenizer.IsDirty = true;
            // The hook fires whenever the file name differs, including a change to or from no
            // document (null).
            if (oldDocument?.FileName != document?.FileName)
                OnDocumentFileNameChanged();
        }

        /// <summary>
        /// Creates <see cref="TextMateTokenizer"/> object.
        /// </summary>
        /// <returns>Newly created object of type <see cref="TextMateTokenizer"/>.</returns>
        protected virtual TextMateTokenizer CreateTokenizer()
        {
            // A new tokenizer starts with the parser's current format characters. Later changes go
            // through the SmartFormatChars setter.
            return new()
            {
                SmartFormatChars = SmartFormatChars,
            };
        }

        /// <summary>
        /// Called when <see cref="tokenizer"/> is inited.
        /// </summary>
        protected virtual void InitTokenizer()
        {
        }

        /// <inheritdoc/>
        protected override void InitLexer()
        {
            // The tokenizer is assigned before the base initialization runs, so tokenizer-backed
            // members such as Scheme and ParseText already forward to it during that call.
            tokenizer = CreateTokenizer();
            base.InitLexer();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // StopParsing cancels all pending requests on both paths. Managed cleanup follows only
            // when disposing is true.
            StopParsing();
            if (disposing)
            {
                if (tokenizer is not null)
                {
                    tokenizer.Dispose();
                    tokenizer = null;
                }

                // The server is told to close the file only if it was actually opened for a built
                // document. The parser then leaves the workspace found in its scope, if any.
                if (opened && document is not null)
                    document.Client.TextDocument.DidCloseTextDocument(new() { TextDocument = document.FileName });
                workspaceScope?.Workspace?.DisconnectParser(this);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called after <see cref="FileName"/> property
        /// is changed.
        /// </summary>
        protected virtual void OnDocumentFileNameChanged()
        {
            // This runs from UpdateDocument each time the document's file name changes, including
            // when it becomes null.
            Workspace.PublishDiagnosticsToParser(this);
        }

        /// <inheritdoc/>
        protected override void GetSyntaxErrors(
            IList<ISyntaxError> errors,
            ISyntaxNode node)
        {
            // The list is cleared even when no diagnostics have been published, so the editor
            // drops old errors. Diagnostics the converter maps to null are skipped.
            errors.Clear();

            if (publishedDiagnostics is null)
                return;

            foreach (var diagnostic in publishedDiagnostics)
            {
                ISyntaxError? error = DiagnosticToSyntaxError(diagnostic);
                if (error is not null)
                    errors.Add(error);
            }
        }

        /// <summary>
        /// Converts LSP diagnostic to <see cref="ISyntaxError"/> object.
        /// </summary>
        /// <param name="value">Diagnostic to convert.</param>
        /// <returns>Returns error or <c>null</c> if conversion is not possible.</returns>
        protected virtual ISyntaxError? DiagnosticToSyntaxError(Diagnostic value)
        {
            // A diagnostic without a severity is treated as Information. The code's string form
            // goes into both Name and ErrorCode, and without a code both stay null.
            return new SyntaxError
            {
                Range = LspPrimitivesHelper.LspRangeToRange(value.Range),
                Description = value.Message,
                Name = value.Code is not null ? value.Code.Value.LspDiagnosticCodeToString() : null,
                ErrorCode = value.Code is not null ? value.Code.Value.LspDiagnosticCodeToString() : null,
                ErrorType = value.Severity.GetValueOrDefault(DiagnosticSeverity.Information).LspSeverityToErrorType(),
            };
        }

        /// <summary>
        /// Gets text of the document.
        /// </summary>
        /// <returns>Text of the document.</returns>
        /// <remarks>Called each time document is opened.</remarks>
        protected virtual string GetDocumentText()
        {
            // This text goes to both the open and the change notification in UpdateDocumentCore. A
            // missing list sends an empty document.
            return Strings == null ? string.Empty : Strings.Text;
        }

        /// <summary>
        /// Converts LSP folding range to <see cref="IOutlineRange"/> object.
        /// </summary>
        /// <param name="value">Folding range.</param>
        /// <returns>Returns outline range.</returns>
        protected virtual IOutlineRange LspFoldingRangeToOutlineRange(
            FoldingRange value)
            => value.LspFoldingRangeToOutlineRange(Strings, ExtendedRanges);

        /// <summary>
        /// Gets source text of <see cref="Location"/> value.
        /// </summary>
        /// <param name="value">Location.</param>
        /// <returns>Source text or empty string.</returns>
        protected virtual string GetLocationSourceText(Location value)
        {
            // Only documents the workspace knows by this file path can supply text; other files
            // return an empty string.
            var doc = Workspace
                .TryGetDocumentByFileName(value.Uri.GetFileSystemPath());

            if (doc is null)
                return string.Empty;

            var lines = doc.Strings;

            int l = value.Range.Start.Line;

            if (l < 0 || l >= lines.Count)
                return string.Empty;

            return lines[l];
        }

        /// <summary>
        /// Does smart format.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="useSpaces">Use spaces.</param>
        /// <param name="spacesInTab">Spaces in tab.</param>
        /// <param name="edits">List of edits.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Awaitable task.</returns>
        protected async Task SmartFormatAsync(
            Point start,
            Point end,
            bool useSpaces,
            int spacesInTab,
            IList<TextEdit> edits,
            CancellationToken cancellationToken)
        {
            // Nothing is added to edits when there is no client, no document, or no
            // range-formatting support.
            if (LanguageClient is null || Document is null)
                return;

            // Applying smart format to text in selection.
            var provider = LanguageClient.ServerSettings?.Capabilities?
                .DocumentRangeFormattingProvider;

            // The capability holds either a boolean or an options object. An options object
            // (IsValue) or true counts as support, while false or an absent value skips the
            // request.
            if (provider is null || (!provider.IsValue && !provider.Bool))
                return;

            TextEditContainer? container = null;

            try
            {
                // The selection is converted line first, like every other request here, and
                // trailing whitespace is explicitly kept.
                container = await LanguageClient.TextDocument
                    .RequestDocumentRangeFormatting(
                        new()
                        {
                            TextDocument = Document.FileName,
                            Range = new(start.Y, start.X, end.Y, end.X),
                            Options = new()
                            {
                                TabSize = spacesInTab,
                                InsertSpaces = useSpaces,
                                TrimTrailingWhitespace = false,
                            },
                        },
                    cancellationToken);
            }
            catch (RequestException)
            {
                // Do nothing.
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }

            // Errors and cancellation leave the container null, and then the list is unchanged.
            // Otherwise edits are appended in the server's order.
            if (container is null)
                return;

            foreach (var range in container)
                edits.Add(range);
        }

        /// <summary>
        /// Does smart format.
        /// </summary>
        /// <param name="position">Position in source text.</param>
        /// <param name="character">Character to insert into editor after formatting.</param>
        /// <param name="useSpaces">Use spaces.</param>
        /// <param name="spacesInTab">Spaces in tab.</param>
        /// <param name="edits">List of edits.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Awaitable task.</returns>
        protected async Task SmartFormatAsync(
            Point position,
            string character,
            bool useSpaces,
            int spacesInTab,
            IList<TextEdit> edits,
            CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;

            // Unlike the other capability checks, any non-null on-type provider is accepted.
            var provider = LanguageClient.ServerSettings?.Capabilities?.DocumentOnTypeFormattingProvider;
            if (provider is null)
                return;

            TextEditContainer? container = null;

            try
            {
                // The pressed key is sent as the trigger character, together with the caret
                // position in line-first order.
                container = await LanguageClient.TextDocument
                    .RequestDocumentOnTypeFormatting(
                        new()
                        {
                            TextDocument = Document.FileName,
                            Position = new(position.Y, position.X),
                            Character = character,
                            Options = new()
                            {
                                TabSize = spacesInTab,
                                InsertSpaces = useSpaces,
                                TrimTrailingWhitespace = false,
                            },
                        },
                    cancellationToken);
            }
            catch (RequestException)
            {
                // Do nothing.
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }

            // As with range formatting, a failed or cancelled request adds no edits.
            if (container is null)
                return;

            foreach (var range in container)
                edits.Add(range);
        }

        /// <summary>
        /// Calls LSP outlining service and gets ranges.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        protected async Task<Container<FoldingRange>?> OutlineCoreAsync(
            CancellationToken cancellationToken)
        {
            // No document, no client, or folding not advertised returns null, and OutlineAsync
            // then reports no ranges.
            if (LanguageClient is null || Document is null)
                return null;

            var provider = LanguageClient.ServerSettings?.Capabilities?.FoldingRangeProvider;

            if (provider is null || (!provider.IsValue && !provider.Bool))
                return null;

            try
            {
                // Any server error or cancellation falls through to the final null.
                return await LanguageClient.TextDocument
                    .RequestFoldingRange(
                        new()
                        {
                            TextDocument = Document.FileName,
                        },
                        cancellationToken);
            }
            catch (RequestException)
            {
                // Do nothing.
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }

            return null;
        }

        /// <summary>
        /// Calls LSP outlining service and gets ranges.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        protected virtual async Task<IList<IRange>?> OutlineAsync(
            CancellationToken cancellationToken)
        {
            // Each folding range is converted through the overridable
            // LspFoldingRangeToOutlineRange, so derived classes control how ranges map onto lines.
            var foldingRanges = await OutlineCoreAsync(cancellationToken);

            if (foldingRanges is not null)
            {
                // An empty server answer yields an empty list, not null. That still notifies the
                // editor, which clears the folding.
                IList<IRange> ranges = new List<IRange>();
                foreach (var item in foldingRanges.Select(x => LspFoldingRangeToOutlineRange(x)))
                    ranges.Add(item);

                return ranges;
            }

            return null;
        }

        /// <summary>
        /// Searches for references in text document or in all text documents.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <param name="references">References.</param>
        /// <param name="allDocuments">All documents.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        protected async Task FindReferencesCoreAsync(
            Point position,
            IRangeList references,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            // Current-document search asks for highlights, while all-document search asks for
            // references, which also carry the text of each location's line.
            if (allDocuments)
                await FindReferencesInAllDocumentsAsync(position, references, cancellationToken);
            else
                await FindReferencesInCurrentDocumentAsync(position, references, cancellationToken);
        }

        /// <summary>
        /// Does smart format.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="useSpaces">Use spaces.</param>
        /// <param name="spacesInTab">Spaces in tab.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Awaitable task.</returns>
        protected async Task SmartFormatAsync(
            Point start,
            Point end,
            bool useSpaces,
            int spacesInTab,
            CancellationToken cancellationToken = default)
        {
            // No token is passed on from the callers in this class, so the request runs until the
            // server answers.
            var edits = new List<TextEdit>();
            await SmartFormatAsync(
                start,
                end,
                useSpaces,
                spacesInTab,
                edits,
                cancellationToken);

            // Each edit refers to the text before them all: the last goes first.
            edits.Reverse();
            // Each edit becomes one undo step. Points are built column first (X) and line second
            // (Y), the reverse of the LSP order.
            TextUndoList operations = new();
            foreach (var edit in edits)
            {
                operations.Add(new TextUndo(
                    new Point(edit.Range.Start.Character, edit.Range.Start.Line),
                    new Point(edit.Range.End.Character, edit.Range.End.Line),
                    edit.NewText));
            }

            // An empty result raises nothing, so the text stays untouched.
            if (operations.Count > 0)
                Notify(new TextChangesEventArgs(operations));
        }

        /// <summary>
        /// Does smart format.
        /// </summary>
        /// <param name="pos">Position.</param>
        /// <param name="key">Key that is pressed.</param>
        /// <param name="useSpaces">Use spaces.</param>
        /// <param name="spacesInTab">Spaces in tab.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Awaitable task.</returns>
        protected async Task SmartFormatAsync(
            Point pos,
            string key,
            bool useSpaces,
            int spacesInTab,
            CancellationToken cancellationToken = default)
        {
            // This mirrors the range variant above, but for the on-type request triggered by a
            // single key.
            var edits = new List<TextEdit>();
            await SmartFormatAsync(
                pos,
                key,
                useSpaces,
                spacesInTab,
                edits,
                cancellationToken);

            // Each edit refers to the text before them all: the last goes first.
            edits.Reverse();
            TextUndoList operations = new();
            foreach (var edit in edits)
            {
                operations.Add(new TextUndo(
                    new Point(edit.Range.Start.Character, edit.Range.Start.Line),
                    new Point(edit.Range.End.Character, edit.Range.End.Line),
                    edit.NewText));
            }

            // As above, only a non-empty edit list is sent to the editor.
            if (operations.Count > 0)
                Notify(new TextChangesEventArgs(operations));
        }

        /// <summary>
        /// Searches for references in text document.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <param name="references">References.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        protected async Task FindReferencesInCurrentDocumentAsync(
            Point position,
            IRangeList references,
            CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;

            // The current document is searched through document highlights rather than the
            // references request, so the result holds only this file's ranges.
            var provider = LanguageClient.ServerSettings?.Capabilities?.DocumentHighlightProvider;

            if (provider is null || (!provider.IsValue && !provider.Bool))
                return;

            DocumentHighlightContainer? documentHighlight = null;

            try
            {
                documentHighlight = await LanguageClient.TextDocument
                    .RequestDocumentHighlight(
                        new()
                       {
                           TextDocument = Document.FileName,

                           // start line is 0-based
                           Position = new(position.Y, position.X),
                       },
                       cancellationToken);
            }
            catch (RequestException)
            {
                // Do nothing.
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }

            if (documentHighlight is null)
                return;

            // The conversion is lazy and runs during the loop. Each highlight range is mapped to
            // an editor range and appended to the caller's list.
            var highlights = documentHighlight.Select(x => x.Range.LspRangeToRange());

            foreach (var range in highlights)
            {
                references.Add(range);
            }
        }

        /// <summary>
        /// Searches for references in all text documents.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <param name="references">References.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task.</returns>
        protected async Task FindReferencesInAllDocumentsAsync(
            Point position,
            IRangeList references,
            CancellationToken cancellationToken)
        {
            if (LanguageClient is null || Document is null)
                return;
            // This needs the references capability, checked the same way as the other
            // boolean-or-options providers.
            var provider = LanguageClient.ServerSettings?.Capabilities?.ReferencesProvider;

            if (provider is null || (!provider.IsValue && !provider.Bool))
                return;

            LocationContainer? locationContainer = null;

            try
            {
                // The declaration is requested along with the usages, so it is counted among the
                // references.
                locationContainer = await LanguageClient.TextDocument
                    .RequestReferences(
                        new()
                        {
                            TextDocument = Document.FileName,
                            Position = new(position.Y, position.X),
                            Context = new()
                            {
                                IncludeDeclaration = true,
                            },
                        },
                       cancellationToken);
            }
            catch (RequestException)
            {
                // Do nothing.
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }

            if (locationContainer is null)
                return;

            // Each location is paired with the text of its start line, taken from the workspace's
            // open documents, and may therefore point into other files.
            var locations = locationContainer.Select(x => x.LspLocationToFileRange(GetLocationSourceText(x)));

            foreach (var location in locations)
            {
                references.Add(location);
            }
        }

        /// <summary>
        /// This is the same capability test OutlineCoreAsync makes, but without needing a document.
        /// Outline uses it to choose between server and fallback folding.
        /// </summary>
        private bool SupportsOutlining()
        {
            if (LanguageClient is null)
                return false;
            var provider = LanguageClient.ServerSettings?.Capabilities?.FoldingRangeProvider;

            if (provider is null || (!provider.IsValue && !provider.Bool))
                return false;

            return true;
        }

        private LspDocument? UpdateDocumentCore()
        {
            // With no file name or no client this returns null, and UpdateDocument then stores
            // null as the current document.
            var fileName = GetFileName();
            if (fileName is null)
                return null;

            var client = LanguageClient;
            if (client is null)
                return null;

            // The file is opened anew when it has not been opened yet, when the file name changed,
            // or when the client changed, for example after a workspace switch.
            if (!opened || document?.FileName != fileName || document.Client != client)
            {
                opened = true;
                // The version restarts with each open, so a reopened file counts from 0 again.
                version = 0;

                // The document opened before on this server (this file before a reopen, or the file before a
                // rename) is closed first; on another server (a new workspace) it is opened anew.
                if (document is not null && document.Client == client)
                    document.Client.TextDocument.DidCloseTextDocument(new() { TextDocument = document.FileName });

                // The open carries the full text at version 0, tagged with the workspace's
                // language identifier.
                client.TextDocument.DidOpenTextDocument(
                    new()
                    {
                        TextDocument = new()
                        {
                            Uri = DocumentUri.FromFileSystemPath(fileName),
                            LanguageId = Workspace.LanguageID,
                            Text = GetDocumentText(),
                            Version = 0,
                        },
                    });
            }

            {
                // A full-text change is sent on every call, even right after an open. For example,
                // the first update sends an open at version 0 and then a change at 1, and the next
                // update sends a change at 2.
                client.TextDocument.DidChangeTextDocument(
                    new()
                    {
                        TextDocument = new()
                        {
                            Uri = DocumentUri.FromFileSystemPath(fileName),
                            Version = ++version,
                        },
                        ContentChanges =
                        new Container<TextDocumentContentChangeEvent>(
                            new TextDocumentContentChangeEvent()
                            {
                                Text = GetDocumentText(),
                            }),
                    });
            }

            // Each call builds a new document object that holds the file name, the client and the
            // current Strings list.
            return new(fileName, client, Strings);
        }
    }
}
