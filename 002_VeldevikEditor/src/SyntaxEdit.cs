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
    /// with <see cref="ScrollBarAnnotations"/>.
    /// </summary>
    [DesignerCategory("Code")]
    public class SyntaxEdit : UnifiedControl, ISyntaxEdit, INotifier
    {
        private readonly EditScrollBar vScrollBar;
        private TextSource.TextSource source;
        private Point? selectionAnchor;
        private int charWidth;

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
            set => source.Text = value;
        }

        /// <summary>
        /// Gets the scrolling settings and scroll bars.
        /// </summary>
        public Scrolling Scrolling { get; }

        /// <summary>
        /// Gets the gutter.
        /// </summary>
        public Gutter Gutter { get; }

        /// <inheritdoc/>
        public IDisplayLines DisplayLines { get; }

        /// <inheritdoc/>
        public IList<ILineStyle> LineStyles { get; } = new List<ILineStyle>();

        /// <summary>
        /// Gets or sets the colors of syntax errors; null gives the defaults.
        /// </summary>
        public ISyntaxPaint SyntaxPaint { get; set; }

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
                return source.GetText(start, end).Replace("\n", Environment.NewLine);
            }
        }

        /// <summary>
        /// Gets the first line shown.
        /// </summary>
        public int TopLine => vScrollBar.Value;

        /// <summary>
        /// Gets the width of the gutter in pixels.
        /// </summary>
        public int GutterWidth => ((Gutter.Options & GutterOptions.PaintLineNumbers) != 0
            ? (source.Lines.Count.ToString().Length * CharWidth) + 6 : 0) + 6;

        IScrolling ISyntaxEdit.Scrolling => Scrolling;

        IGutter ISyntaxEdit.Gutter => Gutter;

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
        public bool Undo() => source.Undo();

        /// <summary>
        /// Redoes the last undone change.
        /// </summary>
        public bool Redo() => source.Redo();

        /// <summary>
        /// Converts a point of the client area to a text position.
        /// </summary>
        public Point PointToPosition(Point point)
        {
            return new Point(Math.Max(0, (point.X - GutterWidth + (CharWidth / 2)) / CharWidth),
                TopLine + Math.Max(0, point.Y / LineHeight));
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
            for (int i = 0; lexer != null && i < TopLine && i < lines.Count; i++)
                state = lexer.ParseText(state, i, lines[i], ref colors);

            var (selStart, selEnd) = GetSelection();
            for (int i = TopLine; i < lines.Count && i <= TopLine + LinesInHeight; i++)
            {
                int y = (i - TopLine) * LineHeight;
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
                    int from = i == selStart.Y ? selStart.X : 0;
                    int to = i == selEnd.Y ? selEnd.X : lines[i].Length + 1;
                    graphics.FillRectangle(SystemBrushes.Highlight, gutterWidth + (from * CharWidth), y, (to - from) * CharWidth, LineHeight);
                }

                if (lexer != null)
                    state = lexer.ParseText(state, i, lines[i], ref colors);
                DrawLine(graphics, lines[i], lexer != null ? colors : null, gutterWidth, y);
            }

            if (Focused && Position.Y >= TopLine)
            {
                int x = gutterWidth + (Position.X * CharWidth);
                int y = (Position.Y - TopLine) * LineHeight;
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
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;

            var pos = Position;
            var lines = source.Lines;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    pos = pos.X > 0 ? new Point(pos.X - 1, pos.Y) : pos.Y > 0 ? new Point(lines[pos.Y - 1].Length, pos.Y - 1) : pos;
                    break;
                case Keys.Right:
                    pos = pos.X < lines[pos.Y].Length ? new Point(pos.X + 1, pos.Y) : pos.Y < lines.Count - 1 ? new Point(0, pos.Y + 1) : pos;
                    break;
                case Keys.Up:
                    pos = new Point(pos.X, pos.Y - 1);
                    break;
                case Keys.Down:
                    pos = new Point(pos.X, pos.Y + 1);
                    break;
                case Keys.PageUp:
                    pos = new Point(pos.X, pos.Y - LinesInHeight);
                    break;
                case Keys.PageDown:
                    pos = new Point(pos.X, pos.Y + LinesInHeight);
                    break;
                case Keys.Home:
                    pos = e.Control ? Point.Empty : new Point(0, pos.Y);
                    break;
                case Keys.End:
                    pos = e.Control ? new Point(int.MaxValue, int.MaxValue) : new Point(int.MaxValue, pos.Y);
                    break;
                case Keys.Back:
                    if (!DeleteSelection())
                        source.DeleteLeft();
                    e.Handled = true;
                    return;
                case Keys.Delete:
                    if (!DeleteSelection())
                        source.DeleteRight();
                    e.Handled = true;
                    return;
                case Keys.Enter:
                    InsertText("\n");
                    e.Handled = true;
                    return;
                default:
                    return;
            }

            MoveCaret(pos, e.Shift);
            e.Handled = true;
        }

        /// <inheritdoc/>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled && (e.KeyChar >= ' ' || e.KeyChar == '\t'))
            {
                InsertText(e.KeyChar.ToString());
                e.Handled = true;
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
                while (end < text.Length && (colors == null || colors[end].Data == colors[start].Data))
                    end++;

                var color = ForeColor;
                int style = colors != null ? colors[start].Data - 1 : -1;
                if (styles != null && style >= 0 && style < styles.Count && !styles[style].ForeColor.IsEmpty)
                    color = styles[style].ForeColor;
                TextRenderer.DrawText(graphics, text.Substring(start, end - start).Replace('\t', ' '), Font,
                    new Point(left + (start * CharWidth), y), color, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
            }
        }

        private (Point Start, Point End) GetSelection()
        {
            var anchor = selectionAnchor ?? Position;
            var pos = Position;
            return anchor.Y < pos.Y || (anchor.Y == pos.Y && anchor.X <= pos.X) ? (anchor, pos) : (pos, anchor);
        }

        private bool DeleteSelection()
        {
            var (start, end) = GetSelection();
            selectionAnchor = null;
            if (start == end)
                return false;

            source.Replace(start, end, string.Empty);
            Position = start;
            return true;
        }

        private void MoveCaret(Point position, bool select)
        {
            if (select)
                selectionAnchor ??= Position;
            else
                selectionAnchor = null;
            Position = position;
            Invalidate();
        }

        private void ScrollToCaret()
        {
            if (Position.Y < TopLine)
                vScrollBar.Value = Position.Y;
            else if (Position.Y >= TopLine + LinesInHeight)
                vScrollBar.Value = Position.Y - LinesInHeight + 1;
        }

        private void UpdateScrollBar()
        {
            vScrollBar.SetRange(source.Lines.Count, LinesInHeight);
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
