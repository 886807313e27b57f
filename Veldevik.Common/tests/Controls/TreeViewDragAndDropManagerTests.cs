using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Veldevik.Common.Controls.TreeView;
using Xunit;

namespace Veldevik.Common.Tests.Controls
{
    public class TreeViewDragAndDropManagerTests
    {
        private class MouseTreeView : System.Windows.Forms.TreeView
        {
            public void PressAndMove()
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
            }
        }

        private class Listener : TreeViewDragAndDropManager.IDragAndDropListener
        {
            public string Drops = "";

            public bool CanDropNodeOnNode(TreeNode draggedNode, TreeNode nodeToDropOn) => nodeToDropOn.Text != "c";

            public void DropNodeOnNode(TreeNode draggedNode, TreeNode nodeToDropOn) =>
                Drops += draggedNode.Text + ">" + nodeToDropOn.Text;
        }

        /// <summary>
        /// Mono's drag loop ends on a left button release; under Xvfb nobody presses a button, so
        /// the test posts the release into Mono's message queue.
        /// </summary>
        private static void PostButtonUp(IntPtr handle)
        {
            var msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
                .GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null,
                    new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { handle, Enum.ToObject(msgType, 0x0202), IntPtr.Zero, IntPtr.Zero });
        }

        [Fact]
        public void DragShowsMarkerAtTargetAndDropsOnlyWhereListenerAllows()
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 300, 300) })
            {
                var tree = new MouseTreeView { Dock = DockStyle.Fill };
                var a = tree.Nodes.Add("a");
                var b = tree.Nodes.Add("b");
                var c = tree.Nodes.Add("c");
                form.Controls.Add(tree);
                form.Show();
                var listener = new Listener();
                var manager = new TreeViewDragAndDropManager(tree, listener) { DragAndDropEnabled = true };
                Func<Form> marker = () => Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "TreeViewDropMarkerWindow");
                Func<TreeNode, Point> pointOn = node => tree.PointToScreen(new Point(node.Bounds.X + 2, node.Bounds.Y + 2));

                // Over c (refused), then b; each is seen twice so that the status reply of the
                // first DragOver has arrived before the cursor moves on or the button is released.
                var targets = new Queue<TreeNode>(new[] { c, b });
                var seen = new List<string>();
                int hits = 0;
                tree.DragOver += (s, e) =>
                {
                    if (targets.Count == 0)
                        return;
                    if (tree.GetNodeAt(tree.PointToClient(Cursor.Position)) != targets.Peek())
                    {
                        Cursor.Position = pointOn(targets.Peek());
                        return;
                    }
                    if (++hits < 2)
                        return;
                    hits = 0;
                    seen.Add(targets.Dequeue().Text + " " + e.Effect + " " + marker().Visible);
                    if (targets.Count > 0)
                        Cursor.Position = pointOn(targets.Peek());
                    else
                    {
                        Rectangle nodeBounds = tree.RectangleToScreen(b.Bounds);
                        Assert.Equal(nodeBounds.Left, marker().Left);
                        Assert.True(marker().Top < nodeBounds.Bottom && nodeBounds.Bottom < marker().Bottom);
                        PostButtonUp(tree.Handle);
                    }
                };

                IntPtr handle = tree.Handle;
                using (new System.Threading.Timer(_ => PostButtonUp(handle), null, 10000, Timeout.Infinite))
                {
                    Cursor.Position = pointOn(a);
                    tree.PressAndMove();
                    for (int i = 0; i < 40 && listener.Drops == ""; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(25);
                    }
                }

                Assert.Equal(new[] { "c None False", "b Move True" }, seen);
                Assert.Equal("a>b", listener.Drops);
                manager.Dispose();
            }
        }
    }
}
