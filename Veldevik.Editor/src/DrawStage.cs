namespace Veldevik.Editor
{
    /// <summary>
    /// Stage of custom drawing; see <see cref="CustomDrawEventArgs.DrawStage"/>.
    /// </summary>
    public enum DrawStage
    {
    }
}
