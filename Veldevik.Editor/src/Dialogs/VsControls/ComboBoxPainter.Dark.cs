/*
 * Supplies the dark palette for the combo box painter by overriding ResetColors, which the base
 * constructor calls when the shared Instance is created.
 */
namespace Veldevik.Editor.Dialogs.VsControls
{
    /// <summary>
    /// Class for drawing a control with dark colors.
    /// </summary>
    public class ComboBoxPainterDark : ComboBoxPainter
    {
        /// <summary>
        /// Single shared dark painter, whose colors are already set by the time this initializer
        /// finishes.
        /// </summary>
        public static ComboBoxPainterDark Instance = new ComboBoxPainterDark();

        /// <inheritdoc cref="ComboBoxPainter.ResetColors" />
        public override void ResetColors()
        {
            ArrowDisabledColor = 0xa0a0a0;
            ArrowColor = 0xdcdcdc;
            BorderColor = 0x9d9d9d;
            BorderDisabledColor = 0x2d2d30;
            BorderFocusedColor = 0x4cc2ff;
            BorderErrorColor = 0xff0000;
            ButtonColor = 0x515151;
            ButtonHoveredColor = 0x3e3e40;
            ButtonPressedColor = 0x007acc;
            TextColor = 0xdcdcdc;
            BackgroundColor = 0x383838;
            // Must stay after the BackgroundColor assignment, otherwise it would copy the previous
            // value instead of this theme's background.
            BackgroundDisabledColor = BackgroundColor;
        }
    }
}
