using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Veldevik.Common;

namespace Veldevik.Syntax
{
    /// <summary>
    /// Options of a parser. <see cref="Outlining"/> is another name of <see cref="Outline"/>.
    /// </summary>
    [Flags]
    public enum SyntaxOptions : long
    {
        None = 0,
        Outline = 1L << 0,
        Outlining = Outline,
        SmartIndent = 1L << 1,
        CodeCompletion = 1L << 2,
        SyntaxErrors = 1L << 3,
        WorkInThread = 1L << 4,
        CreateDefaultItems = 1L << 5,
        IndentsMarks = 1L << 6,
        Numbers = 1L << 7,
        GuideLines = 1L << 8,
        NotifySyntax = 1L << 9,
        SyntaxOutliningObjectNodes = 1L << 10,
        ExtendedCodeCompletion = 1L << 11,
        CorrectCodeCase = 1L << 12,
        HighlightBrackets = 1L << 13,
        ProcessPreProcessorExcludedCode = 1L << 14,
        AutoCloseBraces = 1L << 15,
        ProcessPreProcessorOutlines = 1L << 16,
        ProcessPreProcessorDirectives = 1L << 17,
        UseAllHighlights = 1L << 18,
        IndentationBasedFolding = 1L << 19,
        ProcessPreprocessorKeyWords = 1L << 20,
        VBNetDeclareKeywords = 1L << 21,
        AutoActiveBreakPoints = 1L << 22,
        EnabledNonCodeSyntaxProcessing = 1L << 23,
        EnabledOutlining = 1L << 24,
        EnabledCodeCompletion = 1L << 25,
        EnabledLineNumberHighlighting = 1L << 26,
        OpenCloseMatch = 1L << 27,
        EnabledSyntaxProcessing = 1L << 28,
        MethodInfoTip = 1L << 29,
        EnabledErrorTipWindow = 1L << 30,
        EnabledBreakPoints = 1L << 31,
    }

    /// <summary>
    /// Extra text style of a character, set beside its lexer style.
    /// </summary>
    [Flags]
    public enum TextStyle
    {
        None = 0,
        Selection = 1,
        Spelling = 2,
        Outline = 4,
        Hypertext = 8,
    }

    /// <summary>
    /// Colour data of one character: <see cref="Data"/> holds the lexer style number plus one (0 means no style).
    /// </summary>
    public struct StringItemInfo
    {
        public byte Data;

        public TextStyle TextStyle;
    }

    /// <summary>
    /// Why a parser is prepared for a text.
    /// </summary>
    public enum PrepareReason
    {
        None,
        New,
        Load,
        Save,
    }

    /// <summary>
    /// The lines of text a parser works on.
    /// </summary>
    public interface IStringList : IList<string>
    {
        /// <summary>
        /// Gets or sets the whole text, lines joined by new lines.
        /// </summary>
        string Text { get; set; }
    }

    /// <summary>
    /// The lines of text a parser works on.
    /// </summary>
    public class StringList : List<string>, IStringList
    {
        public string Text
        {
            get
            {
                return string.Join(Environment.NewLine, this);
            }

            set
            {
                Clear();
                AddRange((value ?? string.Empty).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None));
            }
        }
    }

    /// <summary>
    /// Constants of the parser engine.
    /// </summary>
    public static class SyntaxParserConsts
    {
        /// <summary>
        /// The deepest a recursive walk (e.g. of a schema) may go.
        /// </summary>
        public static int MaxRecursionLevel = 10;

        /// <summary>
        /// The text shown for a collapsed comment.
        /// </summary>
        public static string OutlineCommentText = "/**/";
    }

    /// <summary>
    /// A list of text ranges.
    /// </summary>
    public interface IRangeList : IList<IRange>
    {
        /// <summary>
        /// Copies the ranges to the given list.
        /// </summary>
        int GetRanges(IList<IRange> ranges);
    }

    /// <summary>
    /// A list of text ranges.
    /// </summary>
    public class RangeList : List<IRange>, IRangeList
    {
        public int GetRanges(IList<IRange> ranges)
        {
            foreach (var range in this)
                ranges.Add(range);
            return Count;
        }
    }

    /// <summary>
    /// A collapsible range of text.
    /// </summary>
    public interface IOutlineRange : IRange
    {
        int Level { get; set; }

        /// <summary>
        /// Gets or sets the text shown when the range is collapsed.
        /// </summary>
        string OutlineText { get; set; }

        bool Visible { get; set; }
    }

    /// <summary>
    /// A collapsible range of text.
    /// </summary>
    public class OutlineRange : Common.Range, IOutlineRange
    {
        public OutlineRange(Point startPoint, Point endPoint, int level, string outlineText)
            : base(startPoint, endPoint)
        {
            Level = level;
            OutlineText = outlineText;
        }

        public OutlineRange(Point startPoint, Point endPoint, int level, string outlineText, bool visible)
            : this(startPoint, endPoint, level, outlineText)
        {
            Visible = visible;
        }

        public int Level { get; set; }

        public string OutlineText { get; set; }

        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// A range of lines folded by indentation or by folding markers, with its nesting level.
    /// </summary>
    public class FoldedRange : Common.Range
    {
        public FoldedRange(Point startPoint, Point endPoint, int level)
            : base(startPoint, endPoint)
        {
            Level = level;
        }

        public int Level { get; set; }
    }

    /// <summary>
    /// The folded ranges of a parser.
    /// </summary>
    public class FoldedRanges : List<IRange>
    {
        private int updateCount;

        /// <summary>
        /// Starts an update. The list is cleared by <see cref="SyntaxParser.Reset()"/>, so that several passes
        /// (folding markers, then indentation) add to the same ranges.
        /// </summary>
        public void BeginUpdate()
        {
            updateCount++;
        }

        public void EndUpdate()
        {
            if (updateCount > 0)
                updateCount--;
        }

        /// <summary>
        /// Finds the innermost range holding the given line.
        /// </summary>
        public IRange FindRange(int line)
        {
            IRange result = null;
            foreach (var range in this)
            {
                if (range.StartPoint.Y <= line && line <= range.EndPoint.Y &&
                    (result == null || range.StartPoint.Y >= result.StartPoint.Y))
                    result = range;
            }

            return result;
        }
    }

    /// <summary>
    /// A text change given by character offsets: Len characters from Start are replaced by Text
    /// (a null Text is a delete).
    /// </summary>
    public interface ITextUndo
    {
        int Start { get; }

        int Len { get; }

        string Text { get; }
    }

    /// <summary>
    /// A text change given by text points: the text from Start to End is replaced by Text.
    /// </summary>
    public class TextUndo
    {
        public TextUndo(Point start, Point end, string text)
            : this(start, end, text, null)
        {
        }

        public TextUndo(Point start, Point end, string text, object data)
        {
            Start = start;
            End = end;
            Text = text;
            Data = data;
        }

        public Point Start { get; }

        public Point End { get; }

        public string Text { get; }

        public object Data { get; }
    }

    /// <summary>
    /// A list of text changes.
    /// </summary>
    public interface ITextUndoList : IList<TextUndo>
    {
    }

    /// <summary>
    /// A list of text changes.
    /// </summary>
    public class TextUndoList : List<TextUndo>, ITextUndoList
    {
    }

    /// <summary>
    /// Where a symbol is declared.
    /// </summary>
    public class SymbolLocation
    {
        public object Symbol { get; set; }

        public string FileName { get; set; }

        public int Line { get; set; }

        public int Column { get; set; }
    }

    /// <summary>
    /// Thrown to stop a parse in progress.
    /// </summary>
    public class StopParseException : Exception
    {
    }

    /// <summary>
    /// Sent by a parser after it parsed text: which lines to repaint and whether the outlining and errors changed.
    /// </summary>
    public class SyntaxParserEventArgs : EventArgs
    {
        public SyntaxParserEventArgs(bool syntaxChanged, bool lexerChanged, int first, int last)
        {
            SyntaxChanged = syntaxChanged;
            LexerChanged = lexerChanged;
            First = first;
            Last = last;
        }

        public bool SyntaxChanged { get; }

        public bool LexerChanged { get; }

        public int First { get; }

        public int Last { get; }
    }

    /// <summary>
    /// Sent by a parser with new outlining ranges.
    /// </summary>
    public class OutliningEventArgs : EventArgs
    {
        public OutliningEventArgs(IList<IRange> ranges)
        {
            Ranges = ranges;
        }

        public IList<IRange> Ranges { get; }
    }

    /// <summary>
    /// Sent by a parser with text changes to apply.
    /// </summary>
    public class TextChangesEventArgs : EventArgs
    {
        public TextChangesEventArgs(ITextUndoList changes)
        {
            Changes = changes;
        }

        public ITextUndoList Changes { get; }
    }

    /// <summary>
    /// Sent by a parser with the references to highlight.
    /// </summary>
    public class HighlightReferencesEventArgs : EventArgs
    {
        public HighlightReferencesEventArgs(IRangeList references, Point position)
        {
            References = references;
            Position = position;
        }

        public IRangeList References { get; }

        public Point Position { get; }
    }

    /// <summary>
    /// Sent by a parser when code actions are found.
    /// </summary>
    public class CodeActionEventArgs : EventArgs
    {
        public CodeActionEventArgs(Point position, Point startPosition, Point endPosition, ISyntaxError error, bool hasCodeFixes, bool hasCodeRefactors)
        {
            Position = position;
            StartPosition = startPosition;
            EndPosition = endPosition;
            Error = error;
            HasCodeFixes = hasCodeFixes;
            HasCodeRefactors = hasCodeRefactors;
        }

        public Point Position { get; }

        public Point StartPosition { get; }

        public Point EndPosition { get; }

        public ISyntaxError Error { get; }

        public bool HasCodeFixes { get; }

        public bool HasCodeRefactors { get; }
    }
}
