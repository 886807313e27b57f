using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;

namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// Holds the text an editor shows: its lines, caret position, undo and redo lists, bookmarks,
    /// changed lines, the syntax errors of its parser, search results and line styles; tells its
    /// notifiers of each change with a <see cref="NotifyState"/>.
    /// </summary>
    public class TextSource : ITextSource, INotifier
    {
        private const int LineUnchanged = 0;
        private const int LineUnsaved = 1;
        private const int LineSaved = 2;

        private readonly StringList lines = new StringList { string.Empty };
        private readonly TextUndoList undoList = new TextUndoList();
        private readonly TextUndoList redoList = new TextUndoList();
        private readonly List<BookMark> bookMarks = new List<BookMark>();
        private readonly SyntaxErrors syntaxErrors = new SyntaxErrors();
        private List<int> lineStates = new List<int> { LineUnchanged };
        private EventHandler notifyHandler;
        private SyntaxParser lexer;
        private Point position;

        /// <summary>
        /// Occurs when a change has been undone or redone.
        /// </summary>
        public event EventHandler<TextUndoEventArgs> TextUndo;

        /// <summary>
        /// Occurs when a bookmark has been set or cleared.
        /// </summary>
        public event EventHandler<BookMarkChangedEventArgs> BookMarkChanged;

        /// <summary>
        /// Gets the lines of the text.
        /// </summary>
        public IStringList Lines => lines;

        /// <summary>
        /// Gets or sets the name of the file of the text.
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the whole text; setting it clears the undo list and the changed lines.
        /// </summary>
        public string Text
        {
            get => string.Join(Environment.NewLine, lines);
            set
            {
                lines.Clear();
                lines.AddRange(Normalize(value).Split('\n'));
                lineStates = Enumerable.Repeat(LineUnchanged, lines.Count).ToList();
                undoList.Clear();
                redoList.Clear();
                position = Point.Empty;
                lexer?.Prepare(FileName, lines, null, false);
                Reparse();
                Notify(NotifyState.StringsChanged | NotifyState.CountChanged | NotifyState.PositionChanged);
            }
        }

        /// <summary>
        /// Gets or sets the parser that colours the lines and finds their syntax errors.
        /// </summary>
        public SyntaxParser Lexer
        {
            get => lexer;
            set
            {
                if (lexer == value)
                    return;

                lexer?.RemoveNotifier(this);
                lexer = value;
                if (lexer != null)
                {
                    lexer.Prepare(FileName, lines, null, false);
                    lexer.AddNotifier(this);
                }

                Reparse();
            }
        }

        /// <summary>
        /// Gets or sets the caret position (X is the char, Y the line).
        /// </summary>
        public Point Position
        {
            get => position;
            set
            {
                value = Clamp(value);
                if (position == value)
                    return;

                position = value;
                Notify(NotifyState.PositionChanged);
            }
        }

        /// <inheritdoc/>
        public NotifyState State { get; private set; }

        /// <summary>
        /// Gets a value indicating whether lines have changed since the text was set or saved.
        /// </summary>
        public bool Modified => lineStates.Contains(LineUnsaved);

        /// <inheritdoc/>
        public IEnumerable<IBookMark> BookMarks => bookMarks;

        /// <inheritdoc/>
        public IEnumerable<ModifiedLineRegion> ModifiedLineRegions
        {
            get
            {
                for (int i = 0; i < lineStates.Count; i++)
                {
                    if (lineStates[i] == LineUnchanged)
                        continue;

                    int start = i;
                    while (i + 1 < lineStates.Count && lineStates[i + 1] == lineStates[start])
                        i++;
                    yield return new ModifiedLineRegion(start, i - start + 1, lineStates[start] == LineSaved);
                }
            }
        }

        /// <inheritdoc/>
        public IEnumerable<ISyntaxError> SyntaxErrors => syntaxErrors;

        /// <summary>
        /// Gets the ranges found by the last search.
        /// </summary>
        public IList<IRange> SearchResults { get; } = new List<IRange>();

        /// <summary>
        /// Gets the lines highlighted with line styles (<see cref="IBookMark.Index"/> is the style).
        /// </summary>
        public IList<IBookMark> LineStyles { get; } = new List<IBookMark>();

        /// <summary>
        /// Gets the outlining ranges last sent by the parser.
        /// </summary>
        public IList<IRange> OutlineRanges { get; private set; } = new List<IRange>();

        IEnumerable<IRange> ITextSource.SearchResults => SearchResults;

        IEnumerable<IBookMark> ITextSource.LineStyles => LineStyles;

        /// <inheritdoc/>
        public void AddNotifier(INotifier notifier) => notifyHandler += notifier.Notification;

        /// <inheritdoc/>
        public void RemoveNotifier(INotifier notifier) => notifyHandler -= notifier.Notification;

        /// <summary>
        /// Tells the notifiers of a change.
        /// </summary>
        public void Notify(NotifyState state)
        {
            State = state;
            notifyHandler?.Invoke(this, new NotifyEventArgs(state, 0, lines.Count - 1, true));
        }

        /// <summary>
        /// Gets the text between two positions.
        /// </summary>
        public string GetText(Point start, Point end)
        {
            start = Clamp(start);
            end = Clamp(end);
            if (start.Y == end.Y)
                return lines[start.Y].Substring(start.X, Math.Max(end.X - start.X, 0));

            var middle = lines.Skip(start.Y + 1).Take(end.Y - start.Y - 1);
            return string.Join("\n", new[] { lines[start.Y].Substring(start.X) }.Concat(middle)
                .Concat(new[] { lines[end.Y].Substring(0, end.X) }));
        }

        /// <summary>
        /// Replaces the text between two positions; the change can be undone.
        /// </summary>
        /// <returns>The position after the new text.</returns>
        public Point Replace(Point start, Point end, string text)
        {
            redoList.Clear();
            var result = ReplaceCore(start, end, text, undoList);
            AfterEdit(NotifyState.Edit);
            return result;
        }

        /// <summary>
        /// Inserts text at the caret and moves the caret after it.
        /// </summary>
        public void InsertText(string text)
        {
            Position = Replace(position, position, text);
        }

        /// <summary>
        /// Deletes the char before the caret, joining the line to the one above at its start.
        /// </summary>
        public void DeleteLeft()
        {
            if (position.X > 0 || position.Y > 0)
            {
                var start = position.X > 0 ? new Point(position.X - 1, position.Y)
                    : new Point(lines[position.Y - 1].Length, position.Y - 1);
                Replace(start, position, string.Empty);
                Position = start;
            }
        }

        /// <summary>
        /// Deletes the char after the caret, joining the next line at the line's end.
        /// </summary>
        public void DeleteRight()
        {
            var end = position.X < lines[position.Y].Length ? new Point(position.X + 1, position.Y)
                : new Point(0, position.Y + 1);
            if (end.Y < lines.Count)
                Replace(position, end, string.Empty);
        }

        /// <summary>
        /// Undoes the last change.
        /// </summary>
        public bool Undo() => UndoCore(undoList, redoList);

        /// <summary>
        /// Redoes the last undone change.
        /// </summary>
        public bool Redo() => UndoCore(redoList, undoList);

        /// <summary>
        /// Sets a bookmark on the line, or clears the one there.
        /// </summary>
        public void ToggleBookMark(int line, int index)
        {
            var bookMark = bookMarks.FirstOrDefault(x => x.Line == line);
            if (bookMark != null)
                bookMarks.Remove(bookMark);
            else
                bookMarks.Add(bookMark = new BookMark(Clamp(new Point(0, line)).Y, 0, index));

            BookMarkChanged?.Invoke(this, new BookMarkChangedEventArgs(bookMark, bookMark.Position));
            Notify(NotifyState.BookMarkChanged);
        }

        /// <summary>
        /// Loads the text from the file.
        /// </summary>
        public void LoadFile(string fileName)
        {
            FileName = fileName;
            Text = File.ReadAllText(fileName);
            lexer?.Prepare(FileName, lines, null, false, PrepareReason.Load);
        }

        /// <summary>
        /// Saves the text to the file; its changed lines become saved ones.
        /// </summary>
        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, Text);
            FileName = fileName;
            lexer?.Prepare(FileName, lines, null, false, PrepareReason.Save);
            lineStates = lineStates.Select(x => x == LineUnsaved ? LineSaved : x).ToList();
            Notify(NotifyState.ModifiedChanged);
        }

        /// <summary>
        /// Receives the notifications of <see cref="Lexer"/>: parse results, outlining and text changes.
        /// </summary>
        public void Notification(object sender, EventArgs e)
        {
            switch (e)
            {
                case SyntaxParserEventArgs _:
                    syntaxErrors.Clear();
                    lexer?.GetSyntaxErrors(syntaxErrors);
                    Notify(NotifyState.TextParsed);
                    // The editor always asks for outlining; the parser's options decide what it gives (a language server takes the edits here).
                    lexer?.Outline();
                    break;
                case OutliningEventArgs outlining:
                    // A range that starts where a collapsed one started stays collapsed.
                    var collapsed = new HashSet<Point>(OutlineRanges.OfType<IOutlineRange>().Where(x => !x.Visible).Select(x => x.StartPoint));
                    foreach (var range in outlining.Ranges.OfType<IOutlineRange>().Where(x => collapsed.Contains(x.StartPoint)))
                        range.Visible = false;
                    OutlineRanges = outlining.Ranges;
                    Notify(NotifyState.TextParsed);
                    break;
                case CodeCompletionArgs _:
                    // An answer to code completion goes on to the editor.
                    notifyHandler?.Invoke(this, e);
                    break;
                case TextChangesEventArgs changes:
                    redoList.Clear();
                    foreach (var change in changes.Changes)
                        ReplaceCore(change.Start, change.End, change.Text, undoList);
                    AfterEdit(NotifyState.Edit);
                    break;
            }
        }

        private static string Normalize(string text) => (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');

        private Point Clamp(Point point)
        {
            int y = Math.Max(0, Math.Min(point.Y, lines.Count - 1));
            return new Point(Math.Max(0, Math.Min(point.X, lines[y].Length)), y);
        }

        private Point ReplaceCore(Point start, Point end, string text, TextUndoList record)
        {
            start = Clamp(start);
            end = Clamp(end);
            text = Normalize(text);
            var removed = GetText(start, end);
            var states = lineStates.ToArray();
            if (lexer != null && lexer.SupportsTextChanges())
                lexer.OnTextChanged(new TextChange(GetOffset(start), removed.Replace("\n", Environment.NewLine).Length,
                    text.Replace("\n", Environment.NewLine)));
            var parts = (lines[start.Y].Substring(0, start.X) + text + lines[end.Y].Substring(end.X)).Split('\n');
            int oldCount = end.Y - start.Y + 1;
            lines.RemoveRange(start.Y, oldCount);
            lines.InsertRange(start.Y, parts);
            lineStates.RemoveRange(start.Y, oldCount);
            lineStates.InsertRange(start.Y, Enumerable.Repeat(LineUnsaved, parts.Length));

            foreach (var bookMark in bookMarks)
            {
                if (bookMark.Line > end.Y)
                    bookMark.Position = new Point(bookMark.Pos, bookMark.Line + parts.Length - oldCount);
                else if (bookMark.Line > start.Y + parts.Length - 1)
                    bookMark.Position = new Point(bookMark.Pos, start.Y + parts.Length - 1);
            }

            var newEnd = parts.Length == 1 ? new Point(start.X + text.Length, start.Y)
                : new Point(text.Length - text.LastIndexOf('\n') - 1, start.Y + parts.Length - 1);
            record.Add(new Syntax.TextUndo(start, newEnd, removed, states));
            return newEnd;
        }

        private int GetOffset(Point point)
        {
            return lines.Take(point.Y).Sum(x => x.Length + Environment.NewLine.Length) + point.X;
        }

        private bool UndoCore(TextUndoList from, TextUndoList to)
        {
            if (from.Count == 0)
                return false;

            var change = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            position = ReplaceCore(change.Start, change.End, change.Text, to);
            lineStates = ((int[])change.Data).ToList();
            TextUndo?.Invoke(this, new TextUndoEventArgs(new Common.Range(change.Start, change.End), change.Start.Y, change.Data));
            AfterEdit(NotifyState.Undo | NotifyState.PositionChanged);
            return true;
        }

        private void AfterEdit(NotifyState state)
        {
            Reparse();
            Notify(state | NotifyState.Modified | NotifyState.ModifiedChanged | NotifyState.CountChanged);
        }

        /// <summary>
        /// A change sent to parsers that follow the text change by change: Len chars from Start of
        /// <see cref="StringList.Text"/> are replaced by Text.
        /// </summary>
        private class TextChange : ITextUndo
        {
            public TextChange(int start, int len, string text)
            {
                Start = start;
                Len = len;
                Text = text;
            }

            public int Start { get; }

            public int Len { get; }

            public string Text { get; }
        }

        private void Reparse()
        {
            if (lexer != null)
            {
                // A parser that works on its own copy of the text (a thread, a language server) drops what it was doing and takes the new text.
                lexer.StopParsing();
                lexer.ReparseText();
            }
            else
            {
                syntaxErrors.Clear();
                Notify(NotifyState.TextParsed);
            }
        }
    }
}
