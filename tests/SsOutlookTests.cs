/*
 * Tests for the SsOutlook Globals helpers and the BizFilter rule classes, on an Outlook
 * Application built over a store.xml file in a GUID-named temp folder that Dispose deletes. The
 * Globals tests cover subject decoding, name and address splitting, address and date checks,
 * disabling an add-in through the current user's Outlook Addins registry key or its COM add-in
 * entry, and reading item properties. The BizFilter tests save a rule set with nested conditions
 * and read it back, and check how a failed save is reported.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Seal.Collections;
using Seal.Slogger;
using SsModelDefine;
using SsOutlook;
using SsOutlook.BizFilter;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook.Tests
{
	/// <summary>
	/// SsOutlook's Globals and BizFilter on the Outlook stand-in, each in its own temp folder.
	/// </summary>
	public class SsOutlookTests : IDisposable
	{
		const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";
		readonly string dir = Path.Combine(Path.GetTempPath(), "SsOutlookTests-" + Guid.NewGuid().ToString("N"));
		readonly Outlook.Application app;

		public SsOutlookTests()
		{
			Directory.CreateDirectory(dir);
			app = new Outlook.Application(Path.Combine(dir, "store.xml"));
		}

		public void Dispose() => Directory.Delete(dir, true);

		/// <summary>
		/// B-encoded words are decoded; malformed base64, an unterminated word, an unknown charset
		/// and Q encoding all come back unchanged.
		/// </summary>
		[Theory]
		[InlineData("=?ISO-2022-JP?B?GyRCMnE1RCROJCpDTiRpJDsbKEI=?=", "会議のお知らせ")]
		[InlineData("=?UTF-8?b?44GT44KT44Gr44Gh44Gv?=", "こんにちは")]
		[InlineData("=?UTF-8?B?**not base64**?=", "=?UTF-8?B?**not base64**?=")]
		[InlineData("=?UTF-8?B", "=?UTF-8?B")]
		[InlineData("=?X-NO-SUCH-CHARSET?B?44GT?=", "=?X-NO-SUCH-CHARSET?B?44GT?=")]
		[InlineData("=?UTF-8?Q?abc?=", "=?UTF-8?Q?abc?=")]
		[InlineData("plain subject", "plain subject")]
		[InlineData("", "")]
		public void DecodeMailSubjectDecodesBase64WordsAndKeepsTheRest(string subject, string expected)
		{
			Assert.Equal(expected, Globals.DecodeMailSubject(subject));
		}

		/// <summary>
		/// An address in angle brackets or parentheses is split off and the rest becomes the
		/// trimmed name, quotes kept; a "&lt;" inside quotes is skipped and a missing "&gt;" still
		/// yields the address; empty or blank input returns false and leaves both outputs null.
		/// </summary>
		[Theory]
		[InlineData("\"山田\" <taro@example.jp>", true, "taro@example.jp", "\"山田\"")]
		[InlineData("「名前」 a@b.jp", true, "「名前」 a@b.jp", "")]
		[InlineData("  taro (taro@example.jp)", true, "taro@example.jp", "taro")]
		[InlineData("\"a<b\" <c@d.jp>", true, "c@d.jp", "\"a<b\"")]
		[InlineData("Name <a@b.jp", true, "a@b.jp", "Name")]
		[InlineData("Name ()", false, "", "Name")]
		[InlineData(" \t ", false, null, null)]
		[InlineData("", false, null, null)]
		public void GetNameAndAddrSplitsNameAndAddress(string token, bool exists, string address, string name)
		{
			string a = null, n = null;
			Assert.Equal(exists, Globals.getNameAndAddr(token, ref a, ref n));
			Assert.Equal(address, a);
			Assert.Equal(name, n);
		}

		/// <summary>
		/// Only a bare address passes; forms with a display name fail, as do null and empty input.
		/// </summary>
		[Theory]
		[InlineData("taro@example.jp", true)]
		[InlineData("Name <taro@example.jp>", false)]
		[InlineData("\"山田\" <taro@example.jp>", false)]
		[InlineData("no-at-sign", false)]
		[InlineData("", false)]
		[InlineData(null, false)]
		public void IsValidMailAddressTakesABareAddressOnly(string address, bool valid)
		{
			Assert.Equal(valid, Globals.IsValidMailAddress(address));
		}

		/// <summary>
		/// Checks both edges of the accepted range, one year inside and one outside at each end.
		/// </summary>
		[Theory]
		[InlineData(1998, false)]
		[InlineData(1999, true)]
		[InlineData(2222, true)]
		[InlineData(2223, false)]
		public void IsValidDateTimeTakesYears1999To2222(int year, bool valid)
		{
			Assert.Equal(valid, Globals.IsValidDateTime(new DateTime(year, 6, 1)));
		}

		[Fact]
		public void DisableAddinWritesLoadBehavior2ToTheCurrentUserKey()
		{
			// A unique key name keeps the test from touching a real add-in; finally removes the
			// key even when an assert fails.
			string name = "SsOutlookTests." + Guid.NewGuid().ToString("N");
			try
			{
				using (var key = Registry.CurrentUser.CreateSubKey(AddinsKey + name))
					key.SetValue("LoadBehavior", 3);
				string err = "";
				// With no COM add-in passed, the registry key is changed: LoadBehavior goes from 3
				// to 2.
				Assert.True(Globals.DisableAddin(app, null, name, ref err), err);
				using (var key = Registry.CurrentUser.OpenSubKey(AddinsKey + name))
					Assert.Equal(2, key.GetValue("LoadBehavior"));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(AddinsKey + name, false);
			}
		}

		[Fact]
		public void DisableAddinDisconnectsTheComAddInWhenNoKeyExists()
		{
			// No registry key exists for these names, so disabling falls back to the COM add-in
			// entry; the second add-in checks that only the matching one is disconnected.
			var other = new Microsoft.Office.Core.COMAddIn { Description = "Other", Connect = true };
			var addin = new Microsoft.Office.Core.COMAddIn { Description = "SsOutlookTests." + Guid.NewGuid().ToString("N"), Connect = true };
			app.COMAddIns.Add(other);
			app.COMAddIns.Add(addin);
			string err = "";
			Assert.True(Globals.DisableAddin(app, addin, addin.Description, ref err), err);
			Assert.False(addin.Connect);
			Assert.True(other.Connect);
		}

		[Fact]
		public void DisableAddinReportsAnAddinNotFound()
		{
			string err = "";
			// With neither a key nor a COM add-in, the call returns false and names the add-in in
			// the error text.
			Assert.False(Globals.DisableAddin(app, null, "NoSuchAddin", ref err));
			Assert.Equal("アドインリストに [NoSuchAddin]が見つかりませんでした", err);
		}

		[Fact]
		public void ContactItemPropertyAndDumpOutlookPropertyReadWhatTheItemHas()
		{
			var contacts = app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
			Outlook.ContactItem contact = contacts.Items.Add(Outlook.OlItemType.olContactItem);
			contact.FullName = "山田 太郎";
			// For a contact, "subject" reads back the full name; an unknown property name throws.
			Assert.Equal("山田 太郎", Globals.ContactItemProperty(contact.PropertyAccessor, contact, "subject"));
			Assert.ThrowsAny<Exception>(() => Globals.ContactItemProperty(contact.PropertyAccessor, contact, "no_such_name"));

			var logger = new SscLogger(Path.Combine(dir, "dump.log"));
			Globals.DumpOutlookProperty(contact.PropertyAccessor, logger);
			var lines = File.ReadAllLines(Path.Combine(dir, "dump.log"));
			// Each log line is cut after its first "] " so only the property text is compared.
			Assert.Equal(new[] { "PR_SUBJECT:山田 太郎", "PR_SUBJECT_W:山田 太郎" }, lines.Select(l => l.Substring(l.IndexOf("] ") + 2)));
		}

		[Fact]
		public void GetMAPIPropertyOfNullIsEmpty()
		{
			// A null accessor gives an empty string rather than throwing.
			Assert.Equal("", Globals.GetMAPIProperty(null, 0x0037001E));
		}

		[Fact]
		public void BizFilterRuleSetIsSavedAndReadBackWithNestingAndFlags()
		{
			var store = app.Session.DefaultStore;
			var inbox = new _FolderInfo(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
			var sent = new _FolderInfo(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail));
			var drafts = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDrafts);
			var logger = new SscLogger(Path.Combine(dir, "biz.log"));
			// filterDataPath derives the data folder from the given BizFilter directory.
			string data = _FolderRule.filterDataPath(Path.Combine(dir, "BizFilter"));

			var rules = new _AccountRule(data, "taro@example.jp");
			rules.AddFolder(inbox);
			rules.AddFolder(sent);
			Assert.True(rules.LazyLoad(logger));
			// One target holds two top-level conditions; the first has a NotExist, RegExp child on
			// Body.
			var target = new _TargetFolder(drafts) { Name = "下書き", Disabled = true };
			var top = target.TopCondition.Add(new STreeElement(new _Condition
			{
				ComparisonType = EStrComparisonType.CONTAINS, IgnoreCase = true, Keys = { "Subject", "To" }, Text = "hello",
			}));
			top.Add(new STreeElement(new _Condition { NotExist = true, RegExp = true, Keys = { "Body" }, Text = "^x" }));
			target.TopCondition.Add(new STreeElement(new _Condition { Keys = { "From" }, Text = "a@b.jp" }));
			rules.FilterRules[inbox].TargetFolders.Add(target);
			// The Sent trigger gets its own target, so the read-back below can check that a
			// trigger not registered again still loads.
			rules.FilterRules[sent].TargetFolders.Add(new _TargetFolder(drafts));
			Assert.True(rules.Save(logger));
			Assert.True(File.Exists(Path.Combine(data, "taro@example.jp.xml")));

			var back = new _AccountRule(data, "taro@example.jp");
			var inboxAgain = new _FolderInfo(store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
			back.AddFolder(inboxAgain);
			Assert.True(back.LazyLoad(logger));
			Assert.Single(back.FilterRules[sent].TargetFolders);   // a trigger not registered is kept
			// The lookup matches by folder using fresh _FolderInfo objects, not the ones used to
			// save; the Inbox has no target pointing at itself, so that lookup gives null.
			var found = back.FindFolderTarget(inboxAgain, new _FolderInfo(drafts));
			Assert.NotNull(found);
			Assert.Null(back.FindFolderTarget(inbox, inbox));
			Assert.Equal("下書き", found.Name);
			Assert.True(found.Disabled);
			var conds = found.TopCondition.Children;
			Assert.Equal(2, conds.Count);
			var first = (_Condition)conds[0].Value;
			// DisplayName is built from the keys, the text, the comparison and the flags.
			Assert.Equal("Subject,To のいずれか に hello を含む (大文字小文字を区別しない)", first.DisplayName);
			var nested = (_Condition)conds[0].Children.Single().Value;
			Assert.Equal("Body に ^x と一致しない (正規表現)", nested.DisplayName);
			Assert.Equal(new[] { "Body" }, nested.Keys);
			Assert.True(nested.NotExist && nested.RegExp && !nested.IgnoreCase);
			Assert.Equal("From に a@b.jp と一致する", ((_Condition)conds[1].Value).DisplayName);
			Assert.Empty(conds[1].Children);
		}

		[Fact]
		public void BizFilterSaveFailureIsLoggedAndFalse()
		{
			// A plain file sits where the data folder should be, so Save cannot write; it returns
			// false and logs the failure.
			string blocker = Path.Combine(dir, "file");
			File.WriteAllText(blocker, "");
			var logger = new SscLogger(Path.Combine(dir, "fail.log"));
			Assert.False(new _AccountRule(blocker, "taro@example.jp").Save(logger));
			Assert.Contains("BizFilter ルールを保存できませんでした", File.ReadAllText(logger.FileName));
		}
	}
}
