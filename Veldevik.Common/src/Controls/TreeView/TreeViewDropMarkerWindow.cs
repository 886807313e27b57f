/*
 * Draws the drop marker as a horizontal line with a small filled triangle at each end. The window
 * is a borderless, topmost, layered form that is never activated. Magenta is both the back colour
 * and the transparency key, so everything except the line and the arrows is see-through.
 * ShowMarker centres the window vertically on the given screen point, sizes it to the requested
 * width, shows it without taking focus and repaints at once. The pen and brush are made on the
 * first paint and released in Dispose.
 */
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Common.Controls.TreeView
{
	[System.ComponentModel.DesignerCategory("Code")]
	[System.ComponentModel.ToolboxItem(false)]
	internal class TreeViewDropMarkerWindow : Form
	{
		private readonly int lineThickness = DisplayScaling.AutoScale(2);

		private readonly int arrowWidth = DisplayScaling.AutoScale(3);

		private readonly int height = DisplayScaling.AutoScale(8);

		private readonly Color color = Color.Black;

		private Pen linePen;

		private Brush arrowBrush;

		public TreeViewDropMarkerWindow()
		{
			this.TransparencyKey = Color.Magenta;
			this.BackColor = Color.Magenta;
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ExStyle |= Win32.WindowStyles.WS_EX_NOACTIVATE
					| Win32.WindowStyles.WS_EX_LAYERED
					| Win32.WindowStyles.WS_EX_TOPMOST;

				return createParams;
			}
		}

		/// <summary>
		/// Keeps focus in the tree view while the drag runs.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get => true;
		}

		public void ShowMarker(Point markerScreenLocation, int width)
		{
			Point windowLocation = markerScreenLocation;
			// Moving up by half the height centres the line on the point. With a height of 8, the
			// window starts 4 pixels above it.
			windowLocation.Y -= this.height / 2;

			this.Bounds = new Rectangle(windowLocation, new Size(width, this.height));
			this.Show();
			this.Refresh();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Utilities.Dispose(ref this.linePen);
				Utilities.Dispose(ref this.arrowBrush);
			}

			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.linePen == null)
				this.linePen = new Pen(this.color, this.lineThickness);

			if (this.arrowBrush == null)
				this.arrowBrush = new SolidBrush(this.color);

			// Uses integer division. With a height of 8 and a thickness of 2, this gives 3 + 1 =
			// 4, the middle row.
			int yPos = (this.height - this.lineThickness) / 2 + this.lineThickness / 2;
			e.Graphics.DrawLine(this.linePen, 0, yPos, this.Width, yPos);

			e.Graphics.FillPolygon(this.arrowBrush, new Point[]
			{
				new Point(0, 0),
				new Point(this.arrowWidth, yPos),
				new Point(0, this.height - 1)
			});

			e.Graphics.FillPolygon(this.arrowBrush, new Point[]
			{
				new Point(this.Width, 0),
				new Point(this.Width, this.height - 1),
				new Point(this.Width - this.arrowWidth - 1, yPos)
			});
		}
	}
}
