/*
 * Prints the Becky! settings to the console. The data folder comes from the settings or from the
 * first argument. For each mailbox it prints the account, an indented folder tree and both filter
 * files, and then it prints each address book's groups and members, recursing through nested
 * groups.
 */
using System;
using System.IO;
using System.Text;
using CsBecky;
using Seal.Collections;
using Seal.Win32;

namespace CsBeckyExample
{
	/// <summary>Prints the mailboxes, folder trees, filters and address books of a Becky! data folder.</summary>
	static class Program
	{
		static void Main(string[] args)
		{
			// UTF-8 is used without a byte-order mark, and AutoFlush means nothing is left
			// unwritten when `Main` returns.
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
			BeckySetting setting = new BeckySetting(new CsBecky.CsBecky().Setting);
			// The first argument replaces the data folder read from the settings.
			if (0 < args.Length)
				setting.DataDir = args[0];
			Console.WriteLine("データフォルダ: {0} (バージョン: {1})", setting.DataDir, setting.VersionString);
			// With no data folder there is nothing to read, so the program stops after the header
			// line.
			if (string.IsNullOrEmpty(setting.DataDir))
				return;

			foreach (BMailBox box in new BMailBoxes(setting).MailBoxList)
			{
				// A mailbox whose settings cannot be read is still listed, but without its folders
				// and filters.
				if (!box.Enable)
				{
					Console.WriteLine("メールボックス: (設定を読めません)");
					continue;
				}
				Console.WriteLine("メールボックス: {0} <{1}>", box.FMailBoxProperty.Account.Name, box.FMailBoxProperty.Account.MailAddress);
				printFolders(box.MbFolder.Root, 1);
				printFilter("IFilter.def", box.InFilter);
				printFilter("OFilter.def", box.OutFilter);
			}

			foreach (Addressbook book in new BeckyAddressbook(WinFunc.MakePath(null, setting.DataDir, "AddrBook")).Addressbooks)
			{
				Console.WriteLine("アドレス帳: {0}", book.DisplayName);
				if (book.Enable)
					foreach (STreeElement group in book.Root)
						printGroup(group, 1);
			}
		}

		static void printFolders(STreeElement node, int depth)
		{
			BMailBoxFolder.BFolderNode folder = (BMailBoxFolder.BFolderNode)node.Value;
			// The indent is two spaces per level, so the root prints at 2 spaces and its children
			// at 4; "x" marks folders with `DefaultCheck`.
			Console.WriteLine("{0}[{1}] {2}", new string(' ', depth * 2), folder.DefaultCheck ? "x" : " ", folder.DisplayName);
			foreach (STreeElement child in node)
				printFolders(child, depth + 1);
		}

		static void printFilter(string name, BeckyFilter filter)
		{
			// A mailbox without that filter file prints nothing for it.
			if (filter == null)
				return;
			Console.WriteLine("  {0} Version={1} AutoSorting={2}", name, filter.Version, filter.AutoSorting);
			foreach (var block in filter.Filters)
			{
				Console.WriteLine("    :Begin");
				// Each item prints its command, its mailbox in brackets and its nodes joined with
				// " | ".
				foreach (BeckyFilterItem item in block)
					Console.WriteLine("      {0} [{1}] {2}", item.Command, item.MailBox, string.Join(" | ", item.Nodes));
			}
		}

		static void printGroup(STreeElement node, int depth)
		{
			AddressGroup group = (AddressGroup)node.Value;
			Console.WriteLine("{0}グループ: {1}", new string(' ', depth * 2), group.Name);
			// A group with null `Members` prints only its name and its subgroups.
			if (group.Members != null)
				foreach (Personal p in group.Members)
					Console.WriteLine("{0}- {1} (姓: {2} 名: {3}) <{4}> {5}", new string(' ', depth * 2 + 2), p.DisplayName, p.LastName, p.FirstName, p.MailAddress, p.Note);
			foreach (STreeElement child in node)
				printGroup(child, depth + 1);
		}
	}
}
