namespace Veldevik.Editor
{
    /// <summary>
    /// Part being drawn in custom drawing; see <see cref="CustomDrawEventArgs.DrawState"/>.
    /// </summary>
    public enum DrawState
    {
    }
}
