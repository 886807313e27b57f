namespace Veldevik.Editor
{
    /// <summary>
    /// The scrolling settings and scroll bars of the editor.
    /// </summary>
    public class Scrolling
    {
        private readonly SyntaxEdit owner;
        private ScrollingOptions options = ScrollingOptions.VerticalScrollBarAnnotations;

        /// <summary>
        /// Initializes a new instance of the <see cref="Scrolling"/> class.
        /// </summary>
        public Scrolling(SyntaxEdit owner, EditScrollBar vScrollBar)
        {
            this.owner = owner;
            VScrollBar = vScrollBar;
        }

        /// <summary>
        /// Gets or sets the scrolling options.
        /// </summary>
        public ScrollingOptions Options
        {
            get => options;
            set
            {
                if (options == value)
                    return;

                options = value;
                owner.Source.Notify(TextSource.NotifyState.ScrollingOptionsChanged);
            }
        }

        /// <summary>
        /// Gets the vertical scroll bar.
        /// </summary>
        public EditScrollBar VScrollBar { get; }
    }
}
