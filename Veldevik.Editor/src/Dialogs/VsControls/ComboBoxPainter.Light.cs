/*
 * Supplies the light palette for the combo box painter by overriding ResetColors, which the base
 * constructor calls when the shared Instance is created.
 */
namespace Veldevik.Editor.Dialogs.VsControls
{
    /// <summary>
    /// Class for drawing a control with light colors.
    /// </summary>
    public class ComboBoxPainterLight : ComboBoxPainter
    {
        /// <summary>
        /// Single shared light painter, whose colors are already set by the time this initializer
        /// finishes.
        /// </summary>
        public static ComboBoxPainterLight Instance = new ComboBoxPainterLight();

        /// <inheritdoc cref="ComboBoxPainter.ResetColors" />
        public override void ResetColors()
        {
            // Unlike the dark theme, the disabled background gets its own value rather than
            // copying BackgroundColor, so assignment order does not matter here.
            BackgroundDisabledColor = 0xf0f0f0;
            BackgroundColor = 0xffffff;
            ArrowDisabledColor = 0xa0a0a0;
            ArrowColor = 0x000000;
            BorderColor = 0xcccedb;
            BorderDisabledColor = 0xd3d3d3;
            BorderFocusedColor = 0x006cbe;
            BorderErrorColor = 0xff0000;
            ButtonColor = 0xffffff;
            ButtonHoveredColor = 0xc4d5ff;
            ButtonPressedColor = 0xc4d5ff;
            TextColor = 0x000000;
        }
    }
}
