using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Syntax;

namespace Veldevik.Editor
{
    /// <summary>
    /// The lines of the editor as displayed: one display line for each text line, but for the lines hidden
    /// by collapsed outlining ranges (all but their first line).
    /// </summary>
    public class DisplayLines
    {
        private readonly SyntaxEdit owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayLines"/> class.
        /// </summary>
        public DisplayLines(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the lines of collapsed ranges are shown all the same.
        /// </summary>
        public bool ShowHiddenText { get; set; }

        /// <summary>
        /// Gets the count of display lines.
        /// </summary>
        public int Count => owner.Source.Lines.Count - HiddenBefore(owner.Source.Lines.Count);

        /// <summary>
        /// Converts a text position (X is the char, Y the line) to a display position.
        /// </summary>
        public Point PointToDisplayPoint(Point point) => new Point(point.X, LineToDisplay(point.Y));

        /// <summary>
        /// Gets a value indicating whether a collapsed range hides the line.
        /// </summary>
        public bool IsHidden(int line) => GetHiddenLines().Any(x => line >= x.First && line <= x.Last);

        /// <summary>
        /// Gets the display line of a text line (of the line that shows it, if it is hidden).
        /// </summary>
        public int LineToDisplay(int line) => line - HiddenBefore(line + 1);

        /// <summary>
        /// Gets the text line shown on a display line.
        /// </summary>
        public int DisplayToLine(int displayLine)
        {
            int line = displayLine;
            foreach (var (first, last) in GetHiddenLines())
            {
                if (first > line)
                    break;
                line += last - first + 1;
            }

            return line;
        }

        /// <summary>
        /// Gets the outermost collapsed range starting on the shown line, or null.
        /// </summary>
        public IOutlineRange GetCollapsedRange(int line)
        {
            return IsHidden(line) ? null : CollapsedRanges().Where(x => x.StartPoint.Y == line).OrderByDescending(x => x.EndPoint.Y).FirstOrDefault();
        }

        private IEnumerable<IOutlineRange> CollapsedRanges()
        {
            return ShowHiddenText ? Enumerable.Empty<IOutlineRange>()
                : owner.Source.OutlineRanges.OfType<IOutlineRange>().Where(x => !x.Visible && x.EndPoint.Y > x.StartPoint.Y);
        }

        // The runs of hidden lines, in order and merged.
        private List<(int First, int Last)> GetHiddenLines()
        {
            var result = new List<(int First, int Last)>();
            foreach (var range in CollapsedRanges().OrderBy(x => x.StartPoint.Y))
            {
                int first = range.StartPoint.Y + 1, last = Math.Min(range.EndPoint.Y, owner.Source.Lines.Count - 1);
                if (result.Count > 0 && first <= result[result.Count - 1].Last + 1)
                    result[result.Count - 1] = (result[result.Count - 1].First, Math.Max(last, result[result.Count - 1].Last));
                else if (first <= last)
                    result.Add((first, last));
            }

            return result;
        }

        // The count of hidden lines before the line.
        private int HiddenBefore(int line) => GetHiddenLines().Sum(x => Math.Max(0, Math.Min(x.Last, line - 1) - x.First + 1));
    }
}
