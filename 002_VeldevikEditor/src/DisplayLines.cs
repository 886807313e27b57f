using System.Drawing;

namespace Veldevik.Editor
{
    /// <summary>
    /// The lines of the editor as displayed: one display line for each text line.
    /// </summary>
    public class DisplayLines : IDisplayLines
    {
        private readonly SyntaxEdit owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayLines"/> class.
        /// </summary>
        public DisplayLines(SyntaxEdit owner)
        {
            this.owner = owner;
        }

        /// <inheritdoc/>
        public int Count => owner.Source.Lines.Count;

        /// <inheritdoc/>
        public Point PointToDisplayPoint(Point point) => point;
    }
}
