/*
 * Carries the clicked node and the click point to NodePartHitTest handlers, which report the part
 * that was hit through the settable NodePart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common.Controls.TreeView
{
	public class NodePartHitTestEventArgs : EventArgs
	{
		public NodePartHitTestEventArgs(TreeNode node, Point locationInNode)
		{
			Node = node;
			LocationInNode = locationInNode;
		}

		public TreeNode Node { get; }

		public Point LocationInNode { get; }

		public NodePart NodePart { get; set; }
	}
}
