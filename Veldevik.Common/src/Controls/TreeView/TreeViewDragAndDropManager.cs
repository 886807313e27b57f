/*
 * Adds drag-and-drop of one node onto another to an existing TreeView, with an
 * IDragAndDropListener deciding whether each drop is allowed and carrying it out. A left press on
 * a node makes it the candidate and captures the mouse. The first move while the button is held
 * starts a modal DoDragDrop that carries a format private to this instance. The node itself stays
 * in draggedNode. DragOver asks the listener about the node under the cursor and shows or hides a
 * TreeViewDropMarker below it. DragDrop asks again and then calls DropNodeOnNode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Common.Controls.TreeView
{
	public class TreeViewDragAndDropManager : IDisposable
	{
		private System.Windows.Forms.TreeView treeView;
		private IDragAndDropListener listener;
		/// <summary>
		/// The fresh GUID makes this format unique to each instance, so drag data from another
		/// manager or program is rejected. The 0 stored under it is never read.
		/// </summary>
		private readonly string dragAndDropDataFormatName = $"{typeof(TreeViewDragAndDropManager).FullName}#{Guid.NewGuid().ToString("N")}";
		private bool isDisposed = false;
		private bool handlersAttached;
		private TreeViewDropMarker dropMarker = new TreeViewDropMarker();

		/// <summary>
		/// Only stores the references. No handler is attached until DragAndDropEnabled is set to
		/// true.
		/// </summary>
		public TreeViewDragAndDropManager(System.Windows.Forms.TreeView treeView, IDragAndDropListener listener)
		{
			if (treeView == null)
				throw new ArgumentNullException(nameof(treeView));

			if (listener == null)
				throw new ArgumentNullException(nameof(listener));

			this.treeView = treeView;
			this.listener = listener;
		}

		public event EventHandler<DropMarkerNodeBoundsRequiredEventArgs> CustomDropMarkerNodeBoundsRequired;

		public bool DragAndDropEnabled
		{
			get
			{
				return treeView.AllowDrop;
			}
			set
			{
				EnableDragAndDrop(value);
			}
		}

		private TreeViewDropMarker DropMarker
		{
			get => dropMarker ?? throw new ObjectDisposedException(GetType().FullName);
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.isDisposed)
			{
				if (disposing)
				{
					// Goes through the property so the handlers are detached and AllowDrop is
					// cleared before the marker is disposed. This has to run while isDisposed is
					// still false, because EnableDragAndDrop throws after that.
					this.DragAndDropEnabled = false;
					Utilities.Dispose(ref this.dropMarker);
				}

				this.isDisposed = true;
			}
		}

		private void EnableDragAndDrop(bool enable)
		{
			if (this.isDisposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			this.treeView.AllowDrop = enable;
			// The handlers are attached once, however often drag and drop is enabled.
			if (enable == this.handlersAttached)
				return;
			this.handlersAttached = enable;

			if (enable)
			{
				this.treeView.MouseDown += this.TreeView_MouseDown;
				this.treeView.MouseUp += this.TreeView_MouseUp;
				this.treeView.MouseMove += this.TreeView_MouseMove;
				this.treeView.DragOver += this.TreeView_DragOver;
				this.treeView.DragDrop += this.TreeView_DragDrop;
			}
			else
			{
				this.treeView.MouseDown -= this.TreeView_MouseDown;
				this.treeView.MouseUp -= this.TreeView_MouseUp;
				this.treeView.MouseMove -= this.TreeView_MouseMove;
				this.treeView.DragOver -= this.TreeView_DragOver;
				this.treeView.DragDrop -= this.TreeView_DragDrop;
			}
		}

		private bool mouseDown;
		private TreeNode draggedNode;
		private TreeNode dragCandidateNode;

		/// <summary>
		/// Any movement with the left button held on a node starts the drag; there is no distance
		/// threshold. DoDragDrop blocks until the drag ends, so the marker is hidden afterwards
		/// whether or not a drop happened.
		/// </summary>
		private void TreeView_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.mouseDown)
			{
				if (this.dragCandidateNode != null)
				{
					// Cleared before DoDragDrop so that mouse moves during or after the drag
					// cannot start a second drag.
					this.mouseDown = false;
					this.treeView.Capture = false;
					this.draggedNode = this.dragCandidateNode;
					this.dragCandidateNode = null;

					this.treeView.DoDragDrop(new DataObject(this.dragAndDropDataFormatName, 0), DragDropEffects.Move);
					this.DropMarker.Hide();
				}
			}
		}

		private void TreeView_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			// A press on empty space leaves the candidate null and takes no capture, so no drag
			// can start.
			this.dragCandidateNode = this.GetNodeUnderMouseCursor();

			if (this.dragCandidateNode != null)
			{
				this.mouseDown = true;
				this.treeView.Capture = true;
			}
		}

		private void TreeView_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			this.treeView.Capture = false;
			this.mouseDown = false;
			this.dragCandidateNode = null;
		}

		private void TreeView_DragDrop(object sender, DragEventArgs e)
		{
			this.DropMarker.Hide();

			try
			{
				// Foreign data is ignored, and the finally block still clears draggedNode.
				if (e.Data == null || !e.Data.GetDataPresent(this.dragAndDropDataFormatName))
				{
					return;
				}

				TreeNode nodeToDropOn = this.GetNodeUnderMouseCursor();
				// draggedNode is set just before DoDragDrop starts, so data in this instance's
				// format with no node recorded means the state is out of step.
				if (this.draggedNode == null)
					throw new InvalidOperationException();

				if (nodeToDropOn != null && this.listener.CanDropNodeOnNode(this.draggedNode, nodeToDropOn))
					this.listener.DropNodeOnNode(this.draggedNode, nodeToDropOn);
			}
			finally
			{
				this.draggedNode = null;
			}
		}

		/// <summary>
		/// Reads the live cursor position and converts it to client coordinates, so it serves both
		/// the mouse events and the drag events.
		/// </summary>
		private TreeNode GetNodeUnderMouseCursor() => this.treeView.GetNodeAt(this.treeView.PointToClient(Cursor.Position));

		private void TreeView_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data == null || !e.Data.GetDataPresent(this.dragAndDropDataFormatName))
			{
				e.Effect = DragDropEffects.None;
				this.DropMarker.Hide();
				return;
			}

			TreeNode nodeToDropOn = this.GetNodeUnderMouseCursor();
			if (this.draggedNode == null)
				throw new InvalidOperationException();

			// DragOver fires repeatedly while the cursor hovers, so CanDropNodeOnNode is called
			// many times for each drag.
			if (nodeToDropOn != null && this.listener.CanDropNodeOnNode(this.draggedNode, nodeToDropOn))
			{
				e.Effect = DragDropEffects.Move;
				this.ShowDropMarker(nodeToDropOn);
			}
			else
			{
				e.Effect = DragDropEffects.None;
				this.DropMarker.Hide();
			}
		}

		/// <summary>
		/// NodeBounds is taken as screen coordinates, because ShowDropMarker passes its Left and
		/// Bottom straight to the marker window.
		/// </summary>
		public class DropMarkerNodeBoundsRequiredEventArgs
		{
			public DropMarkerNodeBoundsRequiredEventArgs(TreeNode node)
			{
				Node = node;
			}

			public TreeNode Node { get; }

			public Rectangle? NodeBounds { get; set; }
		}

		/// <summary>
		/// Calls the handlers one at a time with one shared args object and stops at the first that
		/// sets NodeBounds; later handlers are not called. Returns null when there are no handlers
		/// or none set the bounds, and the caller then uses the default bounds.
		/// </summary>
		private Rectangle? TryGetCustomDropMarkerNodeBounds(TreeNode node)
		{
			if (CustomDropMarkerNodeBoundsRequired == null)
				return null;

			var args = new DropMarkerNodeBoundsRequiredEventArgs(node);

			foreach (var invoker in CustomDropMarkerNodeBoundsRequired.GetInvocationList())
			{
				invoker.DynamicInvoke(this, args);

				if (args.NodeBounds != null)
				{
					break;
				}
			}

			return args.NodeBounds;
		}

		private Rectangle GetDropMarkerNodeBounds(TreeNode node)
		{
			Rectangle nodeBounds = node.Bounds;
			Rectangle nodeScreenBounds = this.treeView.RectangleToScreen(nodeBounds);
			// Left and top are in screen space, while the width runs from the node's client left
			// to the right edge of the client area. For example, a node at client x 40 in a
			// 300-wide client area gives a width of 260.
			return new Rectangle(nodeScreenBounds.Left, nodeScreenBounds.Top, this.treeView.ClientRectangle.Width - nodeBounds.Left, nodeScreenBounds.Height);
		}

		private void ShowDropMarker(TreeNode targetNode)
		{
			Rectangle dropMarkerNodeBounds = this.TryGetCustomDropMarkerNodeBounds(targetNode) ?? this.GetDropMarkerNodeBounds(targetNode);
			// The marker sits on the bottom edge of the target node's bounds.
			this.DropMarker.Show(new Point(dropMarkerNodeBounds.Left, dropMarkerNodeBounds.Bottom), dropMarkerNodeBounds.Width);
		}

		/// <summary>
		/// CanDropNodeOnNode is asked on every drag-over and again at the drop. DropNodeOnNode is
		/// called only when that last answer is true.
		/// </summary>
		public interface IDragAndDropListener
		{
			bool CanDropNodeOnNode(TreeNode draggedNode, TreeNode nodeToDropOn);

			void DropNodeOnNode(TreeNode draggedNode, TreeNode nodeToDropOn);
		}
	}
}
