using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Syntax;

namespace Veldevik.Editor
{
    /// <summary>
    /// The editor control: shows the lines of its <see cref="Source"/> coloured by the source's parser,
    /// with a gutter (line numbers, marks of changed lines), the caret, a selection and a vertical scroll bar
    /// with <see cref="ScrollBarAnnotations"/>. Keys run the actions of its <see cref="KeyList"/>.
    /// </summary>
    [DesignerCategory("Code")]
    public partial class SyntaxEdit : UnifiedControl, ISyntaxEdit, INotifier
    {
        private readonly EditScrollBar vScrollBar;
        private TextSource.TextSource source;
        private Point? selectionAnchor;
        private int charWidth;
        private int keyState;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxEdit"/> class.
        /// </summary>
        public SyntaxEdit()
        {
            Font = new Font(FontFamily.GenericMonospace, 10f);
            BackColor = SystemColors.Window;
            ForeColor = SystemColors.WindowText;
            Cursor = Cursors.IBeam;
            TabStop = true;
            vScrollBar = new EditScrollBar { Dock = DockStyle.Right };
            vScrollBar.ValueChanged += (s, e) => Invalidate();
            Controls.Add(vScrollBar);
            Scrolling = new Scrolling(this, vScrollBar);
            Gutter = new Gutter(this);
            DisplayLines = new DisplayLines(this);
            KeyList = KeyListCore.UseOptimizedKeyList ? new KeyListOptimized(this) : (KeyListCore)new KeyList(this);
            DefaultMenu = CreateDefaultMenu();
            Source = new TextSource.TextSource();
            ScrollBarAnnotations = new ScrollBarAnnotations();
            ScrollBarAnnotations.Initialize(this);
            InstanceCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs at the end of the constructor of every editor.
        /// </summary>
        public static event EventHandler InstanceCreated;

        /// <inheritdoc/>
        public event EventHandler<SourceChangedEventArgs> SourceChanged;

        /// <summary>
        /// Gets or sets the text source shown; a null value gives a new empty one.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextSource.TextSource Source
        {
            get => source;
            set
            {
                value ??= new TextSource.TextSource();
                if (source == value)
                    return;

                var old = source;
                old?.RemoveNotifier(this);
                source = value;
                source.AddNotifier(this);
                selectionAnchor = null;
                SourceChanged?.Invoke(this, new SourceChangedEventArgs(old, source));
                UpdateScrollBar();
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the whole text of <see cref="Source"/>.
        /// </summary>
        public override string Text
        {
            get => source.Text;
            set
            {
                selectionAnchor = null;
                source.Text = value;
            }
        }

        /// <summary>
        /// Gets the scrolling settings and scroll bars.
        /// </summary>
        public Scrolling Scrolling { get; }

        /// <summary>
        /// Gets the gutter.
        /// </summary>
        public Gutter Gutter { get; }

        /// <summary>
        /// Gets the lines as displayed: the lines of collapsed outlining ranges are hidden.
        /// </summary>
        public DisplayLines DisplayLines { get; }

        /// <summary>
        /// Gets the key bindings whose actions the keys run.
        /// </summary>
        public KeyListCore KeyList { get; }

        /// <summary>
        /// Gets or sets a value indicating whether typed chars replace the chars after the caret.
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// Gets or sets the count of spaces a tab stands for.
        /// </summary>
        public int TabSize { get; set; } = 4;

        /// <summary>
        /// Gets or sets a value indicating whether the tab key and formatting indent with spaces.
        /// </summary>
        public bool UseSpaces { get; set; }

        /// <inheritdoc/>
        public bool MacroRecording { get; set; }

        /// <summary>
        /// Gets the keys and chars recorded by the last macro recording.
        /// </summary>
        public IList<MacroKeyData> Macro { get; } = new List<MacroKeyData>();

        /// <inheritdoc/>
        public IList<LineStyle> LineStyles { get; } = new List<LineStyle>();

        /// <summary>
        /// Gets or sets the colors of syntax errors; null gives the defaults.
        /// </summary>
        public SyntaxPaint SyntaxPaint { get; set; } = new SyntaxPaint();

        /// <summary>
        /// Gets the annotations painted over the vertical scroll bar.
        /// </summary>
        public ScrollBarAnnotations ScrollBarAnnotations { get; }

        /// <summary>
        /// Gets the default context menu: cut, copy, paste and select all.
        /// </summary>
        public ContextMenuStrip DefaultMenu { get; }

        /// <inheritdoc/>
        public int LinesInHeight => Math.Max(1, ClientSize.Height / LineHeight);

        /// <summary>
        /// Gets or sets the caret position (X is the char, Y the line).
        /// </summary>
        public Point Position
        {
            get => source.Position;
            set => source.Position = value;
        }

        /// <summary>
        /// Gets the selected text.
        /// </summary>
        public string SelectedText
        {
            get
            {
                var (start, end) = GetSelection();
                if (SelectionType == SelectionType.Block && start != end)
                {
                    return string.Join(Environment.NewLine, Enumerable.Range(start.Y, end.Y - start.Y + 1)
                        .Select(i => source.GetText(new Point(start.X, i), new Point(end.X, i))));
                }

                return source.GetText(start, end).Replace("\n", Environment.NewLine);
            }
        }

        /// <summary>
        /// Gets or sets the kind of the selection.
        /// </summary>
        public SelectionType SelectionType { get; private set; }

        /// <summary>
        /// Gets the end of the selection that stays when the caret moves (the caret when nothing is selected).
        /// </summary>
        public Point SelectionAnchor => selectionAnchor ?? Position;

        /// <summary>
        /// Gets a value indicating whether text is selected.
        /// </summary>
        public bool HasSelection => SelectionAnchor != Position;

        /// <summary>
        /// Gets the first position of the selection (the top left corner of a block).
        /// </summary>
        public Point SelectionStart => GetSelection().Start;

        /// <summary>
        /// Gets the last position of the selection (the bottom right corner of a block).
        /// </summary>
        public Point SelectionEnd => GetSelection().End;

        /// <summary>
        /// Gets or sets the first display line shown.
        /// </summary>
        public int TopLine
        {
            get => vScrollBar.Value;
            set => vScrollBar.Value = value;
        }

        /// <summary>
        /// Gets the width of the gutter in pixels.
        /// </summary>
        public int GutterWidth => ((Gutter.Options & GutterOptions.PaintLineNumbers) != 0
            ? (source.Lines.Count.ToString().Length * CharWidth) + 6 : 0) + 6;

        TextSource.ITextSource ISyntaxEdit.Source => Source;

        private int LineHeight => Font.Height;

        private int CharWidth
        {
            get
            {
                if (charWidth == 0)
                    charWidth = Math.Max(1, TextRenderer.MeasureText("MMMMMMMMMM", Font, Size.Empty, TextFormatFlags.NoPadding).Width / 10);
                return charWidth;
            }
        }

        /// <summary>
        /// Selects the whole text.
        /// </summary>
        public void SelectAll()
        {
            selectionAnchor = Point.Empty;
            Position = new Point(int.MaxValue, int.MaxValue);
            Invalidate();
        }

        /// <summary>
        /// Copies the selected text to the clipboard.
        /// </summary>
        public void Copy()
        {
            if (SelectedText.Length > 0)
                Clipboard.SetText(SelectedText);
        }

        /// <summary>
        /// Moves the selected text to the clipboard.
        /// </summary>
        public void Cut()
        {
            Copy();
            DeleteSelection();
        }

        /// <summary>
        /// Replaces the selection with the text of the clipboard.
        /// </summary>
        public void Paste()
        {
            if (Clipboard.ContainsText())
                InsertText(Clipboard.GetText());
        }

        /// <summary>
        /// Replaces the selection, or inserts at the caret, the text.
        /// </summary>
        public void InsertText(string text)
        {
            DeleteSelection();
            source.InsertText(text);
        }

        /// <summary>
        /// Undoes the last change.
        /// </summary>
        public bool Undo()
        {
            selectionAnchor = null;
            return source.Undo();
        }

        /// <summary>
        /// Redoes the last undone change.
        /// </summary>
        public bool Redo()
        {
            selectionAnchor = null;
            return source.Redo();
        }

        /// <summary>
        /// Selects the text from the anchor to the position, where the caret goes.
        /// </summary>
        public void Select(Point anchor, Point position, SelectionType type = SelectionType.Stream)
        {
            MoveCaret(anchor, false);
            MoveCaret(position, true, type);
        }

        /// <summary>
        /// Moves the caret, extending the selection from where the caret was, or clearing it.
        /// </summary>
        public void MoveCaret(Point position, bool select, SelectionType type = SelectionType.Stream)
        {
            if (select)
            {
                selectionAnchor ??= Position;
                SelectionType = type;
            }
            else
                selectionAnchor = null;
            Position = position;
            Invalidate();
        }

        /// <summary>
        /// Deletes the selected text.
        /// </summary>
        /// <returns>true if text was selected.</returns>
        public bool DeleteSelection()
        {
            var (start, end) = GetSelection();
            selectionAnchor = null;
            if (start == end)
                return false;

            if (SelectionType == SelectionType.Block)
            {
                for (int i = end.Y; i >= start.Y; i--)
                    source.Replace(new Point(start.X, i), new Point(end.X, i), string.Empty);
            }
            else
                source.Replace(start, end, string.Empty);
            Position = start;
            return true;
        }

        /// <inheritdoc/>
        public void RecordKeyData(MacroKeyData data)
        {
            var handlers = KeyList.Handlers;
            if (data.Action != handlers.ToggleMacroRecording && data.Action != handlers.PlayBackMacro)
                Macro.Add(data);
        }

        /// <summary>
        /// Shows the outlining ranges as they are now collapsed: the caret leaves hidden lines.
        /// </summary>
        public void UpdateOutlining()
        {
            int line = Position.Y;
            while (DisplayLines.IsHidden(line))
                line--;
            if (line != Position.Y)
                MoveCaret(new Point(Source.Lines[line].Length, line), false);
            UpdateScrollBar();
            ScrollToCaret();
            Invalidate();
        }

        /// <summary>
        /// Converts a point of the client area to a text position.
        /// </summary>
        public Point PointToPosition(Point point)
        {
            int line = DisplayLines.DisplayToLine(Math.Min(TopLine + Math.Max(0, point.Y / LineHeight), DisplayLines.Count - 1));
            int column = Math.Max(0, (point.X - GutterWidth + (CharWidth / 2)) / CharWidth), index = 0;

            // The caret goes before the first char whose middle is past the column.
            while (CharToColumn(source.Lines[line], index) + CharToColumn(source.Lines[line], index + 1) <= 2 * column)
                index++;
            return new Point(index, line);
        }

        /// <summary>
        /// Receives the notifications of <see cref="Source"/>.
        /// </summary>
        public void Notification(object sender, EventArgs e)
        {
            // Parsers that work in a thread notify from it.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(() => Notification(sender, e)));
                return;
            }

            if (e is CodeCompletionArgs args)
            {
                ShowCodeCompletion(args);
                return;
            }

            UpdateScrollBar();
            if ((source.State & TextSource.NotifyState.PositionChanged) != 0)
                ScrollToCaret();
            Invalidate();
        }

        /// <inheritdoc/>
        protected override void OnPaint(Rectangle bounds, Graphics graphics)
        {
            var client = ClientRectangle;
            var gutterWidth = GutterWidth;
            using (var back = new SolidBrush(BackColor))
                graphics.FillRectangle(back, client);
            graphics.FillRectangle(SystemBrushes.Control, 0, 0, gutterWidth, client.Height);

            var lines = source.Lines;
            var lineStates = new Dictionary<int, Color>();
            foreach (var region in source.ModifiedLineRegions)
            {
                for (int i = region.StartLineIndex; i < region.StartLineIndex + region.LineCount; i++)
                    lineStates[i] = region.Saved ? Gutter.LineModificatorSavedColor : Gutter.LineModificatorChangedColor;
            }

            var lexer = source.Lexer;
            int state = 0;
            StringItemInfo[] colors = null;
            var (selStart, selEnd) = GetSelection();
            var top = DisplayLines.DisplayToLine(TopLine);

            // Parsers (Roslyn, TextMate) expect an array as long as the line and leave the chars they don't colour as they are.
            int Parse(int line)
            {
                colors = new StringItemInfo[lines[line].Length];
                return lexer.ParseText(state, line, lines[line], ref colors);
            }

            for (int i = 0; lexer != null && i < top && i < lines.Count; i++)
                state = Parse(i);
            for (int i = top, row; i < lines.Count && (row = DisplayLines.LineToDisplay(i) - TopLine) <= LinesInHeight; i++)
            {
                if (lexer != null)
                    state = Parse(i);
                if (DisplayLines.IsHidden(i))
                    continue;

                int y = row * LineHeight;
                if (lineStates.TryGetValue(i, out var markColor))
                {
                    using (var brush = new SolidBrush(markColor))
                        graphics.FillRectangle(brush, gutterWidth - 5, y, 3, LineHeight);
                }

                if ((Gutter.Options & GutterOptions.PaintLineNumbers) != 0)
                    TextRenderer.DrawText(graphics, (i + 1).ToString(), Font, new Rectangle(0, y, gutterWidth - 8, LineHeight),
                        SystemColors.GrayText, TextFormatFlags.Right | TextFormatFlags.NoPadding);

                if (i >= selStart.Y && i <= selEnd.Y && selStart != selEnd)
                {
                    bool block = SelectionType == SelectionType.Block;
                    int from = CharToColumn(lines[i], block || i == selStart.Y ? selStart.X : 0);
                    int to = CharToColumn(lines[i], block || i == selEnd.Y ? selEnd.X : lines[i].Length + 1);
                    graphics.FillRectangle(SystemBrushes.Highlight, gutterWidth + (from * CharWidth), y, (to - from) * CharWidth, LineHeight);
                }

                DrawLine(graphics, lines[i], lexer != null ? colors : null, gutterWidth, y);
                var collapsed = DisplayLines.GetCollapsedRange(i);
                if (collapsed != null)
                {
                    var box = new Rectangle(gutterWidth + (CharToColumn(lines[i], lines[i].Length + 1) * CharWidth), y, (collapsed.OutlineText.Length * CharWidth) + 2, LineHeight - 1);
                    graphics.DrawRectangle(SystemPens.GrayText, box);
                    TextRenderer.DrawText(graphics, collapsed.OutlineText, Font, new Point(box.X + 1, y), SystemColors.GrayText, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
                }
            }

            if (Focused && DisplayLines.LineToDisplay(Position.Y) >= TopLine)
            {
                int x = gutterWidth + (CharToColumn(lines[Position.Y], Position.X) * CharWidth);
                int y = (DisplayLines.LineToDisplay(Position.Y) - TopLine) * LineHeight;
                graphics.DrawLine(SystemPens.WindowText, x, y, x, y + LineHeight - 1);
            }
        }

        /// <inheritdoc/>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                case Keys.Tab:
                case Keys.Escape:
                case Keys.Enter:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
                return;

            // A key that no binding of a chord's second state takes ends the chord.
            int state = keyState;
            if (KeyList.ExecuteKey(e.KeyData, ref keyState))
                e.SuppressKeyPress = true;
            else if (state != 0)
            {
                keyState = 0;
                e.SuppressKeyPress = true;
            }
        }

        /// <inheritdoc/>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled && (e.KeyChar >= ' ' || e.KeyChar == '\t'))
            {
                if (MacroRecording)
                    RecordKeyData(new MacroKeyData(Keys.None, null, InsertChar, e.KeyChar, 0, 0));
                if (codeCompletionBox?.Visible != true || IsWordChar(e.KeyChar) || !AcceptCodeCompletion(e.KeyChar))
                    InsertChar(e.KeyChar);
                e.Handled = true;
                CodeCompletionCharTyped(e.KeyChar);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left)
                MoveCaret(PointToPosition(e.Location), (ModifierKeys & Keys.Shift) != 0);
        }

        /// <inheritdoc/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = e.X < GutterWidth ? CustomCursors.LeftArrow : Cursors.IBeam;
            if (e.Button == MouseButtons.Left)
                MoveCaret(PointToPosition(e.Location), true);
        }

        /// <inheritdoc/>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            vScrollBar.Value -= e.Delta / 40;
        }

        /// <inheritdoc/>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar();
        }

        /// <inheritdoc/>
        protected override void OnFontChanged(EventArgs e)
        {
            charWidth = 0;
            base.OnFontChanged(e);
        }

        /// <inheritdoc/>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        /// <inheritdoc/>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ScrollBarAnnotations?.Dispose();
                source?.RemoveNotifier(this);
                DefaultMenu?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void DrawLine(Graphics graphics, string text, StringItemInfo[] colors, int left, int y)
        {
            var styles = source.Lexer?.Scheme?.Styles;
            for (int start = 0, end; start < text.Length; start = end)
            {
                end = start + 1;
                while (end < text.Length && text[start] != '\t' && text[end] != '\t' && (colors == null || colors[end].Data == colors[start].Data))
                    end++;

                var color = ForeColor;
                int style = colors != null ? colors[start].Data - 1 : -1;
                if (styles != null && style >= 0 && style < styles.Count && !styles[style].ForeColor.IsEmpty)
                    color = styles[style].ForeColor;
                TextRenderer.DrawText(graphics, text.Substring(start, end - start).Replace('\t', ' '), Font,
                    new Point(left + (CharToColumn(text, start) * CharWidth), y), color, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
            }
        }

        /// <summary>
        /// Gets the column at which the char of the line with the index is shown: a tab reaches the next multiple of
        /// <see cref="TabSize"/>, every other char and every index past the end of the line takes one column.
        /// </summary>
        private int CharToColumn(string line, int index)
        {
            int column = 0;
            for (int i = 0; i < index; i++)
                column = i < line.Length && line[i] == '\t' ? ((column / TabSize) + 1) * TabSize : column + 1;
            return column;
        }

        private (Point Start, Point End) GetSelection()
        {
            var anchor = selectionAnchor ?? Position;
            var pos = Position;
            if (SelectionType == SelectionType.Block && selectionAnchor != null)
                return (new Point(Math.Min(anchor.X, pos.X), Math.Min(anchor.Y, pos.Y)), new Point(Math.Max(anchor.X, pos.X), Math.Max(anchor.Y, pos.Y)));
            return ComparePositions(anchor, pos) <= 0 ? (anchor, pos) : (pos, anchor);
        }

        private void InsertChar(object ch)
        {
            if (Overwrite && !HasSelection && Position.X < source.Lines[Position.Y].Length)
                Select(Position, new Point(Position.X + 1, Position.Y));
            InsertText(ch.ToString());

            // A char of the parser's SmartFormatChars formats what it ends (e.g. '}' re-indents its line).
            var pos = Position;
            var operations = new TextUndoList();
            if (source.Lexer?.SmartFormatChars?.Contains((char)ch) == true && source.Lexer.SmartFormat(ref pos, UseSpaces, TabSize, operations, ch.ToString()) && operations.Count > 0)
            {
                ApplyTextChanges(operations);
                Position = pos;
            }
        }

        /// <summary>
        /// Makes a parser's text changes, which do not overlap, as one change from the first to the last, so that one undo takes them back.
        /// </summary>
        internal void ApplyTextChanges(TextUndoList operations)
        {
            var first = operations.Select(x => x.Start).OrderBy(x => x.Y).ThenBy(x => x.X).First();
            var last = operations.Select(x => x.End).OrderBy(x => x.Y).ThenBy(x => x.X).Last();
            int Offset(Point point) => source.Lines.Skip(first.Y).Take(point.Y - first.Y).Sum(x => x.Length + 1) + point.X - first.X;
            var text = source.GetText(first, last);
            foreach (var operation in operations.OrderByDescending(x => Offset(x.Start)))
                text = text.Remove(Offset(operation.Start), Offset(operation.End) - Offset(operation.Start)).Insert(Offset(operation.Start), operation.Text.Replace("\r\n", "\n"));
            source.Replace(first, last, text);
        }

        private void ScrollToCaret()
        {
            int line = DisplayLines.LineToDisplay(Position.Y);
            if (line < TopLine)
                vScrollBar.Value = line;
            else if (line >= TopLine + LinesInHeight)
                vScrollBar.Value = line - LinesInHeight + 1;
        }

        private void UpdateScrollBar()
        {
            vScrollBar.SetRange(DisplayLines.Count, LinesInHeight);
        }

        private ContextMenuStrip CreateDefaultMenu()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Cu&t", null, (s, e) => Cut());
            menu.Items.Add("&Copy", null, (s, e) => Copy());
            menu.Items.Add("&Paste", null, (s, e) => Paste());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Select &All", null, (s, e) => SelectAll());
            return menu;
        }
    }
}
