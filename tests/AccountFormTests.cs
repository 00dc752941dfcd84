using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook.Tests
{
	/// <summary>
	/// The folder job as the ribbon runs it: AccountForm over a Becky! data folder, OK, the
	/// ImportAccountFolderForm started and its confirmations answered, into the stand-in's store.
	/// </summary>
	public class AccountFormTests
	{
		/// <summary>
		/// CallerFilePath fills in this source file's path at compile time, so the data folder is
		/// found beside the source whatever the working directory is.
		/// </summary>
		static readonly string Data = findData();

		static string findData([CallerFilePath] string source = "")
		{
			return Path.Combine(Path.GetDirectoryName(source), "data", "becky");
		}

		/// <summary>
		/// Runs the wizard on dataDir with its first mailbox and account; setup may change the form
		/// before OK. Each confirmation's title goes to titles and is answered with choice.
		/// Returns the import window's log.
		/// </summary>
		static string runWizard(AddinHost host, string dataDir, int choice, List<string> titles = null, Action<AccountForm> setup = null)
		{
			var setting = host.Logic.BeckyGlobalSettings.Setting;
			setting.DataDir = dataDir;
			setting.Enabled = true;
			string log = null;
			// After this deadline any open modal form is closed, so a wizard that hangs ends the
			// test instead of blocking the OK click forever.
			var end = DateTime.Now.AddSeconds(60);
			using (AddinHost.Answer(f =>
			{
				if (DateTime.Now > end)
					f.Close();
				else if (f is ConfirmDialog)
				{
					titles?.Add(f.Text);
					((Button)f.Controls["choice" + choice]).PerformClick();
				}
				else if (f is ImportAccountFolderForm import)
				{
					// The first tick that sees the modal import form starts it. A later tick, once
					// the import has finished, reads the log and closes the form, which lets the
					// OK click return.
					if (!import.Finished)
						import.Start();
					else
					{
						log = import.LogText;
						import.Close();
					}
				}
			}))
			using (var form = new AccountForm(host.Logic))
			{
				form.Show();
				setup?.Invoke(form);
				((Button)form.Controls["okButton"]).PerformClick();
			}
			// Stays null if the import form was closed by the deadline before it finished.
			return log;
		}

		static Outlook.MAPIFolder root(AddinHost host)
		{
			return host.Application.Session.DefaultStore.GetRootFolder();
		}

		static string[] names(Outlook.MAPIFolder folder)
		{
			return sorted(folder.Folders.Cast<Outlook.MAPIFolder>().Select(f => f.Name).ToArray());
		}

		static string[] sorted(params string[] items)
		{
			// An ordinal sort makes the comparison of Japanese names independent of the culture.
			return items.OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		/// <summary>
		/// Becky's special folders land on Outlook's own folders, so the root holds these names,
		/// with 顧客 added as a new folder.
		/// </summary>
		static readonly string[] Expected = sorted("受信トレイ", "送信トレイ", "下書き", "送信済みアイテム", "削除済みアイテム", "連絡先", "顧客");

		[Fact]
		public void CheckedFoldersGoUnderTheAccountWithBeckysSpecialFoldersOnOutlooks()
		{
			using (var host = new AddinHost())
			{
				var titles = new List<string>();
				string log = runWizard(host, Data, 1, titles, form =>
				{
					var mailboxes = (ComboBox)form.Controls["mailboxList"];
					Assert.Equal(new object[] { "仕事用", "Mailbox2" }, mailboxes.Items.Cast<object>().ToArray());
					TreeNode mailbox = ((TreeView)form.Controls["folderTree"]).Nodes[0];
					Assert.Equal("仕事用", mailbox.Text);
					var folders = mailbox.Nodes.Cast<TreeNode>().ToDictionary(n => n.Text);
					Assert.Equal(sorted("受信箱", "送信箱", "草稿", "送信済み", "ごみ箱", "顧客"), sorted(folders.Keys.ToArray()));
					Assert.False(folders["ごみ箱"].Checked);
					Assert.True(folders["受信箱"].Nodes[0].Checked);
					// The trash starts unchecked and is checked here, so it maps onto 削除済みアイテム,
					// which still gets no subfolders.
					folders["ごみ箱"].Checked = true;
				});

				// The expected message is the whole log text, including the licence note that
				// follows the count with no space.
				Assert.Contains("7 件のフォルダーを移行しますライセンス制限により、最大10件まで処理されます。", log);
				Assert.Contains("処理を終了しました", log);
				// A single creation confirmation covers the whole run.
				Assert.Equal(new[] { "フォルダーの作成確認" }, titles);
				Assert.Equal(Expected, names(root(host)));
				Assert.Equal(new[] { "Sub" }, names(root(host).Folders["受信トレイ"]));
				Assert.Empty(names(root(host).Folders["削除済みアイテム"]));
			}
		}

		[Fact]
		public void ARunAgainAsksToSkipTheExistingFoldersAndMakesNoDuplicate()
		{
			using (var host = new AddinHost())
			{
				// This first run fills the store, so every folder in the second run already
				// exists.
				runWizard(host, Data, 1);
				var titles = new List<string>();
				// 以降確認しない: the first existing folder is asked about, the second is skipped quietly.
				string log = runWizard(host, Data, 1, titles);

				Assert.Equal(new[] { "既存フォルダーの確認" }, titles);
				Assert.Contains("をスキップしました", log);
				Assert.Contains("処理を終了しました", log);
				Assert.Equal(Expected, names(root(host)));
				Assert.Equal(new[] { "Sub" }, names(root(host).Folders["受信トレイ"]));
			}
		}

		[Fact]
		public void AnUnlicensedRunStopsAtTheTrialCap()
		{
			// Builds a one-mailbox Becky folder: folder.lst lists big.mb, and MailBox.ini names
			// the account, which holds P with subfolders F01 to F14.
			string dir = Path.Combine(Path.GetTempPath(), "b2o-big-" + Guid.NewGuid().ToString("N"));
			try
			{
				Directory.CreateDirectory(Path.Combine(dir, "big.mb"));
				File.WriteAllText(Path.Combine(dir, "folder.lst"), "big.mb\\\r\n");
				File.WriteAllText(Path.Combine(dir, "big.mb", "MailBox.ini"), "[Account]\r\nName=Big\r\n");
				// Fourteen folders exceed the trial cap of 10 named in the log, so the run has to
				// stop partway.
				for (int i = 1; i <= 14; i++)
					Directory.CreateDirectory(Path.Combine(dir, "big.mb", "P", "F" + i.ToString("00")));
				using (var host = new AddinHost())
				{
					// P is made only on the way to its checked folders, so it does not count.
					string log = runWizard(host, dir, 1, null, form =>
					{
						TreeNode p = ((TreeView)form.Controls["folderTree"]).Nodes[0].Nodes[0];
						p.Checked = false;
						foreach (TreeNode f in p.Nodes) f.Checked = true;
					});

					Assert.Contains("14 件のフォルダーを移行しますライセンス制限により、最大10件まで処理されます。", log);
					Assert.Contains("処理を中止しました", log);
					// All 14 are announced, yet exactly 10 get created, so the cap counts folders
					// as they are created.
					Assert.Equal(10, root(host).Folders["P"].Folders.Count);
				}
			}
			finally
			{
				// Runs even when an assertion fails, so the temporary folder is always removed.
				Directory.Delete(dir, true);
			}
		}
	}
}
