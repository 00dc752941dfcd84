using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook.Tests
{
	/// <summary>
	/// The contacts job as the ribbon runs it: contactWizard, ContactForm, ImportAddrbookForm and its
	/// ImportAddrbook worker, into the Outlook stand-in.
	/// </summary>
	public class ContactFormTests
	{
		/// <summary>
		/// CallerFilePath fills in the path this source file was compiled from, so the data folder
		/// beside it is found whatever the working directory is.
		/// </summary>
		static string data([CallerFilePath] string source = "")
		{
			return Path.Combine(Path.GetDirectoryName(source), "data", "becky");
		}

		/// <summary>
		/// Find searches nested controls too, and indexing [0] throws when no control has that
		/// name, so a renamed control fails the test at once.
		/// </summary>
		static void click(Form f, string name) { ((Button)f.Controls.Find(name, true)[0]).PerformClick(); }

		static void check(Form f, string name) { ((CheckBox)f.Controls.Find(name, true)[0]).Checked = true; }

		/// <summary>
		/// Runs the wizard on dataDir: Yes to the Becky! question, options() on the ContactForm, 次へ,
		/// 開始; other confirmations go on without asking again, a duplicate contact gets duplicate().
		/// Returns the import window's log.
		/// </summary>
		static string wizard(AddinHost host, string dataDir, Action<Form> options, Func<Form, int> duplicate = null)
		{
			host.Logic.BeckyGlobalSettings.Setting.DataDir = dataDir;
			host.Logic.BeckyGlobalSettings.Setting.VersionString = "2.75";
			string log = null;
			// The answer handler runs on every 50 ms timer tick while the ContactForm is still
			// open. This flag makes the options and the OK click happen only on the first tick.
			bool next = false;
			using (AddinHost.Answer(f =>
			{
				// 次へ opens the import window modally: clicked outside the timer's tick
				if (f is ContactForm) { if (!next) { next = true; options?.Invoke(f); f.BeginInvoke(new Action(() => click(f, "okButton"))); } }
				else if (f is ImportAddrbookForm i) { if (!i.Finished) i.Start(); else { log = i.LogText; i.Close(); } }
				else if (f is ConfirmDialog) click(f, "choice" + (f.Controls.ContainsKey("choice4") ? duplicate(f) : 1));
				else f.DialogResult = DialogResult.Yes;
			}))
				host.Logic.contactWizard();
			// The log stays null if the import window was never seen finished before contactWizard
			// returned.
			return log;
		}

		static Outlook.MAPIFolder contacts(AddinHost host)
		{
			return host.Application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
		}

		static IEnumerable<Outlook.ContactItem> all(Outlook.MAPIFolder folder)
		{
			// Recursion through Folders collects contacts at any depth, so the counts include
			// groups nested inside groups.
			return folder.Items.Cast<Outlook.ContactItem>().Concat(folder.Folders.Cast<Outlook.MAPIFolder>().SelectMany(all));
		}

		[Fact]
		public void ImportsTheCheckedGroupsAsJoinedFoldersWithEveryField()
		{
			using (var host = new AddinHost())
			{
				// The sample book holds 7 contacts in all: 2 in 仕事, 4 in 友人 and 1 in 友人/学校. With
				// connectCheck set, a subfolder's name is its full "parent/child" group path.
				string log = wizard(host, data(), f => check(f, "connectCheck"));
				Assert.StartsWith("処理対象の連絡先件数を算出しています...", log);
				Assert.Contains("7 件の連絡先情報を移行しますライセンス制限により、最大30件まで処理されます。", log);
				Assert.Contains("処理を終了しました", log);
				var root = contacts(host);
				Assert.Equal(2, root.Folders["仕事"].Items.Count);
				Assert.Equal(4, root.Folders["友人"].Items.Count);
				Assert.Equal(1, root.Folders["友人"].Folders["友人/学校"].Items.Count);
				// Items.Find takes an Outlook filter string on a property name in brackets.
				var taro = (Outlook.ContactItem)root.Folders["友人"].Items.Find("[Email1Address]=\"taro@example.jp\"");
				Assert.Equal(new[] { "山田 太郎", "山田", "太郎", "たろう", "山田商事", "営業部", "03-3333-4444", "03-1111-2222", "090-1234-5678",
					"03-5555-6666", "100-0001", "東京都", "千代田区", "丸の内1-1", "日本", "http://example.jp/taro", "一行目の続き" },
					new[] { taro.Email1DisplayName, taro.LastName, taro.FirstName, taro.NickName, taro.CompanyName, taro.Department,
					taro.HomeTelephoneNumber, taro.BusinessTelephoneNumber, taro.MobileTelephoneNumber, taro.BusinessFaxNumber,
					taro.BusinessAddressPostalCode, taro.BusinessAddressState, taro.BusinessAddressCity, taro.BusinessAddressStreet,
					taro.BusinessAddressCountry, taro.WebPage, taro.Body });
			}
		}

		[Fact]
		public void TopFolderTakesTheEnteredNameAndPrefixesTheGroupsBelowIt()
		{
			using (var host = new AddinHost())
			{
				// The entered name 移行 becomes a single folder under Contacts, and every group
				// folder below it gets the prefix, so 友人/学校 is named 移行/友人/学校.
				wizard(host, data(), f => { check(f, "topFolderCheck"); f.Controls.Find("topFolderText", true)[0].Text = "移行"; check(f, "connectCheck"); });
				var top = contacts(host).Folders["移行"];
				Assert.Equal(2, top.Folders["移行/仕事"].Items.Count);
				Assert.Equal(1, top.Folders["移行/友人"].Folders["移行/友人/学校"].Items.Count);
			}
		}

		[Fact]
		public void TheAnnouncedCountIsWhatIsImportedBelowAnUncheckedGroup()
		{
			using (var host = new AddinHost())
			{
				string log = wizard(host, data(), f =>
				{
					// Unchecking 友人 drops its own 4 contacts but keeps its checked child. That
					// makes 2 from 仕事 plus 1 from 学校, which is the 3 announced and the 3 imported.
					var friends = ((TreeView)f.Controls.Find("groupTree", true)[0]).Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("友人"));
					friends.Checked = false;
					friends.Nodes[0].Checked = true;
				});
				Assert.Contains("3 件の連絡先情報を移行します", log);
				Assert.Equal(3, all(contacts(host)).Count());
			}
		}

		[Fact]
		public void ASecondRunSkipsOrUpdatesDuplicateContactsAndCanBeCancelled()
		{
			using (var host = new AddinHost())
			{
				wizard(host, data(), null);
				// The first run leaves 7 contacts. Marking each of them 旧 shows afterwards which
				// ones a later run replaced.
				foreach (var c in all(contacts(host))) c.CompanyName = "旧";
				// スキップ, 更新, すべてスキップ: three dialogs, one contact replaced
				var answers = new Queue<int>(new[] { 0, 1, 2 });
				// This becomes true if any duplicate dialog listed the stored contact's 勤務先 value
				// 旧, which shows that the dialog compares against the existing contact.
				bool shown = false;
				string log = wizard(host, data(), null, f =>
				{
					var rows = f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>();
					shown |= rows.Any(r => r.Text == "勤務先" && r.SubItems[1].Text == "旧");
					// After the three queued answers, 4 is returned. Since すべてスキップ stops further
					// dialogs, Assert.Empty and the 6 unchanged contacts show that no fourth
					// dialog was needed.
					return answers.Count == 0 ? 4 : answers.Dequeue();
				});
				Assert.Empty(answers);
				Assert.True(shown);
				Assert.Contains("処理を終了しました", log);
				// The count stays 7, so a duplicate is skipped or updated in place and never added
				// as a second contact.
				Assert.Equal(7, all(contacts(host)).Count());
				Assert.Equal(6, all(contacts(host)).Count(c => c.CompanyName == "旧"));
				// すべて更新 at the first dialog replaces the rest
				int asked = 0;
				wizard(host, data(), null, f => { asked++; return 3; });
				// One call means すべて更新 answered every later duplicate without asking again.
				Assert.Equal(1, asked);
				Assert.Equal(7, all(contacts(host)).Count());
				Assert.DoesNotContain(all(contacts(host)), c => c.CompanyName == "旧");
				// 中止
				log = wizard(host, data(), null, f => 4);
				// Answer 4, 中止, ends the run, and the log shows it as stopped rather than
				// finished.
				Assert.Contains("処理を中止しました", log);
				Assert.DoesNotContain("処理を終了しました", log);
			}
		}

		[Fact]
		public void UnlicensedRunStopsAfterThirtyContacts()
		{
			string dir = Path.Combine(Path.GetTempPath(), "b2o-book-" + Guid.NewGuid().ToString("N"));
			// This builds a one-group address book of 35 vCards in a temporary folder, with a
			// B2.ini that holds only an empty [Settings] section.
			string group = Path.Combine(dir, "AddrBook", "Book", "Group");
			Directory.CreateDirectory(group);
			File.WriteAllText(Path.Combine(dir, "B2.ini"), "[Settings]\r\n");
			var book = new StringBuilder();
			for (int n = 0; n < 35; n++)
				book.Append("BEGIN:VCARD\r\nFN:User " + n + "\r\nEMAIL:u" + n + "@example.com\r\nNOTE:one\\ntwo\r\nEND:VCARD\r\n");
			File.WriteAllText(Path.Combine(group, "all.bab"), book.ToString());
			try
			{
				using (var host = new AddinHost())
				{
					string log = wizard(host, dir, f => { check(f, "topFolderCheck"); f.Controls.Find("topFolderText", true)[0].Text = "Becky"; });
					Assert.Contains("35 件の連絡先情報を移行しますライセンス制限により、最大30件まで処理されます。", log);
					// Reaching the 30-contact licence limit ends the run with the same stopped
					// message as a user cancel.
					Assert.Contains("処理を中止しました", log);
					var folder = contacts(host).Folders["Becky"].Folders["Group"];
					Assert.Equal(30, folder.Items.Count);
					// Outlook item collections are indexed from 1, so Items[1] is the first
					// imported contact.
					Assert.Equal("one" + Environment.NewLine + "two", ((Outlook.ContactItem)folder.Items[1]).Body);
				}
			}
			finally
			{
				// The temporary book lies outside the host's folder, so it is removed here and not
				// by AddinHost.Dispose.
				Directory.Delete(dir, true);
			}
		}
	}
}
