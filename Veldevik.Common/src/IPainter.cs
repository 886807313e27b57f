namespace Veldevik.Common
{
    /// <summary>
    /// Paints the parts of a control; handed to custom-draw handlers.
    /// </summary>
    public interface IPainter
    {
    }
}
