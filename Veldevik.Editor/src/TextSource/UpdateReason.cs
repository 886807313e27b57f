namespace Veldevik.Editor.TextSource
{
    /// <summary>
    /// Reason of a caret move; see <see cref="PositionChangedEventArgs.Reason"/>.
    /// </summary>
    public enum UpdateReason
    {
    }
}
