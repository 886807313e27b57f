namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class DrawUserMarginEventArgs : DrawHeaderEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DrawUserMarginEventArgs"/> class.
        /// </summary>
        public DrawUserMarginEventArgs(string tag, int line)
            : base(tag)
        {
            // Tag is stored by the base constructor. Text and Handled keep their defaults.
            Line = line;
        }

        /// <summary>
        /// Gets line.
        /// </summary>
        public int Line { get; set; }
    }
}
