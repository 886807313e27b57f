using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using TextMateSharp.Grammars;
using TextMateSharp.Themes;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Parses the language using the TextMate library against a specific grammar.
    /// </summary>
    [ToolboxItem(true)]
    [DesignerCategory("Code")]
    public class TextMateParser : SyntaxParser
    {
        /// <summary>
        /// ResetOptions restores this value and ShouldSerializeOptions compares against it, so both
        /// follow from this one constant.
        /// </summary>
        private const SyntaxOptions DefaultTextMateOptions = (SyntaxOptions)819207;

        private const TextMateLanguage DefaultLanguage = TextMateLanguage.None;

        private ThemeName themeName = ThemeName.Dark;

        private LanguageDefinition languageDefinition = new LanguageDefinition();
        private IDictionary<int, IStateStack> stateStack = new Dictionary<int, IStateStack>();
        private IDictionary<string, int> lexStyles = new Dictionary<string, int>();
        private IDictionary<int, IList<TokenData>> tokens = new Dictionary<int, IList<TokenData>>();
        private IDictionary<string, string> validTokens = new Dictionary<string, string>();
        private IDictionary<char, char> bracePairs = new Dictionary<char, char>();
        private string closeBefore = string.Empty;
        private TextMateLanguage language = TextMateLanguage.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextMateParser"/> class.
        /// </summary>
        public TextMateParser()
        {
            // UseScheme defaults to true here, which is why it is serialized only when false.
            UseScheme = true;
            UpdateTheme();
        }

        /// <summary>
        /// Gets or sets the current color theme name.
        /// </summary>
        [DefaultValue(ThemeName.Dark)]
        public ThemeName ThemeName
        {
            get
            {
                return themeName;
            }

            set
            {
                if (themeName != value)
                {
                    themeName = value;
                    OnThemeNameChanged();
                }
            }
        }

        [Browsable(false)]
        public LanguageDefinition LanguageDefinition => languageDefinition;

        /// <summary>
        /// Gets or sets the supported programming language.
        /// </summary>
        [Category("Parser")]
        [DefaultValue(TextMateLanguage.None)]
        public TextMateLanguage Language
        {
            get => language;
            set
            {
                if (language != value)
                {
                    language = value;
                    OnLanguageChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        [Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public override string FileName
        {
            get
            {
                return base.FileName;
            }

            set
            {
                if (base.FileName != value)
                {
                    base.FileName = value;
                    OnFileNameChanged();
                }
            }
        }

        public override ICodeCompletionRepository CreateRepository()
        {
            return new TextMateRepository(this, CaseSensitive, SyntaxTree);
        }

        /// <summary>
        /// Resets the parser options.
        /// </summary>
        public override void ResetOptions()
        {
            Options = DefaultTextMateOptions;
        }

        public override bool ShouldSerializeOptions()
        {
            return Options != DefaultTextMateOptions;
        }

        public override bool ShouldSerializeUseScheme()
        {
            return !UseScheme;
        }

        /// <summary>
        /// Parses the text.
        /// </summary>
        /// <param name="state">The state before line parsing.</param>
        /// <param name="line">The current line number.</param>
        /// <param name="str">The text to parse.</param>
        /// <param name="colorData">The color data calculated for each char in the line.</param>
        /// <returns>Returns state after parsing.</returns>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            IGrammar grammar = languageDefinition.Grammar;
            Theme theme = languageDefinition.Theme;

            if (grammar is not null && theme is not null)
            {
                IStateStack stack = GetStackFromState(state);
                // TimeSpan.MaxValue puts no time limit on tokenizing one line.
                ITokenizeLineResult result = grammar.TokenizeLine(str, stack, TimeSpan.MaxValue);

                if (result is not null)
                {
                    // The returned state stands for the tokenizer's stack at the end of this line.
                    // The editor passes it back for the next line, so multi-line constructs carry
                    // over.
                    state = GetStateFromStack(result.RuleStack);
                    ParseText(result, theme, line, str, ref colorData);

                    return state;
                }
            }

            // Without both a grammar and a theme, the base parser colours the line.
            return base.ParseText(state, line, str, ref colorData);
        }

        /// <summary>
        /// Gets the code completion information.
        /// </summary>
        /// <param name="text">The text being analyzed.</param>
        /// <param name="textData">The parsed text items.</param>
        /// <param name="position">The current text cursor position in the text control.</param>
        /// <param name="e">The code completion event parameters.</param>
        public override void CodeCompletion(
            string text,
            StringItemInfo[] textData,
            Point position,
            CodeCompletionArgs e)
        {
            e.CompletionType = GetCompletionType(e, textData, position);

            switch (e.CompletionType)
            {
                case CodeCompletionType.CompleteWord:
                case CodeCompletionType.AutoCompleteBraces:
                case CodeCompletionType.ListWord:
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.ListMembersNoDot:
                {
                    var repo = CompletionRepository as ITextMateRepository;
                    repo.CodeCompletion(e, text, position, validTokens);
                }

                break;

                case CodeCompletionType.AutoClose:
                {
                    CompleteBrace(position, e);
                }

                break;

                default:
                    base.CodeCompletion(text, textData, position, e);
                    break;
            }
        }

        /// <summary>
        /// Gets a <see cref="CodeCompletionType"/> from a character
        /// for a character in a code completion algorithm.
        /// </summary>
        /// <param name="ch">The character to test.</param>
        /// <returns>Returns the code completion type.</returns>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // Opening chars of configured pairs take priority over the base classification.
            if (bracePairs.ContainsKey(ch))
                return CodeCompletionType.AutoClose;
            return base.GetCompletionType(ch);
        }

        /// <summary>
        /// Reparses text content. It must be called in order to make changes to parser settings
        /// available for the control.
        /// </summary>
        public override void ReparseText()
        {
            // Reset must come first so validTokens is rebuilt from the current text and keeps no
            // removed words. Folding is built before the base reparse.
            Reset();
            ParseUnit();
            CollectTokens();
            base.ReparseText();
        }

        public override void Reset()
        {
            base.Reset();
            validTokens.Clear();
        }

        /// <summary>
        /// Not implemented for the <see cref="TextMateParser"/>.
        /// </summary>
        /// <param name="state">The current lexer state.</param>
        /// <param name="line">The current line being parsed.</param>
        /// <param name="str">The current parsing string.</param>
        /// <param name="pos">The current parsing position.</param>
        /// <param name="len">The lexem length to receive.</param>
        /// <param name="style">The style of the lexem to receive.</param>
        public override int ParseText(
            int state,
            int line,
            string str,
            ref int pos,
            ref int len,
            ref int style)
        {
            // This overload consumes the whole line with no style. Colouring is done per token by
            // the other ParseText.
            pos = str.Length;
            return state;
        }

        /// <inheritdoc/>
        public override int GetSmartIndent(int index, bool autoIndent)
        {
            // Inside a folded range the range level is returned, and outside any range 0. The
            // result is -1 when autoIndent is off or no indentation rules exist.
            if (autoIndent)
            {
                var indents = languageDefinition.Configuration?.IndentationRules;
                bool haveIndents = indents is not null && !indents.IsEmpty;

                if (haveIndents)
                {
                    if (FoldedRanges.FindRange(index) is FoldedRange range)
                        return range.Level;
                    return 0;
                }
            }

            return -1;
        }

        /// <inheritdoc/>
        public override string GetSmartIndentString(
            int index,
            bool autoIndent,
            bool useSpaces,
            int spacesInTab)
        {
            if (autoIndent)
            {
                string indentstring = GetMatchingIndentString(index);
                if (indentstring is not null)
                {
                    // A line matching the decrease pattern, such as a closing line, gets the
                    // range's opening indentation. Other lines get one level more: a tab, or
                    // spacesInTab spaces. For example, an opener indented 4 spaces with
                    // spacesInTab 4 gives 8 spaces.
                    if (IsIndentEnd(index))
                        return indentstring;

                    return indentstring + (useSpaces ? new string(' ', spacesInTab) : "\t");
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public override bool SmartFormat(
            ref Point pos,
            bool useSpace,
            int spacesInTab,
            ITextUndoList operations,
            string key = "")
        {
            if (!string.IsNullOrEmpty(key)
                && SmartFormatChars is not null
                && SmartFormatChars.Contains(key[0]))
            {
                int strindex = pos.Y;
                // Only lines matching the decrease pattern are re-indented when a smart-format
                // character is typed.
                if (IsIndentEnd(strindex))
                {
                    // Removing spaces etc.
                    string text = Strings[strindex];
                    int index = IndexOfNonWhitespaceChar(text);

                    // Preparing indentation string
                    text = GetMatchingIndentString(pos.Y);

                    if (text is not null)
                    {
                        // The caret goes one past the new indentation.
                        pos.X = text.Length + 1;

                        // Leading whitespace from column 0 to the first non-whitespace char is
                        // replaced by the matching indentation. On an all-whitespace line the
                        // range is empty at column 0, so the indentation is just inserted.
                        operations.Add(new TextUndo(
                            new Point(0, pos.Y),
                            new Point(index >= 0 ? index : 0, pos.Y),
                            text,
                            null));
                    }
                }
            }

            // Returns true whether or not anything changed.
            return true;
        }

        /// <inheritdoc />
        public override string GetSingleLineComment()
        {
            var comments = languageDefinition.Configuration?.Comments;
            // Falls back to the base marker when the configuration has no line comment.
            if (string.IsNullOrEmpty(comments?.LineComment))
                return base.GetSingleLineComment();
            return comments.LineComment;
        }

        /// <inheritdoc />
        public override bool GetMultiLineComment(out string start, out string end)
        {
            var comments = languageDefinition.Configuration?.Comments;

            // Block comment markers need exactly two entries: start and end.
            if (comments?.BlockComment?.Count == 2)
            {
                start = comments?.BlockComment[0].ToString();
                end = comments?.BlockComment[1].ToString();
                return true;
            }

            return base.GetMultiLineComment(out start, out end);
        }

        /// <summary>
        /// Initializes block folding and indentation rules.
        /// When the property with the given RegEx pattern value is passed to regular expression matching, 
        /// parentheses reference groups are defining required folding blocks and indentation values.
        /// </summary>
        /// <param name="increase">
        ///     A pattern to mach for line when the next line should have +1 indentation level.
        /// </param>
        /// <param name="decrease">
        ///     A pattern when the current line should have -1 indentation level.
        /// </param>
        /// <param name="unindent">
        ///     A RegEx pattern for mach line which should not change corrent indentation level.
        /// </param>
        public void InitIndentationRules(string increase, string decrease, string unindent)
        {
            // Nothing happens without a language configuration. A null argument leaves the
            // existing pattern in place.
            var config = this.LanguageDefinition?.Configuration;
            if (config is null)
                return;

            var indentation = config.IndentationRules;

            if (indentation is null)
            {
                // Missing indentation rules are created so the patterns have somewhere to go.
                indentation = new Indentation();
                config.IndentationRules = indentation;
            }

            if (increase is not null)
                indentation.Increase = increase;

            if (decrease is not null)
                indentation.Decrease = decrease;

            if (unindent is not null)
                indentation.Unindent = unindent;
        }

        /// <summary>
        /// Gets indentation string to be used for the line with a given index.
        /// </summary>
        /// <param name="index">
        /// A zero-based index of the line.
        /// </param>
        /// <returns>A string of tabs and spaces using for indentation.</returns>
        protected string GetMatchingIndentString(int index)
        {
            var config = languageDefinition.Configuration?.IndentationRules;
            bool haveConfig = config is not null && !config.IsEmpty;

            if (haveConfig)
            {
                var range = FoldedRanges.FindRange(index) as FoldedRange;
                if (range is not null)
                {
                    // Get original indentation for tested line
                    int linenumber = range.StartPoint.Y;

                    if (Strings is not null && linenumber >= 0 && linenumber < Strings.Count)
                    {
                        string text = Strings[linenumber];
                        int indent = IndexOfNonWhitespaceChar(text);

                        if (indent >= 0)
                            return text.Substring(0, indent);
                        return string.Empty;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets value indicating whether next char should be placed after indentation string.
        /// </summary>
        /// <param name="index">Index of the line being checked.</param>
        /// <returns>A value indicating whether next char should be placed after indentation string.</returns>
        protected bool IsIndentEnd(int index)
        {
            if (Strings is not null && index >= 0 && index < Strings.Count)
            {
                var text = Strings[index];
                var config = this.LanguageDefinition?.Configuration?.IndentationRules;
                bool haveConfig = config is not null && !config.IsEmpty;

                if (haveConfig)
                {
                    var regex = new Regex(
                        config.Decrease,
                        RegexOptions.Compiled | RegexOptions.Singleline);

                    return regex.IsMatch(text);
                }
            }

            return false;
        }

        /// <inheritdoc />
        protected override void ProcessIndentationBasedFolding()
        {
            var config = languageDefinition.Configuration?.IndentationRules;
            bool haveConfig = config is not null && !config.IsEmpty;

            // With indentation rules, ProcessFolding already built the ranges, so base indentation
            // folding would add a second set.
            if (haveConfig)
            {
                // RegEx parsing for indentation-based folding would be done in ProcessFolding instead.
                return;
            }

            base.ProcessIndentationBasedFolding();
        }

        /// <summary>
        /// Process language-specific block folding.
        /// </summary>
        protected virtual void ProcessFolding()
        {
            var increaseRegEx = default(Regex);
            var decreaseRegEx = default(Regex);
            var unindentRegEx = default(Regex);

            var startFoldingRegEx = default(Regex);
            var endFoldingRegEx = default(Regex);

            var folding = languageDefinition.Configuration?.Folding;
            var config = languageDefinition.Configuration?.IndentationRules;
            bool haveConfig = config is not null && !config.IsEmpty;
            bool haveFolding = folding is not null && !folding.IsEmpty;

            if (haveConfig)
            {
                increaseRegEx = new Regex(
                        config.Increase,
                        RegexOptions.Compiled | RegexOptions.Singleline);

                decreaseRegEx = new Regex(
                    config.Decrease,
                    RegexOptions.Compiled | RegexOptions.Singleline);

                unindentRegEx =
                    !string.IsNullOrEmpty(config.Unindent)
                    ? new Regex(
                        config.Unindent,
                        RegexOptions.Compiled | RegexOptions.Singleline)
                    : null;
            }

            if (haveFolding)
            {
                startFoldingRegEx = new Regex(
                        folding.Markers.Start,
                        RegexOptions.Compiled | RegexOptions.Singleline);

                endFoldingRegEx = new Regex(
                    folding.Markers.End,
                    RegexOptions.Compiled | RegexOptions.Singleline);
            }

            // The regexes are built first, and nothing is folded when neither folding markers nor
            // indentation rules exist.
            if (!haveFolding && !haveConfig)
                return;

            // This variable represents folded region level,
            // to differ folded regions in the same line.
            var stack = new List<IRange>();

            // EndUpdate runs in finally so the update is closed even when a pattern throws.
            FoldedRanges.BeginUpdate();

            try
            {
                for (int ctr = 0; ctr < Strings.Count; ctr++)
                {
                    var text = Strings[ctr];

                    var matches = startFoldingRegEx?.Matches(text);

                    if (matches is not null)
                    {
                        foreach (Match match in matches)
                        {
                            if (match.Success)
                            {
                                var range = new FoldedRange(
                                    new Point(match.Index, ctr),
                                    new Point(match.Index + match.Length, ctr),
                                    stack.Count + 1);

                                FoldedRanges.Add(range);

                                stack.Add(range);
                            }
                        }
                    }

                    matches = endFoldingRegEx?.Matches(text);

                    if (matches is not null)
                    {
                        foreach (Match match in matches)
                        {
                            if (match.Success)
                            {
                                var range = default(IRange);

                                // An end match with no open range is ignored.
                                if (stack.Count > 0)
                                {
                                    range = stack[stack.Count - 1];
                                    stack.RemoveAt(stack.Count - 1);
                                }

                                if (range is not null)
                                {
                                    range.EndPoint = new Point(match.Index + match.Length, ctr);
                                }
                            }
                        }
                    }

                    // Lines matching the unindent pattern skip the increase and decrease checks.
                    // Folding markers on them were already handled above.
                    if (unindentRegEx is not null && unindentRegEx.IsMatch(text))
                        continue;

                    matches = increaseRegEx?.Matches(text);

                    if (matches is not null)
                    {
                        foreach (Match match in matches)
                        {
                            if (match.Success)
                            {
                                var range = new FoldedRange(
                                    new Point(match.Index, ctr),
                                    new Point(match.Index + match.Length, ctr),
                                    stack.Count + 1);

                                FoldedRanges.Add(range);

                                stack.Add(range);
                            }
                        }
                    }

                    matches = decreaseRegEx?.Matches(text);

                    if (matches is not null)
                    {
                        foreach (Match match in matches)
                        {
                            if (match.Success)
                            {
                                var range = default(IRange);

                                if (stack.Count > 0)
                                {
                                    range = stack[stack.Count - 1];
                                    stack.RemoveAt(stack.Count - 1);
                                }

                                if (range is not null)
                                {
                                    range.EndPoint = new Point(match.Index + match.Length, ctr);
                                }
                            }
                        }
                    }
                }

                // Ranges still open at the end extend to Strings.Count, one past the last line.
                foreach (var item in stack)
                {
                    item.EndPoint = new Point(0, Strings.Count);
                }
            }
            finally
            {
                FoldedRanges.EndUpdate();
            }
        }

        /// <summary>
        /// Validates the specified token by its class.
        /// </summary>
        /// <param name="tokenValue">The token value to validate.</param>
        /// <returns>Returns true for valid token.</returns>
        protected virtual bool IsValidToken(string tokenValue)
        {
            // Identifiers must start with a letter or underscore and contain only letters, digits
            // and underscores. For example, "_x1" passes and "1x" fails.
            if (string.IsNullOrWhiteSpace(tokenValue))
                return false;

            char ch = tokenValue[0];
            if (!char.IsLetter(ch) && ch != '_')
                return false;

            foreach (char ch2 in tokenValue)
            {
                if (!char.IsLetterOrDigit(ch2) && ch2 != '_')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the list of rules or token scopes are valid.
        /// </summary>
        /// <param name="scopes">The list of token scopes.</param>
        /// <param name="rules">The list of token matching rules.</param>
        /// <param name="ruleName">The final rule name to be returned to the user.</param>
        /// <returns>Returns true if rules are valid.</returns>
        protected virtual bool IsValidRulesOrScopes(
            List<string> scopes,
            List<ThemeTrieElementRule> rules,
            out string ruleName)
        {
            ruleName = string.Empty;

            // Skip invalid tokens.
            foreach (var rule in rules)
            {
                if (!string.IsNullOrEmpty(rule.name))
                {
                    ruleName = rule.name;
                    break;
                }
            }

            // Scopes are checked in order. A comment, punctuation, string or preprocessor scope
            // rejects the token, also under a named rule. Otherwise, without a rule name, the last
            // scope becomes the rule name.
            string namedRule = ruleName;
            foreach (var scope in scopes)
            {
                if (scope.Contains("comment"))
                    return false;

                if (scope.Contains("punctuation"))
                    return false;

                if (scope.Contains("string"))
                    return false;

                if (scope.Contains("preprocessor"))
                    return false;

                if (namedRule == string.Empty)
                    ruleName = scope;
            }

            return !string.IsNullOrEmpty(ruleName);
        }

        protected virtual void CollectTokens()
        {
            if (Strings is null)
                return;

            IStateStack stack = null;
            var grammar = languageDefinition.Grammar;
            var theme = languageDefinition.Theme;

            if (grammar is not null && theme is not null)
            {
                // The whole document is tokenized from a null stack, apart from the per-line state
                // cache. Only the first valid occurrence of a word sets its rule.
                foreach (var str in Strings)
                {
                    var result = grammar.TokenizeLine(str, stack, TimeSpan.MaxValue);
                    stack = result.RuleStack;
                    foreach (var token in result.Tokens)
                    {
                        var start = token.StartIndex > str.Length ? str.Length : token.StartIndex;
                        var end = token.EndIndex > str.Length ? str.Length : token.EndIndex;
                        string value = str.Substring(start, end - start);

                        if (!validTokens.ContainsKey(value) && IsValidToken(value))
                        {
                            if (IsValidRulesOrScopes(
                                token.Scopes,
                                theme.Match(token.Scopes),
                                out var rule))
                            {
                                validTokens[value] = rule;
                            }
                        }
                    }
                }
            }
        }

        protected virtual void ParseUnit()
        {
            if (Strings is null)
                return;

            ProcessFolding();

            if ((Options & SyntaxOptions.IndentationBasedFolding) != 0)
                ProcessIndentationBasedFolding();
        }

        /// <summary>
        /// Handles paired braces auto-closing.
        /// </summary>
        /// <param name="position">The current text cursor position in the text control.</param>
        /// <param name="e">The code completion event parameters.</param>
        /// <returns>Returns <c>true</c> if braces completion was activated;
        /// otherwise, returns <c>false</c>.</returns>
        protected virtual bool CompleteBrace(Point position, CodeCompletionArgs e)
        {
            string caretAndSelect = string.Empty;
            string text = Strings[position.Y];

            // Last typed character.
            char ch = text[Math.Max(0, position.X - 1)];

            // Check behind symbol if it is possible to complete braces behind.
            // I.E. checking whether last character is within non-whitespace string.
            if (position.X < text.TrimEnd().Length)
            {
                // Getting next character.
                string c = text.Substring(position.X, 1);

                if (string.IsNullOrEmpty(closeBefore) || !closeBefore.Contains(c))
                    return false;
            }

            if (bracePairs.ContainsKey(ch))
            {
                // The inserted text is the caret marker and the matching closing char.
                caretAndSelect = SyntaxConsts.DefaultCaretAndSelectSymbol.ToString() + bracePairs[ch].ToString();
            }

            if (!string.IsNullOrEmpty(caretAndSelect))
            {
                e.EndPosition = position;
                e.StartPosition = position;

                e.Provider = new BraceInfo();
                ((BraceInfo)e.Provider).Brace = caretAndSelect;
                e.SelIndex = 0;
                e.Interval = 0;
                e.NeedShow = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Initializes the parser with an existing color theme from the TextMateSharp library.
        /// </summary>
        protected virtual void UpdateTheme()
        {
            Scheme.Styles.Clear();

            // Cached style indices point into Scheme.Styles. Clearing both together stops
            // lexStyles from returning indices of styles that were removed. stateStack is cleared
            // so old states can't resume under new settings.
            stateStack.Clear();
            lexStyles.Clear();

            // A Custom theme is not loaded here. The current theme is left as it is.
            if (themeName != ThemeName.Custom)
                languageDefinition.LoadTheme(themeName);
        }

        /// <summary>
        /// Extracts identifiers which should automatically append closing braces,
        /// when the <see cref="SyntaxOptions.AutoCloseBraces"/> code completion
        /// option is used.
        /// </summary>
        protected virtual void UpdateCodeCompletionChars()
        {
            bracePairs.Clear();

            closeBefore = languageDefinition.Configuration?.AutoCloseBefore;

            var pairs = languageDefinition.Configuration?.AutoClosingPairs;

            if (pairs is not null)
            {
                if (pairs.CharPairs is not null)
                {
                    foreach (var charPair in pairs.CharPairs)
                    {
                        // Only char pairs with exactly two entries count. AutoPairs are added
                        // afterwards, so they override CharPairs for the same opening char, and
                        // later entries override earlier ones.
                        if (charPair.Count == 2)
                        {
                            bracePairs[charPair[0]] = charPair[1];
                        }
                    }
                }

                if (pairs.AutoPairs is not null)
                {
                    foreach (var autoPair in pairs.AutoPairs)
                    {
                        bool itsChar =
                            !string.IsNullOrEmpty(autoPair.Open)
                            && autoPair.Open.Length == 1
                            && autoPair.Close.Length == 1;

                        // Both Open and Close must be exactly one char.
                        if (itsChar)
                            bracePairs[autoPair.Open.ToCharArray().First()] =
                                autoPair.Close.ToCharArray().First();
                    }
                }
            }

            // The opening chars become the completion triggers, and GetCompletionType maps them to
            // AutoClose.
            CodeCompletionChars = bracePairs.Keys.ToArray();
        }

        /// <summary>
        /// Gets a file extension for the <see cref="FileName"/> property.
        /// </summary>
        protected virtual string GetGrammarExtension()
        {
            // Path.GetExtension keeps the dot, so "a.cs" gives ".cs".
            return string.IsNullOrEmpty(FileName) ? string.Empty : Path.GetExtension(FileName);
        }

        /// <summary>
        /// Gets a file extension for the <see cref="Language"/> property.
        /// </summary>
        protected virtual string GetLanguageExtension()
        {
            // The enum name, lowercased and prefixed with a dot. For example, a member named Json
            // would give ".json".
            return "." + language.ToString().ToLower();
        }

        /// <summary>
        /// Initializes the parser with a languange grammar
        /// derrived from a file name extension.
        /// </summary>
        protected virtual void UpdateGrammar()
        {
            // When language is specified, the grammar is taken from the language instead.
            if (language != TextMateLanguage.None)
                return;

            string extension = GetGrammarExtension();
            Scheme.Styles.Clear();
            Scheme.FileType = extension;

            stateStack.Clear();
            lexStyles.Clear();

            languageDefinition.LoadGrammar(extension);
            UpdateCodeCompletionChars();
            SmartFormatChars = languageDefinition.Brackets?.ToCloseBrackets();
        }

        /// <summary>
        /// Initializes the parser with a languange grammar
        /// derrived from <see cref="Language"/> enum value.
        /// </summary>
        protected virtual void UpdateGrammarByLanguage()
        {
            string extension = GetLanguageExtension();
            Scheme.Styles.Clear();
            Scheme.FileType = extension;

            stateStack.Clear();
            lexStyles.Clear();

            languageDefinition.LoadGrammar(extension);
            UpdateCodeCompletionChars();
            SmartFormatChars = languageDefinition.Brackets?.ToCloseBrackets();
        }

        protected virtual void OnFileNameChanged()
        {
            UpdateGrammar();
        }

        protected virtual void OnThemeNameChanged()
        {
            UpdateTheme();

            // Every line needs recolouring after a theme change, so the range covers all lines.
            Notify(new SyntaxParserEventArgs(true, true, 0, int.MaxValue));
        }

        protected virtual void OnLanguageChanged()
        {
            // Without a language, the grammar comes from the file name again.
            if (language == TextMateLanguage.None)
                UpdateGrammar();
            else
                UpdateGrammarByLanguage();
        }

        /// <summary>
        /// Parses the token with a given theme.
        /// </summary>
        /// <param name="result">The result of tokenizing a single line.</param>
        /// <param name="theme">The theme mapping.</param>
        /// <param name="line">The current line number.</param>
        /// <param name="str">The text to parse.</param>
        /// <param name="colorData">The color data calculated for each char in the line.</param>
        protected virtual void ParseText(
            ITokenizeLineResult result,
            Theme theme,
            int line,
            string str,
            ref StringItemInfo[] colorData)
        {
            var tokenList = new List<TokenData>();

            // Each reparse of a line replaces its token list.
            if (!tokens.ContainsKey(line))
                tokens.Add(line, tokenList);
            else
                tokens[line] = tokenList;

            int length = str.Length;

            foreach (var token in result.Tokens)
            {
                // Token offsets are clamped to the line length so Substring can't run past the end
                // of the line.
                var start = token.StartIndex > str.Length ? str.Length : token.StartIndex;
                var end = token.EndIndex > str.Length ? str.Length : token.EndIndex;

                // The color identifiers.
                int foregroundColorId = -1;
                int backgroundColorId = -1;
                TextMateSharp.Themes.FontStyle fontStyle = TextMateSharp.Themes.FontStyle.NotSet;
                string ruleName = string.Empty;

                // Current rule of evaluation: the first scope provides the colors.
                foreach (var rule in theme.Match(token.Scopes))
                {
                    if (string.IsNullOrEmpty(ruleName) && !string.IsNullOrEmpty(rule.name))
                    {
                        ruleName = rule.name;
                    }

                    if (foregroundColorId == -1 && rule.foreground > 0)
                        foregroundColorId = rule.foreground;

                    if (backgroundColorId == -1 && rule.background > 0)
                        backgroundColorId = rule.background;

                    if (fontStyle == TextMateSharp.Themes.FontStyle.NotSet && rule.fontStyle != TextMateSharp.Themes.FontStyle.NotSet)
                        fontStyle = rule.fontStyle;
                }

                // Getting background color value.
                var backColor = GetColor(backgroundColorId, theme);

                // Getting color value.
                var foreColor = GetColor(foregroundColorId, theme);

                var textFontStyle = fontStyle.ToFontStyle();

                int styleIndex = FindOrAddLexStyle(
                    ruleName,
                    backColor,
                    foreColor,
                    textFontStyle);

                var item = new TokenData()
                {
                    Position = start,
                    TokenString = str.Substring(start, end - start),
                    Token = styleIndex,
                };

                tokenList.Add(item);

                for (int i = start; i < Math.Min(end, length); i++)
                {
                    // The style index is stored offset by one in a byte, so indices must stay
                    // below 255. colorData must be at least as long as the line.
                    colorData[i].Data = (byte)(styleIndex + 1);
                    colorData[i].TextStyle = TextStyle.None;
                }
            }
        }

        /// <summary>
        /// Saves a new or returns an existing control's lexer style by its style name.
        /// </summary>
        /// <param name="bkColor">The background color of the style to use or generate.</param>
        /// <param name="foreColor">The foreground color of the style to use or generate.</param>
        /// <param name="fontStyle">The font style of the sfyle to use or generate.</param>
        /// <returns>Returns a lexer index which is an integer index to the text style.</returns>
        private int FindOrAddLexStyle(Color bkColor, Color foreColor, LexFontStyle fontStyle)
        {
            string key = string.Format("{0}-{1}-{2}", bkColor.ToString(), foreColor.ToString(), fontStyle.ToString());

            if (lexStyles.TryGetValue(key, out int lexStyleIndex))
            {
                return lexStyleIndex;
            }
            else
            {
                var lexStyle = new LexStyle(Scheme);
                lexStyle.Name = key;
                lexStyle.FontStyle = fontStyle;
                lexStyle.BackColor = bkColor;
                lexStyle.ForeColor = foreColor;
                Scheme.Styles.Add(lexStyle);
                lexStyleIndex = lexStyle.Index;
                lexStyles[key] = lexStyleIndex;
                return lexStyleIndex;
            }
        }

        /// <summary>
        /// Saves a new or returns an existing control's lexer style by its style name.
        /// </summary>
        /// <param name="name">The name of the lexer style.</param>
        /// <param name="bkColor">The background color of the style to use or generate.</param>
        /// <param name="foreColor">The foreground color of the style to use or generate.</param>
        /// <param name="fontStyle">The font style of the sfyle to use or generate.</param>
        /// <returns>Returns a lexer index which is an integer index to the text style.</returns>
        private int FindOrAddLexStyle(
            string name,
            Color bkColor,
            Color foreColor,
            LexFontStyle fontStyle)
        {
            // When a rule name exists, the style is keyed by name alone. Later tokens with that
            // name reuse the colours first stored under it, even if their own colours differ.
            string key = string.IsNullOrEmpty(name) ?
                string.Format("{0}-{1}-{2}", bkColor.ToString(), foreColor.ToString(), fontStyle.ToString()) : name;

            if (lexStyles.TryGetValue(key, out int lexStyleIndex))
            {
                return lexStyleIndex;
            }
            else
            {
                var lexStyle = new LexStyle(Scheme);
                lexStyle.Name = key;
                lexStyle.FontStyle = fontStyle;
                lexStyle.BackColor = bkColor;
                lexStyle.ForeColor = foreColor;
                Scheme.Styles.Add(lexStyle);
                lexStyleIndex = lexStyle.Index;
                lexStyles[key] = lexStyleIndex;
                return lexStyleIndex;
            }
        }

        private IStateStack GetStackFromState(int state)
        {
            // A state never produced by GetStateFromStack, such as the first line's state, gives
            // null. Tokenizing then starts from the grammar's initial rule.
            if (stateStack.TryGetValue(state, out IStateStack stack))
                return stack;
            return null;
        }

        private int GetStackState(StateStack stack)
        {
            // The state packs the stack depth into bits 20 and up and the rule id into the low 20
            // bits. For example, depth 3 and rule id 17 give 3 << 20 = 3145728, plus 17, so
            // 3145745. Rule ids must stay below 1048576 (2^20) or they spill into the depth bits.
            // Depth must stay below 2048 or the shift no longer fits in an int.
            int state = stack.Depth << 20;

            if (stack.RuleId is not null)
                state += stack.RuleId.Id;

            return state;
        }

        private int GetStateFromStack(IStateStack stack)
        {
            // The tokenizer's stack must be the concrete StateStack, because depth and rule id are
            // read from it.
            var internalStack = stack as StateStack;
            int state = GetStackState(internalStack);
            // The state is the key used to get this stack back for the next line. Stacks with the
            // same depth and rule id share one entry, and the latest one stored is kept.
            stateStack[state] = internalStack;
            return state;
        }

        /// <summary>
        /// Gets a color from a color ID and a theme mapping.
        /// </summary>
        /// <param name="colorId">The color ID.</param>
        /// <param name="theme">The theme mapping.</param>
        /// <returns>Returns a <see cref="System.Drawing.Color"/> or
        /// an empty color if the color ID is invalid.</returns>
        private Color GetColor(int colorId, Theme theme)
        {
            // -1 means no matched rule gave a colour.
            if (colorId == -1)
                return Color.Empty;

            return ColorHelper.HexToColor(theme.GetColor(colorId));
        }

        /// <summary>
        /// Represents token information.
        /// </summary>
        private class TokenData
        {
            public int Token { get; set; }

            public string TokenString { get; set; }

            public int Position { get; set; }
        }
    }
}
