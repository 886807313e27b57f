/*
 * Turns Roslyn classification and semantic results into editor data: per-line colour tokens,
 * outlining ranges, guide lines, dividers, diagnostics, references and code-completion calls.
 * Editor text goes into SourceTextContainer, and UpdateDocument pushes it into the repository as a
 * Roslyn Document. The Tokenizer asks Roslyn for classified spans of a line range, maps them
 * through a SpanResolver into LineToken rows of a TokenList, and ParseText later copies those rows
 * into the editor's per-character colour array. Between parses, PositionChanged and BlockDeleting
 * shift or drop rows so colours stay aligned with the edited text. Semantic passes run in
 * parallel, each replacing its own cached result under its own lock, and the public getters copy
 * from those caches while background requests keep per-kind cancellation sources so a newer
 * request can cancel an older one of that kind.
 */
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Roslyn.CodeCompletion;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Provides methods for syntax analysis of programming language texts using Roslyn.
    /// </summary>
    public class RoslynParser : SyntaxParser
    {
        /// <summary>
        /// Style indices for Roslyn-specific classifications returned by GetSyntaxToken (type,
        /// method, control keyword, excluded code and local names); the members run in the same
        /// order as the seven styles InitLexer adds after InitDefaultStyles.
        /// </summary>
        private enum RoslynLexToken
        {
            /// <summary>
            /// TypeName is fixed at 12 and each following member takes the next value, so Warning
            /// is 13 and LocalName ends at 18.
            /// </summary>
            TypeName = 12,
            Warning,
            XmlParams,
            MethodName,
            ControlKeyword,
            ExcludedCode,
            LocalName,
        }

        /// <summary>
        /// Represents line pieces of code with specific style.
        /// </summary>
        public class LineToken
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LineToken"/> class.
            /// </summary>
            /// <param name="line">Line index.</param>
            /// <param name="start">The start index.</param>
            /// <param name="len">The length of token.</param>
            /// <param name="style">The token style.</param>
            public LineToken(int line, int start, int len, int style)
            {
                // Start and Length are character columns within line Line; AddSyntaxToken gives
                // pieces that run to the end of a line a length reaching int.MaxValue, and
                // ParseText clips them to the real line length.
                Line = line;
                Start = start;
                Length = len;
                // Style holds the value from GetSyntaxToken; ParseText stores it plus one, so a
                // zero in the colour array still means an uncoloured character.
                Style = style;
            }

            /// <summary>
            /// Gets or sets line.
            /// </summary>
            public int Line { get; set; }

            /// <summary>
            /// Gets or sets start.
            /// </summary>
            public int Start { get; set; }

            /// <summary>
            /// Gets or sets style.
            /// </summary>
            public int Style { get; set; }

            /// <summary>
            /// Gets or sets length.
            /// </summary>
            public int Length { get; set; }

            /// <summary>
            /// Copy current color information from other item.
            /// </summary>
            public LineToken Clone()
            {
                // TokenList puts clones into new rows when a line is split or joined, because
                // PositionChangedX changes tokens in place and a token shared by two rows would
                // move in both.
                return new LineToken(Line, Start, Length, Style);
            }

            /// <summary>
            /// Compares with other color information instance.
            /// </summary>
            public bool EqualsToken(LineToken token)
            {
                // All four fields must match, so two tokens with the same columns and style on
                // different lines are not equal.
                return token.Line == Line && token.Start == Start && token.Length == Length && token.Style == Style;
            }
        }

        /// <summary>
        /// Provides methods for operating a list of lines of colored tokens with the ability to quickly find, add, and remove.
        /// </summary>
        public class TokenList : List<IList<LineToken>>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TokenList"/> class.
            /// </summary>
            /// <param name="capacity">Number of lines.</param>
            public TokenList(int capacity)
            {
                // Capacity only reserves room; rows are added later through GetTokens, which pads
                // the list with null rows.
                Capacity = capacity;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TokenList"/> class.
            /// </summary>
            /// <param name="start">Source start.</param>
            /// <param name="capacity">Capacity.</param>
            public TokenList(int start, int capacity)
                : this(capacity)
            {
                // Rows before start are left null by the padding in GetTokens, while rows start
                // through capacity-1 get empty lists, so a non-null row later marks a parsed line
                // even when it holds no tokens. Example: start 10 and capacity 21 give nulls at
                // rows 0-9 and empty lists at rows 10-20.
                for (int i = start; i < capacity; i++)
                {
                    GetTokens(i, true);
                }
            }

            /// <summary>
            /// Changes vertical cursor position.
            /// </summary>
            /// <param name="x">Horizontal start position.</param>
            /// <param name="y">Line index.</param>
            /// <param name="deltaY">Position delta.</param>
            public void PositionChangedY(int x, int y, int deltaY)
            {
                // Only a real line shift that starts inside the known rows is applied; a y at or
                // past Count leaves every row alone.
                if (deltaY != 0 && y >= 0 && y < Count)
                {
                    // Moving highlight data:
                    if (deltaY > 0)
                    {
                        // Lines were inserted after a split at column x; the list first grows by
                        // deltaY null rows so the copy loop below has room to move rows down.
                        for (int i = 0; i < deltaY; i++)
                            Add(null);
                        // Copying runs from the end downward so no row is overwritten before it
                        // has moved. Example: Count 5, y 1, deltaY 2 grows the list to 7 and moves
                        // rows 1-4 to 3-6, leaving the original row y list at y+deltaY for the
                        // text after the split.
                        for (int i = Count - 1; i >= y + deltaY; i--)
                            this[i] = this[i - deltaY];
                        // Wholly new lines between the two halves have no tokens yet, so they are
                        // set to null and count as unparsed.
                        for (int i = y + 1; i < y + deltaY; i++)
                            this[i] = null;
                        // Row y keeps clones of the tokens starting at or before the split column;
                        // the original list, now at y+deltaY, is shifted afterwards by the
                        // PositionChangedX call in PositionChanged.
                        this[y] = CopyNextTokens(y, x);
                    }
                    else if (deltaY < 0)
                    {
                        // Lines were joined: row y absorbs clones of the tokens from row y-deltaY
                        // that start at or after x, and the rows below move up by -deltaY.
                        for (int i = y; i < Count + deltaY - 1; i++)
                        {
                            if (i == y)
                                this[i] = CopyPrevTokens(this[i], i - deltaY, x);
                            else
                                this[i] = this[i - deltaY];
                        }

                        // Rows are then trimmed from the end of the list; the Count check stops
                        // the loop once the list is empty.
                        for (int i = 0; i <= -deltaY; i++)
                        {
                            if (Count == 0)
                            {
                                break;
                            }

                            RemoveAt(Count - 1);
                        }
                    }
                }
            }

            /// <summary>
            /// Changes horizontal cursor position.
            /// </summary>
            /// <param name="x">Horizontal start position.</param>
            /// <param name="y">Line index.</param>
            /// <param name="deltaX">Position delta.</param>
            /// <param name="ch">The current character at x, y.</param>
            public void PositionChangedX(int x, int y, int deltaX, char ch)
            {
                // Only a horizontal change on an existing, non-null row is applied; a null row is
                // unparsed and is left for the next parse to fill.
                if (deltaX != 0 && y >= 0 && y < Count)
                {
                    IList<LineToken> tokens = this[y];
                    if (tokens != null)
                    {
                        foreach (LineToken token in tokens)
                        {
                            // Tokens at or after the edit column move with it; the start is
                            // clamped at zero so a deletion cannot push a token before the line
                            // start.
                            if (token.Start >= x)
                            {
                                token.Start += deltaX;
                                token.Start = Math.Max(token.Start, 0);
                            }
                            else if (deltaX < 0 && token.Start >= x + deltaX)
                            {
                                // A token that starts inside the deleted stretch, from x+deltaX up
                                // to x, shrinks by the deleted count instead of moving, clamped at
                                // zero.
                                token.Length += deltaX;
                                token.Length = Math.Max(token.Length, 0);
                            }
                            else if ((token.Start + token.Length >= x && deltaX > 0) ||
                                (token.Start + token.Length > x && deltaX < 0))
                            {
                                // A token ending exactly at x is not extended when the typed
                                // character is punctuation or a separator. Example: a name at
                                // columns 0-2 (Length 3) keeps Length 3 when '.' is typed at x 3,
                                // but grows to 4 when a letter is typed there.
                                if (!(token.Start + token.Length == x && deltaX > 0 && IsStopChar(ch)))
                                {
                                    // A length of int.MaxValue marks a run to the line end and is
                                    // left as it is, since adding a positive delta to it would
                                    // overflow.
                                    token.Length += token.Length == int.MaxValue ? 0 : deltaX;
                                    token.Length = Math.Max(token.Length, 0);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Deletes specified block.
            /// </summary>
            /// <param name="rect">Block position and size.</param>
            public void BlockDeleting(Rectangle rect)
            {
                // A block of one line or less removes no whole lines, so no row is dropped.
                if (rect.Height <= 1)
                    return;
                for (int i = Count - 1; i >= 0; i--)
                {
                    // Only rows strictly inside the block are nulled, so the next parse redoes
                    // them; Rectangle.Bottom is Top + Height, so Top 2 and Height 4 null rows 3, 4
                    // and 5.
                    if (i > rect.Top && i < rect.Bottom)
                    {
                        this[i] = null;
                    }
                }
            }

            /// <summary>
            /// Notify about cursor position changes.
            /// </summary>
            /// <param name="x">Horizontal cursor position.</param>
            /// <param name="y">Line index.</param>
            /// <param name="deltaX">Horizontal number of positions.</param>
            /// <param name="deltaY">Line count.</param>
            /// <param name="ch">The current char at x, y.</param>
            public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
            {
                // Negative cursor coordinates are ignored and no row changes.
                if (y < 0 || x < 0)
                    return;
                if (deltaY > 0)
                {
                    // For inserted lines the rows are shifted first, so the column shift then
                    // lands on the row now holding the text after the split.
                    PositionChangedY(x, y, deltaY);
                    PositionChangedX(x, y + deltaY, deltaX, ch);
                }
                else if (deltaY < 0)
                {
                    // For removed lines the lower row is shifted first, while it still sits at
                    // y-deltaY, with x 0 so every token on it moves by deltaX into joined-line
                    // columns before PositionChangedY merges it into row y.
                    PositionChangedX(0, y - deltaY, deltaX, ch);
                    PositionChangedY(x, y, deltaY);
                }
                else
                    PositionChangedX(x, y, deltaX, ch);
            }

            /// <summary>
            /// Gets tokens by specified index of the line of text.
            /// </summary>
            /// <param name="index">Line index.</param>
            /// <param name="add">Whether to add tokens if it's not now.</param>
            /// <returns>A list of tokens.</returns>
            public IList<LineToken> GetTokens(int index, bool add)
            {
                // A negative index returns null without growing the list.
                if (index < 0)
                    return null;
                // The list grows with null rows up to index, so asking for a line past Count is
                // valid. Example: Count 3 and index 5 add rows 3, 4 and 5.
                while (index >= Count)
                    Add(null);
                IList<LineToken> result = this[index];
                // With add false a null row stays null; with add true it becomes an empty list
                // stored in place, so later adds go straight into the row.
                if (result == null && add)
                {
                    result = new List<LineToken>();
                    this[index] = result;
                }

                return result;
            }

            /// <summary>
            /// Replaces tokens at the specified line index.
            /// </summary>
            /// <param name="newTokens">New tokens.</param>
            /// <param name="index">Line index.</param>
            public void ReplaceTokens(IList<LineToken> newTokens, int index)
            {
                // The lookup is made for its padding side effect, which makes this[index]
                // assignable when index is at or past Count.
                IList<LineToken> tokens = GetTokens(index, false);
                this[index] = newTokens;
            }

            /// <summary>
            /// Adds tokens to tokenlist.
            /// </summary>
            /// <param name="tokens">New tokens.</param>
            public void AddTokens(IList<LineToken> tokens)
            {
                // Null or empty lists are ignored, because the target row is read from the first
                // token's Line.
                if (tokens != null)
                {
                    if (tokens.Count > 0)
                    {
                        int index = tokens[0].Line;
                        // Pads the list so index is assignable; then the whole row is replaced by
                        // the given list.
                        GetTokens(index, false);
                        this[index] = tokens;
                    }
                }
            }

            private IList<LineToken> CopyNextTokens(int index, int start)
            {
                // A null source row yields null, so the new row stays unparsed.
                if (this[index] == null)
                    return null;
                IList<LineToken> result = new List<LineToken>();
                foreach (LineToken token in this[index])
                {
                    // Clones tokens that begin at or before the split column; a token spanning the
                    // split keeps its full length in this copy.
                    if (token.Start <= start)
                        result.Add(token.Clone());
                }

                return result;
            }

            private IList<LineToken> CopyPrevTokens(IList<LineToken> tokens, int index, int start)
            {
                // Appends to the existing row y list when there is one; otherwise a new list is
                // made only if the row being joined has tokens, and null is kept when neither
                // does.
                IList<LineToken> result = tokens ?? (this[index] != null ?
                new List<LineToken>() : null);
                if (result != null && this[index] != null)
                {
                    foreach (LineToken token in this[index])
                    {
                        // Only tokens of the joined line at or after start are taken, and they are
                        // cloned so the two rows share no instances.
                        if (token.Start >= start)
                            result.Add(token.Clone());
                    }
                }

                return result;
            }

            private bool IsStopChar(char ch)
            {
                // '\0' is what GetCurrentChar returns off the text, and it never counts as a stop
                // character.
                return ch > '\0' && (char.IsPunctuation(ch) || char.IsSeparator(ch));
            }
        }

        /// <summary>
        /// Provides methods for resolving character span into line and column span.
        /// </summary>
        public class SpanResolver
        {
            /// <summary>
            /// Represents information about character span of line.
            /// </summary>
            internal struct LineSpan
            {
                /// <summary>
                /// Line index.
                /// </summary>
                public int Line;

                /// <summary>
                /// Start index of span.
                /// </summary>
                public int Start;

                /// <summary>
                /// End index of span.
                /// </summary>
                public int End;

                /// <summary>
                /// Initializes a new instance of the <see cref="LineSpan"/> struct.
                /// </summary>
                /// <param name="line">Line index.</param>
                /// <param name="start">Start.</param>
                /// <param name="end">End.</param>
                public LineSpan(int line, int start, int end)
                {
                    // One entry per SourceText line: Start is its first character and End the
                    // position just after its line break.
                    Line = line;
                    Start = start;
                    End = end;
                }
            }

            private class SpanComparer : IComparer<LineSpan>
            {
                public int Compare(LineSpan x, LineSpan y)
                {
                    // Returns zero when x contains y.Start, that is x.Start <= y.Start < x.End, so
                    // a probe carrying a character position matches the line holding it; otherwise
                    // lines order by start. Example: a line with Start 3 and End 7 matches probes
                    // at 3-6 but not at 7.
                    if (x.Start <= y.Start && x.End > y.Start)
                        return 0;

                    return x.Start - y.Start;
                }
            }

            /// <summary>
            /// Filled in line order by the constructor; GetLineSpanStart and GetLineSpanEnd index
            /// it directly by line number.
            /// </summary>
            private SortList<LineSpan> lines = new SortList<LineSpan>();

            /// <summary>
            /// One comparer instance serves both the cached check and the list search in
            /// FindLineSpan.
            /// </summary>
            private IComparer<LineSpan> spanComparer = new SpanComparer();

            /// <summary>
            /// The last line found; lookups for nearby positions, as when spans arrive in text
            /// order, hit it without a search. It starts all zero with End 0, so the first lookup
            /// always searches.
            /// </summary>
            private LineSpan lastSpan;

            public SpanResolver(SourceText text)
            {
                // End includes the line break, so a position on the break belongs to the line
                // before it.
                foreach (var line in text.Lines)
                    lines.Add(new LineSpan(line.LineNumber, line.Start, line.EndIncludingLineBreak));
            }

            /// <summary>
            /// Gets start index of the specified line.
            /// </summary>
            /// <param name="line">Line index.</param>
            /// <returns>Start index if found; otherwise <c>-1</c>.</returns>
            public int GetLineSpanStart(int line)
            {
                // Returns -1 for a line outside the text; ParseAsync clamps that to 0.
                return line < 0 || line >= lines.Count ? -1 : lines[line].Start;
            }

            /// <summary>
            /// Gets end index of the specified line.
            /// </summary>
            /// <param name="line">Line index.</param>
            /// <returns>End index if found; otherwise <c>-1</c>.</returns>
            public int GetLineSpanEnd(int line)
            {
                // The end includes the line break, so a span ending here covers the whole
                // requested line.
                return line < 0 || line >= lines.Count ? -1 : lines[line].End;
            }

            /// <summary>
            /// Resolve span into line and column postion span.
            /// </summary>
            /// <param name="span">Text span to resolve.</param>
            /// <returns>An instance of <see cref="FileLinePositionSpan"/>.</returns>
            public FileLinePositionSpan GetLineSpan(TextSpan span)
            {
                // Both ends are resolved separately, so a span crossing lines gets different lines
                // for its start and end.
                LineSpan start = FindLineSpan(span.Start);
                LineSpan end = FindLineSpan(span.End);

                return new FileLinePositionSpan(string.Empty,
                    new LinePosition(start.Line, span.Start - start.Start),
                    new LinePosition(end.Line, span.End - end.Start));
            }

            private LineSpan FindLineSpan(int position)
            {
                LineSpan target = new LineSpan(0, position, 0);
                // The cached line is checked first to avoid a search.
                if (spanComparer.Compare(lastSpan, target) == 0)
                    return lastSpan;
                // Otherwise the list is searched with the containment comparer and the match
                // becomes the new cached line.
                if (lines.FindFirst(target, out int index, spanComparer))
                {
                    lastSpan = lines[index];
                    return lastSpan;
                }

                if (lines.Count > 0)
                {
                    lastSpan = lines[lines.Count - 1];
                    return lastSpan;
                }

                return new LineSpan(0, 0, int.MaxValue);
            }
        }

        /// <summary>
        /// Provides methods for parsing single or multi-line text with cancellation support and infinite range.
        /// </summary>
        public class Tokenizer
        {
            /// <summary>
            /// Rows of tokens for the current text; null after Clear until the next ReplaceTokens
            /// adopts a new list. Every member that touches it locks tokenSync, because parsing
            /// runs on worker tasks while the editor paints and edits.
            /// </summary>
            private TokenList tokens = new TokenList(0);

            private object tokenSync = new object();

            /// <summary>
            /// Initializes a new instance of the <see cref="Tokenizer"/> class.
            /// </summary>
            /// <param name="parser">Parent parser to tokenize text.</param>
            public Tokenizer(RoslynParser parser)
            {
            }

            /// <summary>
            /// Whether text is already parsed at least once.
            /// </summary>
            public bool Initialized
            {
                get
                {
                    // True once any row exists, whether parsed or only null padding.
                    lock (tokenSync)
                    {
                        return tokens != null && tokens.Count > 0;
                    }
                }
            }

            /// <summary>
            /// Returns the number of lines holding token information or <c>0</c> if nothing is parsed.
            /// </summary>
            public int ParsedCount
            {
                get
                {
                    lock (tokenSync)
                    {
                        // Counts rows including null padding rows.
                        return tokens != null ? tokens.Count : 0;
                    }
                }
            }

            /// <summary>
            /// Clears tokenizer informaton.
            /// </summary>
            public void Clear()
            {
                lock (tokenSync)
                {
                    if (tokens != null)
                    {
                        // Setting the field to null, not only emptying it, makes the next
                        // ReplaceTokens take the new list whole.
                        tokens.Clear();
                        tokens = null;
                    }
                }
            }

            /// <summary>
            /// Whether specified range of text is already parsed.
            /// </summary>
            /// <param name="first">Range of lines.</param>
            /// <param name="last">Range of lines.</param>
            /// <returns><c>true</c> if specified range is already parsed; otherwise <c>false</c>.</returns>
            public bool AlreadyParsed(int first, int last)
            {
                lock (tokenSync)
                {
                    if (tokens != null)
                    {
                        // A range ending at or past the known rows is never treated as parsed.
                        if (last >= tokens.Count)
                            return false;
                        // Rows from first up to last-1 must all be non-null; a first below zero
                        // starts at row 0. Example: AlreadyParsed(0, int.MaxValue) is false, so a
                        // whole-text request always parses.
                        for (int i = Math.Max(first, 0); i < last; i++)
                        {
                            if (i >= tokens.Count || tokens[i] == null)
                                return false;
                        }

                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Replaces tokens and returns range of changed tokens.
            /// </summary>
            public virtual IRange ReplaceTokens(TokenList tokens)
            {
                lock (tokenSync)
                {
                    // First parse after creation or Clear: the new list becomes the store, and a
                    // range up to int.MaxValue reports the whole text as changed.
                    if (this.tokens == null)
                    {
                        this.tokens = tokens;
                        return new Common.Range(0, 0, 0, int.MaxValue);
                    }

                    int start = -1;
                    int end = -1;
                    // Only non-null rows, the ones the parse pre-created in its line range,
                    // replace stored rows; null padding rows keep the stored tokens.
                    for (int i = 0; i < tokens.Count; i++)
                    {
                        if (tokens[i] == null)
                        {
                            continue;
                        }

                        this.tokens.ReplaceTokens(tokens[i], i);
                        // start and end track the lowest and highest replaced rows, which bound
                        // the returned range.
                        if (start < 0)
                            start = i;
                        else
                            start = Math.Min(start, i);
                        if (end < 0)
                            end = i;
                        else
                            end = Math.Max(end, i);
                    }

                    // Null is returned when no row was replaced.
                    if (start >= 0 && end >= 0)
                        return new Common.Range(0, start, 0, end);
                    return null;
                }
            }

            /// <summary>
            /// Adds new tokens.
            /// </summary>
            /// <param name="tokens">New tokens.</param>
            public virtual void AddTokens(TokenList tokens)
            {
                lock (tokenSync)
                {
                    // Each non-empty line list replaces the row named by its first token's Line.
                    foreach (IList<LineToken> token in tokens)
                        this.tokens.AddTokens(token);
                }
            }

            /// <summary>
            /// Parses text in the specified document asynchronously using the given number of the first line and last line.
            /// </summary>
            /// <param name="document">Editor document to parse.</param>
            /// <param name="first">Start line index to parse.</param>
            /// <param name="last">End line index to parse.</param>
            /// <param name="cancellationToken">Cancellation token.</param>
            /// <returns>The task.</returns>
            public async Task<IRange> ParseAsync(
                Document document,
                int first,
                int last,
                CancellationToken cancellationToken)
            {
                // The text is needed here to turn line indices into a character span.
                SourceText text = await document.GetTextAsync(cancellationToken);
                if (text == null)
                    return null;
                cancellationToken.ThrowIfCancellationRequested();
                SpanResolver resolver = new SpanResolver(text);
                // A negative first starts at 0; a first past the end gives -1 from the resolver,
                // which is clamped to 0.
                int start = first >= 0 ? Math.Max(resolver.GetLineSpanStart(first), 0) : 0;
                int end = last < text.Lines.Count ? Math.Min(resolver.GetLineSpanEnd(last), text.Length) : text.Length;
                var span = new TextSpan(start, end - start);
                // Only the chosen span is classified instead of the whole document.
                var spans = await ClassificationOptionsHelper.GetClassifiedSpansAsync(document, span, cancellationToken).ConfigureAwait(false);
                if (spans == null)
                    return null;
                // Rows first through min(last, line count) are created empty before tokens are
                // added, so lines in range that got no spans are still marked parsed and replace
                // stale rows.
                TokenList tokens = GetTokens(spans, resolver, Math.Max(first, 0), Math.Min(last, text.Lines.Count) + 1);
                // Returns the range of changed rows, or null when nothing changed.
                return ReplaceTokens(tokens);
            }

            /// <summary>
            /// Parses the given text to extract syntax highlighting information.
            /// </summary>
            /// <param name="line">Line index.</param>
            /// <param name="colorData">Array of information.</param>
            public void ParseText(int line, ref StringItemInfo[] colorData)
            {
                // Every cell is reset first, so characters without a token end uncoloured even
                // when the line has no tokens.
                for (int i = 0; i < colorData.Length; i++)
                {
                    colorData[i].Data = 0;
                    colorData[i].TextStyle = 0;
                }

                lock (tokenSync)
                {
                    if (tokens == null)
                        return;
                    IList<LineToken> lineTokens = tokens.GetTokens(line, false);
                    if (lineTokens != null)
                    {
                        int len = colorData.Length;
                        foreach (LineToken token in lineTokens)
                        {
                            // Style + 1 goes to Data so 0 stays unstyled, and the loop stops at
                            // the array length, clipping end-of-line runs. Example: Start 4,
                            // Length 3, Style 2 set cells 4, 5 and 6 to 3.
                            for (int i = token.Start; i < Math.Min(len, token.Start + token.Length); i++)
                                colorData[i].Data = (byte)(token.Style + 1);
                        }
                    }
                }
            }

            /// <summary>
            /// Converts classified spans into list of line tokens.
            /// </summary>
            /// <param name="spans">List of classifed spans.</param>
            /// <param name="resolver">Object resolving span into line tokens.</param>
            /// <param name="start">The start line index.</param>
            /// <param name="capacity">The number of lines to be processed.</param>
            public virtual TokenList GetTokens(
                IEnumerable<ClassifiedSpan> spans,
                SpanResolver resolver,
                int start,
                int capacity)
            {
                // Rows start through capacity-1 are pre-created before any span is added.
                TokenList tokens = new TokenList(start, capacity);
                AddSyntaxTokens(tokens, resolver, spans);
                return tokens;
            }

            /// <summary>
            /// Notify about cursor position changes.
            /// </summary>
            /// <param name="x">Horizontal cursor position.</param>
            /// <param name="y">Line index.</param>
            /// <param name="deltaX">Horizontal number of positions.</param>
            /// <param name="deltaY">Line count.</param>
            /// <param name="ch">The current char at x, y.</param>
            public void PositionChanged(int x, int y, int deltaX, int deltaY, char ch)
            {
                lock (tokenSync)
                {
                    // Edits made before the first parse need no adjusting.
                    if (tokens != null)
                        tokens.PositionChanged(x, y, deltaX, deltaY, ch);
                }
            }

            /// <summary>
            /// It is notified that a specified block has been deleted and updates the lexical information.
            /// </summary>
            /// <param name="rect">Block position and size.</param>
            public void BlockDeleting(Rectangle rect)
            {
                lock (tokenSync)
                {
                    if (tokens != null)
                        tokens.BlockDeleting(rect);
                }
            }

            /// <summary>
            /// Gets syntax token kind by classification type.
            /// </summary>
            /// <param name="span">Classified span.</param>
            /// <returns>
            /// Token kind or <c>-1</c> if token should be skipped.
            /// </returns>
            protected virtual int GetSyntaxToken(ClassifiedSpan span)
            {
                // Returns a style index, or -1 to drop the span. Several classifications share a
                // style, such as identifiers and member names, comments and XML doc text, or
                // string literals and preprocessor text.
                switch (span.ClassificationType)
                {
                    case ClassificationTypeNames.Comment:
                        return 3;
                    case ClassificationTypeNames.Identifier:
                    case ClassificationTypeNames.NamespaceName:
                    case ClassificationTypeNames.FieldName:
                    case ClassificationTypeNames.PropertyName:
                    case ClassificationTypeNames.ParameterName:
                    case ClassificationTypeNames.EnumMemberName:
                        return 0;
                    case ClassificationTypeNames.Keyword:
                        return 2;
                    case ClassificationTypeNames.NumericLiteral:
                        return 1;
                    case ClassificationTypeNames.PreprocessorKeyword:
                        return 8;
                    case ClassificationTypeNames.PreprocessorText:
                        return 7;
                    case ClassificationTypeNames.Punctuation:
                    case ClassificationTypeNames.Operator:
                        return 5;
                    case ClassificationTypeNames.StringLiteral:
                    case ClassificationTypeNames.VerbatimStringLiteral:
                    case ClassificationTypeNames.Text:
                        return 7;
                    case ClassificationTypeNames.XmlDocCommentAttributeName:
                    case ClassificationTypeNames.XmlDocCommentAttributeQuotes:
                    case ClassificationTypeNames.XmlDocCommentAttributeValue:
                    case ClassificationTypeNames.XmlDocCommentCDataSection:
                    case ClassificationTypeNames.XmlDocCommentComment:
                    case ClassificationTypeNames.XmlDocCommentDelimiter:
                    case ClassificationTypeNames.XmlDocCommentEntityReference:
                    case ClassificationTypeNames.XmlDocCommentName:
                    case ClassificationTypeNames.XmlDocCommentProcessingInstruction:
                    case ClassificationTypeNames.XmlLiteralAttributeName:
                    case ClassificationTypeNames.XmlLiteralAttributeQuotes:
                    case ClassificationTypeNames.XmlLiteralAttributeValue:
                    case ClassificationTypeNames.XmlLiteralCDataSection:
                    case ClassificationTypeNames.XmlLiteralComment:
                    case ClassificationTypeNames.XmlLiteralDelimiter:
                    case ClassificationTypeNames.XmlLiteralEmbeddedExpression:
                    case ClassificationTypeNames.XmlLiteralEntityReference:
                    case ClassificationTypeNames.XmlLiteralName:
                    case ClassificationTypeNames.XmlLiteralProcessingInstruction:
                    case ClassificationTypeNames.XmlLiteralText:
                        return 4;
                    case ClassificationTypeNames.XmlDocCommentText:
                        return 3;
                    case ClassificationTypeNames.ClassName:
                    case ClassificationTypeNames.DelegateName:
                    case ClassificationTypeNames.EnumName:
                    case ClassificationTypeNames.InterfaceName:
                    case ClassificationTypeNames.ModuleName:
                    case ClassificationTypeNames.TypeParameterName:
                    case ClassificationTypeNames.StructName:
                        return (int)RoslynLexToken.TypeName;
                    case ClassificationTypeNames.ExcludedCode:
                        return (int)RoslynLexToken.ExcludedCode;
                    case ClassificationTypeNames.MethodName:
                    case ClassificationTypeNames.ExtensionMethodName:
                        return (int)RoslynLexToken.MethodName;
                    case ClassificationTypeNames.ControlKeyword:
                        return (int)RoslynLexToken.ControlKeyword;
                    case ClassificationTypeNames.LocalName:
                        return (int)RoslynLexToken.LocalName;
                    case ClassificationTypeNames.StaticSymbol:
                        // StaticSymbol is an additive Roslyn classification reported over a span
                        // that also has its main classification, so it is dropped to avoid a
                        // second, overlapping token.
                        return -1;
                    default:
                        // Any classification not listed falls back to style 6.
                        return 6;
                }
            }

            /// <summary>
            /// Adds new single token.
            /// </summary>
            /// <param name="tokens">A list of tokens to be modified.</param>
            /// <param name="linePosition">Text span position.</param>
            /// <param name="style">Token style.</param>
            protected void AddSyntaxToken(TokenList tokens, FileLinePositionSpan linePosition, int style)
            {
                // Splits a span into one token per line: the first line from its start column,
                // middle lines from 0 with length int.MaxValue, the last line up to its end
                // column. Example: (2,4) to (4,2) gives row 2 from column 4 on, row 3 whole, row 4
                // columns 0-1.
                for (int i = linePosition.StartLinePosition.Line; i <= linePosition.EndLinePosition.Line; i++)
                {
                    // Rows are created on demand, so a span reaching outside the pre-created range
                    // still gets rows.
                    IList<LineToken> lineTokens = tokens.GetTokens(i, true);
                    int start = i == linePosition.StartLinePosition.Line ? linePosition.StartLinePosition.Character : 0;
                    int end = i == linePosition.EndLinePosition.Line ? linePosition.EndLinePosition.Character : int.MaxValue;
                    // Empty pieces, such as the end of a span stopping at column 0 of the next
                    // line, add no token.
                    if (end > start)
                        lineTokens.Add(new LineToken(i, start, end - start, style));
                }
            }

            /// <summary>
            /// Parses a single classified span to transform it into a line token and adds it to the specified list of tokens.
            /// </summary>
            /// <param name="tokens">A list of tokens to be modified.</param>
            /// <param name="resolver">Helper object.</param>
            /// <param name="span">The current span.</param>
            protected virtual void AddSyntaxToken(TokenList tokens, SpanResolver resolver, ClassifiedSpan span)
            {
                // A kind of -1 from GetSyntaxToken means the span is skipped.
                int kind = GetSyntaxToken(span);
                if (kind >= 0)
                    AddSyntaxToken(tokens, resolver.GetLineSpan(span.TextSpan), kind);
            }

            /// <summary>
            /// Parses a classified spans to transform it into a list of line tokens and adds it to the specifies list of tokens.
            /// </summary>
            /// <param name="tokens">A list of tokens to be modified.</param>
            /// <param name="resolver">Helper object.</param>
            /// <param name="spans">A list of spans to process.</param>
            protected virtual void AddSyntaxTokens(
                TokenList tokens,
                SpanResolver resolver,
                IEnumerable<ClassifiedSpan> spans)
            {
                // Spans are handled in order, so consecutive spans on one line resolve through the
                // resolver's cached line without a search.
                foreach (ClassifiedSpan span in spans)
                {
                    AddSyntaxToken(tokens, resolver, span);
                }
            }
        }

        /// <summary>
        /// Holds the colour tokens; made once in the constructor through CreateTokenizer and
        /// cleared when FileName changes.
        /// </summary>
        private Tokenizer tokenizer;

        /// <summary>
        /// Source for the running syntax reparse; StartParsing and StopParsing cancel it.
        /// </summary>
        private CancellationTokenSource parseTokenSource;

        /// <summary>
        /// Source for the current completion request; CodeCompletion cancels the previous one
        /// before starting another.
        /// </summary>
        private CancellationTokenSource completionTokenSource;

        /// <summary>
        /// Source for reference search and highlighting; each new highlight request cancels the
        /// previous one.
        /// </summary>
        private CancellationTokenSource referenceTokenSource;

        /// <summary>
        /// Source for FindCodeActions, cancelled by the next call or by StopParsing.
        /// </summary>
        private CancellationTokenSource codeActionTokenSource;

        /// <summary>
        /// Result of the last error pass; replaced as a whole under cachedErrorsSync, and null
        /// means the option is off or no pass has run.
        /// </summary>
        private ISyntaxErrors cachedErrors;

        /// <summary>
        /// Result of the last outlining pass, guarded by cachedOutlineRangesSync; null means
        /// outlining is off or not yet run.
        /// </summary>
        private IList<IRange> cachedOutlineRanges;

        /// <summary>
        /// Result of the last divider pass, guarded by cachedDividersSync.
        /// </summary>
        private IList<int> cachedDividers;

        /// <summary>
        /// Result of the last guide-line pass, guarded by cachedGuideLinesSync.
        /// </summary>
        private RangeList cachedGuideLines = null;

        /// <summary>
        /// Set while UpdateDocument pushes text to the repository; C# locks are reentrant on one
        /// thread, so this flag is what stops a nested call from pushing again.
        /// </summary>
        private bool updateInProgress;

        private string projectName;

        private object cachedErrorsSync = new object();

        private object cachedOutlineRangesSync = new object();

        private object cachedDividersSync = new object();

        private object cachedGuideLinesSync = new object();

        /// <summary>
        /// Serialises UpdateDocument so only one thread sends text to the repository at a time.
        /// </summary>
        private object updateDocumentSync = new object();

        /// <summary>
        /// Built from SuppressedDiagnostics for lookups by diagnostic id; null means nothing is
        /// suppressed.
        /// </summary>
        private HashSet<string> suppressedDiagnosticsHashSet;

        private string[] suppressedDiagnostics;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynParser"/> class.
        /// </summary>
        /// <param name="roslynSolution">Roslyn solution.</param>
        public RoslynParser(IRoslynSolution roslynSolution)
        {
            // Stored first because CreateRepository passes it to the new repository.
            RoslynSolution = roslynSolution;
            // CreateTokenizer is virtual and runs from this constructor, so an override executes
            // before any subclass constructor body.
            tokenizer = CreateTokenizer();
            // Holds the text that UpdateDocument later sends to Roslyn.
            SourceTextContainer = new RoslynTextContainer();
            Delimiters = ParserConsts.DefaultDelimiters.ToCharArray();
        }

        /// <summary>
        /// Gets Roslyn completion repository.
        /// </summary>
        /// <value>
        /// The <see cref="CodeCompletionRepository"/> object.
        /// </value>
        [Browsable(false)]
        public IRoslynRepository Repository => CompletionRepository as IRoslynRepository;

        /// <summary>
        /// Gets or sets project name.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProjectName
        {
            get
            {
                return projectName;
            }

            set
            {
                // Only a real change is forwarded, and only when a repository exists.
                if (projectName != value)
                {
                    projectName = value;
                    if (HasCompletionRepository)
                        Repository.ProjectName = value;
                }
            }
        }

        /// <inheritdoc/>
        public override string FileName
        {
            get => base.FileName;
            set
            {
                if (FileName != value)
                {
                    // The old file's document is removed from the repository, the colour rows are
                    // cleared, and the container is flagged so the next UpdateDocument sends the
                    // text again.
                    if (HasCompletionRepository && Repository.DocumentId != null)
                    {
                        Repository.RemoveDocument();
                    }

                    tokenizer.Clear();
                    SourceTextContainer.Changed = true;
                    base.FileName = value;
                }
            }
        }

        /// <inheritdoc/>
        public override IStringList Strings
        {
            get => base.Strings;
            set
            {
                if (Strings != value)
                {
                    // The container is rebuilt from the new list's full text.
                    base.Strings = value;
                    SetSourceText(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets text builder.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RoslynTextContainer SourceTextContainer { get; set; }

        /// <summary>
        /// Gets or sets diagnostic ID's to supress.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string[] SuppressedDiagnostics
        {
            get => suppressedDiagnostics;

            set
            {
                suppressedDiagnostics = value;
                // The set is rebuilt on every assignment; null turns suppression off.
                suppressedDiagnosticsHashSet = suppressedDiagnostics != null ?
                    new HashSet<string>(suppressedDiagnostics) : null;
            }
        }

        /// <summary>
        /// Gets or sets Roslyn solution.
        /// </summary>
        protected IRoslynSolution RoslynSolution { get; set; }

        /// <summary>
        /// Gets or sets source text.
        /// </summary>
        [Obsolete]
        protected SourceText SourceText
        {
            get => SourceTextContainer.CurrentText;
            // Replaces the container text with the value's string, or with empty text for null.
            set => SourceTextContainer.UpdateText(value != null ? value.ToString() : string.Empty);
        }

        /// <inheritdoc/>
        public override void Prepare(
            string fileName,
            IStringList lines,
            ISyntaxTree syntaxTree,
            bool useThread,
            PrepareReason reason = PrepareReason.None)
        {
            base.Prepare(fileName, lines, syntaxTree, useThread, reason);
            // The container is loaded from the given lines after the base class has prepared.
            SetSourceText(lines);
        }

        /// <inheritdoc/>
        public override async void StartParsing(string fileName, int first, int last)
        {
            base.StartParsing(fileName, first, last);
            // Work is skipped when the requested rows are already coloured.
            if (!tokenizer.Initialized || !tokenizer.AlreadyParsed(first, last))
            {
                Document document = UpdateDocument();
                if (document != null)
                {
                    // The older parse is cancelled before a new one starts; this path runs the
                    // syntax pass only, without semantic passes.
                    parseTokenSource?.Cancel();
                    parseTokenSource = null;
                    await ReparseTextAsync(document, first, last, false);
                }
            }
        }

        /// <inheritdoc />
        public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            bool result = base.IsCodeCompletionChar(ch, style, ref interval);
            if (result)
            {
                // These completion kinds use the common default delay instead of the interval from
                // the base class.
                switch (GetCompletionType(ch))
                {
                    case CodeCompletionType.SquareBracketMembers:
                    case CodeCompletionType.ParameterInfo:
                    case CodeCompletionType.XmlComment:
                    case CodeCompletionType.Types:
                        interval = Common.Consts.DefaultCodeCompletionDelay;
                        break;
                }
            }

            return result;
        }

        /// <inheritdoc />
        public virtual async void DoCodeCompletion(
            Point position,
            CodeCompletionArgs e,
            CancellationToken cancellationToken,
            bool async)
        {
            try
            {
                // CompletionType is recomputed from the arguments before any work.
                e.CompletionType = GetCompletionType(e);
                if (e.CompletionType != CodeCompletionType.None)
                {
                    // Brings the Roslyn document up to date first when the arguments ask for it.
                    if (e.NeedReparse)
                        UpdateDocument();
                    // Kept so a start position moved by the repository can be detected below.
                    Point startPos = e.StartPosition;
                    if (async)
                    {
                        try
                        {
                            await Repository.CodeCompletionAsync(position, e, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // Synchronous mode blocks until completion finishes or the token is
                            // cancelled.
                            Repository.CodeCompletionAsync(position, e, cancellationToken).Wait(cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }

                    switch (e.CompletionType)
                    {
                        // Snippet completion switches to the snippet provider and shows at once.
                        case CodeCompletionType.CodeSnippets:
                            e.Provider = CodeSnippets;
                            e.Interval = 0;
                            break;
                        case CodeCompletionType.TipInfo:
                        case CodeCompletionType.XmlCommentParams:
                            e.Interval = 0;
                            break;
                        case CodeCompletionType.DotMembers:
                        case CodeCompletionType.Types:
                        case CodeCompletionType.SquareBracketMembers:
                            if (e.Provider is IListMembers listMembers)
                            {
                                listMembers.ShowDescriptions = true;
                                listMembers.ShowResults = false;
                                listMembers.ShowQualifiers = false;
                                if (e.CompletionType == CodeCompletionType.Types &&
                                    !string.IsNullOrEmpty(e.CompletionName))
                                {
                                    // For type completion with a typed name, the matching item is
                                    // selected when something was already selected or the start
                                    // position moved during completion.
                                    if (listMembers.Count > 0 && FindMember(e.CompletionName, listMembers, out int index))
                                    {
                                        if (listMembers.SelIndex >= 0 || !e.StartPosition.Equals(startPos))
                                            e.SelIndex = index;
                                    }
                                }
                            }

                            // A trigger that is not a letter or digit, including no key at all,
                            // waits the default delay; a letter or digit shows the list at once.
                            e.Interval = IsDelimiterCodeCompletionChar(e.KeyChar) ?
                                SyntaxConsts.DefaultCompletionDelay : 0;
                            break;
                        case CodeCompletionType.ParameterInfo:
                            if (e.Provider is IListMembers members)
                            {
                                members.ShowParams = true;
                                members.ShowQualifiers = false;
                            }

                            // Parameter info triggered by a key waits the delay; invoked without a
                            // key (char.MinValue) it shows at once.
                            e.Interval = e.KeyChar != char.MinValue ? SyntaxConsts.DefaultCompletionDelay : 0;
                            break;
                        default:
                            e.Interval = SyntaxConsts.DefaultCompletionDelay;
                            break;
                    }

                    // Shown only when the provider has items; listeners are notified only when the
                    // arguments ask for it.
                    e.NeedShow = e.Provider != null && e.Provider.Count > 0;
                    if (e.NeedShow && e.Notify)
                    {
                        Notify(e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc/>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            // State is returned unchanged; colours come only from the cached token rows, and an
            // empty line or an unparsed tokenizer leaves colorData untouched.
            if (string.IsNullOrEmpty(str))
                return state;
            if (tokenizer.Initialized)
                tokenizer.ParseText(line, ref colorData);

            return state;
        }

        /// <inheritdoc />
        public override ICodeCompletionRepository CreateRepository()
        {
            RoslynRepository repository = new RoslynRepository(this, RoslynSolution, true);
            repository.ProjectName = ProjectName;
            return repository;
        }

        /// <summary>
        /// Parses text in the specified document asynchronously using the given number of the first line and last line.
        /// </summary>
        /// <param name="document">Document to parse and process.</param>
        /// <param name="first">Start line index to parse.</param>
        /// <param name="last">End line index to parse.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The task.</returns>
        public virtual async Task<IRange> ParseSyntaxAsync(
            Document document,
            int first,
            int last,
            CancellationToken cancellationToken)
        {
            // Syntax colouring only; outlining, errors and similar data come from
            // ParseSemanticAsync.
            return await tokenizer.ParseAsync(document, first, last, cancellationToken);
        }

        /// <summary>
        /// Parses semantic information in the specified document asynchronously.
        /// </summary>
        /// <param name="document">Editor document to parse.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The task.</returns>
        public virtual async Task ParseSemanticAsync(Document document, CancellationToken cancellationToken)
        {
            // Returns early when none of outlining, guide lines, error checking or dividers is in
            // use.
            if ((Options & SyntaxOptions.Outlining) == 0 && (Options & SyntaxOptions.GuideLines) == 0 &&
                (Options & SyntaxOptions.SyntaxErrors) == 0 && !SupportsContentDividers())
                return;
            var text = await document.GetTextAsync(cancellationToken).ConfigureAwait(false);
            if (text == null)
                return;
            cancellationToken.ThrowIfCancellationRequested();
            var tree = await document.GetSyntaxTreeAsync(cancellationToken).ConfigureAwait(false);
            if (tree == null)
                return;
            // The four passes run in parallel; each writes its own cache under its own lock, so
            // they do not wait on one another, and each clears its cache when its option is off.
            await Task.WhenAll(
                    Task.Run(() => DoOutline(text, tree), cancellationToken),
                    Task.Run(() => DoProcessDividers(text, tree), cancellationToken),
                    Task.Run(() => DoProcessGuideLines(text, tree), cancellationToken),
                    Task.Run(() => DoGetSyntaxErrors(document, text, cancellationToken), cancellationToken))
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override async void ReparseText(bool useThread, int first, int last)
        {
            // Brings the document up to date and reparses with the semantic passes included.
            var document = UpdateDocument();
            if (document == null)
                return;
            await ReparseTextAsync(document, first, last);
        }

        /// <inheritdoc />
        public override void ReparseText()
        {
            ReparseText(false, 0, int.MaxValue);
        }

        /// <summary>
        /// Parses the text and for the entire text without using a thread.
        /// </summary>
        /// <param name="withSemantic">
        /// Indicates that semantic information should fill.
        /// </param>
        public virtual void ForceReparseText(bool withSemantic = true)
        {
            var document = UpdateDocument();
            if (document == null)
                return;
            // Blocks on both passes without cancellation, so tokens and caches are complete when
            // the call returns.
            ParseSyntaxAsync(
                document,
                0,
                int.MaxValue,
                CancellationToken.None).Wait();
            if (withSemantic)
                ParseSemanticAsync(document, CancellationToken.None).Wait();
            if ((Options & SyntaxOptions.NotifySyntax) != 0)
                Notify(new SyntaxParserEventArgs(true, withSemantic, 0, int.MaxValue));
        }

        /// <summary>
        /// Parses the text and for the entire text actively using threads.
        /// </summary>
        /// <param name="withSemantic">
        /// Indicates that semantic information should fill.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The task.</returns>
        public virtual async Task ForceReparseTextAsync(bool withSemantic, CancellationToken cancellationToken)
        {
            try
            {
                var document = UpdateDocument();
                if (document != null)
                {
                    // The whole text is classified; a cancellation anywhere ends the method
                    // silently.
                    await ParseSyntaxAsync(document, 0, int.MaxValue, cancellationToken);
                    if (withSemantic)
                    {
                        await ParseSemanticAsync(document, cancellationToken);
                    }

                    if ((Options & SyntaxOptions.NotifySyntax) != 0)
                    {
                        Notify(new SyntaxParserEventArgs(true, withSemantic, 0, int.MaxValue));
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <inheritdoc />
        public override void StopParsing(bool discard = false)
        {
            base.StopParsing(discard);
            // Every pending background operation is cancelled and its source set to null, so a
            // later call makes a new one.
            parseTokenSource?.Cancel();
            parseTokenSource = null;
            referenceTokenSource?.Cancel();
            referenceTokenSource = null;
            completionTokenSource?.Cancel();
            completionTokenSource = null;
            codeActionTokenSource?.Cancel();
            codeActionTokenSource = null;
        }

        /// <inheritdoc />
        public override void ReparseText(bool useThread)
        {
            if (useThread)
            {
                // Both branches reparse the same way; the thread branch also swallows
                // StopParseException.
                try
                {
                    // no need to use task as it is already performed in parallel
                    ReparseText();
                }
                catch (StopParseException)
                {
                }
            }
            else
                ReparseText();
        }

        /// <inheritdoc />
        public override void OnTextChanged(ITextUndo operation)
        {
            // The container tries to apply the undo operation incrementally; if it cannot, the
            // whole text is reloaded from Strings.
            if (!SourceTextContainer.OnTextChanged(this, operation))
                SetSourceText(Strings);
        }

        /// <inheritdoc />
        public override object FindDeclaration(string text, Point position)
        {
            // Returns the symbol found at position in the repository's current semantic model.
            return Repository.FindDeclaration(Repository.Model, position, true);
        }

        /// <inheritdoc />
        public override SymbolLocation FindDeclaration(Point position, bool includeNonSource = false)
        {
            SymbolLocation result = new SymbolLocation();
            SemanticModel model = Repository.Model;
            ISymbol symbol = Repository.FindDeclaration(model, position, true);
            if (symbol != null)
            {
                SyntaxTree tree = model.SyntaxTree;
                result.Symbol = symbol;
                // The first source location wins; a location in another tree is converted from
                // that tree's own text, one in this tree through the repository.
                foreach (var location in symbol.Locations)
                {
                    switch (location.Kind)
                    {
                        case LocationKind.SourceFile:
                            var sourceTree = location.SourceTree;
                            var sourceText = sourceTree.GetText();
                            bool otherTree = !ReferenceEquals(sourceTree, tree);
                            var otherPos = GetPositionFromPos(sourceText, location.SourceSpan.Start, otherTree);
                            result.FileName = location.SourceTree.FilePath;
                            result.Column = otherPos.X;
                            result.Line = otherPos.Y;
                            return result;
                    }
                }

                // With no source location, the result holding only the symbol is returned just
                // when includeNonSource is true; otherwise null.
                if (includeNonSource)
                    return result;
            }

            return null;
        }

        /// <inheritdoc/>
        public override async Task<int> FindReferencesAsync(
            Point position,
            IRangeList references,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            try
            {
                // Found ranges are appended, and the count includes items the list already held.
                // Example: a list with 2 ranges plus 3 found returns 5.
                var tokens = await FindReferencesAsync(position, allDocuments, cancellationToken);
                if (tokens != null)
                {
                    foreach (IRange item in tokens)
                        references.Add(item);
                }

                return references.Count;
            }
            catch (OperationCanceledException)
            {
                return 0;
            }
        }

        /// <inheritdoc/>
        public override int FindReferences(Point position, IRangeList references, bool allDocuments = false)
        {
            try
            {
                // Blocks on the task; cancellation inside returns null, which adds nothing.
                var tokens = FindReferencesAsync(position, allDocuments, CancellationToken.None).Result;
                if (tokens != null)
                {
                    foreach (IRange item in tokens)
                        references.Add(item);
                }

                return references.Count;
            }
            catch (OperationCanceledException)
            {
                return 0;
            }
        }

        /// <inheritdoc/>
        public override int FindImplementations(Point position, IRangeList references, bool allDocuments = true)
        {
            // Blocks on the task; like FindReferences it appends and the count includes existing
            // items.
            var tokens = AsyncFindImplementations(position, CancellationToken.None, allDocuments).Result;
            if (tokens != null)
            {
                foreach (IRange item in tokens)
                    references.Add(item);
            }

            return references.Count;
        }

        /// <inheritdoc />
        public override async Task FindReferencesAsync(
            Point position,
            CancellationToken cancellationToken = default)
        {
            // With no token given, a parser-owned source is used so a new call cancels the
            // previous one.
            if (cancellationToken == default)
            {
                referenceTokenSource?.Cancel();
                referenceTokenSource = new CancellationTokenSource();
                cancellationToken = referenceTokenSource.Token;
            }

            await base.FindReferencesAsync(position, cancellationToken);
        }

        /// <inheritdoc />
        public override async void FindReferences(Point position)
        {
            // The previous highlight request is cancelled first.
            referenceTokenSource?.Cancel();
            referenceTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = referenceTokenSource.Token;
            try
            {
                IRangeList result = await FindReferencesAsync(position, false, cancellationToken);
                // A request superseded during the await is dropped without notifying anyone.
                if (cancellationToken.IsCancellationRequested)
                    return;
                if (result != null)
                    Notify(new HighlightReferencesEventArgs(result, position));
            }
            catch (OperationCanceledException)
            {
                // do not raise event handlers on cancel
            }
        }

        /// <inheritdoc/>
        public override int GetContentDividers(IList<int> dividers)
        {
            lock (cachedDividersSync)
            {
                // The output list is cleared even without a cache, so the result is then 0 with an
                // empty list.
                dividers.Clear();
                if (cachedDividers != null)
                {
                    foreach (var divider in cachedDividers)
                        dividers.Add(divider);
                }
            }

            return dividers.Count;
        }

        /// <inheritdoc />
        public override IRange GetRangeAt(Point position)
        {
            return Repository.GetRangeAt(position);
        }

        /// <inheritdoc />
        public override IRange GetDeclarationAt(Point position)
        {
            return Repository.GetDeclarationAt(position);
        }

        /// <inheritdoc />
        public override IRange GetActiveStatementAt(Point position)
        {
            return Repository.GetBreakpointStatementAtPosition(position);
        }

        /// <inheritdoc />
        public override IRange GetRangeAt(Point position, IList<IRange> ranges)
        {
            return Repository.GetRangeAt(position, ranges);
        }

        /// <inheritdoc />
        public override int Outline(IList<IRange> ranges)
        {
            lock (cachedOutlineRangesSync)
            {
                // Unlike GetContentDividers, with no cache the caller's list is left unchanged and
                // 0 is returned.
                if (cachedOutlineRanges != null)
                {
                    ranges.Clear();
                    foreach (IRange item in cachedOutlineRanges)
                        ranges.Add(item);
                    return ranges.Count;
                }
            }

            return 0;
        }

        /// <inheritdoc/>
        public override void ResetOptions()
        {
            Options = ParserConsts.DefaultSyntaxOptions;
        }

        /// <inheritdoc/>
        public override CodeCompletionType GetCompletionType(char ch)
        {
            // '.' opens member completion, '(' and ',' open parameter info, and '<' opens XML
            // comment completion.
            switch (ch)
            {
                case '.':
                    return CodeCompletionType.DotMembers;
                case '(':
                case ',':
                    return CodeCompletionType.ParameterInfo;
                case '<':
                    return CodeCompletionType.XmlComment;
            }

            // Any other character in CodeCompletionChars counts as member completion; everything
            // else is left to the base class.
            if (Array.IndexOf(CodeCompletionChars, ch) >= 0)
                return CodeCompletionType.DotMembers;
            return base.GetCompletionType(ch);
        }

        /// <inheritdoc/>
        public override void CodeCompletion(
            string text,
            StringItemInfo[] textData,
            Point position,
            CodeCompletionArgs e)
        {
            // A new completion cancels the one still running.
            completionTokenSource?.Cancel();
            completionTokenSource = new CancellationTokenSource();

            e.CompletionType = GetCompletionType(e);

            // A combined request is split into two runs: XML comment parameters first, then
            // parameter info with a fresh token source and the result fields reset, so the second
            // run does not see the first one's provider.
            if (e.CompletionType == CodeCompletionType.DotMembersAndParameterInfo)
            {
                e.CompletionType = CodeCompletionType.XmlCommentParams;
                DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
                completionTokenSource = new CancellationTokenSource();
                e.Provider = null;
                e.NeedShow = false;
                e.Handled = false;
                e.CompletionType = CodeCompletionType.ParameterInfo;
                DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
            }
            else
                DoCodeCompletion(position, e, completionTokenSource.Token, e.AllowAsync);
        }

        /// <inheritdoc/>
        public override int GetSyntaxErrors(IList<ISyntaxError> errors)
        {
            lock (cachedErrorsSync)
            {
                // As in Outline, with no cache the caller's list is left unchanged and 0 is
                // returned.
                if (cachedErrors != null)
                {
                    errors.Clear();
                    foreach (ISyntaxError item in cachedErrors)
                        errors.Add(item);
                    return errors.Count;
                }
            }

            return 0;
        }

        /// <inheritdoc />
        public override bool SmartFormat(ref Point pos, bool useSpaces, int spacesInTab, ITextUndoList operations, string key)
        {
            // The document is synced first so formatting reads the current text.
            UpdateDocument();
            return Repository.SmartFormat(ref pos, useSpaces, spacesInTab, operations);
        }

        /// <inheritdoc />
        public override bool SmartFormat(
            ref Point start,
            ref Point end,
            bool useSpaces,
            int spacesInTab,
            bool extended,
            ITextUndoList operations)
        {
            UpdateDocument();
            return Repository.SmartFormat(ref start, ref end, useSpaces, spacesInTab, extended, operations);
        }

        /// <inheritdoc />
        public override string GetSmartIndentString(int index, bool autoIndent, bool useSpaces, int spacesInTab)
        {
            // The document is synced first so the indent is computed from the current text.
            UpdateDocument();
            return Repository.GetSmartIndent(index, autoIndent, useSpaces, spacesInTab);
        }

        /// <inheritdoc />
        public override bool ProcessAutoComplete(string text, Point position, out string code)
        {
            string comment = Repository.GetXmlComment();
            // An empty marker from the repository turns this special case off.
            if (comment != string.Empty && IsCommentStartAt(text, comment))
            {
                // Continues the comment on a new line starting with the marker and a space, unless
                // the cursor sits at a line ending in the marker, the next line is missing or
                // blank, and the line after that is not a comment line.
                if (!IsCommentEndAt(text, comment, position.X) ||
                    !(Strings == null || position.Y + 1 >= Strings.Count ||
                        string.IsNullOrWhiteSpace(Strings[position.Y + 1])) ||
                    (Strings != null && position.Y + 2 < Strings.Count &&
                        IsCommentStartAt(Strings[position.Y + 2], comment)))
                {
                    code = "\r\n" + comment + " ";
                    return true;
                }
            }

            // Every other case, including the one just excluded, is handled by the repository.
            return Repository.ProcessAutoComplete(text, position, out code);
        }

        /// <inheritdoc />
        public override bool ProcessSnippetBody(string text, Point position, out string code)
        {
            return Repository.ProcessSnippetBody(text, position, out code);
        }

        /// <inheritdoc />
        public override void PositionChanged(
            int x,
            int y,
            int deltaX,
            int deltaY)
        {
            base.PositionChanged(x, y, deltaX, deltaY);
            // The character at the edit point decides whether a token ending there grows.
            tokenizer.PositionChanged(x, y, deltaX, deltaY, GetCurrentChar(x, y));
        }

        /// <inheritdoc />
        public override void BlockDeleting(Rectangle rect)
        {
            base.BlockDeleting(rect);
            // The base class handles the block first, then the token rows inside it are dropped.
            tokenizer.BlockDeleting(rect);
        }

        /// <inheritdoc />
        public override async Task<IList<ICodeFix>> GetCodeFixesAsync(
            ISyntaxError error,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            return await Repository.GetCodeFixesAsync(error, allDocuments, cancellationToken);
        }

        /// <inheritdoc />
        public override async Task<IList<ICodeRefactor>> GetCodeRefactorsAsync(
            Point startPos,
            Point endPos,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            return await Repository.GetCodeRefactorsAsync(startPos, endPos, allDocuments, cancellationToken);
        }

        /// <inheritdoc />
        public override async void FindCodeActions(
            Point position,
            Point startPos,
            Point endPos,
            ISyntaxError error,
            bool allDocuments = false)
        {
            // A new request cancels the previous one.
            codeActionTokenSource?.Cancel();
            codeActionTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = codeActionTokenSource.Token;
            try
            {
                bool hasFixes = false;
                // Fixes are looked for only when an error is given.
                if (error != null)
                {
                    hasFixes = await Repository.HasCodeFixesAsync(error, allDocuments, cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                        return;
                }

                // A negative start position means no selection, so the cursor position is used
                // instead.
                if (startPos.X < 0 || startPos.Y < 0)
                    startPos = position;
                bool hasRefactors = await Repository.HasCodeRefactorsAsync(
                    startPos, endPos, allDocuments, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                    return;
                // Notifies only when something is available and the request was not superseded.
                if (hasFixes || hasRefactors)
                    Notify(new CodeActionEventArgs(position, startPos, endPos, error, hasFixes, hasRefactors));
            }
            catch (OperationCanceledException)
            {
                // do not raise event handlers on cancel
            }
        }

        /// <inheritdoc />
        public override async Task<bool> HasCodeFixesAsync(
            ISyntaxError error,
            bool allDocuments = false,
            CancellationToken cancellationToken = default)
        {
            return await Repository.HasCodeFixesAsync(error, allDocuments, cancellationToken);
        }

        /// <inheritdoc />
        public override async Task<bool> HasCodeRefactorsAsync(
            Point startPos,
            Point endPos,
            bool allDocuments = false,
            CancellationToken cancellationToken = default)
        {
            return await Repository.HasCodeRefactorsAsync(startPos, endPos, allDocuments, cancellationToken);
        }

        /// <inheritdoc/>
        public override bool SupportsAsyncParsing()
        {
            return true;
        }

        /// <inheritdoc/>
        public override bool SupportsTextChanges()
        {
            return true;
        }

        /// <inheritdoc/>
        public override void ResetParseInterval()
        {
            ParseInterval = ParserConsts.DefaultSyntaxInterval;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeParseInterval()
        {
            // The designer writes the interval only when it differs from the default.
            return ParseInterval != ParserConsts.DefaultSyntaxInterval;
        }

        /// <inheritdoc />
        public override bool LoadFile(string fileName, System.Text.Encoding encoding)
        {
            // FileName is set first so the old document and tokens are reset before the base class
            // loads the text.
            FileName = fileName;
            return base.LoadFile(fileName, encoding);
        }

        /// <inheritdoc />
        public override bool ShouldSerializeOptions()
        {
            return Options != (ParserConsts.DefaultSyntaxOptions | SyntaxOptions.GuideLines);
        }

        /// <inheritdoc />
        public override int GetStructureGuideLines(IList<IRange> guideLines)
        {
            // The list is cleared before copying, so the count is 0 when no cache exists.
            guideLines.Clear();
            lock (cachedGuideLinesSync)
            {
                if (cachedGuideLines != null)
                    cachedGuideLines.GetRanges(guideLines);
            }

            return guideLines.Count;
        }

        /// <summary>
        /// Tells whether the specified character is delimiter in a code completion.
        /// </summary>
        /// <param name="ch">The character to be tested.</param>
        /// <returns>
        /// <c>true</c> if the specified character is a delimiter in a code completion; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsDelimiterCodeCompletionChar(char ch)
        {
            // Any character that is not a letter or digit counts, char.MinValue included.
            return !char.IsLetterOrDigit(ch);
        }

        /// <inheritdoc />
        protected override void AfterLoad()
        {
            // Loaded text goes into the container before the base class continues.
            SetSourceText(Strings);
            base.AfterLoad();
        }

        /// <summary>
        /// Tests wherever text is start within comment declaration.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <param name="comment">Xml comment start symbol.</param>
        /// <returns><c>true</c> if comment is detected; otherwise <c>false</c>.</returns>
        protected virtual bool IsCommentStartAt(string text, string comment)
        {
            // Leading whitespace is ignored, so an indented comment line counts.
            string str = text.TrimStart();
            return str.StartsWith(comment);
        }

        /// <summary>
        /// Tests wherever text is end within comment declaration.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <param name="comment">Xml comment start symbol.</param>
        /// <param name="position">Text cursor position.</param>
        /// <returns><c>true</c> if comment is detected; otherwise <c>false</c>.</returns>
        protected virtual bool IsCommentEndAt(string text, string comment, int position)
        {
            string str = text.TrimEnd();
            // Trailing whitespace is ignored, and the cursor must be at the trimmed end or one
            // past it. Example: a trimmed line of length 7 ending with the marker accepts position
            // 7 or 8.
            return (position == str.Length || position == str.Length + 1) && str.EndsWith(comment);
        }

        /// <summary>
        /// Asynchronously finds reference to the specified symbol.
        /// </summary>
        /// <param name="position">The position to find references at.</param>
        /// <param name="allDocuments">
        /// Whether to include only currently active document or all documents of project.
        /// </param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The task.</returns>
        protected virtual async Task<IRangeList> FindReferencesAsync(
            Point position,
            bool allDocuments,
            CancellationToken cancellationToken)
        {
            try
            {
                var references = new RangeList();

                // With no model or tree an empty list is returned; null is returned only after
                // cancellation.
                var model = Repository.Model;
                if (model == null)
                    return references;
                cancellationToken.ThrowIfCancellationRequested();
                var tree = model.SyntaxTree;
                if (tree == null)
                    return references;
                var symbol = Repository.FindDeclaration(model, position, true);
                if (symbol != null)
                {
                    // Declaration locations are added first, then the reference sites found on a
                    // worker task.
                    AddSymbolReferences(
                        references,
                        ImmutableArray.Create(symbol),
                        tree,
                        allDocuments);
                    var referenceSymbols = await Task.Run(
                        () => Repository.FindReferencesAsync(symbol, allDocuments, cancellationToken),
                        cancellationToken).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();
                    AddSymbolReferences(references, referenceSymbols, tree, allDocuments);
                }

                // Declarations and references can repeat the same range, so the list is sorted and
                // duplicates removed.
                SortAndRemoveDuplicates(references);
                return references;
            }
            catch (OperationCanceledException)
            {
            }

            return null;
        }

        /// <summary>
        /// Asynchronously finds implementations to the specified symbol.
        /// </summary>
        /// <param name="position">The positiion to find implementations at.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="allDocuments">
        /// Whether to include only currently active document or all documents of project.
        /// </param>
        /// <returns>The task.</returns>
        protected virtual async Task<IRangeList> AsyncFindImplementations(
            Point position,
            CancellationToken cancellationToken,
            bool allDocuments)
        {
            try
            {
                var references = new RangeList();
                var model = Repository.Model;
                if (model == null)
                    return references;
                cancellationToken.ThrowIfCancellationRequested();
                var tree = model.SyntaxTree;
                if (tree == null)
                    return references;
                var symbol = Repository.FindDeclaration(model, position, true);
                if (symbol != null)
                {
                    // Adds the declaration locations of each implementation found for the symbol.
                    var symbols = await Repository.FindImplementations(symbol, cancellationToken)
                        .ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();

                    AddSymbolReferences(references, symbols, tree, allDocuments);
                }

                SortAndRemoveDuplicates(references);
                return references;
            }
            catch (OperationCanceledException)
            {
            }

            return null;
        }

        /// <summary>
        /// Parses the text and for the specified lines in the background using the passed document.
        /// </summary>
        /// <param name="document">Document to be re-parsed.</param>
        /// <param name="first">Start line index.</param>
        /// <param name="last">Last line index.</param>
        /// <param name="withSemantic">
        /// Indicates that semantic information should fill.
        /// </param>
        /// <returns>The task.</returns>
        protected async Task ReparseTextAsync(
            Document document,
            int first,
            int last,
            bool withSemantic = true)
        {
            // A new source is made on each call; StartParsing cancels the previous one before
            // calling.
            parseTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = parseTokenSource.Token;
            try
            {
                // The syntax pass runs only when both line indices are non-negative.
                if (first >= 0 && last >= 0)
                {
                    // A whole-text request becomes first + LookAheadLines, since adding to
                    // int.MaxValue would overflow; a bounded last gets the same lookahead.
                    // Example: 100 and 120 become 100 and 120 + LookAheadLines.
                    if (last == int.MaxValue)
                        last = first + ParserConsts.LookAheadLines;
                    else
                        last += ParserConsts.LookAheadLines;
                    // Runs on the thread pool; a parse cancelled meanwhile is dropped without
                    // notifying.
                    var range = await Task.Run(() => ParseSyntaxAsync(document, first, last, cancellationToken));
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    if (range != null && (Options & SyntaxOptions.NotifySyntax) != 0)
                        Notify(new SyntaxParserEventArgs(false, true, range.StartPoint.Y, range.EndPoint.Y));
                }

                if (withSemantic)
                {
                    // Semantic passes run after the syntax pass, and OnTextParsed is raised only
                    // after they finish.
                    await Task.Run(() => ParseSemanticAsync(document, cancellationToken));
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    if ((Options & SyntaxOptions.NotifySyntax) != 0)
                        Notify(new SyntaxParserEventArgs(true, false, 0, int.MaxValue));
                    OnTextParsed();
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex.InnerException is OperationCanceledException)
            {
                // do not raise event handlers on cancel (the classifier, called through reflection, wraps it)
            }
        }

        /// <summary>
        /// Loads and replaces specified text with current document.
        /// </summary>
        /// <param name="text">The text to load.</param>
        protected virtual void SetSourceText(string text)
        {
            // UpdateDocument later sends the container's text to Roslyn.
            SourceTextContainer.UpdateText(text);
        }

        /// <summary>
        /// Loads and replaces specified lines with current document.
        /// </summary>
        /// <param name="lines">The text to load.</param>
        protected virtual void SetSourceText(IStringList lines)
        {
            // Null lines load as empty text.
            SetSourceText(lines != null ? lines.Text : string.Empty);
        }

        /// <summary>
        /// Creates an instance of the <see cref="Tokenizer"/> class with the specified parser.
        /// </summary>
        /// <returns>A new instance of the <see cref="Tokenizer"/> class with the specified parser.</returns>
        protected virtual Tokenizer CreateTokenizer()
        {
            // Overridable so a subclass can supply its own tokenizer.
            return new Tokenizer(this);
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            base.InitLexer();
            // Seven extra styles follow the defaults, in the same order as RoslynLexToken.
            InitDefaultStyles();
            AddStyle("Types", ParserConsts.DefaultTypeForeColor);
            AddStyle("Warnings", ParserConsts.DefaultWarningsForeColor);
            AddStyle("XmlParams", ParserConsts.DefaultXmlParamsForeColor);
            AddStyle("Methods", ParserConsts.DefaultMethodForeColor);
            AddStyle("ReswordsControl", ParserConsts.DefaultReswordsControlForeColor);
            AddStyle("ExcludedCode", ParserConsts.DefaultExcludedCodeForeColor);
            AddStyle("LocalsName", ParserConsts.DefaultLocalsNameForeColor);
        }

        /// <summary>
        /// Gets array of diagnostic error returned by model of the project.
        /// </summary>
        /// <param name="model">The symantics model of the project.</param>
        /// <returns>
        /// Array of diagnostic errors returned by model of the project.
        /// </returns>
        protected virtual ImmutableArray<Diagnostic> GetDiagnostics(SemanticModel model)
        {
            // Overridable so a subclass can supply or filter diagnostics.
            return model.GetDiagnostics();
        }

        /// <summary>
        /// Adds syntax error to syntax errors list.
        /// </summary>
        /// <param name="model">Document model.</param>
        /// <param name="resolver">Helper object.</param>
        /// <param name="errors">Errors list.</param>
        protected virtual void GetSyntaxErrorsInternal(SemanticModel model, SpanResolver resolver, IList<ISyntaxError> errors)
        {
            var diagnostics = GetDiagnostics(model);
            var query = diagnostics.ToArray().AsEnumerable();
            // The cap applies before suppression, so suppressed diagnostics still use up slots.
            // Example: a cap of 100 with 30 suppressed among the first 100 gives 70 errors.
            if (ParserConsts.MaxDiagnosticCount > 0)
                query = query.Take(ParserConsts.MaxDiagnosticCount);
            foreach (Diagnostic diag in query)
            {
                if (suppressedDiagnosticsHashSet != null && suppressedDiagnosticsHashSet.Contains(diag.Id))
                    continue;
                // Diagnostic spans are resolved against the text passed to this pass.
                FileLinePositionSpan span = resolver.GetLineSpan(diag.Location.SourceSpan);
                // The message serves as both text and description, and the diagnostic id is kept.
                ISyntaxError error = new SyntaxError(
                    new Point(span.StartLinePosition.Character, span.StartLinePosition.Line),
                    diag.GetMessage(),
                    diag.GetMessage(),
                    diag.Id);
                error.Range.EndPoint = new Point(span.EndLinePosition.Character, span.EndLinePosition.Line);
                // Each Roslyn severity maps to the matching error type.
                switch (diag.Severity)
                {
                    case DiagnosticSeverity.Error:
                        error.ErrorType = SyntaxErrorType.Error;
                        break;
                    case DiagnosticSeverity.Warning:
                        error.ErrorType = SyntaxErrorType.Warning;
                        break;
                    case DiagnosticSeverity.Info:
                        error.ErrorType = SyntaxErrorType.Info;
                        break;
                    case DiagnosticSeverity.Hidden:
                        error.ErrorType = SyntaxErrorType.Hidden;
                        break;
                }

                // The Roslyn diagnostic itself is kept on the error for later use by callers.
                error.UserData = diag;
                errors.Add(error);
            }
        }

        /// <summary>
        /// Outlines source file from the specified text.
        /// </summary>
        /// <param name="tree">The source file syntax tree.</param>
        /// <param name="text">The text to outline.</param>
        /// <param name="ranges">The list of ranges.</param>
        protected virtual void OutlineInternal(SyntaxTree tree, SourceText text, IList<IRange> ranges)
        {
            // Regions are outlined first, then syntax nodes; each call gets its own resolver and
            // so its own cached line.
            OutlineRegions(ranges, new SpanResolver(text), tree.GetRoot(), 0);
            OutlineNodes(ranges, new SpanResolver(text), tree.GetRoot(), 0);
        }

        /// <summary>
        /// Parses document to fill list of code dividers.
        /// </summary>
        /// <param name="tree">Document syntax tree.</param>
        /// <param name="text">Document source text.</param>
        /// <param name="dividers">The list of dividers in code.</param>
        protected virtual void ProcessDividersInternal(SyntaxTree tree, SourceText text, IList<int> dividers)
        {
            // Divider processing starts at the syntax root.
            ProcessDividers(dividers, new SpanResolver(text), tree.GetRoot());
        }

        /// <summary>
        /// Parses document to fill guide lines.
        /// </summary>
        /// <param name="tree">Document syntax tree.</param>
        /// <param name="text">Document source text.</param>
        /// <param name="guideLines">The list of guide linesect.</param>
        protected virtual void ProcessGuideLinesInternal(SyntaxTree tree, SourceText text, IList<IRange> guideLines)
        {
            ProcessGuideLines(guideLines, new SpanResolver(text), tree.GetRoot());
        }

        /// <summary>
        /// Recursively processes document to fill code dividers.
        /// </summary>
        /// <param name="dividers">The list of code dividers.</param>
        /// <param name="resolver">Helper span resolver.</param>
        /// <param name="node">Current node of syntax tree.</param>
        protected virtual void ProcessDividers(IList<int> dividers, SpanResolver resolver, SyntaxNode node)
        {
        }

        /// <summary>
        /// Recursively processes document to fill guide line ranges.
        /// </summary>
        /// <param name="ranges">The list of ranges.</param>
        /// <param name="resolver">Helper span resolver.</param>
        /// <param name="node">Current node of syntax tree.</param>
        protected virtual void ProcessGuideLines(IList<IRange> ranges, SpanResolver resolver, SyntaxNode node)
        {
            if (node == null)
                return;

            // A node that reports a guide span adds a range; the walk is pre-order, so a parent's
            // range precedes its children's.
            if (Repository.IsStructureGuideNode(node, out var resultSpan))
            {
                FileLinePositionSpan lineSpan = resolver.GetLineSpan(resultSpan);
                ranges.Add(new Common.Range(
                    new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                    new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line)));
            }

            foreach (SyntaxNode childNode in node.ChildNodes())
            {
                ProcessGuideLines(ranges, resolver, childNode);
            }
        }

        /// <summary>
        /// Recursively outlines source file from the specified node.
        /// </summary>
        /// <param name="ranges">The list of ranges.</param>
        /// <param name="resolver">Helper span resolver.</param>
        /// <param name="node">Current node of syntax tree.</param>
        /// <param name="level">Current outline level.</param>
        protected virtual void OutlineRegions(
            IList<IRange> ranges,
            SpanResolver resolver,
            SyntaxNode node,
            int level)
        {
        }

        /// <summary>
        /// Recursively outlines source file from the specified node.
        /// </summary>
        /// <param name="ranges">The list of ranges.</param>
        /// <param name="resolver">Helper span resolver.</param>
        /// <param name="nodeOrToken">Current node of syntax tree.</param>
        /// <param name="level">Current outline level.</param>
        protected virtual void OutlineNodes(
            IList<IRange> ranges,
            SpanResolver resolver,
            SyntaxNodeOrToken nodeOrToken,
            int level)
        {
            // An empty node-or-token stops the walk.
            if (nodeOrToken == (SyntaxNode)null)
                return;
            if (nodeOrToken.IsToken)
            {
                var token = nodeOrToken.AsToken();
                // Collapsible blocks in a token's leading trivia become ranges at the current
                // level; ranges from trivia do not raise the level.
                if (Repository.IsCollapsible(
                    token.LeadingTrivia.AsEnumerable(),
                    out var blockNameLeading,
                    out var resultSpanLeading))
                {
                    FileLinePositionSpan lineSpan = resolver.GetLineSpan(resultSpanLeading);
                    // Only blocks spanning more than one line become ranges.
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        if (lineSpan.EndLinePosition.Character == 0)
                            lineSpan = resolver.GetLineSpan(
                                new TextSpan(resultSpanLeading.Start, resultSpanLeading.Length - 1));
                        ranges.Add(new OutlineRange(
                            new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            level,
                            blockNameLeading));
                    }
                }

                // The token's trailing trivia gets the same treatment as its leading trivia.
                if (Repository.IsCollapsible(
                    token.TrailingTrivia.AsEnumerable(),
                    out var blockNameTrailing,
                    out var resultSpanTrailing))
                {
                    FileLinePositionSpan lineSpan = resolver.GetLineSpan(resultSpanTrailing);
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        if (lineSpan.EndLinePosition.Character == 0)
                            lineSpan = resolver.GetLineSpan(
                                new TextSpan(resultSpanTrailing.Start, resultSpanTrailing.Length - 1));
                        ranges.Add(new OutlineRange(
                            new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            level,
                            blockNameTrailing));
                    }
                }
            }

            if (nodeOrToken.IsNode)
            {
                SyntaxNode node = nodeOrToken.AsNode();
                // The object-node option is passed so the repository decides whether such nodes
                // can collapse.
                if (Repository.IsCollapsible(
                    node,
                    out var blockName,
                    out var resultSpan,
                    (Options & SyntaxOptions.SyntaxOutliningObjectNodes) != 0))
                {
                    FileLinePositionSpan lineSpan = resolver.GetLineSpan(resultSpan);
                    if (lineSpan.EndLinePosition.Line > lineSpan.StartLinePosition.Line)
                    {
                        if (lineSpan.EndLinePosition.Character == 0)
                            lineSpan = resolver.GetLineSpan(new TextSpan(resultSpan.Start, resultSpan.Length - 1));
                        ranges.Add(new OutlineRange(
                            new Point(lineSpan.StartLinePosition.Character, lineSpan.StartLinePosition.Line),
                            new Point(lineSpan.EndLinePosition.Character, lineSpan.EndLinePosition.Line),
                            level,
                            blockName));
                        // Children of a node that produced a range are outlined one level deeper;
                        // other nodes keep the level.
                        level++;
                    }
                }
            }

            // Recursion covers every child, tokens included, so the trivia of every token is
            // checked.
            ChildSyntaxList childNodesAndTokens = nodeOrToken.ChildNodesAndTokens();
            foreach (SyntaxNodeOrToken childNodeOrToken in childNodesAndTokens)
            {
                OutlineNodes(ranges, resolver, childNodeOrToken, level);
            }
        }

        /// <summary>
        /// Gets document model.
        /// </summary>
        /// <returns>The current document.</returns>
        protected Document UpdateDocument()
        {
            lock (updateDocumentSync)
            {
                // With no change, or while an update is already running, the current document is
                // returned as it is.
                if (updateInProgress || !SourceTextContainer.Changed)
                    return Repository.Document;
                updateInProgress = true;

                try
                {
                    // An existing document is replaced; otherwise a new one is added under
                    // FileName and its id stored.
                    if (Repository.DocumentId != null && Repository.Document != null)
                    {
                        Repository.ReplaceDocument(Repository.DocumentId, SourceTextContainer.CurrentText);
                    }
                    else
                    {
                        Repository.DocumentId = Repository.AddDocument(FileName, SourceTextContainer.CurrentText);
                    }

                    // Cleared only after the repository call returns, so an exception leaves
                    // Changed set and the next call retries.
                    SourceTextContainer.Changed = false;
                }
                finally
                {
                    // The flag is reset even when the repository call throws.
                    updateInProgress = false;
                }

                return Repository.Document;
            }
        }

        /// <summary>
        /// Gets current character at the specified line.
        /// </summary>
        /// <param name="x">Horizontal position.</param>
        /// <param name="y">The line index.</param>
        /// <returns>Character or <c>char.MinValue</c> if not found.</returns>
        protected char GetCurrentChar(int x, int y)
        {
            // Returns char.MinValue for positions off the text.
            if (Strings != null && y >= 0 && y < Strings.Count)
            {
                string str = Strings[y];
                if (x >= 0 && x < str.Length)
                    return str[x];
            }

            return char.MinValue;
        }

        /// <summary>
        /// Sorts the specified list of references and removes references with dulicate ranges.
        /// </summary>
        /// <param name="references">List of references to be modified.</param>
        protected void SortAndRemoveDuplicates(IList<IRange> references)
        {
            // The input is copied so the original list can be refilled in sorted order.
            List<IRange> sorted = new List<IRange>();
            sorted.AddRange(references);
            var comparer = new ReferencesComparer();
            sorted.Sort(comparer);

            references.Clear();
            IRange last = null;
            foreach (IRange range in sorted)
            {
                // After sorting, equal ranges are adjacent and only the first is kept. Example: A,
                // A, B becomes A, B.
                if (last == null || comparer.Compare(range, last) != 0)
                    references.Add(range);
                last = range;
            }
        }

        /// <summary>
        /// Gets position for the specified character index.
        /// </summary>
        /// <param name="text">Source text.</param>
        /// <param name="pos">Character index in source text.</param>
        /// <param name="otherDocument">Whether to use this document or other.</param>
        /// <returns>Position in project document.</returns>
        protected virtual Point GetPositionFromPos(SourceText text, int pos, bool otherDocument)
        {
            if (otherDocument)
            {
                // A location in another document is converted straight from that document's own
                // text.
                LinePosition linePosition = text.Lines.GetLinePosition(pos);
                return new Point(linePosition.Character, linePosition.Line);
            }

            // A location in this document is converted by the repository.
            return Repository.GetPositionFromPos(text, pos);
        }

        /// <summary>
        /// Adds sequence of symbols to list of ranges.
        /// </summary>
        /// <param name="references">List of existing ranges.</param>
        /// <param name="symbols">Sequence of symbols.</param>
        /// <param name="tree">Current document symbol tree.</param>
        /// <param name="allDocuments">
        /// Whether to include only currently active document or all documents of project.
        /// </param>
        protected virtual void AddSymbolReferences(
            IList<IRange> references,
            IEnumerable<ISymbol> symbols,
            SyntaxTree tree,
            bool allDocuments)
        {
            // Caches SourceText per tree so GetText runs once for each tree.
            Dictionary<SyntaxTree, SourceText> trees = new Dictionary<SyntaxTree, SourceText>();
            foreach (var symbol in symbols)
            {
                foreach (var location in symbol.Locations)
                {
                    // Locations outside source code, such as metadata, are skipped.
                    if (!location.IsInSource)
                        continue;
                    var sourceTree = location.SourceTree;
                    bool otherTree = !ReferenceEquals(sourceTree, tree);
                    // Locations in other documents are skipped unless allDocuments is set.
                    if (!allDocuments && otherTree)
                    {
                        continue;
                    }

                    if (!trees.TryGetValue(sourceTree, out var sourceText))
                    {
                        sourceText = sourceTree.GetText();
                        trees.Add(location.SourceTree, sourceText);
                    }

                    var span = location.SourceSpan;
                    var start = GetPositionFromPos(sourceText, span.Start, otherTree);
                    var end = GetPositionFromPos(sourceText, span.End, otherTree);
                    // Each range carries the file path and the text of its start line as a
                    // preview.
                    IFileRange range = new FileRange(start, end, sourceTree.FilePath, GetLineText(sourceText, start.Y));
                    references.Add(range);
                }
            }
        }

        /// <summary>
        /// Adds sequence of referenced symbols to list of ranges.
        /// </summary>
        /// <param name="references">List of existing ranges.</param>
        /// <param name="symbols">Sequence of symbols.</param>
        /// <param name="tree">Current document symbol tree.</param>
        /// <param name="allDocuments">
        /// Whether to include only currently active document or all documents of project.
        /// </param>
        protected virtual void AddSymbolReferences(
            IList<IRange> references,
            IEnumerable<ReferencedSymbol> symbols,
            SyntaxTree tree,
            bool allDocuments)
        {
            // Same as the overload above, but these locations are the reference sites of each
            // referenced symbol.
            Dictionary<SyntaxTree, SourceText> trees = new Dictionary<SyntaxTree, SourceText>();
            foreach (var symbol in symbols)
            {
                foreach (var item in symbol.Locations)
                {
                    if (!item.Location.IsInSource)
                        continue;
                    var sourceTree = item.Location.SourceTree;
                    bool otherTree = !ReferenceEquals(sourceTree, tree);
                    if (!allDocuments && !ReferenceEquals(sourceTree, tree))
                    {
                        continue;
                    }

                    if (!trees.TryGetValue(sourceTree, out var sourceText))
                    {
                        sourceText = sourceTree.GetText();
                        trees.Add(sourceTree, sourceText);
                    }

                    var span = item.Location.SourceSpan;
                    var start = GetPositionFromPos(sourceText, span.Start, otherTree);
                    var end = GetPositionFromPos(sourceText, span.End, otherTree);
                    IFileRange range = new FileRange(start, end, sourceTree.FilePath, GetLineText(sourceText, start.Y));
                    references.Add(range);
                }
            }
        }

        private async Task DoGetSyntaxErrors(
            Document document,
            SourceText text,
            CancellationToken cancellationToken)
        {
            // When error checking is off, the cache is set to null so GetSyntaxErrors returns 0.
            if ((Options & SyntaxOptions.SyntaxErrors) != 0)
            {
                var model = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
                if (model != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The new list is filled inside the lock, so readers never see a half-filled
                    // list.
                    lock (cachedErrorsSync)
                    {
                        cachedErrors = new SyntaxErrors();
                        GetSyntaxErrorsInternal(model, new SpanResolver(text), cachedErrors);
                    }
                }
            }
            else
            {
                lock (cachedErrorsSync)
                {
                    cachedErrors = null;
                }
            }
        }

        private void DoProcessGuideLines(
            SourceText text,
            SyntaxTree tree)
        {
            lock (cachedGuideLinesSync)
            {
                // When guide lines are off, the cache is set to null so GetStructureGuideLines
                // returns 0.
                if ((Options & SyntaxOptions.GuideLines) != 0)
                {
                    cachedGuideLines = new RangeList();
                    ProcessGuideLinesInternal(tree, text, cachedGuideLines);
                }
                else
                    cachedGuideLines = null;
            }
        }

        private void DoProcessDividers(
            SourceText text,
            SyntaxTree tree)
        {
            lock (cachedDividersSync)
            {
                // Dividers are built only when SupportsContentDividers allows them; otherwise the
                // cache is null.
                if (SupportsContentDividers())
                {
                    cachedDividers = new List<int>();
                    ProcessDividersInternal(tree, text, cachedDividers);
                }
                else
                    cachedDividers = null;
            }
        }

        private void DoOutline(
            SourceText text,
            SyntaxTree tree)
        {
            lock (cachedOutlineRangesSync)
            {
                // When outlining is off, the cache is set to null and Outline returns 0.
                if ((Options & SyntaxOptions.Outlining) != 0)
                {
                    cachedOutlineRanges = new List<IRange>();
                    OutlineInternal(tree, text, cachedOutlineRanges);
                }
                else
                    cachedOutlineRanges = null;
            }
        }

        private string GetLineText(SourceText text, int index)
        {
            // Returns an empty string for a line index outside the text.
            if (index >= 0 && index < text.Lines.Count)
            {
                return text.Lines[index].ToString();
            }

            return string.Empty;
        }

        internal class ReferencesComparer : IComparer<IRange>
        {
            public int Compare(
                IRange x,
                IRange y)
            {
                int compare = 0;

                // File names are compared only when both ranges carry one; then start line, start
                // column, end line and end column decide in that order.
                if (x is IFileRange xfileRange && y is IFileRange yfileRange)
                {
                    compare = string.Compare(xfileRange.FileName, yfileRange.FileName);
                    if (compare != 0)
                        return compare;
                }

                compare = x.StartPoint.Y - y.StartPoint.Y;
                if (compare == 0)
                    compare = x.StartPoint.X - y.StartPoint.X;
                if (compare == 0)
                    compare = x.EndPoint.Y - y.EndPoint.Y;
                if (compare == 0)
                    compare = x.EndPoint.X - y.EndPoint.X;
                return compare;
            }
        }
    }
}
