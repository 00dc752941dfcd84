/*
 * Drives the add-in's rule import wizard end to end on a Becky! mailbox built in a temp folder,
 * then checks the Outlook rules it made or the BizFilter/BizPlus rule files it saved. The
 * constructor writes B2.ini, folder.lst and one mailbox with an account address, points the
 * add-in's Becky settings at it and adds an Inbox subfolder named Sub. Each test writes
 * IFilter.def or OFilter.def through Filter and Block, then calls Run, which answers every form
 * the wizard shows until the import log can be read. Dispose removes the account's rule files and
 * the folders the constructor created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SsOutlook.BizFilter;
using SsModelDefine;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook.Tests
{
	/// <summary>
	/// The rule wizards run from ruleWizard on a Becky! mailbox in a temp folder, into the stand-in's
	/// rules and the Biz Filter rule files.
	/// </summary>
	public class RuleFormTests : IDisposable
	{
		readonly AddinHost host = new AddinHost();
		/// <summary>
		/// A GUID-named folder keeps each test's mailbox apart; Dispose deletes it with the rest.
		/// </summary>
		readonly string becky = Path.Combine(Path.GetTempPath(), "b2o-rule-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Holds only the add-in data folders that did not exist before the test, so Dispose
		/// removes what the test may have created and leaves folders that were already there.
		/// </summary>
		readonly string[] newDirs;
		Outlook.Store Store => host.Application.Session.DefaultStore;

		public RuleFormTests()
		{
			Directory.CreateDirectory(Path.Combine(becky, "test.mb"));
			Write("B2.ini", "[Settings]\r\n");
			Write("folder.lst", "test.mb\\\r\n");
			Write("test.mb/MailBox.ini", "[Account]\r\nName=テスト\r\nMailAddress=taro@example.jp\r\n");
			host.Logic.BeckyGlobalSettings.Setting.DataDir = becky;
			host.Logic.BeckyGlobalSettings.Setting.Enabled = true;
			Store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Folders.Add("Sub");
			newDirs = new[] { Dir("BizFilter"), Dir("BizPlus") }.Where(d => !Directory.Exists(d)).ToArray();
			// Clears any set left for this account in the user's AppData, so the Saved checks see
			// only this test's runs.
			DeleteSets();
		}

		void DeleteSets()
		{
			foreach (var addin in new[] { "BizFilter", "BizPlus" })
				File.Delete(Path.Combine(Dir(addin), "taro@example.jp.xml"));
		}

		public void Dispose()
		{
			host.Dispose();
			DeleteSets();
			// Delete failures are swallowed so one locked folder does not stop cleanup of the
			// others.
			foreach (var dir in newDirs.Append(becky))
				try { Directory.Delete(dir, true); } catch { }
		}

		/// <summary>
		/// Per-add-in data folder: roaming AppData, then the add-in's company name, then BizFilter
		/// or BizPlus.
		/// </summary>
		string Dir(string addin) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), host.Logic.AddinCompany, addin);
		/// <summary>
		/// Every mailbox file is written in code page 932 (Shift_JIS), so the Japanese names reach
		/// the importer in that encoding.
		/// </summary>
		void Write(string name, string text) => File.WriteAllText(Path.Combine(becky, name), text, Encoding.GetEncoding(932));
		void Filter(string file, params string[] blocks) => Write("test.mb/" + file, "Version=1\r\n" + string.Concat(blocks.Select(b => ":Begin \"\"\r\n" + b + ":End\r\n")));
		/// <summary>
		/// The first line names the destination as test.mb\ plus the folder path; each further
		/// argument becomes one CRLF-ended condition line.
		/// </summary>
		static string Block(string folder, params string[] lines) => "!M:test.mb\\" + folder + "\r\n" + string.Concat(lines.Select(l => l + "\r\n"));

		/// <summary>
		/// Runs the wizard (MessageBoxes Yes but save, "すべて作成", overwrite choice; pick may uncheck
		/// nodes) and returns the import log.
		/// </summary>
		string Run(EImportType type, int overwrite = 0, bool save = true, Action<TreeView> pick = null)
		{
			// log stays null unless the import form finishes, so the assert after the run fails a
			// wizard that ended early.
			string log = null;
			// Lets the rule form's OK be pressed once; if the rule form comes back after that, it
			// is closed instead of being answered again.
			bool clicked = false;
			// After 60 seconds every form shown is closed, so a stuck wizard ends the test.
			var end = DateTime.Now.AddSeconds(60);
			using (AddinHost.Answer(f =>
			{
				// Dispatch by form: the rule form gets the optional pick and then OK; the import
				// form is started and later read; a ConfirmDialog whose title contains "上書き" gets
				// button choice plus the overwrite index, any other ConfirmDialog choice1; any
				// other form gets Yes, except "保存の確認" with save false, which gets No.
				if (DateTime.Now > end || (f is RuleForm && clicked))
					f.Close();   // stuck: end the run instead of hanging
				else if (f is RuleForm)
				{
					clicked = true;
					pick?.Invoke((TreeView)f.Controls["ruleTree"]);
					// BeginInvoke posts the click to the form's message loop, so it runs after
					// this handler returns.
					f.BeginInvoke(new Action(((Button)f.Controls["okButton"]).PerformClick));
				}
				else if (f is ImportRuleForm r)
				{
					// The first call starts the import; a later call, once Finished is set, takes
					// LogText and closes the form.
					if (!r.Finished) r.Start();
					else { log = r.LogText; r.Close(); }
				}
				else if (f is ConfirmDialog)
					((Button)f.Controls["choice" + (f.Text.Contains("上書き") ? overwrite : 1)]).PerformClick();
				else
					f.DialogResult = (f.Text == "保存の確認" && !save) ? DialogResult.No : DialogResult.Yes;
			}))
				host.Logic.ruleWizard(type);
			Assert.NotNull(log);
			return log;
		}

		Outlook.Rule[] Rules() => Store.GetRules().Cast<Outlook.Rule>().ToArray();

		[Fact]
		public void IncomingFiltersBecomeReceiveRulesWithConditionsAndExceptions()
		{
			// The first block holds one condition per header kind for Inbox\Sub; the folder 顧客 in
			// the second block is not in the store; the third block targets the Inbox itself.
			Filter("IFilter.def",
				Block(@"!!!!Inbox\Sub\", "@0:Subject:hello\t", "@0:[body]:本文\t", "@0:*:X-ML: list\t", "@0:To:to@example.jp\t\tI",
					"@0:Cc:cc@example.jp\t", "@0:From:from@example.jp\t", "@0:Sender:sender@example.jp\t", "@0:Subject:spam\tX", "@0:Subject:unchecked\t"),
				Block(@"顧客\", "@0:Subject:customer\t"),
				Block(@"!!!!Inbox\", "@0:Subject:dropped\t"));
			// Unchecks the first block's last condition and the whole third block, so neither
			// reaches a rule.
			string log = Run(EImportType.INCOMING_RULE, pick: t => { t.Nodes[0].LastNode.Checked = false; t.Nodes[2].Checked = false; });

			// Unlicensed, the run stops at the trial cap, but the rule that reaches it is finished.
			Assert.Contains("スキップ：振り分け先のフォルダ [顧客]がありません。", log);
			var rule = Assert.Single(Rules());
			Assert.Equal(@"Becky! 受信ルール 受信トレイ\Sub", rule.Name);
			Assert.Equal(Outlook.OlRuleType.olRuleReceive, rule.RuleType);
			Assert.EndsWith(@"\受信トレイ\Sub", rule.Actions.MoveToFolder.Folder.FolderPath);
			Assert.Equal(new[] { "hello" }, rule.Conditions.Subject.Text);
			Assert.Equal(new[] { "本文" }, rule.Conditions.Body.Text);
			Assert.Equal(new[] { "X-ML: list" }, rule.Conditions.MessageHeader.Text);
			// To and Cc both become recipient addresses, and From and Sender both become sender
			// addresses, in block order.
			Assert.Equal(new[] { "to@example.jp", "cc@example.jp" }, rule.Conditions.RecipientAddress.Address);
			Assert.Equal(new[] { "from@example.jp", "sender@example.jp" }, rule.Conditions.SenderAddress.Address);
			// The condition carrying X in its second tab field lands in the rule's exceptions, not
			// its conditions.
			Assert.Equal(new[] { "spam" }, rule.Exceptions.Subject.Text);
		}

		[Fact]
		public void ExistingRulesAreSkippedKeptOnCancelOrRemadeOnOverwrite()
		{
			Filter("IFilter.def", Block(@"!!!!Inbox\Sub\", "@0:Subject:hello\t"));
			// The first run creates the rule; disabling it marks it, so later checks can tell
			// whether it was kept or remade.
			Run(EImportType.INCOMING_RULE);
			var rules = Store.GetRules();
			rules[1].Enabled = false;
			rules.Save();

			// Overwrite choice 1 skips the existing rule and logs the skip.
			Assert.Contains(@"スキップしています：仕分けルール [Becky! 受信ルール 受信トレイ\Sub]", Run(EImportType.INCOMING_RULE, overwrite: 1));
			// Choice 4 cancels the whole run.
			Assert.Contains("処理を中止しました", Run(EImportType.INCOMING_RULE, overwrite: 4));
			// Still disabled, so neither the skip nor the cancel touched the rule.
			Assert.False(Assert.Single(Rules()).Enabled);
			// Choice 0 remakes the rule; the new one is enabled.
			Run(EImportType.INCOMING_RULE, overwrite: 0);
			Assert.True(Assert.Single(Rules()).Enabled);
		}

		[Fact]
		public void UnlicensedSentRulesStopAtTheCap()
		{
			var sent = Store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail);
			for (int i = 1; i <= 8; i++)
				sent.Folders.Add("S" + i);
			// Eight blocks of one folder line and one condition each; per the test's assertion the
			// run stops at the cap after the third block, so three rules are made.
			Filter("OFilter.def", Enumerable.Range(1, 8).Select(i => Block(@"!!!Sent\S" + i + @"\", "@0:To:a" + i + "@example.jp\t")).ToArray());
			string log = Run(EImportType.OUTGOING_RULE);

			Assert.Contains("ライセンス制限により、最大5件まで処理されます。", log);
			var rules = Rules();
			Assert.Equal(3, rules.Length);   // the rule that reaches the cap is finished
			Assert.All(rules, r => Assert.Equal(Outlook.OlRuleType.olRuleSend, r.RuleType));
			// Send rules copy into their Sent subfolder rather than moving.
			Assert.Contains(@"\送信済みアイテム\S", rules[0].Actions.CopyToFolder.Folder.FolderPath);
		}

		/// <summary>
		/// Reads a saved set back: AddFolder registers the trigger folder, LazyLoad loads the
		/// account's file with no logger, and that folder's target list is returned.
		/// </summary>
		List<_TargetFolder> Saved(string addin, Outlook.OlDefaultFolders trigger)
		{
			var set = new _AccountRule(Dir(addin), "taro@example.jp");
			var folder = new _FolderInfo(Store.GetDefaultFolder(trigger));
			set.AddFolder(folder);
			Assert.True(set.LazyLoad(null));
			return set.FilterRules[folder].TargetFolders;
		}

		/// <summary>
		/// The condition held by child i of a tree element.
		/// </summary>
		static _Condition Cond(Seal.Collections.STreeElement e, int i) => (_Condition)e.Children[i].Value;

		[Fact]
		public void BizFilterRuleSetIsSavedWithNestingAndFlags()
		{
			// Two unlicensed runs, each within the trial cap, add to the same saved set.
			Filter("IFilter.def", Block(@"!!!!Inbox\Sub\", "@0:Subject:a\t\tW", "@1:From:b\t\tI", "@2:[body]:c\t\tR", "@0:To:e\t"));
			Assert.Contains("処理を終了しました", Run(EImportType.INCOMING_FILTER));
			// The $X:1 line marks this Inbox target disabled, and [filename] with X in the second
			// field becomes a NotExist check on AttachFileName.
			Filter("IFilter.def", Block(@"!!!!Inbox\", "$X:1", "@0:[filename]:d\tX\t", "@0:Subject:unchecked\t"), Block(@"顧客\", "@0:Subject:x\t\t"));
			// Drops the "unchecked" condition, leaving only the [filename] one under the Inbox
			// target.
			string log = Run(EImportType.INCOMING_FILTER, pick: t => t.Nodes[0].LastNode.Checked = false);

			Assert.Contains("スキップ：振り分け先のフォルダ [顧客]がありません。", log);
			var targets = Saved("BizFilter", Outlook.OlDefaultFolders.olFolderInbox);
			// The Inbox target from the second run comes before the Sub target from the first in
			// the same saved set.
			Assert.Equal(new[] { "!!!!Inbox", @"!!!!Inbox\Sub" }, targets.Select(t => t.Name));
			Assert.EndsWith(@"\受信トレイ\Sub", targets[1].Folder.FolderPath);
			Assert.True(targets[0].Disabled);
			Assert.False(targets[1].Disabled);
			var d = Assert.Single(targets[0].TopCondition.Children);
			Assert.True(((_Condition)d.Value).NotExist);
			Assert.Equal(new[] { "AttachFileName" }, ((_Condition)d.Value).Keys);
			var top = targets[1].TopCondition;
			Assert.Equal(new[] { "a", "e" }, top.Children.Select(c => ((_Condition)c.Value).Text));
			Assert.Equal(EStrComparisonType.CONTAINS, Cond(top, 0).ComparisonType);
			Assert.True(Cond(top.Children[0], 0).IgnoreCase);
			var body = Cond(top.Children[0].Children[0], 0);
			Assert.True(body.RegExp);
			Assert.Equal(new[] { "Body" }, body.Keys);
			Assert.Equal(EStrComparisonType.EQUAL, Cond(top, 1).ComparisonType);
		}

		[Fact]
		public void BizPlusSetIsSavedOnlyOnYesUnderBizPlus()
		{
			// With the filter add-in set to BIZ_PLUS, the set is written under the BizPlus folder.
			host.Logic.localSettings.Data.Option.FilterAddin = LocalSetting.EFilterAddin.BIZ_PLUS;
			Filter("OFilter.def", Block(@"!!!Sent\", "@0:To:x@example.jp\t"));
			string file = Path.Combine(Dir("BizPlus"), "taro@example.jp.xml");

			// Answering No to the save confirmation cancels the run, and nothing is written.
			Assert.Contains("処理を中止しました", Run(EImportType.OUTGOING_FILTER, save: false));
			Assert.False(File.Exists(file));
			Run(EImportType.OUTGOING_FILTER);
			Assert.True(File.Exists(file));
			// No file appears in the BizFilter folder for this account.
			Assert.False(File.Exists(Path.Combine(Dir("BizFilter"), "taro@example.jp.xml")));
			Assert.Equal("!!!Sent", Assert.Single(Saved("BizPlus", Outlook.OlDefaultFolders.olFolderSentMail)).Name);
		}

		[Fact]
		public void ExistingBizFilterTargetIsKeptAndMovedToTheFrontOrReplaced()
		{
			// Five nodes: a run that ends exactly at the trial cap still finishes and saves.
			Filter("IFilter.def", Block(@"!!!!Inbox\Sub\", "@0:Subject:one\t", "@0:Subject:two\t"), Block(@"!!!!Inbox\", "@0:Subject:b\t"));
			Assert.Contains("処理を終了しました", Run(EImportType.INCOMING_FILTER));
			Filter("IFilter.def", Block(@"!!!!Inbox\", "@0:Subject:b2\t"));

			// Choice 1 keeps the existing Inbox target with its old condition b, while the list
			// order still puts Inbox first.
			Run(EImportType.INCOMING_FILTER, overwrite: 1);
			var targets = Saved("BizFilter", Outlook.OlDefaultFolders.olFolderInbox);
			Assert.Equal(new[] { "!!!!Inbox", @"!!!!Inbox\Sub" }, targets.Select(t => t.Name));
			Assert.Equal("b", Cond(targets[0].TopCondition, 0).Text);

			// Choice 0 replaces the Inbox target with b2; the list stays at two targets.
			Run(EImportType.INCOMING_FILTER, overwrite: 0);
			targets = Saved("BizFilter", Outlook.OlDefaultFolders.olFolderInbox);
			Assert.Equal(2, targets.Count);
			Assert.Equal("b2", Cond(targets[0].TopCondition, 0).Text);
		}
	}
}
