using System;

namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// Provides data for the <see cref="CreateSearchManagerEvent"/> event.
    /// </summary>
    public class CreateSearchManagerEventArgs : EventArgs
    {
    }
}
