using System;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook
{
	/// <summary>
	/// 振り分けルール移行のウィンドウ: Outlook のルール (ImportRule) か Biz Filter のルール (ImportBizFilterRule)
	/// を作る worker を動かし、その確認に答える
	/// </summary>
	public class ImportRuleForm : ThreadViewForm
	{
		private const string CreateTitle = "振り分けルールの作成確認";
		private const string OverwriteTitle = "振り分けルールの上書き確認";

		public ImportRuleForm(Becky2OutlookLogic logic, Outlook.Account olAccount, Outlook.Account olTarget, TreeNode rootNode, EImportType importType)
			: base(logic)
		{
			this.Text = logic.Title + " - " + Becky2OutlookLogic.ImportFormTitle(importType);
			this.BackColor = Becky2OutlookLogic.ImportFormBackColor(importType);
			if (importType == EImportType.INCOMING_FILTER || importType == EImportType.OUTGOING_FILTER)
				Worker = new ImportBizFilterRule(logic, this, olAccount, olTarget, rootNode, importType);
			else
				Worker = new ImportRule(logic, this, olAccount, olTarget, rootNode, importType);
		}

		private ImportRule RuleWorker
		{
			get { return (ImportRule)Worker; }
		}

		/// <summary>
		/// フォルダへのルールを作るか確かめる: 作成 / すべて作成 (以後確かめない) / 中止
		/// </summary>
		public void ConfirmCreateRule(TreeNode folderNode, EImportType type)
		{
			var lines = new ListBox() { Size = new Size(520, 96) };
			foreach (TreeNode line in folderNode.Nodes)
				lines.Items.Add(line.Text);
			string path = Becky2OutlookLogic.convertBkFolderToOutlookFolder(folderNode.Text).TrimEnd('\\');
			int choice = ConfirmDialog.Ask(this, CreateTitle,
				string.Format("フォルダ [{0}] への{1}を作成しますか？（Becky! の条件: {2} 件）", path, Becky2OutlookLogic.ImportRuleTitle(type), folderNode.Nodes.Count),
				lines, "作成", "すべて作成", "中止");
			if (choice == 1)
				RuleWorker.ConfirmCreateRule = false;
			else if (choice != 0)
				RuleWorker.Terminated = true;
		}

		/// <summary>
		/// 同じ名前の Outlook のルールがあるとき: 上書き / スキップ / すべて上書き / すべてスキップ / 中止
		/// </summary>
		public void ConfirmOverwriteRule(OutlookRules rules, EImportType type, ref bool skipVerified)
		{
			askOverwrite(string.Format("仕分けルール [{0}] はすでにあります。削除して作り直しますか？", rules.RuleName), ref skipVerified);
		}

		/// <summary>
		/// 同じ振り分け先の Biz Filter のルールがあるとき: 上書き (置き換え) / スキップ (残して先頭へ) / すべて上書き /
		/// すべてスキップ / 中止
		/// </summary>
		public void ConfirmOverwriteBizFilterRule(string name, EImportType type, ref bool skip_rule)
		{
			askOverwrite(string.Format("{0}の振り分け先のフォルダルール [{1}] はすでにあります。置き換えますか？", Becky2OutlookLogic.ImportRuleTitle(type), name), ref skip_rule);
		}

		private void askOverwrite(string message, ref bool skip)
		{
			int choice = ConfirmDialog.Ask(this, OverwriteTitle, message, null, "上書き", "スキップ", "すべて上書き", "すべてスキップ", "中止");
			switch (choice)
			{
				case 0:
					skip = false;
					break;
				case 1:
					skip = true;
					break;
				case 2:
					skip = false;
					RuleWorker.ConfirmOverwriteRule = ImportRule.EBehaviorOverwriteRule.EBDC_NONE;
					break;
				case 3:
					skip = true;
					RuleWorker.ConfirmOverwriteRule = ImportRule.EBehaviorOverwriteRule.EBDC_SKIP;
					break;
				default:
					RuleWorker.Terminated = true;
					break;
			}
		}
	}
}
