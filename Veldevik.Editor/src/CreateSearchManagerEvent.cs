using Veldevik.Editor.TextSource;

namespace Veldevik.Editor
{
    /// <summary>
    /// Used to create an instance of the object implements the ISearchManager interface.
    /// </summary>
    /// <seealso cref="Veldevik.Editor.TextSource.ISearchManager"/>
    /// <seealso cref="Veldevik.Editor.TextSource.DefaultSearchManager"/>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">An <see cref="T:Veldevik.Editor.TextSource.CreateSearchManagerEventArgs" />
    /// that contains the event data.</param>
    public delegate void CreateSearchManagerEvent(object sender,
        CreateSearchManagerEventArgs e);
}
