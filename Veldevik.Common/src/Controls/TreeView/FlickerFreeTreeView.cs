/*
 * Turns on the native double-buffer extended style as soon as the window handle exists, so the
 * tree view paints through an off-screen buffer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Veldevik.Common.Controls.TreeView
{
	/// <summary>
	/// TreeView with flicker-free drawing.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class FlickerFreeTreeView : System.Windows.Forms.TreeView
	{
		protected override void OnHandleCreated(EventArgs e)
		{
			// The mask and the value are both the flag, so only that style bit changes.
			Win32.SendMessage(Handle, Win32.TreeViewMessages.TVM_SETEXTENDEDSTYLE, new IntPtr(Win32.TreeViewStyles.TVS_EX_DOUBLEBUFFER), new IntPtr(Win32.TreeViewStyles.TVS_EX_DOUBLEBUFFER));
			base.OnHandleCreated(e);
		}
	}
}
