using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook
{
	/// <summary>
	/// フォルダ移行画面: ImportFolder を動かし、その確認（フォルダ作成、既存フォルダのスキップ）に答える。
	/// </summary>
	public class ImportAccountFolderForm : ThreadViewForm
	{
		public ImportAccountFolderForm(Becky2OutlookLogic logic, Outlook.Account olAccount, TreeNode olRootNode,
			CsBecky.BMailBox bkMailbox, TreeNode bkRootNode) : base(logic)
		{
			this.Text = logic.Title + " - フォルダー移行 (" + bkRootNode.Text + " → " + olAccount.DisplayName + ")";
			Worker = new ImportFolder(logic, this, olAccount, olRootNode, bkMailbox, bkRootNode);
		}

		private ImportFolder FolderWorker
		{
			get { return (ImportFolder)Worker; }
		}

		/// <summary>
		/// フォルダ作成の確認: 作成、すべて作成（以降確認しない）、中止。作成先の Outlook の木に新しい
		/// フォルダを示す。
		/// </summary>
		public void ConfirmCreateFolder(TreeNode olRoot, TreeNode olNode, TreeNode bkRoot, TreeNode bkNode)
		{
			string message = "Becky! のフォルダー [" + nodePath(bkNode) + "] を" + Environment.NewLine
				+ "Outlook のフォルダー [" + nodePath(olNode) + "] として作成しますか？";
			switch (ConfirmDialog.Ask(this, "フォルダーの作成確認", message, treeView(olRoot, olNode), "作成", "すべて作成", "中止"))
			{
				case 0:
					break;
				case 1:
					FolderWorker.ConfirmCreateFolder = false;
					break;
				default:
					FolderWorker.Terminated = true;
					break;
			}
		}

		/// <summary>
		/// 既存フォルダの確認: そのフォルダは作らずにスキップする、以降確認しない、中止。
		/// </summary>
		public void ConfirmDuplicateFolder(string folder)
		{
			string message = "フォルダー [" + folder + "] は既にあります。作成せずにスキップします。";
			switch (ConfirmDialog.Ask(this, "既存フォルダーの確認", message, null, "スキップ", "以降確認しない", "中止"))
			{
				case 0:
					break;
				case 1:
					FolderWorker.ConfirmDuplicateFolder = false;
					break;
				default:
					FolderWorker.Terminated = true;
					break;
			}
		}

		/// <summary>
		/// 根からノードまでの名前を \ でつないだもの（TreeView に入っていないノードでも使える）。
		/// </summary>
		private static string nodePath(TreeNode node)
		{
			string path = node.Text;
			for (TreeNode p = node.Parent; p != null; p = p.Parent)
				path = p.Text + "\\" + path;
			return path;
		}

		/// <summary>
		/// root の木の写しを表示し、node に当たるノードを選んで青字にする。
		/// </summary>
		private static TreeView treeView(TreeNode root, TreeNode node)
		{
			var indexes = new Stack<int>();
			for (TreeNode n = node; n != root && n.Parent != null; n = n.Parent)
				indexes.Push(n.Index);
			var view = new TreeView() { Size = new Size(520, 200), HideSelection = false };
			TreeNode copy = (TreeNode)root.Clone();
			view.Nodes.Add(copy);
			while (0 < indexes.Count)
				copy = copy.Nodes[indexes.Pop()];
			copy.ForeColor = Color.Blue;
			view.ExpandAll();
			view.SelectedNode = copy;
			return view;
		}
	}
}
