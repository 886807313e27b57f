using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    /// <summary>
    /// A parser used by the editor: it colours lines (<see cref="Parser.ParseText(int, int, string, ref StringItemInfo[])"/>),
    /// builds a <see cref="SyntaxTree"/> from <see cref="Parser.Strings"/> in <see cref="ReparseText()"/>, and gives outlining,
    /// syntax errors and code completion. Subclasses override what their language supports; the base gives the plain behaviour.
    /// </summary>
    public interface ISyntaxParser
    {
        /// <summary>
        /// Gets or sets the lines of text to parse.
        /// </summary>
        IStringList Strings { get; set; }

        /// <summary>
        /// Gets the syntax tree the parser builds.
        /// </summary>
        ISyntaxTree SyntaxTree { get; }

        /// <summary>
        /// Parses the text and builds the syntax tree.
        /// </summary>
        void ReparseText();

        /// <summary>
        /// Fills the args with what code completion shows at the position.
        /// </summary>
        void CodeCompletion(string text, StringItemInfo[] textData, Point position, bool useThread, CodeCompletionArgs e);
    }

    /// <summary>
    /// Base of the parsers: lexer tables and styles, the syntax tree, outlining, errors, code completion and
    /// notifications to the editor (<see cref="Notify(EventArgs)"/> calls every <see cref="INotifier"/> added by <see cref="AddNotifier"/>).
    /// </summary>
    [DesignerCategory("Code")]
    public class SyntaxParser : Parser, ISyntaxParser
    {
        private ILexScheme scheme = new LexScheme();
        private ISyntaxTree syntaxTree = new SyntaxTree();
        private ICodeCompletionRepository completionRepository;
        private string fileName = string.Empty;
        private char[] smartFormatChars = new char[0];
        private EventHandler notifyHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxParser"/> class.
        /// </summary>
        public SyntaxParser()
        {
            InitLexer();
            InitStyles();
            InitLanguage();
            ResetOptions();
            ResetCodeCompletionChars();
            ResetSmartFormatChars();
            ResetAutoIndentChars();
            ResetParseInterval();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxParser"/> class and adds it to a container.
        /// </summary>
        public SyntaxParser(IContainer container)
            : this()
        {
            container?.Add(this);
        }

        /// <summary>
        /// Gets or sets the lexical scheme: the language and its styles.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ILexScheme Scheme
        {
            get { return scheme; }
            set { scheme = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the styles of <see cref="Scheme"/> colour the text.
        /// </summary>
        public bool UseScheme { get; set; }

        /// <summary>
        /// Gets or sets the syntax tree (a new empty one when set to null).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISyntaxTree SyntaxTree
        {
            get { return syntaxTree; }
            set { syntaxTree = value ?? new SyntaxTree(); }
        }

        /// <summary>
        /// Gets or sets the name of the file being parsed.
        /// </summary>
        public virtual string FileName
        {
            get { return fileName; }
            set { fileName = value ?? string.Empty; }
        }

        /// <summary>
        /// Gets or sets the options of the parser.
        /// </summary>
        public SyntaxOptions Options { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the language is case sensitive.
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Gets or sets the delay in milliseconds between a text change and the reparse.
        /// </summary>
        public int ParseInterval { get; set; }

        /// <summary>
        /// Gets or sets the characters that start code completion when typed.
        /// </summary>
        public char[] CodeCompletionChars { get; set; } = new char[0];

        /// <summary>
        /// Gets or sets the characters that format what they end when typed.
        /// </summary>
        public virtual char[] SmartFormatChars
        {
            get { return smartFormatChars; }
            set { smartFormatChars = value ?? new char[0]; }
        }

        /// <summary>
        /// Gets or sets the characters after which the next line is indented.
        /// </summary>
        public char[] AutoIndentChars { get; set; } = new char[0];

        /// <summary>
        /// Gets or sets the characters that end a word.
        /// </summary>
        public char[] Delimiters { get; set; } = " \t.,;:(){}[]<>=+-*/\\\"'!?&|^%~".ToCharArray();

        /// <summary>
        /// Gets the repository code completion uses, created by <see cref="CreateRepository"/> on first use.
        /// </summary>
        [Browsable(false)]
        public ICodeCompletionRepository CompletionRepository => completionRepository ??= CreateRepository();

        /// <summary>
        /// Gets a value indicating whether the completion repository was created.
        /// </summary>
        [Browsable(false)]
        public bool HasCompletionRepository => completionRepository != null;

        /// <summary>
        /// Gets the code snippets of the language (<see cref="ILexScheme.FileType"/>).
        /// </summary>
        [Browsable(false)]
        public ICodeSnippetsProvider CodeSnippets => CompletionRepository?.GetCodeSnippets(Scheme?.FileType ?? string.Empty);

        /// <summary>
        /// Gets the ranges folded by indentation or by folding markers.
        /// </summary>
        [Browsable(false)]
        public FoldedRanges FoldedRanges { get; } = new FoldedRanges();

        /// <summary>
        /// Adds a notifier that receives the notifications of the parser.
        /// </summary>
        public virtual void AddNotifier(INotifier notifier) => notifyHandler += notifier.Notification;

        /// <summary>
        /// Removes a notifier.
        /// </summary>
        public virtual void RemoveNotifier(INotifier notifier) => notifyHandler -= notifier.Notification;

        /// <summary>
        /// Sends a notification (e.g. <see cref="SyntaxParserEventArgs"/>, <see cref="OutliningEventArgs"/>,
        /// or filled <see cref="CodeCompletionArgs"/>) to every added notifier.
        /// </summary>
        public void Notify(EventArgs e) => notifyHandler?.Invoke(this, e);

        /// <summary>
        /// Tells the notifiers that the styles changed, so all lines are coloured again.
        /// </summary>
        public virtual void Update() => Notify(new SyntaxParserEventArgs(false, true, 0, int.MaxValue));

        /// <summary>
        /// Clears the syntax tree, the folded ranges and the look-ahead and goes to the start of the text.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            SyntaxTree.Clear();
            FoldedRanges.Clear();
        }

        /// <summary>
        /// Parses the text. Subclasses parse and then call the base, which finishes:
        /// it sends the parse result to the notifiers.
        /// </summary>
        public virtual void ReparseText()
        {
            OnTextParsed();
        }

        /// <summary>
        /// Parses the text, in a thread when asked; the base parses at once.
        /// </summary>
        public virtual void ReparseText(bool useThread)
        {
            ReparseText();
        }

        /// <summary>
        /// Parses the text after lines first..last changed; the base parses it all.
        /// </summary>
        public virtual void ReparseText(bool useThread, int first, int last)
        {
            ReparseText(useThread);
        }

        /// <summary>
        /// Prepares the parser for a text: its file name, lines and tree.
        /// </summary>
        public virtual void Prepare(string fileName, IStringList lines, ISyntaxTree syntaxTree, bool useThread, PrepareReason reason = PrepareReason.None)
        {
            FileName = fileName;
            if (syntaxTree != null)
                SyntaxTree = syntaxTree;
            Strings = lines;
        }

        /// <summary>
        /// Called before the lines first..last are shown.
        /// </summary>
        public virtual void StartParsing(string fileName, int first, int last)
        {
        }

        /// <summary>
        /// Stops the parses in progress; the base has none.
        /// </summary>
        public virtual void StopParsing(bool discard = false)
        {
        }

        /// <summary>
        /// Called with each change of the text.
        /// </summary>
        public virtual void OnTextChanged(ITextUndo operation)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the parser parses in the background.
        /// </summary>
        public virtual bool SupportsAsyncParsing() => false;

        /// <summary>
        /// Gets a value indicating whether <see cref="OnTextChanged"/> is called for each change.
        /// </summary>
        public virtual bool SupportsTextChanges() => false;

        /// <summary>
        /// Loads a file into <see cref="Parser.Strings"/> and parses it.
        /// </summary>
        public virtual bool LoadFile(string fileName, Encoding encoding)
        {
            if (!File.Exists(fileName))
                return false;
            var lines = Strings ?? new StringList();
            lines.Clear();
            foreach (var line in File.ReadAllLines(fileName, encoding ?? Encoding.UTF8))
                lines.Add(line);
            FileName = fileName;
            Strings = lines;
            AfterLoad();
            return true;
        }

        /// <summary>
        /// Called after an insert or delete at (x, y).
        /// </summary>
        public virtual void PositionChanged(int x, int y, int deltaX, int deltaY)
        {
        }

        /// <summary>
        /// Called when a block of text is deleted.
        /// </summary>
        public virtual void BlockDeleting(Rectangle rect)
        {
        }

        /// <summary>
        /// Sets <see cref="Options"/> to its default.
        /// </summary>
        public virtual void ResetOptions()
        {
            Options = SyntaxOptions.None;
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Options"/> differs from its default.
        /// </summary>
        public virtual bool ShouldSerializeOptions() => Options != SyntaxOptions.None;

        /// <summary>
        /// Gets a value indicating whether <see cref="UseScheme"/> differs from its default.
        /// </summary>
        public virtual bool ShouldSerializeUseScheme() => UseScheme;

        /// <summary>
        /// Sets <see cref="ParseInterval"/> to its default.
        /// </summary>
        public virtual void ResetParseInterval()
        {
            ParseInterval = SyntaxConsts.DefaultParseInterval;
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="ParseInterval"/> differs from its default.
        /// </summary>
        public virtual bool ShouldSerializeParseInterval() => ParseInterval != SyntaxConsts.DefaultParseInterval;

        /// <summary>
        /// Sets <see cref="CodeCompletionChars"/> to its default.
        /// </summary>
        public virtual void ResetCodeCompletionChars()
        {
            CodeCompletionChars = new char[0];
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="CodeCompletionChars"/> differs from its default.
        /// </summary>
        public virtual bool ShouldSerializeCodeCompletionChars() => CodeCompletionChars.Length > 0;

        /// <summary>
        /// Sets <see cref="SmartFormatChars"/> to its default.
        /// </summary>
        public virtual void ResetSmartFormatChars()
        {
            SmartFormatChars = new char[0];
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="SmartFormatChars"/> differs from its default.
        /// </summary>
        public virtual bool ShouldSerializeSmartFormatChars() => SmartFormatChars.Length > 0;

        /// <summary>
        /// Sets <see cref="AutoIndentChars"/> to its default.
        /// </summary>
        public virtual void ResetAutoIndentChars()
        {
            AutoIndentChars = new char[0];
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="AutoIndentChars"/> differs from its default.
        /// </summary>
        public virtual bool ShouldSerializeAutoIndentChars() => AutoIndentChars.Length > 0;

        /// <summary>
        /// Gets the line-comment start, or an empty string.
        /// </summary>
        public virtual string GetSingleLineComment() => string.Empty;

        /// <summary>
        /// Gets the block-comment start and end; false when the language has none.
        /// </summary>
        public virtual bool GetMultiLineComment(out string start, out string end)
        {
            start = string.Empty;
            end = string.Empty;
            return false;
        }

        /// <summary>
        /// Creates the repository of <see cref="CompletionRepository"/>.
        /// </summary>
        public virtual ICodeCompletionRepository CreateRepository()
        {
            return new CodeCompletionRepository(CaseSensitive, SyntaxTree);
        }

        /// <summary>
        /// Gets the completion that a typed character starts (None: no completion).
        /// </summary>
        public virtual CodeCompletionType GetCompletionType(char ch)
        {
            return Array.IndexOf(CodeCompletionChars, ch) >= 0 ? CodeCompletionType.ListMembers : CodeCompletionType.None;
        }

        /// <summary>
        /// Gets the completion asked for: for typed characters the one <see cref="GetCompletionType(char)"/> gives.
        /// </summary>
        public virtual CodeCompletionType GetCompletionType(CodeCompletionArgs e)
        {
            return e.CompletionType == CodeCompletionType.CharsTyped ? GetCompletionType(e.KeyChar) : e.CompletionType;
        }

        /// <summary>
        /// Gets the completion asked for at the position; the base ignores the position.
        /// </summary>
        public virtual CodeCompletionType GetCompletionType(CodeCompletionArgs e, StringItemInfo[] textData, Point position)
        {
            return GetCompletionType(e);
        }

        /// <summary>
        /// Gets a value indicating whether a typed character starts code completion, and after what delay.
        /// </summary>
        public virtual bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            return Array.IndexOf(CodeCompletionChars, ch) >= 0;
        }

        /// <summary>
        /// Fills the args with what to show at the position: the parser sets <see cref="CodeCompletionArgs.Provider"/> and <see cref="CodeCompletionArgs.NeedShow"/>.
        /// </summary>
        public virtual void CodeCompletion(string text, StringItemInfo[] textData, Point position, CodeCompletionArgs e)
        {
            if (GetCompletionType(e) == CodeCompletionType.CodeSnippets)
            {
                e.Provider = CodeSnippets;
                e.NeedShow = e.Provider != null && e.Provider.Count > 0;
            }
        }

        /// <inheritdoc/>
        public virtual void CodeCompletion(string text, StringItemInfo[] textData, Point position, bool useThread, CodeCompletionArgs e)
        {
            CodeCompletion(text, textData, position, e);
        }

        /// <summary>
        /// Finds a member whose name starts with the given name.
        /// </summary>
        /// <returns>true with the index of the member; else the index is -1.</returns>
        public bool FindMember(string name, IListMembers members, out int index)
        {
            var comparison = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (index = 0; index < members.Count; index++)
            {
                if (string.Equals(members[index].Name, name, comparison))
                    return true;
            }

            for (index = 0; index < members.Count; index++)
            {
                if (members[index].Name != null && members[index].Name.StartsWith(name ?? string.Empty, comparison))
                    return true;
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// Gets the code that Enter inserts to complete the construct at the position.
        /// </summary>
        public virtual bool ProcessAutoComplete(string text, Point position, out string code)
        {
            code = null;
            return false;
        }

        /// <summary>
        /// Gets the code that fills a snippet field at the position.
        /// </summary>
        public virtual bool ProcessSnippetBody(string text, Point position, out string code)
        {
            code = null;
            return false;
        }

        /// <summary>
        /// Gets the indentation level of a line, or -1 when the parser gives none.
        /// </summary>
        public virtual int GetSmartIndent(int index, bool autoIndent) => -1;

        /// <summary>
        /// Gets the indentation of a line: that of the line above.
        /// </summary>
        public virtual string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            if (!autoIndent || Strings == null || index <= 0 || index > Strings.Count)
                return string.Empty;
            string line = Strings[index - 1];
            int pos = IndexOfNonWhitespaceChar(line);
            return line.Substring(0, pos >= 0 ? pos : line.Length);
        }

        /// <summary>
        /// Formats what a typed key ends, adding the text changes to the operations.
        /// </summary>
        public virtual bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations, string key = "")
        {
            return false;
        }

        /// <summary>
        /// Formats the text from start to end, adding the text changes to the operations.
        /// </summary>
        public virtual bool SmartFormat(ref Point start, ref Point end, bool useSpaces, int spacesInTab, bool extended, ITextUndoList operations)
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the parser has advanced formatting.
        /// </summary>
        public virtual bool SupportsAdvancedFormatting() => false;

        /// <summary>
        /// Gets the index of the first character that is not white space, or -1.
        /// </summary>
        public int IndexOfNonWhitespaceChar(string text)
        {
            for (int i = 0; i < (text?.Length ?? 0); i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Sends the outlining ranges to the notifiers when <see cref="Options"/> include <see cref="SyntaxOptions.Outline"/>.
        /// </summary>
        public virtual void Outline()
        {
            if ((Options & SyntaxOptions.Outline) != 0)
                OutlineCore();
        }

        /// <summary>
        /// Adds the outlining ranges: the tree's nodes over more than one line that allow it, and the folded ranges.
        /// </summary>
        /// <returns>The number of ranges.</returns>
        public virtual int Outline(IList<IRange> ranges)
        {
            OutlineNode(SyntaxTree.Root, ranges, 0);
            foreach (FoldedRange range in FoldedRanges.OfType<FoldedRange>())
                ranges.Add(new OutlineRange(range.StartPoint, range.EndPoint, range.Level, "..."));
            return ranges.Count;
        }

        /// <summary>
        /// Adds the structure guide lines and returns their number; the base adds none.
        /// </summary>
        public virtual int GetStructureGuideLines(IList<IRange> guideLines)
        {
            return 0;
        }

        /// <summary>
        /// Adds the lines that content dividers are drawn at; the base adds none.
        /// </summary>
        public virtual int GetContentDividers(IList<int> dividers) => 0;

        /// <summary>
        /// Gets a value indicating whether the parser gives content dividers.
        /// </summary>
        public virtual bool SupportsContentDividers() => false;

        /// <summary>
        /// Adds the errors of the syntax tree.
        /// </summary>
        /// <returns>The number of errors.</returns>
        public virtual int GetSyntaxErrors(IList<ISyntaxError> errors)
        {
            GetSyntaxErrors(errors, SyntaxTree.Root);
            return errors.Count;
        }

        /// <summary>
        /// Gets the innermost node of the tree at the position, or null.
        /// </summary>
        public virtual ISyntaxNode GetNodeAt(Point position)
        {
            return GetNodeAt(SyntaxTree.Root, position);
        }

        /// <summary>
        /// Gets the range of the innermost node at the position, or null.
        /// </summary>
        public virtual IRange GetRangeAt(Point position) => GetNodeAt(position)?.Range;

        /// <summary>
        /// Gets the last of the ranges that holds the position, or null.
        /// </summary>
        public virtual IRange GetRangeAt(Point position, IList<IRange> ranges)
        {
            return ranges.LastOrDefault(x => Inside(x, position));
        }

        /// <summary>
        /// Gets the range of the declaration at the position, or null.
        /// </summary>
        public virtual IRange GetDeclarationAt(Point position) => null;

        /// <summary>
        /// Gets the range of the statement a breakpoint at the position is set on, or null.
        /// </summary>
        public virtual IRange GetActiveStatementAt(Point position) => null;

        /// <summary>
        /// Gets the symbol at the position, or null.
        /// </summary>
        public virtual object FindDeclaration(string text, Point position) => null;

        /// <summary>
        /// Finds where the symbol at the position is declared, or null.
        /// </summary>
        public virtual SymbolLocation FindDeclaration(Point position, bool includeNonSource = false) => null;

        /// <summary>
        /// Finds where the symbol at the position is declared, without blocking.
        /// </summary>
        public virtual Task<SymbolLocation> FindDeclarationAsync(Point position, bool includeNonSource = false, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(FindDeclaration(position, includeNonSource));
        }

        /// <summary>
        /// Adds the references of the symbol at the position and returns their number.
        /// </summary>
        public virtual int FindReferences(Point position, IRangeList references, bool allDocuments = false) => 0;

        /// <summary>
        /// Adds the implementations of the symbol at the position and returns their number.
        /// </summary>
        public virtual int FindImplementations(Point position, IRangeList references, bool allDocuments = true) => 0;

        /// <summary>
        /// Finds the references at the position and sends them to the notifiers.
        /// </summary>
        public virtual void FindReferences(Point position)
        {
            var references = new RangeList();
            FindReferences(position, references);
            Notify(new HighlightReferencesEventArgs(references, position));
        }

        /// <summary>
        /// Adds the references of the symbol at the position, without blocking.
        /// </summary>
        public virtual Task<int> FindReferencesAsync(Point position, IRangeList references, bool allDocuments, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(FindReferences(position, references, allDocuments));
        }

        /// <summary>
        /// Sends the references at the position to the notifiers, without blocking.
        /// </summary>
        public virtual Task FindReferencesAsync(Point position, CancellationToken cancellationToken = default)
        {
            FindReferences(position);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the code fixes for an error; the base has none.
        /// </summary>
        public virtual Task<IList<ICodeFix>> GetCodeFixesAsync(ISyntaxError error, bool allDocuments, CancellationToken cancellationToken)
        {
            return Task.FromResult<IList<ICodeFix>>(new List<ICodeFix>());
        }

        /// <summary>
        /// Gets the refactorings for the text from startPos to endPos; the base has none.
        /// </summary>
        public virtual Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments, CancellationToken cancellationToken)
        {
            return Task.FromResult<IList<ICodeRefactor>>(new List<ICodeRefactor>());
        }

        /// <summary>
        /// Gets a value indicating whether there are code fixes for an error.
        /// </summary>
        public virtual Task<bool> HasCodeFixesAsync(ISyntaxError error, bool allDocuments = false, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Gets a value indicating whether there are refactorings for a text range.
        /// </summary>
        public virtual Task<bool> HasCodeRefactorsAsync(Point startPos, Point endPos, bool allDocuments = false, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Looks for code fixes and refactorings and tells the notifiers when there are some.
        /// </summary>
        public virtual async void FindCodeActions(Point position, Point startPos, Point endPos, ISyntaxError error, bool allDocuments = false)
        {
            bool hasFixes = error != null && await HasCodeFixesAsync(error, allDocuments);
            bool hasRefactors = await HasCodeRefactorsAsync(startPos, endPos, allDocuments);
            if (hasFixes || hasRefactors)
                Notify(new CodeActionEventArgs(position, startPos, endPos, error, hasFixes, hasRefactors));
        }

        /// <summary>
        /// Called after a file was loaded: parses it.
        /// </summary>
        protected virtual void AfterLoad()
        {
            ReparseText();
        }

        /// <summary>
        /// Tells the notifiers that the text was parsed.
        /// </summary>
        protected void OnTextParsed()
        {
            Notify(new SyntaxParserEventArgs(true, false, 0, int.MaxValue));
        }

        /// <summary>
        /// Sends the tree's outlining ranges to the notifiers.
        /// </summary>
        protected void OutlineCore()
        {
            var ranges = new List<IRange>();
            Outline(ranges);
            Notify(new OutliningEventArgs(ranges));
        }

        /// <summary>
        /// Adds the errors of a node and its descendants.
        /// </summary>
        protected virtual void GetSyntaxErrors(IList<ISyntaxError> errors, ISyntaxNode node)
        {
            foreach (var error in node.ErrorList)
                errors.Add(error);
            foreach (var child in node.ChildList)
                GetSyntaxErrors(errors, child);
        }

        /// <summary>
        /// Folds the lines indented deeper than the line before them.
        /// </summary>
        protected virtual void ProcessIndentationBasedFolding()
        {
            if (Strings == null)
                return;
            var open = new Stack<(int Indent, int Line)>();
            int last = -1;
            int lastIndent = 0;
            FoldedRanges.BeginUpdate();
            try
            {
                for (int i = 0; i <= Strings.Count; i++)
                {
                    int indent = i < Strings.Count ? IndexOfNonWhitespaceChar(Strings[i]) : 0;
                    if (indent < 0)
                        continue;
                    while (open.Count > 0 && indent <= open.Peek().Indent)
                    {
                        var start = open.Pop();
                        FoldedRanges.Add(new FoldedRange(new Point(Strings[start.Line].Length, start.Line),
                            new Point(Strings[last].Length, last), open.Count + 1));
                    }

                    if (last >= 0 && i < Strings.Count && indent > lastIndent)
                        open.Push((lastIndent, last));
                    last = Math.Min(i, Strings.Count - 1);
                    lastIndent = indent;
                }
            }
            finally
            {
                FoldedRanges.EndUpdate();
            }
        }

        /// <summary>
        /// Registers the lexer procedures.
        /// </summary>
        protected virtual void InitLexer()
        {
        }

        /// <summary>
        /// Adds the styles, in the order of their numbers; the base adds the default styles.
        /// </summary>
        protected virtual void InitStyles()
        {
            if (Scheme != null && Scheme.Styles.Count == 0)
                InitDefaultStyles();
        }

        /// <summary>
        /// Adds the 12 standard styles: idents, numbers, reswords, comments, xml comments, symbols, white space,
        /// strings, directives, html params, syntax errors and code snippets (styles 0 to 11).
        /// </summary>
        protected void InitDefaultStyles()
        {
            AddStyle(StringConsts.IdentsInternalName, SyntaxConsts.DefaultIndentsForeColor);
            AddStyle(StringConsts.NumbersInternalName, SyntaxConsts.DefaultNumbersForeColor);
            AddStyle(StringConsts.ReswordsInternalName, SyntaxConsts.DefaultReswordForeColor);
            AddStyle(StringConsts.CommentsInternalName, SyntaxConsts.DefaultCommentsForeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.XMLCommentsInternalName, SyntaxConsts.DefaultXmlCommentsForeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.SymbolsInternalName, SyntaxConsts.DefaultSymbolForeColor);
            AddStyle(StringConsts.WhiteSpaceInternalName, Color.Empty);
            AddStyle(StringConsts.StringsInternalName, SyntaxConsts.DefaultStringsForeColor, LexFontStyle.None, true);
            AddStyle(StringConsts.DirectivesInternalName, SyntaxConsts.DefaultDirectivesForeColor);
            AddStyle(StringConsts.HTMLParamsInternalName, SyntaxConsts.DefaultHtmlParamsForeColor);
            AddStyle(StringConsts.SyntaxErrorsInternalName, SyntaxConsts.DefaultSyntaxErrorsForeColor);
            AddStyle(StringConsts.CodeSnippetsInternalName, SyntaxConsts.DefaultCodeSnippetForeColor, SyntaxConsts.DefaultCodeSnippetBackColor, LexFontStyle.None, false);
        }

        /// <summary>
        /// Sets the language of <see cref="Scheme"/>.
        /// </summary>
        protected virtual void InitLanguage()
        {
        }

        /// <summary>
        /// Adds a style; its number is the count of styles added before it.
        /// </summary>
        protected int AddStyle(string name, Color foreColor)
        {
            return AddStyle(name, foreColor, Color.Empty, LexFontStyle.None, false);
        }

        /// <summary>
        /// Adds a style with a font style; returns its number.
        /// </summary>
        protected int AddStyle(string name, Color foreColor, LexFontStyle fontStyle, bool plainText)
        {
            return AddStyle(name, foreColor, Color.Empty, fontStyle, plainText);
        }

        /// <summary>
        /// Adds a style with a background colour; returns its number, or -1 without a scheme.
        /// </summary>
        protected int AddStyle(string name, Color foreColor, Color backColor, LexFontStyle fontStyle, bool plainText)
        {
            if (Scheme == null)
                return -1;
            var style = new LexStyle(Scheme) { Name = name, ForeColor = foreColor, BackColor = backColor, FontStyle = fontStyle, PlainText = plainText };
            Scheme.Styles.Add(style);
            return Scheme.Styles.Count - 1;
        }

        /// <summary>
        /// Saves the token stream and the syntax tree's current node, so that a look-ahead can be rolled back.
        /// </summary>
        protected override void SaveState(ParserState state)
        {
            base.SaveState(state);
            state.Node = SyntaxTree.Current;
            state.NodeCounts = (state.Node as SyntaxNode)?.Counts ?? default;
            state.TreeLevel = (SyntaxTree as SyntaxTree)?.Level ?? 0;
        }

        /// <summary>
        /// Restores the token stream and drops the nodes, attributes and errors added since the state was saved.
        /// </summary>
        protected override void RestoreState(ParserState state)
        {
            base.RestoreState(state);
            if (SyntaxTree is SyntaxTree tree)
            {
                while (tree.Level > state.TreeLevel)
                    tree.Pop();
            }

            (state.Node as SyntaxNode)?.Truncate(state.NodeCounts);
        }

        private static bool Inside(IRange range, Point position)
        {
            var start = range.StartPoint;
            var end = range.EndPoint;
            return (position.Y > start.Y || (position.Y == start.Y && position.X >= start.X)) &&
                (position.Y < end.Y || (position.Y == end.Y && position.X <= end.X));
        }

        private ISyntaxNode GetNodeAt(ISyntaxNode node, Point position)
        {
            foreach (var child in node.ChildList)
            {
                if (Inside(child.Range, position))
                    return GetNodeAt(child, position) ?? child;
            }

            return null;
        }

        private void OutlineNode(ISyntaxNode node, IList<IRange> ranges, int level)
        {
            foreach (var child in node.ChildList)
            {
                var range = child.Range;
                bool outline = range.EndPoint.Y > range.StartPoint.Y && (child.Options & SyntaxNodeOptions.NoOutline) == 0;
                if (outline)
                {
                    string text = child.FindAttribute(SyntaxConsts.OutlineText)?.Value as string ?? "...";
                    ranges.Add(new OutlineRange(range.StartPoint, range.EndPoint, level, text, (child.Options & SyntaxNodeOptions.CollapsedByDefault) == 0));
                }

                OutlineNode(child, ranges, outline ? level + 1 : level);
            }
        }
    }
}
