using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Editor.CodeCompletion.Painting
{
    /// <summary>
    /// Defines custom painter of <see cref="CodeCompletionBox"/>.
    /// </summary>
    public abstract partial class CodeCompletionBoxPainter : Common.PainterResources
        <CodeCompletionBoxPainterBrush, CodeCompletionBoxPainterPen,
        CodeCompletionBoxPainterImage, CodeCompletionBoxPainterImageList,
        CodeCompletionBoxPainterTextStyle>
    {
        /// <summary>
        /// Gets padding of the buttons on the category filter toolbar.
        /// </summary>
        public virtual Padding CategoryFilterButtonPadding
        {
            get => AutoScale(new Padding(2));
        }

        /// <summary>
        /// Gets the margin of the buttons on the category filter
        /// toolbar.
        /// </summary>
        public virtual Padding CategoryFilterButtonMargin
        {
            get => AutoScale(new Padding(2, 3, 2, 2));
        }

        /// <summary>
        /// Gets the margin of the
        /// <see cref="CodeCompletionBox.NoSuggestionsText"/>.
        /// </summary>
        public virtual Padding NoSuggestionsTextMargin
        {
            get => AutoScale(new Padding(8));
        }

        /// <summary>
        /// Gets the padding of the items in the
        /// <see cref="CodeCompletionBox"/>. Default value is (2, 1, 0, 1).
        /// </summary>
        public virtual Padding ItemTextPadding
        {
            get => AutoScale(new Padding(2, 1, 0, 1));
        }

        /// <summary>
        /// Gets the padding of the image in the items of the
        /// <see cref="CodeCompletionBox"/>. Default value is (2, 0, 0, 0).
        /// </summary>
        public virtual Padding ItemImagePadding
        {
            get => AutoScale(new Padding(2, 0, 0, 0));
        }

        /// <summary>
        /// Gets thickness of the border around <see cref="CodeCompletionBox"/>.
        /// </summary>
        public virtual int BorderThickness
        {
            get => AutoScale(GetPenDescription(
                CodeCompletionBoxPainterPen.Border).Width);
        }

        /// <summary>
        /// Gets color of background of <see cref="CodeCompletionBox"/>.
        /// </summary>
        public Color GetBackgroundColor()
        {
            return ColorHelper.FromRgb(BackgroundColor);
        }

        /// <summary>
        /// Gets color of border around <see cref="CodeCompletionBox"/>.
        /// </summary>
        public Color GetBorderColor()
        {
            return ColorHelper.FromRgb(BorderColor);
        }

        /// <summary>
        /// Called when background of <see cref="CodeCompletionBox"/>
        /// including category filter toolbar, if exists,
        /// should be painted.
        /// </summary>
        /// <param name="g"><see cref="Graphics"/> to paint on.</param>
        /// <param name="r">Bounds to paint in.</param>
        public void PaintBackground(Graphics g, Rectangle r)
        {
            var b = CodeCompletionBoxPainterBrush.CategoryFilterToolbarBackground;
            g.FillRectangle(GetBrush(b), r);

            var p = new Size(0, BorderThickness / 2);

            g.DrawLine(GetPen(CodeCompletionBoxPainterPen.Border),
                r.LeftTop() + p, r.RightTop() + p);
        }

        /// <summary>
        /// Called when a button on the category filter toolbar
        /// of <see cref="CodeCompletionBox"/> should be painted.
        /// </summary>
        /// <param name="controlState">
        /// <see cref="ControlState"/> of the button.
        /// </param>
        /// <param name="g"><see cref="Graphics"/> to paint on.</param>
        /// <param name="bounds">Bounds to paint in.</param>
        public void PaintButtonBackground(ControlState controlState,
            Graphics g, Rectangle bounds)
        {
            var b =
                CodeCompletionBoxPainterBrush.CategoryFilterToolbarBackground;

            if ((controlState & (ControlState.Hovered | ControlState.Pressed)) == ControlState.Hovered)
                b =
                    CodeCompletionBoxPainterBrush.CategoryFilterButtonHovered;
            else
            if ((controlState & ControlState.Pressed) ==
                ControlState.Pressed)
                b =
                    CodeCompletionBoxPainterBrush.CategoryFilterButtonPressed;
            
            g.FillRectangle(GetBrush(b), bounds);
        }

        /// <summary>
        /// Called when <see cref="CodeCompletionBox.NoSuggestionsText"/>
        /// should be painted.
        /// </summary>
        /// <param name="graphics"><see cref="Graphics"/> to paint on.</param>
        /// <param name="text">Text to paint.</param>
        /// <param name="clientRectangle">Bounds to paint in.</param>
        public void PaintNoSuggestionsText(
            Graphics graphics, string text, Rectangle clientRectangle)
        {
            var style = GetTextStyle(CodeCompletionBoxPainterTextStyle.NoSuggestionsText);
            var m = new Size(NoSuggestionsTextMargin.Left,
                NoSuggestionsTextMargin.Top);
            TextRenderer.DrawText(graphics, text, style.Font,
                clientRectangle.LeftTop() + m, style.ForeColor);
        }

        /// <summary>
        /// Gets size of the specified
        /// <see cref="CodeCompletionBox.NoSuggestionsText"/>.
        /// </summary>
        /// <param name="text">Text to measure.</param>
        /// <returns>Size of text.</returns>
        public Size MeasureNoSuggestionsText(string text)
        {
            var style = GetTextStyle(CodeCompletionBoxPainterTextStyle.NoSuggestionsText);
            return TextRenderer.MeasureText(text, style.Font) +
                NoSuggestionsTextMargin.Size;
        }

        /// <summary>
        /// Called when an image on the category filter toolbar
        /// of <see cref="CodeCompletionBox"/> should be painted.
        /// </summary>
        /// <param name="image">Image to paint.</param>
        /// <param name="g"><see cref="Graphics"/> to paint on.</param>
        /// <param name="bounds">Bounds to paint in.</param>
        public void PaintButtonImage(Image image, Graphics g, Rectangle bounds)
        {
            if (image != null)
                g.DrawAlignedImage(image, bounds, ContentAlignment.MiddleCenter);
        }

        /// <summary>
        /// Called when focus rectangle on the currently selected item of
        /// <see cref="CodeCompletionBox"/> should be painted.
        /// </summary>
        /// <param name="g"><see cref="Graphics"/> to paint on.</param>
        /// <param name="bounds">Bounds to paint in.</param>
        public void PaintItemFocusRectangle(Graphics g, Rectangle bounds)
        {
            g.DrawRectangleAlignedInside(
                GetPen(CodeCompletionBoxPainterPen.ItemFocusRectangle), bounds);
        }

        /// <summary>
        /// Gets description of brush to be created on demand with
        /// <see cref="PainterResources{TBrush, TPen, TImage, TImageList, TTextStyle}.GetBrush"/> method.
        /// </summary>
        /// <param name="type">Brush type to get description.</param>
        /// <returns>Description of brush with specified brush type.</returns>
        protected override BrushDescription GetBrushDescription(CodeCompletionBoxPainterBrush type)
        {
            switch (type)
            {
                case CodeCompletionBoxPainterBrush.Background:
                    return MakeSolidBrush(BackgroundColor);
                case CodeCompletionBoxPainterBrush.CategoryFilterToolbarBackground:
                    return MakeSolidBrush(CategoryFilterToolbarBackgroundColor);
                case CodeCompletionBoxPainterBrush.CategoryFilterButtonHovered:
                    return MakeSolidBrush(CategoryFilterButtonHoveredColor);
                case CodeCompletionBoxPainterBrush.CategoryFilterButtonPressed:
                    return MakeSolidBrush(CategoryFilterButtonPressedColor);
                default:
                    throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        /// <summary>
        /// Gets description of pen to be created on demand with
        /// <see cref="PainterResources{TBrush, TPen, TImage, TImageList, TTextStyle}.GetPen"/> method.
        /// </summary>
        /// <param name="type">Pen type to get description.</param>
        /// <returns>Description of pen with specified pen type.</returns>
        protected override PenDescription GetPenDescription(CodeCompletionBoxPainterPen type)
        {
            switch (type)
            {
                case CodeCompletionBoxPainterPen.Border:
                    return MakeSolidPen(BorderColor, 1);
                case CodeCompletionBoxPainterPen.ItemFocusRectangle:
                    return MakeSolidPen(ItemFocusRectangleColor, 1);
                default:
                    throw Check.GetEnumValueNotSupportedException(type);
            }
        }

        /// <summary>
        /// Gets description of text style to be created on demand with
        /// <see cref="PainterResources{TBrush, TPen, TImage,
        /// TImageList, TTextStyle}.GetTextStyle"/> method.
        /// </summary>
        /// <param name="type">Text style type to get description.</param>
        /// <returns>Description of text style with specified text
        /// style type.</returns>
        protected override TextStyleDescription GetTextStyleDescription(
            CodeCompletionBoxPainterTextStyle type)
        {
            switch (type)
            {
                case CodeCompletionBoxPainterTextStyle.NoSuggestionsText:
                    return new TextStyleDescription(new FontFamily(EditConsts.DefaultCodeCompletionFont),
                    EditConsts.DefaultCodeCompletionFontSize, FontStyle.Regular,
                        ColorHelper.FromRgb(NoSuggestionsTextColor));
            }

            throw Check.GetEnumValueNotSupportedException(type);
        }
    }
}
