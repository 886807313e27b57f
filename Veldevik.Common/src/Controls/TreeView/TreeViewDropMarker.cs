/*
 * Wraps the drop marker window behind a small surface. Show places the line at a screen point with
 * a given width, Hide removes it, and Dispose releases the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common.Controls.TreeView
{
	public class TreeViewDropMarker : IDisposable
	{
		TreeViewDropMarkerWindow markerWindow = new TreeViewDropMarkerWindow();

		private TreeViewDropMarkerWindow MarkerWindow
		{
			// Throws ObjectDisposedException, rather than a null reference, once markerWindow is
			// null.
			get => markerWindow ?? throw new ObjectDisposedException(GetType().FullName);
		}

		public void Hide() => MarkerWindow.Hide();

		public void Show(Point markerScreenLocation, int width) => MarkerWindow.ShowMarker(markerScreenLocation, width);

		private bool isDisposed = false;

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				if (disposing)
				{
					Utilities.Dispose(ref markerWindow);
				}

				isDisposed = true;
			}
		}
	}
}
