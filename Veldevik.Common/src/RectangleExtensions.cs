using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Extension methods that derive points and rectangles from a <see cref="Rectangle"/>.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// Gets a copy of the rectangle with the given height.
        /// </summary>
        public static Rectangle WithHeight(this Rectangle rect, int height)
        {
            return new Rectangle(rect.X, rect.Y, rect.Width, height);
        }

        /// <summary>
        /// Gets a copy of the rectangle moved to the given top.
        /// </summary>
        public static Rectangle WithY(this Rectangle rect, int y)
        {
            return new Rectangle(rect.X, y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Gets the left top corner of the rectangle.
        /// </summary>
        public static Point LeftTop(this Rectangle rect)
        {
            return new Point(rect.Left, rect.Top);
        }

        /// <summary>
        /// Gets the right top corner of the rectangle (x is <see cref="Rectangle.Right"/>).
        /// </summary>
        public static Point RightTop(this Rectangle rect)
        {
            return new Point(rect.Right, rect.Top);
        }

        /// <summary>
        /// Gets the rectangle shrunk by the padding on each side.
        /// </summary>
        public static Rectangle DeflatedWithPadding(this Rectangle rect, Padding padding)
        {
            return new Rectangle(rect.X + padding.Left, rect.Y + padding.Top,
                rect.Width - padding.Horizontal, rect.Height - padding.Vertical);
        }
    }
}
