using System;

#nullable disable

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class SearchChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes new instance of <see cref="SearchChangedEventArgs"/> class.
        /// </summary>
        public SearchChangedEventArgs(ISearch oldSearch, ISearch newSearch)
        {
            // Both properties are get-only, so they are set only here. Nullable checks are off, so
            // null is accepted for either.
            OldSearch = oldSearch;
            NewSearch = newSearch;
        }

        /// <summary>
        /// Gets old search value.
        /// </summary>
        public ISearch OldSearch { get; }

        /// <summary>
        /// Gets new search value.
        /// </summary>
        public ISearch NewSearch { get; }
    }
}
