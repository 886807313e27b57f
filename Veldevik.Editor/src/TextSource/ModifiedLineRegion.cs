namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// A run of changed lines.
    /// </summary>
    public class ModifiedLineRegion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModifiedLineRegion"/> class.
        /// </summary>
        public ModifiedLineRegion(int startLineIndex, int lineCount, bool saved)
        {
            StartLineIndex = startLineIndex;
            LineCount = lineCount;
            Saved = saved;
        }

        /// <summary>
        /// Gets the index of the first changed line.
        /// </summary>
        public int StartLineIndex { get; private set; }

        /// <summary>
        /// Gets the count of changed lines.
        /// </summary>
        public int LineCount { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the changes have been saved.
        /// </summary>
        public bool Saved { get; private set; }
    }
}
