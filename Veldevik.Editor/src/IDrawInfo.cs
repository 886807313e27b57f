namespace Veldevik.Editor
{
    /// <summary>
    /// Information about the item being drawn; see <see cref="DrawInfo"/>.
    /// </summary>
    public interface IDrawInfo
    {
    }
}
