using System;
using System.Collections.Generic;

namespace Veldevik.Editor
{
    /// <summary>
    /// Class containing information about event.
    /// </summary>
    public class SearchResultsEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes new instance of <see cref="SearchResultsEventArgs"/> class.
        /// </summary>
        public SearchResultsEventArgs(IList<Common.IFileRange> ranges)
        {
            // The list is stored by reference, not copied, so changes a handler makes are seen by
            // the raiser.
            Ranges = ranges;
        }

        /// <summary>
        /// Gets ranges.
        /// </summary>
        public IList<Common.IFileRange> Ranges { get; set; }
    }
}
