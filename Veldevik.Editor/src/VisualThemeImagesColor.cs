namespace Veldevik.Editor
{
    /// <summary>
    /// Colors of the images drawn in the UI of a control; see <see cref="VisualThemeColors.ImagesColor"/>.
    /// </summary>
    public enum VisualThemeImagesColor
    {
    }
}
