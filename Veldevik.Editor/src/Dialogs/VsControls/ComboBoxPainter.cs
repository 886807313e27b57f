/*
 * Paints the parts of a combo box (background, drop-down button, border and arrow) from a set of
 * integer RGB color properties that theme subclasses fill in through ResetColors. Each Paint
 * method takes a DrawElementArgs carrying the graphics, target rectangle, control state and flags,
 * maps that state to a BrushType, and fills or outlines the rectangle with the brush GetBrush
 * returns for it. GetBrushDescription, overridden from the resource base class, describes every
 * BrushType as a solid brush built from the matching color property. The constructor calls
 * ResetColors, so a subclass only has to override that one method to give a complete palette.
 */
namespace Veldevik.Editor.Dialogs.VsControls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Veldevik.Common;

    /// <summary>
    /// Class for drawing controls.
    /// </summary>
    public abstract partial class ComboBoxPainter : PainterResources<ComboBoxPainter.BrushType, ComboBoxPainter.PenType, ComboBoxPainter.ImageType, ComboBoxPainter.ImageListType, ComboBoxPainter.TextStyleType>
    {
        /// <summary>
        /// List of types of brush to draw control.
        /// </summary>
        public enum BrushType
        {
            /// <summary>
            /// Each value maps to exactly one color property in GetBrushDescription.
            /// </summary>
            Background, BackgroundDisabled,
            ButtonNormal, ButtonHovered, ButtonPressed,
            Arrow, ArrowDisabled,
            BorderNormal, BorderDisabled, BorderFocused, BorderError,
        }

        public enum TextStyleType
        {
            NoSuggestionsText,
        }

        /// <summary>
        /// Arguments for drawing an element of the control.
        /// </summary>
        public class DrawElementArgs : EventArgs
        {
            /// <summary>
            /// A combination of state flags; every selector tests it with HasFlag, so several flags
            /// may be set at once.
            /// </summary>
            public ControlState ControlState { get; set; }

            public Graphics Graphics { get; set; }

            public Rectangle Rect { get; set; }

            /// <summary>
            /// Only IsError is read, and only by GetBorderType.
            /// </summary>
            public BackgroundPaintFlags Flags { get; set; }
        }

        [Flags]
        public enum BackgroundPaintFlags
        {
            None = 0,
            IsError = 1 << 0,
        }

        public ComboBoxPainter()
        {
            // Virtual call from the constructor: a subclass override runs before the subclass
            // constructor body, so ResetColors must not rely on state that body sets up.
            ResetColors();
        }

        /// <summary>
        /// Color properties hold integer RGB values that are turned into colors through
        /// ColorHelper.FromRgb or MakeSolidBrush.
        /// </summary>
        public virtual int BorderColor { get; set; }

        public virtual int BorderDisabledColor { get; set; }

        public virtual int BorderFocusedColor { get; set; }

        public virtual int BorderErrorColor { get; set; }

        public virtual int ButtonColor { get; set; }

        public virtual int ButtonHoveredColor { get; set; }

        public virtual int ButtonPressedColor { get; set; }

        public virtual int ArrowDisabledColor { get; set; }

        public virtual int ArrowColor { get; set; }

        public virtual int BackgroundColor { get; set; }

        public virtual int BackgroundDisabledColor { get; set; }

        public virtual int TextColor { get; set; }

        public virtual System.Drawing.Color GetBackgroundColor(Control control, DrawElementArgs e)
        {
            var brushType = GetBackgroundBrushType(control, e);
            // The as-cast gives null when the brush is not a SolidBrush, which sends control to
            // the fallback below.
            var brush = GetBrush(brushType) as SolidBrush;
            // The fallback always uses BackgroundColor, even when the state would have chosen the
            // disabled background brush.
            return brush?.Color
                ?? ColorHelper.FromRgb(this.BackgroundColor);
        }

        public virtual Color GetTextColor(Control control, DrawElementArgs e)
        {
            // Ignores the control and its state, so the text color is the same whether the control
            // is enabled, focused or disabled.
            return ColorHelper.FromRgb(this.TextColor);
        }

        public virtual Color GetBorderColor(Control control, DrawElementArgs e)
        {
            // Likewise state-independent; the state-aware border choice lives in GetBorderType.
            return ColorHelper.FromRgb(this.BorderColor);
        }

        public virtual void ResetColors()
        {
        }

        public virtual void PaintButtonBackground(Control control, DrawElementArgs e)
        {
            // Without a graphics surface nothing is painted and no error is raised; the other
            // Paint methods follow the same rule.
            if (e.Graphics == null)
                return;

            var brushType = GetButtonBackgroundBrushType(control, e);

            e.Graphics.FillRectangle(GetBrush(brushType), e.Rect);
        }

        public virtual BrushType GetButtonBackgroundBrushType(Control control, DrawElementArgs e)
        {
            // Disabled outranks every other flag and makes the button take the disabled background
            // brush rather than any button brush.
            if (e.ControlState.HasFlag(ControlState.Disabled))
                return BrushType.BackgroundDisabled;

            var brushType = BrushType.ButtonNormal;
            // Pressed is checked before Hovered, so a state of Pressed plus Hovered yields
            // ButtonPressed.
            if (e.ControlState.HasFlag(ControlState.Pressed))
                brushType = BrushType.ButtonPressed;
            else if (e.ControlState.HasFlag(ControlState.Hovered))
                brushType = BrushType.ButtonHovered;
            return brushType;
        }

        public virtual void PaintBackground(Control control, DrawElementArgs e)
        {
            if (e.Graphics == null)
                return;

            var brushType = GetBackgroundBrushType(control, e);

            e.Graphics.FillRectangle(GetBrush(brushType), e.Rect);
        }

        public virtual BrushType GetBackgroundBrushType(Control control, DrawElementArgs e)
        {
            var brushType = BrushType.Background;
            // Only Disabled matters here; focus, hover and the error flag leave the background
            // brush unchanged.
            if (e.ControlState.HasFlag(ControlState.Disabled))
                brushType = BrushType.BackgroundDisabled;
            return brushType;
        }

        public virtual BrushType GetBorderType(Control control, DrawElementArgs e)
        {
            // Precedence is Disabled, then error, then Focused: a focused control flagged IsError
            // gets BorderError, while a disabled one with IsError still gets BorderDisabled.
            if (e.ControlState.HasFlag(ControlState.Disabled))
                return BrushType.BorderDisabled;
            if (e.Flags.HasFlag(BackgroundPaintFlags.IsError))
                return BrushType.BorderError;
            if (e.ControlState.HasFlag(ControlState.Focused))
                return BrushType.BorderFocused;
            return BrushType.BorderNormal;
        }

        /// <summary>
        /// Draws a border around a rectangular area using the specified <see cref="BrushType"/>.
        /// </summary>
        /// <param name="control">The control to paint.</param>
        /// <param name="e">The event args.</param>
        public virtual void PaintBorder(Control control, DrawElementArgs e)
        {
            if (e.Graphics == null)
                return;

            var brushType = GetBorderType(control, e);
            var brush = GetBrush(brushType);
            // The border thickness is one unit passed through AutoScale, so it follows the
            // painter's scaling rather than staying a fixed pixel count.
            DrawingUtilities.DrawBorderWithBrush(e.Graphics, brush, e.Rect, AutoScale(1));
        }

        public virtual void PaintArrow(Control control, DrawElementArgs e)
        {
            if (e.Graphics == null)
                return;

            Brush brush;
            // Only Disabled changes the arrow brush; hover and pressed states leave it unchanged.
            if (e.ControlState.HasFlag(ControlState.Disabled))
                brush = GetBrush(BrushType.ArrowDisabled);
            else
                brush = GetBrush(BrushType.Arrow);
            DrawingUtilities.DrawTriangleDown(e.Graphics, brush, e.Rect, 2);
        }

        /// <summary>
        /// Gets the description for a given brush type.
        /// </summary>
        /// <param name="type">The type of the brush.</param>
        /// <returns>The description of the brush associated with this type.</returns>
        protected override BrushDescription GetBrushDescription(BrushType type)
        {
            // Each case builds a solid brush from the current value of its color property.
            switch (type)
            {
                case BrushType.Background:
                    return MakeSolidBrush(this.BackgroundColor);
                case BrushType.ButtonNormal:
                    return MakeSolidBrush(this.ButtonColor);
                case BrushType.ButtonHovered:
                    return MakeSolidBrush(this.ButtonHoveredColor);
                case BrushType.ButtonPressed:
                    return MakeSolidBrush(this.ButtonPressedColor);
                case BrushType.Arrow:
                    return MakeSolidBrush(this.ArrowColor);
                case BrushType.BorderNormal:
                    return MakeSolidBrush(this.BorderColor);
                case BrushType.BorderDisabled:
                    return MakeSolidBrush(this.BorderDisabledColor);
                case BrushType.BorderFocused:
                    return MakeSolidBrush(this.BorderFocusedColor);
                case BrushType.BorderError:
                    return MakeSolidBrush(this.BorderErrorColor);
                case BrushType.BackgroundDisabled:
                    return MakeSolidBrush(this.BackgroundDisabledColor);
                case BrushType.ArrowDisabled:
                    return MakeSolidBrush(this.ArrowDisabledColor);
                default:
                    // Any value not listed above, such as an undefined cast integer, throws
                    // instead of returning a description.
                    throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        /// <summary>
        /// Gets the description for a given pen type.
        /// </summary>
        /// <param name="type">The type of the pen.</param>
        /// <returns>The description of the pen associated with this type.</returns>
        protected override PenDescription GetPenDescription(PenType type)
        {
            // Every pen type throws, so no pen can be fetched from this painter.
            throw Check.GetEnumValueNotSupportedException(type);
        }

        /// <summary>
        /// Gets the description for a given <see cref="TextStyleType"/>.
        /// </summary>
        /// <param name="type">The text style type.</param>
        /// <returns>The description for the specified <see cref="TextStyleType"/>.</returns>
        protected override TextStyleDescription GetTextStyleDescription(TextStyleType type)
        {
            // Every text style throws, including NoSuggestionsText.
            throw Check.GetEnumValueNotSupportedException(type);
        }
    }
}
