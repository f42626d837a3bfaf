/*
 * Declares the callback for a tree node's position change, passing the node and a step.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using XCtrls;

namespace VisualComponents
{
    public delegate void TreeNodePositionChangedHandler(TreeNode node, int step);
}
