using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax
{
    /// <summary>
    /// The lexer level of a parser: per-state tables of <see cref="LexerProc"/>, the token stream over
    /// <see cref="Strings"/>, per-line colouring and look-ahead with <see cref="SaveState()"/>.
    /// </summary>
    public class Parser : Component
    {
        /// <summary>
        /// The current line.
        /// </summary>
        protected string source = string.Empty;

        /// <summary>
        /// The position in the current line.
        /// </summary>
        protected int currentPos;

        /// <summary>
        /// The index of the current line.
        /// </summary>
        protected int lineIndex;

        private readonly Dictionary<int, LexerState> lexerStates = new Dictionary<int, LexerState>();
        private readonly Stack<ParserState> stack = new Stack<ParserState>();
        private IStringList strings;
        private int token = -1;
        private string tokenString = string.Empty;
        private Point tokenPosition;
        private bool eof;

        /// <summary>
        /// Gets or sets the lines of text to parse.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IStringList Strings
        {
            get { return strings; }
            set { strings = value; }
        }

        /// <summary>
        /// Gets or sets the lexer state: the table of procedures used for the next token.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int State { get; set; }

        /// <summary>
        /// Gets the current token, or -1 at the end of the text.
        /// </summary>
        protected int Token => token;

        protected string TokenString => tokenString;

        protected Point TokenPosition => tokenPosition;

        /// <summary>
        /// Gets the position after the current token.
        /// </summary>
        protected Point CurrentPosition => new Point(currentPos, lineIndex);

        /// <summary>
        /// Gets a value indicating whether the token stream passed the end of the text.
        /// </summary>
        protected bool Eof => eof;

        /// <summary>
        /// Gets the saved states of the look-ahead in progress (empty when none).
        /// </summary>
        protected Stack<ParserState> Stack => stack;

        /// <summary>
        /// Colours a line: each character's <see cref="StringItemInfo.Data"/> becomes the style of its token plus one.
        /// </summary>
        /// <returns>The lexer state at the end of the line, to pass for the next line.</returns>
        public virtual int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            str ??= string.Empty;
            if (colorData == null || colorData.Length < str.Length)
                Array.Resize(ref colorData, str.Length);
            int pos = 0;
            int len = 0;
            int style = 0;
            while (pos < str.Length)
            {
                state = ParseText(state, line, str, ref pos, ref len, ref style);
                for (int i = Math.Max(pos - len, 0); i < pos; i++)
                {
                    colorData[i].Data = (byte)(style + 1);
                    colorData[i].TextStyle = TextStyle.None;
                }
            }

            return state;
        }

        /// <summary>
        /// Reads one token of a line from pos.
        /// </summary>
        /// <param name="pos">The position to read from; receives the position after the token.</param>
        /// <param name="len">Receives the length of the token.</param>
        /// <param name="style">Receives the style of the token.</param>
        /// <returns>The lexer state after the token.</returns>
        public virtual int ParseText(int state, int line, string str, ref int pos, ref int len, ref int style)
        {
            source = str ?? string.Empty;
            lineIndex = line;
            currentPos = pos;
            State = state;
            int start = pos;
            LexToken(out style);
            pos = currentPos;
            len = pos - start;
            return State;
        }

        /// <summary>
        /// Moves to the next token, going to the next lines as needed.
        /// </summary>
        /// <returns>The token, or -1 at the end of the text.</returns>
        protected int NextToken()
        {
            while (currentPos >= source.Length)
            {
                if (strings == null || lineIndex + 1 >= strings.Count)
                {
                    eof = true;
                    token = -1;
                    tokenString = string.Empty;
                    tokenPosition = CurrentPosition;
                    return token;
                }

                lineIndex++;
                source = strings[lineIndex] ?? string.Empty;
                currentPos = 0;
            }

            int start = currentPos;
            token = LexToken(out _);
            tokenPosition = new Point(start, lineIndex);
            tokenString = source.Substring(start, currentPos - start);
            return token;
        }

        /// <summary>
        /// Sets the token stream to the start of the text, lexer state 0.
        /// </summary>
        public virtual void Reset()
        {
            Reset(0, 0, 0);
        }

        /// <summary>
        /// Sets the token stream to a line, position and lexer state.
        /// </summary>
        public virtual void Reset(int line, int pos, int state)
        {
            stack.Clear();
            lineIndex = line;
            currentPos = pos;
            State = state;
            source = strings != null && line < strings.Count ? strings[line] ?? string.Empty : string.Empty;
            eof = strings == null || line >= strings.Count;
            token = -1;
            tokenString = string.Empty;
            tokenPosition = CurrentPosition;
        }

        /// <summary>
        /// Registers the default procedure of a lexer state, used for characters without their own.
        /// </summary>
        protected void RegisterLexerProc(int state, LexerProc proc)
        {
            GetOrAddLexerState(state).DefaultProc = proc;
        }

        protected void RegisterLexerProc(int state, char ch, LexerProc proc)
        {
            GetOrAddLexerState(state).Procs[ch] = proc;
        }

        protected void RegisterLexerProc(int state, char from, char to, LexerProc proc)
        {
            var lexerState = GetOrAddLexerState(state);
            for (int ch = from; ch <= to; ch++)
                lexerState.Procs[(char)ch] = proc;
        }

        protected void RegisterLexerProc(int state, char[] chars, LexerProc proc)
        {
            var lexerState = GetOrAddLexerState(state);
            foreach (char ch in chars)
                lexerState.Procs[ch] = proc;
        }

        /// <summary>
        /// Gets the procedure table of a lexer state, or null.
        /// </summary>
        protected virtual LexerState GetLexerState(int state)
        {
            return lexerStates.TryGetValue(state, out var result) ? result : null;
        }

        /// <summary>
        /// Runs a lexer procedure from currentPos.
        /// </summary>
        /// <param name="pos">Receives the position after the token.</param>
        /// <param name="token">Receives the token.</param>
        /// <param name="currentPos">The position to read from; receives the position after the token.</param>
        /// <param name="tokenPos">Receives the start of the token.</param>
        /// <param name="style">Receives the style of the token.</param>
        /// <param name="state">The lexer state; receives the state after the token.</param>
        protected virtual void ParseToken(LexerProc proc, ref int pos, ref int token, ref int currentPos, ref int tokenPos, ref int style, ref int state)
        {
            this.currentPos = currentPos;
            State = state;
            tokenPos = currentPos;
            if (proc != null)
                token = proc();
            else
            {
                this.currentPos++;
                token = 0;
            }

            if (this.currentPos <= tokenPos)
                this.currentPos = tokenPos + 1;
            currentPos = pos = this.currentPos;
            state = State;
            style = GetLexerStyle(token);
        }

        /// <summary>
        /// Gets the style of a token.
        /// </summary>
        protected virtual int GetLexerStyle(int token)
        {
            return token;
        }

        /// <summary>
        /// Gets a value indicating whether the parser reads the token (others, such as white space, are skipped).
        /// </summary>
        protected virtual bool IsValidToken(int token)
        {
            return true;
        }

        protected virtual bool IsFirstIdentChar(char ch)
        {
            return char.IsLetter(ch) || ch == '_';
        }

        protected virtual bool IsIdentChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '_';
        }

        /// <summary>
        /// Gets the character at the current position, or '\0' at the end of the line.
        /// </summary>
        protected char CurChar()
        {
            return currentPos < source.Length ? source[currentPos] : '\0';
        }

        /// <summary>
        /// Skips identifier characters.
        /// </summary>
        protected void LexIdent()
        {
            LexChars(IsIdentChar);
        }

        /// <summary>
        /// Skips white space.
        /// </summary>
        protected void LexSpace()
        {
            LexChars(ch => ch > '\0' && ch <= ' ');
        }

        /// <summary>
        /// Skips the characters that match.
        /// </summary>
        protected void LexChars(Func<char, bool> match)
        {
            while (currentPos < source.Length && match(source[currentPos]))
                currentPos++;
        }

        /// <summary>
        /// Saves the parser state for a look-ahead; <see cref="RestoreState(bool)"/> ends it.
        /// </summary>
        protected void SaveState()
        {
            var state = CreateParserState();
            SaveState(state);
            stack.Push(state);
        }

        /// <summary>
        /// Ends a look-ahead: with restore, the token stream and the syntax tree go back to the saved state.
        /// </summary>
        protected void RestoreState(bool restore)
        {
            var state = stack.Pop();
            if (restore)
                RestoreState(state);
        }

        protected virtual ParserState CreateParserState()
        {
            return new ParserState();
        }

        protected virtual void SaveState(ParserState state)
        {
            state.Source = source;
            state.CurrentPos = currentPos;
            state.LineIndex = lineIndex;
            state.State = State;
            state.Token = token;
            state.TokenString = tokenString;
            state.TokenPosition = tokenPosition;
            state.Eof = eof;
        }

        protected virtual void RestoreState(ParserState state)
        {
            source = state.Source;
            currentPos = state.CurrentPos;
            lineIndex = state.LineIndex;
            State = state.State;
            token = state.Token;
            tokenString = state.TokenString;
            tokenPosition = state.TokenPosition;
            eof = state.Eof;
        }

        private int LexToken(out int style)
        {
            int state = State;
            var lexerState = GetLexerState(state);
            LexerProc proc = null;
            if (lexerState != null && (currentPos >= source.Length || !lexerState.Procs.TryGetValue(source[currentPos], out proc)))
                proc = lexerState.DefaultProc;
            int pos = currentPos;
            int result = 0;
            int cur = currentPos;
            int tokenPos = currentPos;
            style = 0;
            ParseToken(proc, ref pos, ref result, ref cur, ref tokenPos, ref style, ref state);
            currentPos = cur;
            State = state;
            return result;
        }

        private LexerState GetOrAddLexerState(int state)
        {
            if (!lexerStates.TryGetValue(state, out var result))
                lexerStates[state] = result = new LexerState();
            return result;
        }

        /// <summary>
        /// The procedures of one lexer state.
        /// </summary>
        public class LexerState
        {
            /// <summary>
            /// Gets or sets the procedure for characters without their own.
            /// </summary>
            public LexerProc DefaultProc { get; set; }

            public Dictionary<char, LexerProc> Procs { get; } = new Dictionary<char, LexerProc>();
        }

        /// <summary>
        /// A saved parser state; subclasses add their own fields.
        /// </summary>
        public class ParserState
        {
            public string Source { get; set; }

            public int CurrentPos { get; set; }

            public int LineIndex { get; set; }

            public int State { get; set; }

            public int Token { get; set; }

            public string TokenString { get; set; }

            public Point TokenPosition { get; set; }

            public bool Eof { get; set; }

            /// <summary>
            /// Gets or sets the syntax tree's current node and its counts of children, attributes and errors.
            /// </summary>
            public ISyntaxNode Node { get; set; }

            internal (int, int, int) NodeCounts { get; set; }

            internal int TreeLevel { get; set; }
        }
    }
}
