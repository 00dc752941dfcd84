using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CsBecky;

namespace Becky2Outlook
{
	/// <summary>
	/// アドレス帳の移行ウィンドウ: ImportAddrbook を動かし、その確認に答える
	/// </summary>
	public class ImportAddrbookForm : ThreadViewForm
	{
		private static readonly string[] ConfirmChoices = { "続行", "続行 (以後確認しない)", "中止" };

		public ImportAddrbookForm(Becky2OutlookLogic logic, TreeNode contactRoot, string beckyAddrbookFolder, string beckyAddrbook, bool createTopFolder, string topFolder, bool connectFolderName, bool folderOnly, TreeNode root)
			: base(logic)
		{
			this.Text = logic.Title + " - アドレス帳の移行";
			Worker = new ImportAddrbook(logic, this, contactRoot, beckyAddrbookFolder, beckyAddrbook, createTopFolder, topFolder, connectFolderName, folderOnly, root);
		}

		private ImportAddrbook AddrbookWorker
		{
			get { return (ImportAddrbook)Worker; }
		}

		/// <summary>フォルダ作成の確認</summary>
		public void ConfirmCreateFolder(TreeNode contactRoot, TreeNode contact, TreeNode addrBookRoot, TreeNode addrbook)
		{
			int choice = ConfirmDialog.Ask(this, "フォルダ作成の確認",
				"連絡先フォルダ [" + nodePath(contact) + "] を作成し、[" + beckyPath(addrbook) + "] を移行します。", null, ConfirmChoices);
			if (choice == 1) AddrbookWorker.ConfirmCreateFolder = false;
			else if (choice != 0) Worker.Terminated = true;
		}

		/// <summary>同名フォルダがあるときの確認</summary>
		public void ConfirmDuplicateFolder(TreeNode contactRoot, TreeNode contact, TreeNode abRoot, TreeNode addrbook)
		{
			int choice = ConfirmDialog.Ask(this, "フォルダ重複の確認",
				"連絡先フォルダ [" + nodePath(contact) + "] は既にあります。このフォルダに移行しますか?", null, ConfirmChoices);
			if (choice == 1) AddrbookWorker.ConfirmDuplicateFolder = false;
			else if (choice != 0) Worker.Terminated = true;
		}

		/// <summary>連絡先作成の確認 (confirmed なら確認済みなので聞かない)</summary>
		public void ConfirmCreateContact(TreeNode contact, TreeNode addrbook, Personal person, bool confirmed)
		{
			if (confirmed) return;
			int choice = ConfirmDialog.Ask(this, "連絡先作成の確認",
				"連絡先 [" + person.DisplayName + " <" + person.MailAddress + ">] を [" + nodePath(contact) + "] に作成します。", null, ConfirmChoices);
			if (choice == 1) AddrbookWorker.ConfirmCreateContact = false;
			else if (choice != 0) Worker.Terminated = true;
		}

		/// <summary>
		/// メールアドレスが同じ連絡先があるときの確認: Outlook と Becky! の値を並べて見せる
		/// </summary>
		public void ConfirmDuplicateContact(TreeNode contact, List<OutlookContactValue> contacts, TreeNode cFolder, Personal person, ref ImportAddrbook.EBehaviorDuplicateContact behavior)
		{
			var list = new ListView() { View = View.Details, FullRowSelect = true, GridLines = true, Size = new Size(520, 260) };
			list.Columns.Add("項目", 110);
			list.Columns.Add("Outlook", 200);
			list.Columns.Add("Becky!", 200);
			foreach (var value in contacts)
			{
				var row = Logic.BeckyOutlookContacts.Find(c => c.OutlookProp == value.OutlookProp);
				object becky = null;
				var info = (row == null) ? null : typeof(Personal).GetProperty(row.BeckyProp);
				if (info != null) becky = info.GetValue(person);
				list.Items.Add(new ListViewItem(new[] { value.OutlookTitle, oneLine(value.Value), oneLine(becky) }));
			}
			int choice = ConfirmDialog.Ask(this, "連絡先重複の確認",
				"[" + nodePath(contact) + "] には メールアドレス [" + person.MailAddress + "] の連絡先が既にあります。", list,
				"スキップ", "更新", "すべてスキップ", "すべて更新", "中止");
			switch (choice)
			{
				case 0: behavior = ImportAddrbook.EBehaviorDuplicateContact.EBDC_SKIP; break;
				case 1: behavior = ImportAddrbook.EBehaviorDuplicateContact.EBDC_UPDATE; break;
				case 2:
					behavior = ImportAddrbook.EBehaviorDuplicateContact.EBDC_SKIP;
					AddrbookWorker.SkipDuplicateContact = behavior;
					break;
				case 3:
					behavior = ImportAddrbook.EBehaviorDuplicateContact.EBDC_UPDATE;
					AddrbookWorker.SkipDuplicateContact = behavior;
					break;
				default: Worker.Terminated = true; break;
			}
		}

		/// <summary>ノードの位置 (ルートからの Text を \ で結ぶ)</summary>
		private static string nodePath(TreeNode node)
		{
			return (node.Parent == null) ? node.Text : nodePath(node.Parent) + "\\" + node.Text;
		}

		/// <summary>アドレス帳のグループの位置 (ルートはアドレス帳の表示名)</summary>
		private static string beckyPath(TreeNode node)
		{
			var book = node.Tag as Addressbook;
			string name = (book == null) ? node.Text : book.DisplayName;
			return (node.Parent == null) ? name : beckyPath(node.Parent) + "\\" + name;
		}

		private static string oneLine(object value)
		{
			return (value == null) ? "" : value.ToString().Replace("\r\n", " ").Replace("\\n", " ").Replace("\n", " ");
		}
	}
}
