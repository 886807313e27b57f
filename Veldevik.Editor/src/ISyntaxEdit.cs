using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Editor.TextSource;

namespace Veldevik.Editor
{
    /// <summary>
    /// Represents the editor control as its parts (scroll-bar annotations, key lists, printing) see it.
    /// </summary>
    public interface ISyntaxEdit
    {
        /// <summary>
        /// Gets the scrolling settings and scroll bars.
        /// </summary>
        Scrolling Scrolling { get; }

        /// <summary>
        /// Gets the lines as they are displayed.
        /// </summary>
        DisplayLines DisplayLines { get; }

        /// <summary>
        /// Gets the count of lines that fit in the client area.
        /// </summary>
        int LinesInHeight { get; }

        /// <summary>
        /// Gets the styles that lines can be highlighted with.
        /// </summary>
        IList<LineStyle> LineStyles { get; }

        /// <summary>
        /// Gets the gutter.
        /// </summary>
        Gutter Gutter { get; }

        /// <summary>
        /// Gets the colors of syntax errors, or null for the defaults.
        /// </summary>
        SyntaxPaint? SyntaxPaint { get; }

        /// <summary>
        /// Gets the text source shown by the editor.
        /// </summary>
        ITextSource? Source { get; }

        /// <summary>
        /// Gets the caret position (X is the char, Y the line).
        /// </summary>
        Point Position { get; }

        /// <summary>
        /// Occurs when <see cref="Source"/> has changed.
        /// </summary>
        event EventHandler<SourceChangedEventArgs> SourceChanged;

        /// <summary>
        /// Gets a value indicating whether the keys that run actions are recorded as a macro.
        /// </summary>
        bool MacroRecording { get; }

        /// <summary>
        /// Records a key binding that has run, while <see cref="MacroRecording"/> is set.
        /// </summary>
        void RecordKeyData(MacroKeyData data);

        /// <summary>
        /// Repaints the editor.
        /// </summary>
        void Refresh();
    }
}
