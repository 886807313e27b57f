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
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,
        /// <summary>
        /// Gives outlining ranges.
        /// </summary>
        Outline = 1L << 0,
        /// <summary>
        /// The same as <see cref="Outline"/>.
        /// </summary>
        Outlining = Outline,
        /// <summary>
        /// Gives smart indentation.
        /// </summary>
        SmartIndent = 1L << 1,
        /// <summary>
        /// Gives code completion.
        /// </summary>
        CodeCompletion = 1L << 2,
        /// <summary>
        /// Reports syntax errors.
        /// </summary>
        SyntaxErrors = 1L << 3,
        /// <summary>
        /// Parses in a background thread.
        /// </summary>
        WorkInThread = 1L << 4,
        /// <summary>
        /// Fills the completion repository with default items, e.g. built-in types.
        /// </summary>
        CreateDefaultItems = 1L << 5,
        /// <summary>
        /// Shows indentation marks.
        /// </summary>
        IndentsMarks = 1L << 6,
        /// <summary>
        /// Shows line numbers.
        /// </summary>
        Numbers = 1L << 7,
        /// <summary>
        /// Gives structure guide lines.
        /// </summary>
        GuideLines = 1L << 8,
        /// <summary>
        /// Sends <see cref="SyntaxParserEventArgs"/> after each parse.
        /// </summary>
        NotifySyntax = 1L << 9,
        /// <summary>
        /// Also outlines statement blocks, not only declarations.
        /// </summary>
        SyntaxOutliningObjectNodes = 1L << 10,
        /// <summary>
        /// Gives extended code completion, e.g. on quotes and brackets.
        /// </summary>
        ExtendedCodeCompletion = 1L << 11,
        /// <summary>
        /// Corrects the case of keywords and names as they are typed.
        /// </summary>
        CorrectCodeCase = 1L << 12,
        /// <summary>
        /// Highlights matching brackets.
        /// </summary>
        HighlightBrackets = 1L << 13,
        /// <summary>
        /// Marks code excluded by preprocessor directives.
        /// </summary>
        ProcessPreProcessorExcludedCode = 1L << 14,
        /// <summary>
        /// Closes braces as they are typed.
        /// </summary>
        AutoCloseBraces = 1L << 15,
        /// <summary>
        /// Outlines preprocessor regions.
        /// </summary>
        ProcessPreProcessorOutlines = 1L << 16,
        /// <summary>
        /// Processes preprocessor directives.
        /// </summary>
        ProcessPreProcessorDirectives = 1L << 17,
        /// <summary>
        /// Uses all the highlights the parser gives.
        /// </summary>
        UseAllHighlights = 1L << 18,
        /// <summary>
        /// Folds lines by indentation.
        /// </summary>
        IndentationBasedFolding = 1L << 19,
        /// <summary>
        /// Treats preprocessor keywords as keywords.
        /// </summary>
        ProcessPreprocessorKeyWords = 1L << 20,
        /// <summary>
        /// Treats the keywords of VB.NET Declare statements as keywords.
        /// </summary>
        VBNetDeclareKeywords = 1L << 21,
        /// <summary>
        /// Activates breakpoints automatically.
        /// </summary>
        AutoActiveBreakPoints = 1L << 22,
        /// <summary>
        /// Processes the syntax of text that is not code.
        /// </summary>
        EnabledNonCodeSyntaxProcessing = 1L << 23,
        /// <summary>
        /// Enables outlining.
        /// </summary>
        EnabledOutlining = 1L << 24,
        /// <summary>
        /// Enables code completion.
        /// </summary>
        EnabledCodeCompletion = 1L << 25,
        /// <summary>
        /// Enables highlighting of the current line number.
        /// </summary>
        EnabledLineNumberHighlighting = 1L << 26,
        /// <summary>
        /// Matches opening and closing constructs.
        /// </summary>
        OpenCloseMatch = 1L << 27,
        /// <summary>
        /// Enables syntax processing.
        /// </summary>
        EnabledSyntaxProcessing = 1L << 28,
        /// <summary>
        /// Shows a tip with method information.
        /// </summary>
        MethodInfoTip = 1L << 29,
        /// <summary>
        /// Enables the error tip window.
        /// </summary>
        EnabledErrorTipWindow = 1L << 30,
        /// <summary>
        /// Enables breakpoints.
        /// </summary>
        EnabledBreakPoints = 1L << 31,
    }

    /// <summary>
    /// Extra text style of a character, set beside its lexer style.
    /// </summary>
    [Flags]
    public enum TextStyle
    {
        /// <summary>
        /// No extra style.
        /// </summary>
        None = 0,
        /// <summary>
        /// The character is selected.
        /// </summary>
        Selection = 1,
        /// <summary>
        /// The character is in a misspelt word.
        /// </summary>
        Spelling = 2,
        /// <summary>
        /// The character is in an outlined range.
        /// </summary>
        Outline = 4,
        /// <summary>
        /// The character is in a hypertext link.
        /// </summary>
        Hypertext = 8,
    }

    /// <summary>
    /// Colour data of one character: <see cref="Data"/> holds the lexer style number plus one (0 means no style).
    /// </summary>
    public struct StringItemInfo
    {
        /// <summary>
        /// The lexer style number plus one; 0 means no style.
        /// </summary>
        public byte Data;

        /// <summary>
        /// The extra text style.
        /// </summary>
        public TextStyle TextStyle;
    }

    /// <summary>
    /// Why a parser is prepared for a text.
    /// </summary>
    public enum PrepareReason
    {
        /// <summary>
        /// No particular reason.
        /// </summary>
        None,
        /// <summary>
        /// The text is new.
        /// </summary>
        New,
        /// <summary>
        /// The text was loaded from a file.
        /// </summary>
        Load,
        /// <summary>
        /// The text was saved to a file.
        /// </summary>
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
        /// <inheritdoc/>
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
        /// <inheritdoc/>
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
        /// <summary>
        /// Gets or sets the nesting level of the range.
        /// </summary>
        int Level { get; set; }

        /// <summary>
        /// Gets or sets the text shown when the range is collapsed.
        /// </summary>
        string OutlineText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the range is expanded.
        /// </summary>
        bool Visible { get; set; }
    }

    /// <summary>
    /// A collapsible range of text.
    /// </summary>
    public class OutlineRange : Common.Range, IOutlineRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineRange"/> class.
        /// </summary>
        public OutlineRange(Point startPoint, Point endPoint, int level, string outlineText)
            : base(startPoint, endPoint)
        {
            Level = level;
            OutlineText = outlineText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineRange"/> class, expanded or not.
        /// </summary>
        public OutlineRange(Point startPoint, Point endPoint, int level, string outlineText, bool visible)
            : this(startPoint, endPoint, level, outlineText)
        {
            Visible = visible;
        }

        /// <inheritdoc/>
        public int Level { get; set; }

        /// <inheritdoc/>
        public string OutlineText { get; set; }

        /// <inheritdoc/>
        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// A range of lines folded by indentation or by folding markers, with its nesting level.
    /// </summary>
    public class FoldedRange : Common.Range
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FoldedRange"/> class.
        /// </summary>
        public FoldedRange(Point startPoint, Point endPoint, int level)
            : base(startPoint, endPoint)
        {
            Level = level;
        }

        /// <summary>
        /// Gets or sets the nesting level of the range.
        /// </summary>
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

        /// <summary>
        /// Ends an update started by <see cref="BeginUpdate"/>.
        /// </summary>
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
        /// <summary>
        /// Gets the offset of the first replaced character.
        /// </summary>
        int Start { get; }

        /// <summary>
        /// Gets the number of replaced characters.
        /// </summary>
        int Len { get; }

        /// <summary>
        /// Gets the new text, or null for a delete.
        /// </summary>
        string Text { get; }
    }

    /// <summary>
    /// A text change given by text points: the text from Start to End is replaced by Text.
    /// </summary>
    public class TextUndo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextUndo"/> class.
        /// </summary>
        public TextUndo(Point start, Point end, string text)
            : this(start, end, text, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextUndo"/> class with custom data.
        /// </summary>
        public TextUndo(Point start, Point end, string text, object data)
        {
            Start = start;
            End = end;
            Text = text;
            Data = data;
        }

        /// <summary>
        /// Gets the start of the replaced text.
        /// </summary>
        public Point Start { get; }

        /// <summary>
        /// Gets the end of the replaced text.
        /// </summary>
        public Point End { get; }

        /// <summary>
        /// Gets the new text.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets custom data attached to the change.
        /// </summary>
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
        /// <summary>
        /// Gets or sets the symbol.
        /// </summary>
        public object Symbol { get; set; }

        /// <summary>
        /// Gets or sets the file the symbol is declared in.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the line of the declaration.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Gets or sets the column of the declaration.
        /// </summary>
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
        /// <summary>
        /// Initializes a new instance of the <see cref="SyntaxParserEventArgs"/> class.
        /// </summary>
        public SyntaxParserEventArgs(bool syntaxChanged, bool lexerChanged, int first, int last)
        {
            SyntaxChanged = syntaxChanged;
            LexerChanged = lexerChanged;
            First = first;
            Last = last;
        }

        /// <summary>
        /// Gets a value indicating whether the syntax tree changed.
        /// </summary>
        public bool SyntaxChanged { get; }

        /// <summary>
        /// Gets a value indicating whether the colouring changed.
        /// </summary>
        public bool LexerChanged { get; }

        /// <summary>
        /// Gets the first line to repaint.
        /// </summary>
        public int First { get; }

        /// <summary>
        /// Gets the last line to repaint.
        /// </summary>
        public int Last { get; }
    }

    /// <summary>
    /// Sent by a parser with new outlining ranges.
    /// </summary>
    public class OutliningEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutliningEventArgs"/> class.
        /// </summary>
        public OutliningEventArgs(IList<IRange> ranges)
        {
            Ranges = ranges;
        }

        /// <summary>
        /// Gets the outlining ranges.
        /// </summary>
        public IList<IRange> Ranges { get; }
    }

    /// <summary>
    /// Sent by a parser with text changes to apply.
    /// </summary>
    public class TextChangesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextChangesEventArgs"/> class.
        /// </summary>
        public TextChangesEventArgs(ITextUndoList changes)
        {
            Changes = changes;
        }

        /// <summary>
        /// Gets the text changes.
        /// </summary>
        public ITextUndoList Changes { get; }
    }

    /// <summary>
    /// Sent by a parser with the references to highlight.
    /// </summary>
    public class HighlightReferencesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighlightReferencesEventArgs"/> class.
        /// </summary>
        public HighlightReferencesEventArgs(IRangeList references, Point position)
        {
            References = references;
            Position = position;
        }

        /// <summary>
        /// Gets the ranges of the references.
        /// </summary>
        public IRangeList References { get; }

        /// <summary>
        /// Gets the position the references were looked for at.
        /// </summary>
        public Point Position { get; }
    }

    /// <summary>
    /// Sent by a parser when code actions are found.
    /// </summary>
    public class CodeActionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeActionEventArgs"/> class.
        /// </summary>
        public CodeActionEventArgs(Point position, Point startPosition, Point endPosition, ISyntaxError error, bool hasCodeFixes, bool hasCodeRefactors)
        {
            Position = position;
            StartPosition = startPosition;
            EndPosition = endPosition;
            Error = error;
            HasCodeFixes = hasCodeFixes;
            HasCodeRefactors = hasCodeRefactors;
        }

        /// <summary>
        /// Gets the position the code actions were looked for at.
        /// </summary>
        public Point Position { get; }

        /// <summary>
        /// Gets the start of the text the refactorings are for.
        /// </summary>
        public Point StartPosition { get; }

        /// <summary>
        /// Gets the end of the text the refactorings are for.
        /// </summary>
        public Point EndPosition { get; }

        /// <summary>
        /// Gets the error the code fixes are for, or null.
        /// </summary>
        public ISyntaxError Error { get; }

        /// <summary>
        /// Gets a value indicating whether there are code fixes.
        /// </summary>
        public bool HasCodeFixes { get; }

        /// <summary>
        /// Gets a value indicating whether there are refactorings.
        /// </summary>
        public bool HasCodeRefactors { get; }
    }
}
