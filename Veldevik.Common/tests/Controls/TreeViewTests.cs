using System.Windows.Forms;
using Veldevik.Common.Controls.TreeView;
using Xunit;

namespace Veldevik.Common.Tests.Controls
{
    public class TreeViewTests
    {
        private class ClickTreeView : CustomDrawnTreeView
        {
            public void ClickNode(TreeNode node) =>
                OnNodeMouseClick(new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 5, 5));
        }

        [Fact]
        public void ExpandButtonClickTogglesAndOtherClickOnlySelects()
        {
            using (var tree = new ClickTreeView { NodePartHitTestEnabled = true })
            {
                var first = tree.Nodes.Add("first");
                first.Nodes.Add("child");
                var second = tree.Nodes.Add("second");
                second.Nodes.Add("child");
                tree.CreateControl();
                Assert.True(tree.IsHandleCreated);
                var part = NodePart.ExpandButton;
                tree.NodePartHitTest += (s, e) => e.NodePart = part;

                tree.ClickNode(first);
                Assert.True(first.IsExpanded);

                part = NodePart.None;
                tree.ClickNode(second);
                Assert.Same(second, tree.SelectedNode);
                Assert.False(second.IsExpanded);
            }
        }
    }
}
