using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Editor.Dialogs;

namespace Veldevik.Editor
{
    /// <summary>
    /// Search of the editor: find next and previous, replace, incremental search and go to line.
    /// </summary>
    public partial class SyntaxEdit
    {
        private FindReplaceDialog findDialog;
        private GotoLineDialog gotoLineDialog;
        private bool? incrementalSearchUp;
        private Point incrementalSearchStart;
        private bool incrementalSearchHooked;

        /// <summary>
        /// Gets or sets the text that find next, find previous and replace look for.
        /// </summary>
        public string SearchText { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the text that replace puts in place of a match (with $1... when
        /// <see cref="SearchOptions.RegularExpressions"/> is set).
        /// </summary>
        public string ReplaceText { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets how the text is searched.
        /// </summary>
        public SearchOptions SearchOptions { get; set; }

        /// <summary>
        /// Gets a value indicating whether an incremental search runs: typed chars extend <see cref="SearchText"/>.
        /// </summary>
        public bool IncrementalSearch => incrementalSearchUp != null;

        /// <summary>
        /// Selects the next match of <see cref="SearchText"/> (the previous one with <see cref="SearchOptions.SearchUp"/>).
        /// </summary>
        /// <returns>true if a match was found.</returns>
        public bool FindNext() => Find((SearchOptions & SearchOptions.SearchUp) == 0);

        /// <summary>
        /// Selects the previous match of <see cref="SearchText"/> (the next one with <see cref="SearchOptions.SearchUp"/>).
        /// </summary>
        /// <returns>true if a match was found.</returns>
        public bool FindPrevious() => Find((SearchOptions & SearchOptions.SearchUp) != 0);

        /// <summary>
        /// Searches for the selected text, or the word at the caret, forwards or backwards.
        /// </summary>
        /// <returns>true if a match was found.</returns>
        public bool FindSelected(bool forward)
        {
            var (start, end) = GetSelection();
            if (start == end || start.Y != end.Y)
                (start, end) = WordBoundsAt(Position);
            SearchText = source.GetText(start, end);
            return Find(forward);
        }

        /// <summary>
        /// Replaces the selection with <see cref="ReplaceText"/> if it is a match of <see cref="SearchText"/>,
        /// then selects the next match.
        /// </summary>
        /// <returns>true if the selection was replaced.</returns>
        public bool Replace()
        {
            var regex = CreateSearchRegex(SearchText);
            var (start, end) = GetSelection();
            var match = regex != null && start.Y == end.Y ? regex.Match(source.Lines[start.Y], start.X) : null;
            bool replace = match != null && match.Success && match.Length > 0 && match.Index == start.X && match.Length == end.X - start.X;
            if (replace)
            {
                selectionAnchor = null;
                Position = source.Replace(start, end, GetReplacement(match));
            }

            FindNext();
            return replace;
        }

        /// <summary>
        /// Replaces every match of <see cref="SearchText"/> with <see cref="ReplaceText"/>.
        /// </summary>
        /// <returns>The count of replaced matches.</returns>
        public int ReplaceAll()
        {
            var regex = CreateSearchRegex(SearchText);
            if (regex == null)
                return 0;

            int count = 0;
            selectionAnchor = null;
            for (int i = source.Lines.Count - 1; i >= 0; i--)
            {
                foreach (var match in regex.Matches(source.Lines[i]).Cast<Match>().Where(x => x.Length > 0).Reverse())
                {
                    Position = source.Replace(new Point(match.Index, i), new Point(match.Index + match.Length, i), GetReplacement(match));
                    count++;
                }
            }

            source.SearchResults.Clear();
            source.Notify(TextSource.NotifyState.FirstSearchChanged);
            return count;
        }

        /// <summary>
        /// Moves the caret to the start of the line (0 is the first line).
        /// </summary>
        public void GotoLine(int line)
        {
            MoveCaret(new Point(0, line), false);
        }

        /// <summary>
        /// Shows the find dialog, or the find and replace dialog, with the selected text or the word at the caret.
        /// </summary>
        public void ShowFindDialog(bool replace)
        {
            var (start, end) = GetSelection();
            if (start == end)
                (start, end) = WordBoundsAt(Position);
            if (start != end && start.Y == end.Y)
                SearchText = source.GetText(start, end);
            if (findDialog == null || findDialog.IsDisposed)
                findDialog = new FindReplaceDialog(this);
            findDialog.ShowFor(replace);
        }

        /// <summary>
        /// Shows the go to line dialog.
        /// </summary>
        public void ShowGotoLineDialog()
        {
            if (gotoLineDialog == null || gotoLineDialog.IsDisposed)
                gotoLineDialog = new GotoLineDialog(this);
            gotoLineDialog.ShowFor(Position.Y, source.Lines.Count);
        }

        /// <summary>
        /// Starts an incremental search forwards or backwards from the caret; while it runs, typed chars
        /// extend <see cref="SearchText"/> and select its first match, and starting it again selects the next match.
        /// Escape, Enter or a caret move end it.
        /// </summary>
        public void StartIncrementalSearch(bool up)
        {
            if (!incrementalSearchHooked)
            {
                incrementalSearchHooked = true;
                KeyDown += IncrementalSearchKeyDown;
                KeyPress += IncrementalSearchKeyPress;
            }

            var (start, end) = GetSelection();
            if (incrementalSearchUp == null)
            {
                SearchText = string.Empty;
                incrementalSearchStart = Position;
            }
            else if (SearchText.Length > 0 && FindFrom(SearchText, !up, up ? start : end))
                incrementalSearchStart = GetSelection().Start;

            incrementalSearchUp = up;
            Cursor = up ? CustomCursors.ReverseIncrementalSearch : CustomCursors.IncrementalSearch;
        }

        /// <summary>
        /// Ends the incremental search.
        /// </summary>
        public void StopIncrementalSearch()
        {
            incrementalSearchUp = null;
            Cursor = Cursors.IBeam;
        }

        private bool Find(bool forward)
        {
            var (start, end) = GetSelection();
            return FindFrom(SearchText, forward, forward ? end : start);
        }

        // Selects the first match at or after the position, or the last one before it, wrapping around the text;
        // all matches go into the source's SearchResults.
        private bool FindFrom(string text, bool forward, Point from)
        {
            var regex = CreateSearchRegex(text);
            var lines = source.Lines;
            source.SearchResults.Clear();
            for (int i = 0; regex != null && i < lines.Count; i++)
            {
                foreach (var match in regex.Matches(lines[i]).Cast<Match>().Where(x => x.Length > 0))
                    source.SearchResults.Add(new Common.Range(new Point(match.Index, i), new Point(match.Index + match.Length, i)));
            }

            source.Notify(TextSource.NotifyState.FirstSearchChanged);
            var results = source.SearchResults;
            if (results.Count == 0)
                return false;

            var found = forward
                ? results.FirstOrDefault(x => ComparePositions(x.StartPoint, from) >= 0) ?? results[0]
                : results.LastOrDefault(x => ComparePositions(x.StartPoint, from) < 0) ?? results[results.Count - 1];
            Select(found.StartPoint, found.EndPoint);
            return true;
        }

        private Regex CreateSearchRegex(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            var pattern = (SearchOptions & SearchOptions.RegularExpressions) != 0 ? text : Regex.Escape(text);
            if ((SearchOptions & SearchOptions.WholeWord) != 0)
                pattern = @"(?<!\w)(?:" + pattern + @")(?!\w)";
            try
            {
                return new Regex(pattern, (SearchOptions & SearchOptions.MatchCase) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                // An unfinished regular expression finds nothing.
                return null;
            }
        }

        private string GetReplacement(Match match) =>
            (SearchOptions & SearchOptions.RegularExpressions) != 0 ? match.Result(ReplaceText ?? string.Empty) : ReplaceText ?? string.Empty;

        private static int ComparePositions(Point a, Point b) => a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X);

        /// <summary>
        /// Gets the start and end of the word at the position (both at the position when no word char is beside it).
        /// </summary>
        internal (Point Start, Point End) WordBoundsAt(Point position)
        {
            var line = source.Lines[position.Y];
            int start = Math.Min(position.X, line.Length);
            int end = start;
            while (start > 0 && IsWordChar(line[start - 1]))
                start--;
            while (end < line.Length && IsWordChar(line[end]))
                end++;
            return (new Point(start, position.Y), new Point(end, position.Y));
        }

        /// <summary>
        /// Gets a value indicating whether the char is part of a word: a letter, a digit or '_'.
        /// </summary>
        internal static bool IsWordChar(char ch) => char.IsLetterOrDigit(ch) || ch == '_';

        private void IncrementalSearchFind()
        {
            if (SearchText.Length == 0)
                MoveCaret(incrementalSearchStart, false);
            else
                FindFrom(SearchText, incrementalSearchUp != true,
                    incrementalSearchUp == true ? new Point(incrementalSearchStart.X + 1, incrementalSearchStart.Y) : incrementalSearchStart);
        }

        private void IncrementalSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (incrementalSearchUp == null || e.Handled)
                return;

            var key = e.KeyCode;
            if (key == Keys.Back)
            {
                if (SearchText.Length > 0)
                    SearchText = SearchText.Substring(0, SearchText.Length - 1);
                IncrementalSearchFind();
                e.SuppressKeyPress = true;
            }
            else if (key == Keys.Escape || key == Keys.Enter)
            {
                StopIncrementalSearch();
                e.SuppressKeyPress = true;
            }
            else if (key == Keys.ShiftKey || key == Keys.ControlKey || key == Keys.Menu || (key == Keys.I && e.Control && !e.Alt))
                return;
            else if (e.Control || e.Alt || !(key == Keys.Space || (key >= Keys.D0 && key <= Keys.Z)
                || (key >= Keys.NumPad0 && key <= Keys.Divide) || (key >= Keys.Oem1 && key <= Keys.Oem102)))
                StopIncrementalSearch();
        }

        private void IncrementalSearchKeyPress(object sender, KeyPressEventArgs e)
        {
            if (incrementalSearchUp == null || e.Handled || e.KeyChar < ' ')
                return;

            SearchText += e.KeyChar;
            IncrementalSearchFind();
            e.Handled = true;
        }
    }
}
