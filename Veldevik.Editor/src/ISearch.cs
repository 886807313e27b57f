namespace Veldevik.Editor
{
    /// <summary>
    /// Represents a search over the text of the editor; see <see cref="SearchChangedEventArgs"/>.
    /// </summary>
    public interface ISearch
    {
    }
}
