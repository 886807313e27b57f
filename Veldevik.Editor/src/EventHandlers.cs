using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor.TextSource;
using Veldevik.Syntax;

namespace Veldevik.Editor
{
    /// <summary>
    /// The actions that the keys of a <see cref="KeyListCore"/> run on their editor: caret moves and selection,
    /// editing, clipboard, comments and formatting by the parser, bookmarks, outlining, macros; the search and
    /// code completion actions are set by <see cref="InitSearchHandlers"/> and <see cref="InitCodeCompletionHandlers"/>.
    /// </summary>
    public partial class EventHandlers : IEventHandlers
    {
        /// <summary>
        /// Each opening brace sits at an even index with its closing partner right after it, so
        /// index ^ 1 gives the partner and index % 2 the direction.
        /// </summary>
        private const string Braces = "()[]{}";

        private readonly SyntaxEdit owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHandlers"/> class with the actions of the editor.
        /// </summary>
        /// <param name="owner">The editor (a <see cref="SyntaxEdit"/>) the actions work on.</param>
        public EventHandlers(ISyntaxEdit owner)
        {
            // The actions need SyntaxEdit members, so any other ISyntaxEdit fails with
            // InvalidCastException here.
            this.owner = (SyntaxEdit)owner;

            MoveCharLeftEvent = () => Move(CharLeft());
            MoveCharRightEvent = () => Move(CharRight());
            MoveLineUpEvent = () => Move(LineBy(-1));
            MoveLineDownEvent = () => Move(LineBy(1));
            // A page is LinesInHeight display lines, so collapsed text does not count toward it.
            MovePageUpEvent = () => Move(LineBy(-this.owner.LinesInHeight));
            MovePageDownEvent = () => Move(LineBy(this.owner.LinesInHeight));
            MoveScreenTopEvent = () => Move(ScreenTop());
            MoveScreenBottomEvent = () => Move(ScreenBottom());
            MoveFileBeginEvent = () => Move(Point.Empty);
            MoveFileEndEvent = () => Move(FileEnd());
            MoveLineBeginEvent = () => Move(LineBegin());
            // Line end is the length of the source line, not the end of a display row.
            MoveLineEndEvent = () => Move(new Point(Lines[Pos.Y].Length, Pos.Y));
            MoveWordLeftEvent = () => Move(WordLeft());
            MoveWordRightEvent = () => Move(WordRight());
            // With no brace at the caret, or no match, the caret stays where it is.
            MoveToBraceEvent = () => Move(MatchingBrace() ?? Pos);
            MoveToBraceExtendEvent = () => Move(MatchingBrace() ?? Pos, true);
            SelectCharLeftEvent = type => Select(CharLeft(), type);
            SelectCharRightEvent = type => Select(CharRight(), type);
            SelectLineUpEvent = type => Select(LineBy(-1), type);
            SelectLineDownEvent = type => Select(LineBy(1), type);
            SelectPageUpEvent = type => Select(LineBy(-this.owner.LinesInHeight), type);
            SelectPageDownEvent = type => Select(LineBy(this.owner.LinesInHeight), type);
            SelectScreenTopEvent = type => Select(ScreenTop(), type);
            SelectScreenBottomEvent = type => Select(ScreenBottom(), type);
            SelectFileBeginEvent = type => Select(Point.Empty, type);
            SelectFileEndEvent = type => Select(FileEnd(), type);
            SelectLineBeginEvent = type => Select(LineBegin(), type);
            SelectLineEndEvent = type => Select(new Point(Lines[Pos.Y].Length, Pos.Y), type);
            SelectWordLeftEvent = type => Select(WordLeft(), type);
            SelectWordRightEvent = type => Select(WordRight(), type);
            SelectWordEvent = SelectWord;
            SelectAllEvent = this.owner.SelectAll;
            // Select takes the anchor first, as ChangeCase shows, so this swaps the ends: the
            // caret goes to the old anchor.
            SwapAnchorEvent = () => this.owner.Select(Pos, this.owner.SelectionAnchor, this.owner.SelectionType);
            ScrollLineUpEvent = () => ScrollLine(-1);
            ScrollLineDownEvent = () => ScrollLine(1);

            NewLineEvent = NewLine;
            // The break goes in at column 0, so the new empty line takes the caret's line number
            // and the old text moves down.
            NewLineAboveEvent = () => InsertLine(Pos.Y, new Point(0, Pos.Y));
            NewLineBelowEvent = () => InsertLine(Pos.Y + 1, new Point(Lines[Pos.Y].Length, Pos.Y));
            DeleteLeftEvent = () => Delete(Source.DeleteLeft);
            DeleteRightEvent = () => Delete(Source.DeleteRight);
            // Delete wraps these, so with a selection only the selection goes and the word stays.
            DeleteWordLeftEvent = () => Delete(() => Erase(WordLeft(), Pos));
            DeleteWordRightEvent = () => Delete(() => Erase(Pos, WordRight()));
            DeleteWhiteSpaceEvent = DeleteWhiteSpace;
            LineCutEvent = () =>
            {
                // The appended break keeps the text non-empty for Clipboard.SetText, which throws
                // on an empty string, and a paste then gives back a whole line.
                Clipboard.SetText(Lines[Pos.Y] + Environment.NewLine);
                DeleteLine();
            };
            LineDeleteEvent = DeleteLine;
            DuplicateLineEvent = () =>
            {
                var (first, last) = SelectedLines();
                var lines = GetLines(first, last);
                ReplaceLines(first, last, lines.Concat(lines).ToList());
                Move(new Point(Pos.X, Pos.Y + lines.Count));
            };
            LineTransposeEvent = () =>
            {
                // The last line has nothing below it, so nothing happens there. Otherwise the
                // caret follows its line down.
                if (Pos.Y + 1 < Lines.Count)
                {
                    ReplaceLines(Pos.Y, Pos.Y + 1, new[] { Lines[Pos.Y + 1], Lines[Pos.Y] });
                    Move(new Point(Pos.X, Pos.Y + 1));
                }
            };
            WordTransposeEvent = WordTranspose;
            MoveSelectionUpEvent = () => MoveLines(-1);
            MoveSelectionDownEvent = () => MoveLines(1);
            ProcessTabEvent = () =>
            {
                // A selection over more than one line indents every non-empty line. Otherwise the
                // indent is typed at the caret.
                if (this.owner.SelectionStart.Y != this.owner.SelectionEnd.Y)
                    ChangeLines(line => line.Length > 0 ? Indent + line : line);
                else
                    this.owner.InsertText(Indent);
            };
            // Takes off one leading tab, or else up to TabSize leading spaces, e.g. TabSize 4 and
            // "  x" gives "x".
            ProcessShiftTabEvent = () => ChangeLines(line => line.StartsWith("\t") ? line.Substring(1)
                : line.Substring(Math.Min(this.owner.TabSize, line.Length - line.TrimStart(' ').Length)));
            TabifyEvent = () => ChangeLines(line => Tabify(line, true));
            UnTabifyEvent = () => ChangeLines(line => Tabify(line, false));
            UpperCaseEvent = () => ChangeCase(text => text.ToUpper());
            LowerCaseEvent = () => ChangeCase(text => text.ToLower());
            // Each run of word chars gets an upper first char and a lower rest, e.g. "hELLO wORLD"
            // gives "Hello World".
            CapitalizeEvent = () => ChangeCase(text => Regex.Replace(text, @"\w+", m => char.ToUpper(m.Value[0]) + m.Value.Substring(1).ToLower()));
            ToggleOverwriteEvent = () => this.owner.Overwrite = !this.owner.Overwrite;
            UndoEvent = () => this.owner.Undo();
            RedoEvent = () => this.owner.Redo();
            CutEvent = this.owner.Cut;
            CopyEvent = this.owner.Copy;
            PasteEvent = this.owner.Paste;

            CommentSelectionEvent = () => Comment(true);
            UncommentSelectionEvent = () => Comment(false);
            ToggleCommentEvent = () => Comment(null);
            FormatDocumentEvent = () => Format(false);
            FormatSelectionEvent = () => Format(true);

            ToggleBookMarkEvent = () => Source.ToggleBookMark(Pos.Y, -1);
            ToggleBookMarkEventEx = ToggleBookMark;
            // Sorted by line, so the first bookmark past the caret's line is the next one, and
            // GoToBookMark wraps to the first.
            NextBookMarkEvent = () => GoToBookMark(Source.BookMarks.OrderBy(x => x.Line).ToList(), x => x.Line > Pos.Y);
            PrevBookMarkEvent = () => GoToBookMark(Source.BookMarks.OrderByDescending(x => x.Line).ToList(), x => x.Line < Pos.Y);
            // The match always succeeds, so this goes to the first bookmark with the number. The
            // number must be a boxed int.
            MoveBookMarkEvent = index => GoToBookMark(Source.BookMarks.Where(x => x.Index == (int)index).ToList(), x => true);

            ToggleOutliningEvent = () =>
            {
                // If any range is collapsed, every range is expanded; only when none is collapsed
                // does every range collapse.
                bool collapsed = OutlineRanges.Any(x => !x.Visible);
                SetOutlining(x => !collapsed);
            };
            CollapseAllOutliningEvent = () => SetOutlining(x => true);
            ExpandAllOutliningEvent = () => SetOutlining(x => false);
            // Collapses only ranges that hold no other range and expands the rest. Contains
            // compares lines only, so two ranges on the same lines hold each other and neither
            // collapses.
            CollapseToDefinitionsEvent = () => SetOutlining(x => !OutlineRanges.Any(y => y != x && Contains(x, y)));
            ToggleOutliningSelectionEvent = () =>
            {
                // The innermost range around the caret's line is the one that starts last.
                var inner = OutlineRanges.Where(x => x.StartPoint.Y <= Pos.Y && x.EndPoint.Y >= Pos.Y)
                    .OrderByDescending(x => x.StartPoint.Y).FirstOrDefault();
                // Only that range flips. The rest keep their state, and without a range nothing
                // changes.
                SetOutlining(x => x == inner ? x.Visible : !x.Visible);
            };
            ToggleHiddenTextEvent = () =>
            {
                this.owner.DisplayLines.ShowHiddenText = !this.owner.DisplayLines.ShowHiddenText;
                this.owner.UpdateOutlining();
            };

            ToggleMacroRecording = () =>
            {
                // Starting a recording drops the old macro; stopping keeps what was recorded.
                if (!this.owner.MacroRecording)
                    this.owner.Macro.Clear();
                this.owner.MacroRecording = !this.owner.MacroRecording;
            };
            PlayBackMacro = () =>
            {
                // Runs over a copy, so changes to Macro during playback do not disturb the loop.
                foreach (var data in this.owner.Macro.ToList())
                    data.Execute();
            };
            // Moving to the caret itself without select drops the selection and keeps the text.
            ProcessEscapeEvent = () => this.owner.MoveCaret(Pos, false);

            InitSearchHandlers();
            InitCodeCompletionHandlers();
        }

        /// <inheritdoc/>
        public KeyEvent CapitalizeEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CodeSnippetsEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CollapseAllOutliningEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CollapseToDefinitionsEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CommentSelectionEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CompleteCodeActions { get; set; }

        /// <inheritdoc/>
        public KeyEvent CompleteWordEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CopyEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent CutEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent DeleteLeftEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent DeleteRightEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent DeleteWhiteSpaceEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent DeleteWordLeftEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent DeleteWordRightEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent DuplicateLineEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ExpandAllOutliningEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FindEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FindNextEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FindNextSelectedEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FindPreviousEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FindPreviousSelectedEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FormatDocumentEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent FormatSelectionEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent GotolineEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent InitIncrementalSearchEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent InitReverseIncrementalSearchEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent LineCutEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent LineDeleteEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent LineTransposeEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ListMembersEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent LowerCaseEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx MoveBookMarkEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveCharLeftEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveCharRightEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveFileBeginEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveFileEndEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveLineBeginEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveLineDownEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveLineEndEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveLineUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MovePageDownEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MovePageUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveScreenBottomEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveScreenTopEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveSelectionDownEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveSelectionUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveToBraceEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveToBraceExtendEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveWordLeftEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent MoveWordRightEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent NewLineAboveEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent NewLineBelowEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent NewLineEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent NextBookMarkEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ParameterInfoEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent PasteEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent PlayBackMacro { get; set; }

        /// <inheritdoc/>
        public KeyEvent PrevBookMarkEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ProcessEscapeEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ProcessShiftTabEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ProcessTabEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent QuickInfoEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent RedoEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ReplaceEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ScrollLineDownEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ScrollLineUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent SelectAllEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectCharLeftEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectCharRightEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectFileBeginEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectFileEndEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectLineBeginEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectLineDownEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectLineEndEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectLineUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectPageDownEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectPageUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectScreenBottomEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectScreenTopEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent SelectWordEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectWordLeftEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx SelectWordRightEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent SwapAnchorEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent TabifyEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleBookMarkEvent { get; set; }

        /// <inheritdoc/>
        public KeyEventEx ToggleBookMarkEventEx { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleCommentEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleHiddenTextEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleMacroRecording { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleMatchCaseEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleOutliningEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleOutliningSelectionEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleOverwriteEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleRegularExpressionsEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleSearchUpEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent ToggleWholeWordEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent UnTabifyEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent UncommentSelectionEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent UndoEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent UpperCaseEvent { get; set; }

        /// <inheritdoc/>
        public KeyEvent WordTransposeEvent { get; set; }

        private TextSource.TextSource Source => owner.Source;

        private IStringList Lines => owner.Source.Lines;

        /// <summary>
        /// Read fresh on each use, so code that needs the caret from before an edit copies it
        /// first.
        /// </summary>
        private Point Pos => owner.Position;

        private string Indent => owner.UseSpaces ? new string(' ', owner.TabSize) : "\t";

        /// <summary>
        /// Only ranges over more than one line take part. Single-line ranges are never collapsed or
        /// expanded by these actions.
        /// </summary>
        private IEnumerable<IOutlineRange> OutlineRanges => Source.OutlineRanges.OfType<IOutlineRange>().Where(x => x.EndPoint.Y > x.StartPoint.Y);

        /// <summary>
        /// Sets the search actions (find, replace, incremental search, the search option toggles, go to line).
        /// </summary>
        partial void InitSearchHandlers();

        /// <summary>
        /// Sets the code completion actions (list members, complete word, parameter info, quick info, code snippets, code actions).
        /// </summary>
        partial void InitCodeCompletionHandlers();

        private static bool Contains(IRange outer, IRange inner) => inner.StartPoint.Y >= outer.StartPoint.Y && inner.EndPoint.Y <= outer.EndPoint.Y;

        private void Move(Point position, bool select = false) => owner.MoveCaret(position, select, SelectionType.Stream);

        /// <summary>
        /// A type that is not a SelectionType, null included, selects as a stream.
        /// </summary>
        private void Select(Point position, object type) => owner.MoveCaret(position, true, type is SelectionType selection ? selection : SelectionType.Stream);

        private Point LineBy(int delta)
        {
            var display = owner.DisplayLines;
            // Moves by display lines, skipping collapsed text, and clamps to the first and last
            // display line. The column is kept as it is.
            return new Point(Pos.X, display.DisplayToLine(Math.Max(0, Math.Min(display.LineToDisplay(Pos.Y) + delta, display.Count - 1))));
        }

        private Point CharLeft()
        {
            int line = LineBy(-1).Y;
            // At column 0 this goes to the end of the previous visible line. On the first line the
            // caret stays.
            return Pos.X > 0 ? new Point(Pos.X - 1, Pos.Y) : line < Pos.Y ? new Point(Lines[line].Length, line) : Pos;
        }

        private Point CharRight()
        {
            int line = LineBy(1).Y;
            // At the line end this goes to column 0 of the next visible line. On the last line the
            // caret stays.
            return Pos.X < Lines[Pos.Y].Length ? new Point(Pos.X + 1, Pos.Y) : line > Pos.Y ? new Point(0, line) : Pos;
        }

        /// <summary>
        /// TopLine counts display lines, so it maps back to a source line.
        /// </summary>
        private Point ScreenTop() => new Point(Pos.X, owner.DisplayLines.DisplayToLine(owner.TopLine));

        private Point ScreenBottom()
        {
            return new Point(Pos.X, owner.DisplayLines.DisplayToLine(Math.Min(owner.TopLine + owner.LinesInHeight, owner.DisplayLines.Count) - 1));
        }

        private Point FileEnd() => new Point(Lines[Lines.Count - 1].Length, Lines.Count - 1);

        private Point LineBegin()
        {
            var line = Lines[Pos.Y];
            int indent = line.Length - line.TrimStart().Length;
            // The first press goes to the indentation, a press there goes to column 0, and an
            // unindented line always gives 0.
            return new Point(Pos.X != indent ? indent : 0, Pos.Y);
        }

        private Point WordLeft()
        {
            var line = Lines[Pos.Y];
            int x = Pos.X;
            // At column 0 the move wraps to the end of the previous line.
            if (x == 0)
                return CharLeft();
            while (x > 0 && char.IsWhiteSpace(line[x - 1]))
                x--;
            // Skips white space and then a whole word, or just one other char, e.g. "a.b  cd" from
            // column 5 ends at 2.
            if (x > 0 && SyntaxEdit.IsWordChar(line[x - 1]))
            {
                while (x > 0 && SyntaxEdit.IsWordChar(line[x - 1]))
                    x--;
            }
            else if (x > 0)
                x--;
            return new Point(x, Pos.Y);
        }

        private Point WordRight()
        {
            var line = Lines[Pos.Y];
            int x = Pos.X;
            if (x == line.Length)
                return CharRight();
            // Skips a whole word, or one other char, and then the white space after it, so the
            // caret lands on the next word's start.
            if (SyntaxEdit.IsWordChar(line[x]))
            {
                while (x < line.Length && SyntaxEdit.IsWordChar(line[x]))
                    x++;
            }
            else if (!char.IsWhiteSpace(line[x]))
                x++;
            while (x < line.Length && char.IsWhiteSpace(line[x]))
                x++;
            return new Point(x, Pos.Y);
        }

        // The brace after the caret, else the one before it: the caret goes after a closing match, before an opening one.
        private Point? MatchingBrace()
        {
            var line = Lines[Pos.Y];
            int x = Pos.X < line.Length && Braces.IndexOf(line[Pos.X]) >= 0 ? Pos.X
                : Pos.X > 0 && Braces.IndexOf(line[Pos.X - 1]) >= 0 ? Pos.X - 1 : -1;
            if (x < 0)
                return null;

            int kind = Braces.IndexOf(line[x]);
            char brace = line[x], match = Braces[kind ^ 1];
            int step = kind % 2 == 0 ? 1 : -1, depth = 0;
            // Scans from the brace to the file's edge in its direction. The brace itself counts
            // first, giving depth 1, so the partner that brings depth back to 0 is the match.
            for (int y = Pos.Y; y >= 0 && y < Lines.Count; y += step)
            {
                var text = Lines[y];
                for (int i = y == Pos.Y ? x : step > 0 ? 0 : text.Length - 1; i >= 0 && i < text.Length; i += step)
                {
                    if (text[i] == brace)
                        depth++;
                    else if (text[i] == match && --depth == 0)
                        return new Point(step > 0 ? i + 1 : i, y);
                }
            }

            return null;
        }

        private void ScrollLine(int delta)
        {
            // The view moves first. A caret that has left it is pulled to the nearest visible edge
            // line.
            owner.TopLine += delta;
            int line = owner.DisplayLines.LineToDisplay(Pos.Y);
            if (line < owner.TopLine)
                Move(ScreenTop());
            else if (line >= owner.TopLine + owner.LinesInHeight)
                Move(ScreenBottom());
        }

        private void SelectWord()
        {
            var (start, end) = owner.WordBoundsAt(Pos);
            owner.Select(start, end);
        }

        private void InsertLine(int caretLine, Point at)
        {
            // The selection is dropped, not deleted, so its text stays.
            owner.MoveCaret(Pos, false);
            Source.Replace(at, at, "\n");
            Move(new Point(0, caretLine));
            SmartIndent(caretLine);
        }

        // Breaks the line, or puts in the code that the parser completes the construct with on Enter (a continued
        // documentation comment, VB's End of a block); each new line gets the parser's indentation and the caret
        // goes to the end of the first of them.
        private void NewLine()
        {
            owner.DeleteSelection();
            int line = Pos.Y;
            string code = null;
            // A plain break is used when there is no lexer, no completion, or a completion without
            // a line break.
            if (Source.Lexer?.ProcessAutoComplete(Lines[line], Pos, out code) != true || code?.Contains("\n") != true)
                code = "\n";
            var parts = code.Replace("\r\n", "\n").Split('\n');
            owner.InsertText(code);
            // parts[1] exists because the code holds a break. The caret goes to the end of the
            // second line before SmartIndent shifts it.
            Move(new Point(parts[1].Length, line + 1));
            // Every new line is indented, while the line the break was made in keeps its
            // indentation, e.g. "\n\nEnd Sub" indents two lines.
            for (int i = 1; i < parts.Length; i++)
                SmartIndent(line + i);
        }

        // Gives the line the parser's indentation in place of its leading white space, keeping the caret on its char.
        private void SmartIndent(int line)
        {
            var indent = Source.Lexer?.GetSmartIndentString(line, true, owner.UseSpaces, owner.TabSize);
            int lead = Lines[line].Length - Lines[line].TrimStart().Length;
            // No indent from the lexer, or the same indent as already there, leaves the line
            // alone.
            if (indent == null || indent == Lines[line].Substring(0, lead))
                return;
            var pos = Pos;
            Source.Replace(new Point(0, line), new Point(lead, line), indent);
            if (pos.Y == line)
                Move(new Point(Math.Max(pos.X - lead, 0) + indent.Length, line));
        }

        private void Delete(Action delete)
        {
            // When the selection is deleted, the key's own deletion does not happen.
            if (!owner.DeleteSelection())
                delete();
        }

        private void Erase(Point start, Point end)
        {
            Source.Replace(start, end, string.Empty);
            owner.Position = start;
        }

        private void DeleteLine()
        {
            int y = Pos.Y;
            // The line goes with its break. The last line takes the break before it instead, and a
            // lone line is only emptied, so at least one line always stays.
            if (y + 1 < Lines.Count)
                Source.Replace(new Point(0, y), new Point(0, y + 1), string.Empty);
            else if (y > 0)
                Source.Replace(new Point(Lines[y - 1].Length, y - 1), new Point(Lines[y].Length, y), string.Empty);
            else
                Source.Replace(Point.Empty, new Point(Lines[0].Length, 0), string.Empty);
            // The column is kept and the line clamped, since the last line may have gone.
            Move(new Point(Pos.X, Math.Min(y, Lines.Count - 1)));
        }

        private void DeleteWhiteSpace()
        {
            var line = Lines[Pos.Y];
            // A blank line is removed whole, not just emptied.
            if (line.Trim().Length == 0)
            {
                DeleteLine();
                return;
            }

            // The white space run on both sides of the caret goes, and inside a word nothing is
            // removed.
            int start = Pos.X, end = Pos.X;
            while (start > 0 && char.IsWhiteSpace(line[start - 1]))
                start--;
            while (end < line.Length && char.IsWhiteSpace(line[end]))
                end++;
            Erase(new Point(start, Pos.Y), new Point(end, Pos.Y));
        }

        private void WordTranspose()
        {
            var line = Lines[Pos.Y];
            int end = Pos.X;
            while (end < line.Length && SyntaxEdit.IsWordChar(line[end]))
                end++;
            // When no word starts at the caret, steps back over one separator onto a word before
            // it.
            while (end == Pos.X && end > 0 && !SyntaxEdit.IsWordChar(line[end - 1]))
                end--;
            int start = end;
            while (start > 0 && SyntaxEdit.IsWordChar(line[start - 1]))
                start--;
            int next = end;
            while (next < line.Length && !SyntaxEdit.IsWordChar(line[next]))
                next++;
            int nextEnd = next;
            while (nextEnd < line.Length && SyntaxEdit.IsWordChar(line[nextEnd]))
                nextEnd++;
            // Without a word on each side nothing changes.
            if (start == end || next == nextEnd)
                return;

            // Swaps the two words and keeps the separator, e.g. "foo, bar" gives "bar, foo". The
            // caret ends after the pair.
            Source.Replace(new Point(start, Pos.Y), new Point(nextEnd, Pos.Y),
                line.Substring(next, nextEnd - next) + line.Substring(end, next - end) + line.Substring(start, end - start));
            Move(new Point(nextEnd, Pos.Y));
        }

        // The lines of the selection, or the caret's line; a selection ending at a line start leaves that line out.
        private (int First, int Last) SelectedLines()
        {
            var start = owner.SelectionStart;
            var end = owner.SelectionEnd;
            return (start.Y, end.Y > start.Y && end.X == 0 ? end.Y - 1 : end.Y);
        }

        private List<string> GetLines(int first, int last) => Lines.Skip(first).Take(last - first + 1).ToList();

        private void ReplaceLines(int first, int last, IEnumerable<string> lines)
        {
            var start = new Point(0, first);
            // The range stops before the last line's break, so the lines around keep theirs.
            var end = new Point(Lines[last].Length, last);
            var text = string.Join("\n", lines);
            // An unchanged result leaves the source untouched.
            if (text != Source.GetText(start, end))
                Source.Replace(start, end, text);
        }

        // Changes each selected line; a selection then covers the whole lines.
        private void ChangeLines(Func<string, string> change)
        {
            var (first, last) = SelectedLines();
            bool selected = owner.HasSelection;
            var pos = Pos;
            ReplaceLines(first, last, GetLines(first, last).Select(change).ToList());
            // The selection widens to the whole changed lines. Without one, the caret goes back to
            // its old point.
            if (selected)
                owner.Select(new Point(0, first), new Point(Lines[last].Length, last));
            else
                Move(pos);
        }

        private void MoveLines(int delta)
        {
            var (first, last) = SelectedLines();
            // A block already at the first or last line does not move.
            if (first + delta < 0 || last + delta >= Lines.Count)
                return;

            var lines = GetLines(first, last);
            var anchor = owner.SelectionAnchor;
            var pos = Pos;
            bool selected = owner.HasSelection;
            if (delta < 0)
                ReplaceLines(first - 1, last, lines.Concat(new[] { Lines[first - 1] }).ToList());
            else
                ReplaceLines(first, last + 1, new[] { Lines[last + 1] }.Concat(lines).ToList());
            // Anchor and caret move with the block and keep their columns.
            Point Shift(Point point) => new Point(point.X, point.Y + delta);
            if (selected)
                owner.Select(Shift(anchor), Shift(pos));
            else
                Move(Shift(pos));
        }

        private string Tabify(string line, bool tabs)
        {
            int length = line.Length - line.TrimStart(' ', '\t').Length, width = 0;
            foreach (char ch in line.Substring(0, length))
                width = ch == '\t' ? ((width / owner.TabSize) + 1) * owner.TabSize : width + 1;
            // Full stops become tabs and the remainder spaces, e.g. width 6 gives one tab and two
            // spaces. Tabs after the text starts stay.
            var lead = tabs ? new string('\t', width / owner.TabSize) + new string(' ', width % owner.TabSize) : new string(' ', width);
            return lead + line.Substring(length);
        }

        // Changes the case of the selection, or of the word at the caret, which is then selected.
        private void ChangeCase(Func<string, string> change)
        {
            if (!owner.HasSelection)
                SelectWord();
            var anchor = owner.SelectionAnchor;
            var pos = Pos;
            var text = Source.GetText(owner.SelectionStart, owner.SelectionEnd);
            // Unchanged text leaves the source untouched. Anchor and caret are then restored as
            // they were.
            if (change(text) != text)
                Source.Replace(owner.SelectionStart, owner.SelectionEnd, change(text));
            owner.Select(anchor, pos);
        }

        // Comments (true), uncomments (false) or toggles (null) the selected lines with the parser's single-line comment.
        private void Comment(bool? comment)
        {
            var prefix = Source.Lexer?.GetSingleLineComment();
            var (first, last) = SelectedLines();
            // Blank lines do not count for toggling or for the indentation, and they are never
            // changed.
            var lines = GetLines(first, last).Where(x => x.Trim().Length > 0).ToList();
            if (string.IsNullOrEmpty(prefix) || lines.Count == 0)
                return;

            // Toggling adds unless every non-blank line already starts with the prefix.
            bool add = comment ?? !lines.All(x => x.TrimStart().StartsWith(prefix));
            // The prefix goes at the smallest indentation, e.g. lines indented 4 and 8 both get it
            // at column 4, so the marks line up.
            int indent = lines.Min(x => x.Length - x.TrimStart().Length);
            ChangeLines(line => line.Trim().Length == 0 ? line
                : add ? line.Insert(indent, prefix)
                : line.TrimStart().StartsWith(prefix) ? line.Remove(line.Length - line.TrimStart().Length, prefix.Length) : line);
        }

        // Formats the document or the selection with the parser's SmartFormat; its changes are one undoable change.
        private void Format(bool selection)
        {
            var lexer = Source.Lexer;
            // The lexer may widen start and end through ref. Those widened bounds are what gets
            // selected afterwards.
            var start = selection ? owner.SelectionStart : Point.Empty;
            var end = selection ? owner.SelectionEnd : FileEnd();
            var operations = new TextUndoList();
            // Nothing happens without a lexer, when SmartFormat fails, or when it returns no
            // changes.
            if (lexer == null || !lexer.SmartFormat(ref start, ref end, owner.UseSpaces, owner.TabSize, true, operations) || operations.Count == 0)
                return;

            var pos = Pos;
            owner.ApplyTextChanges(operations);
            if (selection)
                owner.Select(start, end);
            else
                Move(pos);
        }

        // Sets the numbered bookmark on the caret's line, moving it from another line; on its own line it is cleared.
        private void ToggleBookMark(object index)
        {
            // The index must be a boxed int.
            int number = (int)index, line = Pos.Y;
            var old = Source.BookMarks.FirstOrDefault(x => x.Index == number);
            if (old != null)
                Source.ToggleBookMark(old.Line, number);
            if (old == null || old.Line != line)
            {
                // A line already holding a bookmark is toggled once before the numbered one is set
                // on it.
                if (Source.BookMarks.Any(x => x.Line == line))
                    Source.ToggleBookMark(line, number);
                Source.ToggleBookMark(line, number);
            }
        }

        // Moves to the first bookmark that matches, else (wrapping round) to the first one.
        private void GoToBookMark(IList<IBookMark> bookMarks, Func<IBookMark, bool> match)
        {
            var bookMark = bookMarks.FirstOrDefault(match) ?? bookMarks.FirstOrDefault();
            if (bookMark != null)
                Move(new Point(bookMark.Pos, bookMark.Line));
        }

        private void SetOutlining(Func<IOutlineRange, bool> collapse)
        {
            // collapse true hides a range. Outlining is updated once, after every range is set.
            foreach (var range in OutlineRanges.ToList())
                range.Visible = !collapse(range);
            owner.UpdateOutlining();
        }
    }
}
