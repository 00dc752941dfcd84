/*
 * These tests check the CsBecky readers against the sample Becky! data in tests/data/becky:
 * registry settings, the mailbox list with accounts and folder trees, filter files, address books
 * and vCard decoding. They also check the Seal helpers those readers use (paths, INI files,
 * quoted-printable). Data is found once, by walking up from the test base directory to a folder
 * that contains tests/data/becky, or else beside this source file. The helpers walk, groups and
 * contacts flatten STreeElement trees, so assertions compare sorted name lists and never depend on
 * read order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using CsBecky;
using Microsoft.Win32;
using Seal.Collections;
using Seal.General;
using Seal.Win32;
using Xunit;

namespace Becky2Outlook.Tests
{
	/// <summary>
	/// CsBecky over the Becky! data folder in data/becky (Shift_JIS, CRLF), and the Seal rules it
	/// stands on.
	/// </summary>
	public class CsBeckyTests
	{
		static readonly string Data = findData();
		static readonly string S = Path.DirectorySeparatorChar.ToString();

		static string findData([CallerFilePath] string source = "")
		{
			// The loop ends at the filesystem root, where GetDirectoryName returns null.
			for (string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
				if (Directory.Exists(Path.Combine(d, "tests", "data", "becky")))
					return Path.Combine(d, "tests", "data", "becky");
			return Path.Combine(Path.GetDirectoryName(source), "data", "becky");
		}

		/// <summary>
		/// Ordinal ordering sorts Japanese names by code unit, so the expected arrays do not change
		/// with the current culture.
		/// </summary>
		static string[] sorted(IEnumerable<string> items) { return items.OrderBy(s => s, StringComparer.Ordinal).ToArray(); }

		/// <summary>"parent/child" paths of the tree below node, each with the node's label.</summary>
		static IEnumerable<string> walk(STreeElement node, Func<object, string> label, string prefix = "")
		{
			// Only the node's descendants are yielded and never the node itself, which is why one
			// mailbox test adds the root's label by hand. For example, 友人 with child 学校 yields
			// "友人" and then "友人/学校".
			foreach (STreeElement child in node)
			{
				string name = prefix + label(child.Value);
				yield return name;
				foreach (string s in walk(child, label, name + "/"))
					yield return s;
			}
		}

		static IEnumerable<AddressGroup> groups(STreeElement node)
		{
			// This is a pre-order walk, with each group before its subgroups. The root's own Value
			// is not included.
			return node.SelectMany(c => new[] { (AddressGroup)c.Value }.Concat(groups(c)));
		}

		static Dictionary<string, Personal> contacts()
		{
			// ToDictionary throws on a repeated DisplayName, so display names must stay unique
			// across all sample books. Groups whose Members is null are skipped.
			return new BeckyAddressbook(Path.Combine(Data, "AddrBook")).Addressbooks
				.SelectMany(b => groups(b.Root)).Where(g => g.Members != null).SelectMany(g => g.Members)
				.ToDictionary(p => p.DisplayName);
		}

		static List<BMailBox> mailBoxes() { return new BMailBoxes(new BeckySetting { DataDir = Data }).MailBoxList; }

		[Fact]
		public void SettingsComeFromTheRegistryAndEnabledFollowsVersionString()
		{
			const string rimArts = @"Software\RimArts";
			// The whole RimArts key is deleted afterwards only if this test created it, so an
			// existing installation's key is left in place.
			bool existed = Registry.CurrentUser.OpenSubKey(rimArts) != null;
			RegistryKey key = Registry.CurrentUser.CreateSubKey(rimArts + @"\B2\Settings");
			// A null old value means the value was absent, so the finally block deletes it instead
			// of writing it back.
			object[] old = { key.GetValue("DataDir"), key.GetValue("VersionString") };
			try
			{
				key.SetValue("DataDir", Data);
				key.SetValue("VersionString", "2.75.01");
				BeckySetting setting = new global::CsBecky.CsBecky().Setting;
				Assert.True(setting.Enabled);
				Assert.Equal(Data, setting.DataDir);
				// Passing null makes the reader take AddrBook under the registry DataDir, which is
				// the sample data here, giving its two books.
				Assert.Equal(2, new BeckyAddressbook(null).Addressbooks.Count);   // AddrBook below DataDir

				key.SetValue("VersionString", "");
				// An empty VersionString turns Enabled off, and a new GlobalSettings reads the
				// registry again to show it.
				Assert.False(new GlobalSettings().Setting.Enabled);
			}
			finally
			{
				string[] names = { "DataDir", "VersionString" };
				for (int i = 0; i < names.Length; i++)
					if (old[i] == null) key.DeleteValue(names[i], false); else key.SetValue(names[i], old[i]);
				key.Close();
				if (!existed)
					Registry.CurrentUser.DeleteSubKeyTree(rimArts);
			}
		}

		[Fact]
		public void CopyKeepsEnabled()
		{
			BeckySetting turnedOff = new BeckySetting { VersionString = "2.75.01", DataDir = Data };
			turnedOff.Enabled = false;
			// The copy keeps Enabled false even though a version string is present. The next line
			// shows the copy also keeps Enabled true when there is no version string.
			Assert.False(new BeckySetting(turnedOff).Enabled);
			// A data folder chosen by hand where no Becky! is installed (as getSafeBeckyGlobalSettings does).
			Assert.True(new BeckySetting(new BeckySetting { DataDir = Data, Enabled = true }).Enabled);
		}

		[Fact]
		public void MailBoxesReadAccountsAndFolderTrees()
		{
			List<BMailBox> boxes = mailBoxes();
			Assert.Equal(2, boxes.Count);   // the blank line of folder.lst is no mailbox
			MailBoxProperty work = boxes[0].FMailBoxProperty, other = boxes[1].FMailBoxProperty;
			Assert.Equal("仕事用", work.Account.Name);
			Assert.Equal(ERecvProtocol.ERP_IMAP4rev1, work.Account.RecvProtocol);
			Assert.True(work.Account.Op25b);   // SMTPPort=587
			Assert.Equal(995, work.Misc.Pop3Port);
			Assert.True(work.Misc.SmtpAuthLogin && work.Misc.SmtpAuthCram_md5 && !work.Misc.SmtpAuthPlain);   // SMTPAUTHMODE=6
			Assert.Equal(EAuthentication.EAUTH_APOP, work.Misc.PbsAuthentication);
			// [account] without Name: numbered name; the Name of [Other] is not taken.
			Assert.Equal("Mailbox2", other.Account.Name);
			Assert.Equal("hanako@example.com", other.Account.MailAddress);
			Assert.False(other.Account.Op25b);
			Assert.Equal(110, other.Misc.Pop3Port);

			// #Attach (with its subfolder) is ignored; Sub and 顧客 inherit the parent's check.
			Func<object, string> label = v => ((BMailBoxFolder.BFolderNode)v).DisplayName + (((BMailBoxFolder.BFolderNode)v).DefaultCheck ? "+" : "-");
			// The + or - suffix carries DefaultCheck, so one comparison checks names and checks
			// together.
			Assert.Equal(sorted(new[] { "ごみ箱-", "受信箱+", "受信箱+/Sub+", "草稿+", "送信済み+", "送信箱+", "顧客+" }), sorted(walk(boxes[0].MbFolder.Root, label)));
			Assert.Equal("仕事用", ((BMailBoxFolder.BFolderNode)boxes[0].MbFolder.Root.Value).DisplayName);
			// All is taken over Root's direct children only, so only first-level folders are
			// checked to exist on disk.
			Assert.True(boxes[0].MbFolder.Root.All(c => Directory.Exists(((BMailBoxFolder.BFolderNode)c.Value).FullPath)));
			// The root's label is prepended, so the account name Mailbox2 appears alongside its
			// folders.
			Assert.Equal(sorted(new[] { "Mailbox2+", "ごみ箱-", "受信箱+" }), sorted(new[] { label(boxes[1].MbFolder.Root.Value) }.Concat(walk(boxes[1].MbFolder.Root, label))));
			Assert.Equal(EBeckyFolderType.EBFT_INBOX, global::CsBecky.CsBecky.BeckyFolderType("受信箱"));
			// A folder name that is not a known special folder maps to EBFT_UNKNOWN.
			Assert.Equal(EBeckyFolderType.EBFT_UNKNOWN, global::CsBecky.CsBecky.BeckyFolderType("顧客"));

			Assert.NotNull(boxes[0].InFilter);
			Assert.Single(boxes[0].OutFilter.Filters);
			// A mailbox with no IFilter.def leaves InFilter null instead of holding an empty
			// filter.
			Assert.Null(boxes[1].InFilter);
		}

		[Fact]
		public void MailBoxWithUnreadableSettingsDoesNotBreakTheList()
		{
			// FileShare.None keeps MailBox.ini locked while the list is read. The second box stays
			// in the list but is disabled and has no folder tree, while the first is unaffected.
			using (new FileStream(Path.Combine(Data, "efgh5678.mb", "MailBox.ini"), FileMode.Open, FileAccess.Read, FileShare.None))
			{
				List<BMailBox> boxes = mailBoxes();
				Assert.Equal(2, boxes.Count);
				Assert.True(boxes[0].Enable);
				Assert.False(boxes[1].Enable);
				Assert.Null(boxes[1].MbFolder);
			}
		}

		[Fact]
		public void FilterBlocksSplitMailBoxAndTabFields()
		{
			BeckyFilter filter = new BeckyFilter(Path.Combine(Data, "abcd1234.mb", "IFilter.def"));
			// These are the header values in this order: Version, AutoSorting, OnlyRead,
			// OnlyOneFolder.
			Assert.Equal(new[] { 1, 1, 0, 1 }, new[] { filter.Version, filter.AutoSorting, filter.OnlyRead, filter.OnlyOneFolder });
			Assert.Equal(2, filter.Filters.Count);   // the empty block and the unclosed one are dropped
			List<BeckyFilterItem> first = filter.Filters[0], second = filter.Filters[1];
			// Only the first item of a block carries the mailbox. Later items have a null MailBox,
			// and their tab-separated fields become Nodes, with an empty field kept as "".
			Assert.Equal(new[] { "!M", "abcd1234.mb", @"!!!!Inbox\Sub\" }, new[] { first[0].Command, first[0].MailBox, first[0].Nodes.Single() });
			Assert.Equal(new[] { "Subject:hello", "X", "WI" }, first[1].Nodes);
			Assert.Equal(new[] { "From:boss@example.jp", "", "I" }, first[2].Nodes);
			Assert.Null(first[1].MailBox);
			// "Version=9" inside a block is neither a header nor an item.
			Assert.Equal(new[] { "!M", "@1", "$X" }, second.Select(i => i.Command));
			Assert.Equal(@"顧客\", second[0].Nodes[0]);
			Assert.Equal("To:顧客@example.jp", second[1].Nodes[0]);
		}

		[Fact]
		public void AddressbooksHoldGroupsAndContacts()
		{
			string root = Path.Combine(Data, "AddrBook");
			// Ordering by FolderName gives stable indexes, because the reader's order is not
			// asserted.
			List<Addressbook> books = new BeckyAddressbook(root).Addressbooks.OrderBy(b => b.FolderName, StringComparer.Ordinal).ToList();
			Assert.Equal(new[] { "Main", "Private" }, books.Select(b => b.DisplayName));
			Assert.True(books.All(b => b.Enable));
			Assert.Equal("Main", new BeckyAddressbook(root, true).Addressbooks.Single().DisplayName);   // '~' excluded
			Assert.Equal(sorted(new[] { "仕事", "友人", "友人/学校" }), sorted(walk(books[0].Root, v => ((AddressGroup)v).Name)));
			// The LF-only file with no final line end keeps both cards, the last one whole.
			AddressGroup work = groups(books[0].Root).Single(g => g.Name == "仕事");
			Assert.Equal(sorted(new[] { "John Smith", "高橋 様" }), sorted(work.Members.Select(p => p.DisplayName)));
			Assert.Equal("takahashi@example.jp", work.Members.Single(p => p.DisplayName == "高橋 様").MailAddress);

			Personal taro = contacts()["山田 太郎"];
			Assert.Equal(new[] { "山田", "太郎", "たろう", "山田商事", "営業部", "taro@example.jp", "http://example.jp/taro", "一行目の続き" },
				new[] { taro.LastName, taro.FirstName, taro.Nickname, taro.Company, taro.Section, taro.MailAddress, taro.Url, taro.Note });
			// These show how the card's phone fields map onto Personal: home, company, fax and
			// then mobile.
			Assert.Equal(new[] { "03-3333-4444", "03-1111-2222", "03-5555-6666", "090-1234-5678" }, new[] { taro.HomePhone, taro.CompanyPhone, taro.FaxNumber, taro.MobilePhone });
			Assert.Equal(new[] { "丸の内1-1", "千代田区", "東京都", "100-0001", "日本" }, new[] { taro.Street, taro.City, taro.Pref, taro.Zip, taro.Country });
		}

		[Fact]
		public void CardsDecodeQuotedPrintableBase64AndLineEncodings()
		{
			Dictionary<string, Personal> all = contacts();
			Assert.Equal("日本 a=b", all["佐藤 花子 様"].Note);     // QUOTED-PRINTABLE, Shift_JIS bytes
			Assert.Equal("メモです", all["鈴木　一郎　部長"].Note);  // BASE64
			Assert.Equal("UTF-8の行", all["伊藤 美咲"].Note);       // utf8.bab
			Assert.Equal("中村", all["中村 健"].LastName);           // jis.bab (ISO-2022-JP)
			// The soft break "=\r\n" is removed, so the bytes on both lines join before the code
			// page 932 text is decoded.
			Assert.Equal("日本", QuotedPrintable.Decode("=93=FA=\r\n=96=7B", Encoding.GetEncoding(932)));   // soft line break
		}

		[Theory]
		[InlineData(0, null)]
		[InlineData(932, 932)]
		[InlineData(65001, 65001)]
		[InlineData(50220, 50220)]
		public void LineEncodingIsDetected(int writtenAs, int? expected)
		{
			// "伊藤 美咲" in UTF-8 is also valid Shift_JIS, so UTF-8 must be tried first.
			byte[] bytes = writtenAs == 0 ? Encoding.ASCII.GetBytes("FN:John") : Encoding.GetEncoding(writtenAs).GetBytes("FN:伊藤 美咲 ｱｲ");
			// Pure ASCII input yields null (no encoding chosen). The other cases must return
			// exactly the code page they were written in.
			Assert.Equal(expected, Common.DiscermEncoding(bytes)?.CodePage);
		}

		[Theory]
		[InlineData("FN:鈴木　一郎　部長", null, "鈴木", "一郎")]          // full-width spaces, honorific dropped
		[InlineData("FN:山田 太 郎 様", null, "山田", "太郎")]             // given name runs up to the honorific
		[InlineData("FN:株式会社テスト", null, "株式会社テスト", "")]
		[InlineData("FN:高橋 様", "N:Takahashi;Ken", "高橋", "")]          // single-byte N yields to the display name
		[InlineData("FN:佐藤 花子 様", "N:佐藤;様;花子", "佐藤", "花子")]  // the 様 rule
		[InlineData("FN:John Smith", "N:Smith;John", "Smith", "John")]
		[InlineData("FN:John Smith", null, "John Smith", null)]
		public void NamesSplitFromTheDisplayName(string fn, string n, string last, string first)
		{
			// Where drops a null N line, so a card may have FN alone.
			Personal p = new Personal(new[] { "BEGIN:VCARD", fn, n, "END:VCARD" }.Where(l => l != null).ToList());
			// With no N and a single-byte name, the whole display name goes to LastName and
			// FirstName stays null. A Japanese name that cannot be split gives "" instead.
			Assert.Equal(new[] { last, first }, new[] { p.LastName, p.FirstName });
		}

		[Fact]
		public void MakePathJoinsWindowsPartsWithThePlatformSeparator()
		{
			// Backslashes become the platform separator. A directory part keeps its trailing
			// separator, and a leading backslash on the name is dropped, as the x/a/b/f case
			// shows.
			Assert.Equal("data" + S + "abcd.mb" + S, WinFunc.MakePath(null, "data", @"abcd.mb\"));
			Assert.Equal("data" + S + "abcd.mb" + S + "MailBox.ini", WinFunc.MakePath(null, "data" + S + "abcd.mb" + S, "MailBox.ini"));
			Assert.Equal("x" + S + "a" + S + "b" + S + "f.txt", WinFunc.MakePath("", @"x\a\", @"\b\f", "txt"));
			// The extension gets exactly one dot, whether or not the argument starts with one.
			Assert.Equal("f.bak", WinFunc.MakePath(null, null, "f", ".bak"));
		}

		[Fact]
		public void IniFileFollowsGetPrivateProfileRules()
		{
			Win32IniFile other = new Win32IniFile(Path.Combine(Data, "efgh5678.mb", "MailBox.ini"));
			// Section and key names match in any case, and the returned value is trimmed.
			Assert.Equal("hanako@example.com", other.ReadString("ACCOUNT", "MailAddress"));   // any case, trimmed
			// The key Name exists only in [Other], so the default d comes back for [Account].
			Assert.Equal("d", other.ReadString("Account", "Name", "d"));   // only in another section
			Assert.Equal("ここではない", other.ReadString("other", "name"));
			Assert.Equal(7u, other.ReadInteger("Account", "KeepDays", 7));
			Win32IniFile work = new Win32IniFile(Path.Combine(Data, "abcd1234.mb", "MailBox.ini"));
			// A key that is present without a number gives 0, not the default, as
			// GetPrivateProfileInt does. A missing key gives the default, as on the line before.
			Assert.Equal(0u, work.ReadInteger("Account", "KeepDays", 7));   // present but no number
			Assert.Equal(587u, work.ReadInteger("Account", "SMTPPort", 25));
			// A file that does not exist behaves like one without the key, so the default is
			// returned.
			Assert.Equal("d", new Win32IniFile(Path.Combine(Data, "none.ini")).ReadString("A", "B", "d"));
		}
	}
}
