using System.Windows.Forms;

namespace Becky2Outlook
{
	/// <summary>
	/// A wizard's checked tree: the check a user gives a node goes to its whole subtree, whose nodes
	/// can still be changed one by one afterwards.
	/// </summary>
	internal static class TreeViewChecks
	{
		public static void CheckSubtrees(TreeView tree)
		{
			bool cascading = false;
			tree.AfterCheck += (s, e) =>
			{
				if (cascading) return;
				cascading = true;
				setChecked(e.Node.Nodes, e.Node.Checked);
				cascading = false;
			};
		}

		private static void setChecked(TreeNodeCollection nodes, bool check)
		{
			foreach (TreeNode node in nodes)
			{
				node.Checked = check;
				setChecked(node.Nodes, check);
			}
		}
	}
}
