namespace Veldevik.Common.Controls.TreeView
{
	/// <summary>
	/// The part of a tree node that a point falls on. The default, None, is not the expand button.
	/// </summary>
	public enum NodePart
	{
		None,

		ExpandButton,
	}
}
