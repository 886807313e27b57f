/*
 * Lets a left click on a tree node act according to which part of the node was hit. When
 * NodePartHitTestEnabled is set, the click raises NodePartHitTest and handlers fill in NodePart. A
 * hit on the expand button toggles the node. Any other hit selects the node and arms
 * nodeToSkipExpandOrCollapse, so the next expand or collapse request for that node is cancelled
 * once.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Common.Controls;

namespace Veldevik.Common.Controls.TreeView
{
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class CustomDrawnTreeView : FlickerFreeTreeView
	{
		public event EventHandler<NodePartHitTestEventArgs> NodePartHitTest;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool NodePartHitTestEnabled { get; set; }

		/// <summary>
		/// Set by a click that missed the expand button. The first expand or collapse attempt on
		/// that node clears it and is cancelled.
		/// </summary>
		private TreeNode nodeToSkipExpandOrCollapse;

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			if (nodeToSkipExpandOrCollapse == e.Node)
			{
				e.Cancel = true;
				nodeToSkipExpandOrCollapse = null;
			}
			base.OnBeforeExpand(e);
		}

		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			if (nodeToSkipExpandOrCollapse == e.Node)
			{
				e.Cancel = true;
				nodeToSkipExpandOrCollapse = null;
			}
			base.OnBeforeCollapse(e);
		}

		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Left && NodePartHitTestEnabled && e.Node != null)
			{
				NodePartHitTestEventArgs args = new NodePartHitTestEventArgs(e.Node, e.Location);
				NodePartHitTest?.Invoke(this, args);

				// Null when the button was hit, so neither handler cancels the Toggle that
				// follows.
				nodeToSkipExpandOrCollapse = args.NodePart != NodePart.ExpandButton ? e.Node : null;

				if (nodeToSkipExpandOrCollapse != null)
					SelectedNode = e.Node;
				else
					e.Node.Toggle();
			}
			base.OnNodeMouseClick(e);
		}
	}
}
