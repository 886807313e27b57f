/*
 * Answers editor code completion, parameter tips and quick info by sending LSP completion,
 * signature-help and hover requests through the current document's client. The replies become list
 * members, parameter-info entries or a quick-info tooltip. CodeCompletionAsync picks one of three
 * private async handlers by completion type. Each handler needs the document provider to yield a
 * document whose client has a TextDocument, ignores request and cancellation exceptions, and sets
 * e.Provider only when the reply holds something usable. Server text, whether plain, marked
 * strings or markdown, goes through the GetMarkupHtml overloads: plain text is escaped, markdown
 * is rendered with Markdig. Image indexes come from LSP kinds minus one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Lsp.Detail;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public class LspRepository : CodeCompletionRepository, ILspDocumentProvider
    {
        /// <summary>
        /// Both image sets stay null when LoadImagesFunc is null, since LoadImages then returns
        /// before assigning them.
        /// </summary>
        private IDisposable? internalImages;
        private IDisposable? internalImagesHighDpi;

        /// <summary>
        /// LoadImages runs before DocumentProvider is assigned; it uses only LoadImagesFunc and the
        /// resource names, so this order is safe for it.
        /// </summary>
        public LspRepository(bool caseSensitive, ILspDocumentProvider documentProvider, ISyntaxTree? syntaxTree = null)
            : base(caseSensitive, syntaxTree)
        {
            LoadImages();
            DocumentProvider = documentProvider;
        }

        public override IDisposable? Images => internalImages;

        public override IDisposable? ImagesHighDpi => internalImagesHighDpi;

        /// <summary>
        /// Read from the provider on every access, so two calls may see different documents.
        /// </summary>
        public LspDocument? Document => DocumentProvider.Document;

        protected ILspDocumentProvider DocumentProvider { get; }

        /// <summary>
        /// Adds one member per item in array order and reports the array index of the first
        /// preselected item, or -1 if none; for Preselect flags [false, true, true] selectedIndex
        /// is 1. No filtering happens here, since ListMembersAsync applies
        /// IsCompletionItemIncludedInListMembers before calling.
        /// </summary>
        public virtual void FillMembers(CompletionItem[] completionItems, IListMembers members,
            out int selectedIndex)
        {
            members.Images = ScaledImages;
            selectedIndex = -1;
            for (int i = 0; i < completionItems.Length; i++)
            {
                CompletionItem r = completionItems[i];
                LspListMember lspListMember = CreateLspListMember(members, r);
                members.Add(lspListMember);
                if (selectedIndex < 0 && lspListMember.Selected)
                    selectedIndex = i;
            }
        }

        /// <summary>
        /// Returns without touching e for None, when there is no document, or for completion types
        /// not named in the switch.
        /// </summary>
        public virtual async Task CodeCompletionAsync(Point position, CodeCompletionArgs e,
            CancellationToken cancellationToken)
        {
            if (e.CompletionType == CodeCompletionType.None)
                return;
            LspDocument? document = Document;
            if (document is null)
                return;
            switch (e.CompletionType)
            {
                case CodeCompletionType.ParameterInfo:
                case CodeCompletionType.ParameterTip:
                case CodeCompletionType.Params:
                    await ParameterInfoAsync(position, e, document, cancellationToken);
                    break;
                case CodeCompletionType.AutoList:
                case CodeCompletionType.List:
                case CodeCompletionType.Full:
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.CompleteWord:
                    await ListMembersAsync(position, e, document, cancellationToken);
                    break;
                case CodeCompletionType.QuickInfo:
                case CodeCompletionType.TipInfo:
                    await QuickInfoAsync(position, e, document, cancellationToken);
                    break;
            }
        }

        /// <summary>
        /// Each resource name is the fixed prefix plus ImagesResourceNameSuffix plus ".png", looked
        /// up in this class's assembly, once for normal and once for high-DPI images.
        /// </summary>
        protected override void LoadImages()
        {
            if (LoadImagesFunc is null)
                return;
            System.Reflection.Assembly assembly = typeof(LspRepository).Assembly;
            internalImages = LoadImagesFunc(assembly,
                "Veldevik.Syntax.Parsers.Lsp.Images.LspImagesAlpha" + ImagesResourceNameSuffix
                + ".png");
            internalImagesHighDpi = LoadImagesFunc(assembly,
                "Veldevik.Syntax.Parsers.Lsp.Images.LspImagesAlphaHighDpi" + ImagesResourceNameSuffix
                + ".png");
        }

        /// <summary>
        /// LSP completion kinds start at 1 (Text), so subtracting one maps Text to image 0; an
        /// unset kind of 0 gives -1. Name is what the list filters on, DisplayText is always the
        /// label.
        /// </summary>
        protected virtual LspListMember CreateLspListMember(IListMembers members,
            CompletionItem r)
            => new LspListMember(members, r.Kind)
            {
                Name = GetListMemberName(r),
                DisplayText = r.Label,
                ImageIndex = ((int)r.Kind) - 1,
                InsertText = GetListMemberInsertText(r),
                Selected = r.Preselect,
                Description = r.Documentation is not null ? GetMarkupHtml(r.Documentation) : string.Empty,
            };

        /// <summary>
        /// Filter hook used by ListMembersAsync; the default keeps every item.
        /// </summary>
        protected virtual bool IsCompletionItemIncludedInListMembers(CompletionItem value) => true;

        /// <summary>
        /// FilterText wins when present, otherwise the label doubles as the filter name.
        /// </summary>
        protected virtual string GetListMemberName(CompletionItem value) => value.FilterText ?? value.Label;

        /// <summary>
        /// Order of preference: InsertText, then the NewText of whichever edit form TextEdit
        /// carries, else null. A union that claims a form but has no value, or claims neither,
        /// throws.
        /// </summary>
        protected virtual string? GetListMemberInsertText(CompletionItem item)
        {
            string? text = item.InsertText;
            if (text is not null)
                return text;
            TextEditOrInsertReplaceEdit? textEditOrInsertReplace = item.TextEdit;
            if (textEditOrInsertReplace is null)
                return null;

            if (textEditOrInsertReplace.IsInsertReplaceEdit)
                return (textEditOrInsertReplace.InsertReplaceEdit ?? throw new InvalidOperationException())
                    .NewText;
            if (textEditOrInsertReplace.IsTextEdit)
                return (textEditOrInsertReplace.TextEdit ?? throw new InvalidOperationException())
                    .NewText;
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Adds one member per signature in server order and picks the selected signature: the
        /// server's ActiveSignature if given, else the first signature with room for the current
        /// parameter. With ActiveSignature null, ActiveParameter 2 and signatures of 1 and 3
        /// parameters, index 1 is selected.
        /// </summary>
        protected virtual void FillParameterInfo(SignatureHelp signatureHelp, IListMembers members)
        {
            var signatures = signatureHelp.Signatures.ToArray();
            int activeSignatureIndex = signatureHelp.ActiveSignature ?? -1;
            bool useHtmlFormatting = members.UseHtmlFormatting;
            for (int signatureIndex = 0; signatureIndex < signatures.Length; signatureIndex++)
            {
                SignatureInformation signature = signatures[signatureIndex];
                var listMember = new LspListMember(members);
                listMember.Name = GetSignatureName(signature);
                listMember.Parameters = new ParameterMembers();
                // LSP parameter labels are either strings or offset pairs into the signature
                // label; only the string form is kept.
                IEnumerable<ParameterInformation>? parameters =
                    signature.Parameters?.Where(x => x.Label.IsLabel);
                IEnumerable<ParameterInformation> signatureParameters = parameters ?? Enumerable.Empty<ParameterInformation>();
                foreach (ParameterInformation parameter in signatureParameters)
                {
                    // The label serves as both Name and Text of the parameter member.
                    IParameterMember parameterMember = listMember.Parameters.AddParameterMember();
                    parameterMember.Name = GetSignatureParameterName(parameter);
                    parameterMember.Text = GetSignatureParameterName(parameter);
                    parameterMember.Description = GetSignatureParameterDescription(parameter);
                }

                // Without an active signature, the first one with room for the current parameter is taken.
                if (activeSignatureIndex < 0 && signatureParameters.Count() > (signatureHelp.ActiveParameter ?? 0))
                    activeSignatureIndex = signatureIndex;
                listMember.Description = GetSignatureDescription(signature);
                // A signature's own ActiveParameter overrides the one for the whole help; -1 when
                // neither is given.
                listMember.CurrentParamIndex = signature.ActiveParameter ?? signatureHelp.ActiveParameter ?? -1;
                members.Add(listMember);
            }
            // When no signature qualifies, SelIndex is left at whatever the members object already
            // had.
            if (activeSignatureIndex >= 0)
                members.SelIndex = activeSignatureIndex;
        }

        protected virtual string? GetSignatureDescription(SignatureInformation value)
        {
            StringOrMarkupContent? documentation = value.Documentation;
            if (documentation is null)
                return null;
            return GetMarkupHtml(documentation);
        }

        protected virtual string? GetSignatureParameterDescription(ParameterInformation value)
        {
            StringOrMarkupContent? documentation = value.Documentation;
            if (documentation is null)
                return null;
            return GetMarkupHtml(documentation);
        }

        /// <summary>
        /// Throws for offset-pair labels; FillParameterInfo filters those out first, so it never
        /// hits this from there.
        /// </summary>
        [SuppressMessage("Minor Bug", "S2583:Conditionally executed code should be reachable",
            Justification = "<Pending>")]
        protected virtual string GetSignatureParameterName(ParameterInformation value)
        {
            if (!value.Label.IsLabel)
                throw new NotImplementedException();
            return value.Label.Label;
        }

        protected virtual string GetSignatureName(SignatureInformation value) => value.Label;

        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Maps the leading word of the hover text to a completion kind and then to an image index
        /// the same way as list members. The first matching prefix wins and unmatched text falls
        /// back to Text, index 0. "class Foo" gives Class (7), index 6. The text is already HTML,
        /// so markdown output starting with a tag matches nothing.
        /// </summary>
        protected virtual int GetHoverImageIndex(string hoverText)
        {
            var kind = CompletionItemKind.Text;
            if (hoverText.StartsWith("class"))
                kind = CompletionItemKind.Class;
            else if (hoverText.StartsWith("field"))
                kind = CompletionItemKind.Field;
            else if (hoverText.StartsWith("constructor"))
                kind = CompletionItemKind.Constructor;
            else if (hoverText.StartsWith("destructor"))
                kind = CompletionItemKind.Constructor;
            else if (hoverText.StartsWith("function operator"))
                kind = CompletionItemKind.Operator;
            else if (hoverText.StartsWith("param"))
                kind = CompletionItemKind.Field;
            else if (hoverText.StartsWith("struct"))
                kind = CompletionItemKind.Struct;
            else if (hoverText.StartsWith("variable"))
                kind = CompletionItemKind.Variable;
            else if (hoverText.StartsWith("macro"))
                kind = CompletionItemKind.Variable;
            else if (hoverText.StartsWith("instance-method"))
                kind = CompletionItemKind.Method;
            return ((int) kind) - 1;
        }

        protected virtual string? GetHoverHtml(Hover hover) => GetMarkupHtml(hover.Contents);

        /// <summary>
        /// Marked strings are tried before markup content; null when neither is present.
        /// </summary>
        protected virtual string? GetMarkupHtml(MarkedStringsOrMarkupContent? contents)
        {
            if (contents is not null && contents.HasMarkedStrings
                    && contents?.MarkedStrings is not null)
                return GetMarkupHtml(contents.MarkedStrings);
            else if (contents is not null && contents.HasMarkupContent
                    && contents?.MarkupContent is not null)
                return GetMarkupHtml(contents.MarkupContent);
            else
                return null;
        }

        /// <summary>
        /// A plain string is tried before markup content; null when neither is present.
        /// </summary>
        protected virtual string? GetMarkupHtml(StringOrMarkupContent? contents)
        {
            if (contents is not null && contents.HasString && contents?.String is not null)
                return GetMarkupHtml(contents.String);
            else if (contents is not null && contents.HasMarkupContent
                && contents?.MarkupContent is not null)
                return GetMarkupHtml(contents.MarkupContent);
            else
                return null;
        }

        protected virtual string GetMarkupHtml(string @string)
        {
            return PlainTextToHtml(@string);
        }

        /// <summary>
        /// Null when there are no strings or all are null or empty; otherwise they are joined with
        /// newlines and escaped, so each becomes a line separated by &lt;br/&gt;.
        /// </summary>
        protected virtual string? GetMarkupHtml(Container<MarkedString> strings)
        {
            if (!strings.Any() || strings.All(x => string.IsNullOrEmpty(x.Value)))
                return null;
            return PlainTextToHtml(GetMarkedStringsText(strings));
        }

        /// <summary>
        /// Null for a missing value or for any kind other than plain text and markdown.
        /// </summary>
        protected virtual string? GetMarkupHtml(MarkupContent markupContent)
        {
            switch (markupContent.Kind)
            {
                case MarkupKind.PlainText:
                    return markupContent.Value is null ? null : PlainTextToHtml(markupContent.Value);
                case MarkupKind.Markdown:
                    return markupContent.Value is null ? null : MarkdownToHtml(markupContent.Value);
            }
            return null;
        }

        protected virtual string GetMarkedStringsText(Container<MarkedString> strings)
        {
            return string.Join("\n",
                strings.Select(x => x.Value).ToArray());
        }

        /// <summary>
        /// "&amp;" is replaced first so the entities added by later replacements are not escaped
        /// again; "a&lt;b\nc" becomes "a&amp;lt;b&lt;br/&gt;c".
        /// </summary>
        protected virtual string? PlainTextToHtml(string? text)
        {
            return text is null ? null
                : text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                    .Replace("\"", "&quot;").Replace("\n", "<br/>");
        }

        protected virtual string MarkdownToHtml(string text)
        {
            return Markdig.Markdown.ToHtml(text);
        }

        /// <summary>
        /// Hook for the range a completion item itself supplies; ListMembersAsync falls back to a
        /// computed word range when this returns null.
        /// </summary>
        protected virtual TextEditOrInsertReplaceEdit? GetListMembersTextEdit(CompletionItem item) => item.TextEdit;

        /// <summary>
        /// LSP positions are zero-based line then character, so Point.Y is sent as the line and
        /// Point.X as the column. A failed or cancelled request leaves signatureHelp null and e
        /// untouched.
        /// </summary>
        private async Task ParameterInfoAsync(Point position, CodeCompletionArgs e, LspDocument document,
            CancellationToken cancellationToken)
        {
            SignatureHelp? signatureHelp = null;

            if (document is not null && document.Client?.TextDocument is not null)
            {
                try
                {
                    var signatureHelpRequest = new SignatureHelpParams()
                    {
                        TextDocument = document.FileName,
                        Position = new Position(position.Y, position.X)
                    };
                    signatureHelp = await document.Client.TextDocument.RequestSignatureHelp(signatureHelpRequest,
                        cancellationToken);
                }
                catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
                {
                }
                catch (OperationCanceledException)
                {
                }
            }

            // A reply with no signatures is treated like no reply.
            if (signatureHelp is not null && signatureHelp.Signatures.Any())
            {
                var provider = new ParameterInfo();
                FillParameterInfo(signatureHelp, provider);
                e.Provider = provider;
                e.ToolTip = true;
            }
        }

        /// <summary>
        /// Computes the identifier around the caret as the replacement range: it scans left from
        /// X-1 and right from X over letters, digits and underscores. For "foo.barBaz(" with X=6,
        /// the left scan stops at '.' (index 3), giving start 4, and the right scan stops at '('
        /// (index 10), giving end 10, so "barBaz" is covered.
        /// </summary>
        private TextEditOrInsertReplaceEdit? CalculateListMembersTextEdit(Point position, LspDocument? document)
        {
            if (document is null)
                return null;
            // Position.Y must be a valid line index in document.Strings.
            string s = document.Strings[position.Y];
            // An empty line yields no range, so the caller leaves the start and end positions
            // unset.
            if (s.Length == 0)
                return null;
            bool startFound = false;
            // Clamping keeps the first index inside the line even when the caret sits at or past
            // its end.
            int startX = MathUtilities.Clamp(position.X - 1, 0, s.Length - 1);
            while (startX >= 0)
            {
                if (char.IsLetterOrDigit(s[startX]) || s[startX] == '_')
                    startFound = true;
                else
                {
                    break;
                }
                startX--;
            }
            // Without an identifier character before the caret, the range starts at the caret
            // itself.
            Point startPoint = startFound ? new Point(startX + 1, position.Y) : position;

            startFound = false;
            // For "abc" with X=3, the clamp starts the right scan at 2, which runs to 3, giving
            // end 3.
            int endX = MathUtilities.Clamp(position.X, 0, s.Length - 1);
            while (endX < s.Length)
            {
                if (char.IsLetterOrDigit(s[endX]) || s[endX] == '_')
                    startFound = true;
                else
                {
                    break;
                }
                endX++;
            }
            // Math.Max keeps the end from landing before the caret after clamping.
            Point endPoint = startFound ? new Point(Math.Max(endX, position.X), position.Y) : position;
            return new TextEdit()
            {
                Range = new Range(startPoint.PointToLspPosition(), endPoint.PointToLspPosition())
            };
        }

        /// <summary>
        /// Items are filtered by the inclusion hook and sorted by SortText before they are turned
        /// into members. Exceptions leave items null, so e is not changed.
        /// </summary>
        private async Task ListMembersAsync(Point position, CodeCompletionArgs e, LspDocument document,
            CancellationToken cancellationToken)
        {
            CompletionItem[]? items = null;
            if (document is not null && document.Client?.TextDocument is not null)
            {
                try
                {
                    CompletionList? list = await document.Client.TextDocument.RequestCompletion(
                        new CompletionParams()
                        {
                            TextDocument = document.FileName,
                            Position = new Position(position.Y, position.X)
                        }, cancellationToken);
                    items = list?.Where(IsCompletionItemIncludedInListMembers).OrderBy(
                        x => x.SortText).ToArray();
                }
                catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
                {
                }
                catch (OperationCanceledException)
                {
                }
            }

            if (items is not null && items.Length > 0)
            {
                var members = new LspListMembers();
                FillMembers(items, members, out int selectedIndex);
                members.Images = ScaledImages;
                e.Provider = members;
                e.ToolTip = false;
                members.SelIndex = selectedIndex;
                members.InvokeChar = e.KeyChar;

                // The range is taken from the first sorted item's edit, or else from the word
                // around the caret. Only a plain TextEdit supplies positions; an insert/replace
                // edit gives none here.
                TextEdit? edit = (GetListMembersTextEdit(items[0])
                    ?? CalculateListMembersTextEdit(position, document))?.TextEdit;
                if (edit is not null)
                {
                    // Converts the LSP range back to editor points that bound the text the chosen
                    // item replaces.
                    e.StartPosition = edit.Range.Start.LspPositionToPoint();
                    e.EndPosition = edit.Range.End.LspPositionToPoint();
                }
                e.Provider = members;
            }
        }

        private async Task QuickInfoAsync(Point position, CodeCompletionArgs e, LspDocument document,
            CancellationToken cancellationToken)
        {
            // Hover is requested only when the server advertised hover support, either as true or
            // as an options object.
            var hoverProvider = document.Client?.ServerSettings?.Capabilities?.HoverProvider;
            if (hoverProvider is not null && (hoverProvider.IsValue || hoverProvider.Bool))
            {
                Hover? hover = null;
                if (document is not null && document.Client?.TextDocument is not null)
                {
                    try
                    {
                        // Unlike the other requests, the document URI is built explicitly from the
                        // file system path.
                        var hoverRequest = new HoverParams()
                        {
                            TextDocument = DocumentUri.FromFileSystemPath(document.FileName),
                            Position = new Position(position.Y, position.X)
                        };
                        hover = await document.Client.TextDocument.RequestHover(hoverRequest, cancellationToken);
                    }
                    catch (OmniSharp.Extensions.JsonRpc.Server.RequestException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                if (hover is not null)
                {
                    string? hoverText = GetHoverHtml(hover);

                    // Hover content that converts to no HTML shows no tooltip.
                    if (hoverText is not null)
                    {
                        int imageIndex = GetHoverImageIndex(hoverText);
                        QuickInfo? quickInfo = new QuickInfo(imageIndex);
                        quickInfo.Images = ScaledImages;
                        quickInfo.Text = hoverText;
                        e.Provider = quickInfo;
                        e.ToolTip = true;
                    }
                }
            }
        }
    }
}
