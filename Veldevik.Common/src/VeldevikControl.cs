/*
 * Shared declarations. Two delegate types have the shapes of Win32 callbacks. An interface lists
 * the Control members that callers rely on. An enum gives the edit border styles.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Veldevik.Common
{
	/// <summary>
	/// Has the shape of the Win32 EnumChildWindows callback: returning true continues the
	/// enumeration.
	/// </summary>
	public delegate bool EnumChildProc(
	   IntPtr hwnd,
	   IntPtr lparam);

	/// <summary>
	/// Has the shape of a Win32 hook procedure: a code, wParam and lParam go in and a result comes
	/// out.
	/// </summary>
	public delegate IntPtr HookHandler(int ncode, IntPtr wparam, IntPtr lparam);

	/// <summary>
	/// The names and signatures match System.Windows.Forms.Control, so a Control subclass satisfies
	/// the interface through its inherited public members.
	/// </summary>
	public interface IControl
	{
		event EventHandler Click;

		bool CanFocus { get; }

		DockStyle Dock { get; set; }

		bool Visible { get; set; }

		Point Location { get; set; }

		int Left { get; set; }

		int Top { get; set; }

		int Width { get; set; }

		int Height { get; set; }

		Rectangle Bounds { get; set; }

		Rectangle ClientRectangle { get; }

		Color ForeColor { get; set; }

		Color BackColor { get; set; }

		Image BackgroundImage { get; set; }

		Font Font { get; set; }

		Control Parent { get; set; }

		bool Focused { get; }

		bool Enabled { get; set; }

		IntPtr Handle { get; }

		bool IsHandleCreated { get; }

		bool Created { get; }

		ContextMenuStrip ContextMenuStrip { get; set; }

		Graphics CreateGraphics();

		void Invalidate();

		void Invalidate(Rectangle rect);

		void Invalidate(Region region);

		void Invalidate(Region region, bool invalidateChildren);

		void Refresh();

		Point PointToClient(Point p);

		Point PointToScreen(Point p);

		bool Focus();

		Form FindForm();

		void BringToFront();

		object Invoke(Delegate method);
	}

	/// <summary>
	/// Each value is one more than the one before, so None through Custom are 0 to 4. Inserting a
	/// member in the middle renumbers every member after it.
	/// </summary>
	public enum EditBorderStyle
	{
		None = 0,

		Fixed3D = None + 1,

		FixedSingle = Fixed3D + 1,

		System = FixedSingle + 1,

		Custom = System + 1,
	}
}
