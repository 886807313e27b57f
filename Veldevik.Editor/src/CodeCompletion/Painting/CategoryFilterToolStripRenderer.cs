using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Editor.CodeCompletion.Painting
{
    /// <summary>
    /// Wraps <see cref="CodeCompletionBoxPainter"/> logic to be used
    /// with <see cref="CategoryFilterToolStrip"/>.
    /// </summary>
    public class CategoryFilterToolStripRenderer : ToolStripRenderer
    {
        private readonly System.Func<CodeCompletionBoxPainter> getPainter;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryFilterToolStripRenderer"/>
        /// class with the specified painter.
        /// </summary>
        /// <param name="getPainter">Function that is expected to return
        /// actual <see cref="CodeCompletionBoxPainter"/>to be used for
        /// owner of <see cref="CategoryFilterToolStripRenderer"/>.
        /// </param>
        public CategoryFilterToolStripRenderer(
            System.Func<CodeCompletionBoxPainter> getPainter)
        {
            this.getPainter = getPainter;
        }

        private CodeCompletionBoxPainter Painter
        {
            get => getPainter.Invoke();
        }

        /// <inheritdoc/>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            Painter.PaintBackground(e.Graphics, e.ToolStrip.ClientRectangle);
        }

        /// <inheritdoc/>
        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            ControlState GetControlState(ToolStripButton b)
            {
                if (b.Checked)
                    return ControlState.Pressed;

                if (b.Selected)
                    return ControlState.Hovered;

                return ControlState.Enabled;
            }

            var button = (ToolStripButton)e.Item;
            var bounds = new Rectangle(Point.Empty, button.Size);

            Painter.PaintButtonBackground(GetControlState(button), e.Graphics, bounds);
        }

        /// <inheritdoc/>
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            Painter.PaintButtonImage(e.Image, e.Graphics, e.ImageRectangle);
        }
    }
}
