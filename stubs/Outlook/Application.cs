// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), used because Outlook
// cannot run here. Only the members the project calls; it keeps a real store in a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders
	{
		olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6,
		olFolderContacts = 10, olFolderDrafts = 16,
	}

	public enum OlItemType { olMailItem = 0, olContactItem = 2 }

	public enum OlRuleType { olRuleReceive = 0, olRuleSend = 1 }

	public enum OlAddressEntryUserType
	{
		olExchangeUserAddressEntry = 0, olExchangeDistributionListAddressEntry = 1,
		olExchangePublicFolderAddressEntry = 2, olExchangeAgentAddressEntry = 3,
		olExchangeOrganizationAddressEntry = 4, olExchangeRemoteUserAddressEntry = 5,
		olOutlookContactAddressEntry = 10, olOutlookDistributionListAddressEntry = 11,
	}

	public delegate void ApplicationEvents_11_StartupEventHandler();
	public delegate void ApplicationEvents_11_QuitEventHandler();

	/// <summary>Application events; Quit is reached only through this interface, as in Outlook.</summary>
	public interface ApplicationEvents_11_Event
	{
		event ApplicationEvents_11_StartupEventHandler Startup;
		event ApplicationEvents_11_QuitEventHandler Quit;
	}

	/// <summary>Outlook's main window (nothing in it here).</summary>
	public class Explorer { }

	/// <summary>
	/// Outlook itself: loads the store from StoreFile (or makes a Japanese Outlook's default
	/// profile) and writes it back on Quit().
	/// </summary>
	public class Application : ApplicationEvents_11_Event
	{
		private ApplicationEvents_11_QuitEventHandler quit;
		private readonly Explorer explorer = new Explorer();

		public Application(string storeFile)
		{
			StoreFile = storeFile;
			Session = new NameSpace(this);
			COMAddIns = new Microsoft.Office.Core.COMAddIns(this);
			if (!string.IsNullOrEmpty(storeFile) && File.Exists(storeFile))
				StoreFileIO.Load(Session, storeFile);
			else
				Session.CreateDefaultProfile("taro@example.jp", "山田 太郎");
		}

		public string StoreFile { get; }
		public NameSpace Session { get; }
		public Microsoft.Office.Core.COMAddIns COMAddIns { get; }

		public event ApplicationEvents_11_StartupEventHandler Startup;
		event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
		{
			add { quit += value; }
			remove { quit -= value; }
		}

		public NameSpace GetNamespace(string type)
		{
			if (type != "MAPI")
				throw new COMException("サポートされていない名前空間です: " + type);
			return Session;
		}

		public object ActiveWindow() => explorer;

		/// <summary>Raised by the host once the add-ins are loaded.</summary>
		public void RaiseStartup() => Startup?.Invoke();

		/// <summary>Raises Quit, then writes the store back to StoreFile.</summary>
		public void Quit()
		{
			quit?.Invoke();
			if (!string.IsNullOrEmpty(StoreFile))
				StoreFileIO.Save(Session, StoreFile);
		}
	}

	/// <summary>The MAPI session.</summary>
	public class NameSpace
	{
		internal NameSpace(Application application) { Application = application; }

		public Application Application { get; }
		public Accounts Accounts { get; } = new Accounts();
		public Stores Stores { get; } = new Stores();
		public Store DefaultStore { get; internal set; }

		public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType) => DefaultStore.GetDefaultFolder(folderType);

		/// <summary>The folder with that EntryID in any store, or null.</summary>
		internal MAPIFolder FindFolder(string entryID)
		{
			foreach (Store s in Stores.List)
			{
				var f = s.Root.Find(x => x.EntryID == entryID);
				if (f != null) return f;
			}
			return null;
		}

		internal void CreateDefaultProfile(string address, string userName)
		{
			var store = new Store(this, address, StoreFileIO.NewID());
			store.Root = new Folder(store, null, address, OlItemType.olMailItem, StoreFileIO.NewID(), null);
			(string, OlDefaultFolders)[] defaults = {
				("受信トレイ", OlDefaultFolders.olFolderInbox), ("送信済みアイテム", OlDefaultFolders.olFolderSentMail),
				("下書き", OlDefaultFolders.olFolderDrafts), ("削除済みアイテム", OlDefaultFolders.olFolderDeletedItems),
				("送信トレイ", OlDefaultFolders.olFolderOutbox), ("連絡先", OlDefaultFolders.olFolderContacts) };
			foreach (var (name, type) in defaults)
				store.Root.Folders.List.Add(new Folder(store, store.Root, name, Folders.ItemTypeOf(type), StoreFileIO.NewID(), type));
			Stores.List.Add(store);
			DefaultStore = store;
			Accounts.List.Add(new Account { DisplayName = address, SmtpAddress = address, UserName = userName, DeliveryStore = store });
		}
	}

	public class Account
	{
		public string DisplayName { get; internal set; }
		public string SmtpAddress { get; internal set; }
		public string UserName { get; internal set; }
		public Store DeliveryStore { get; internal set; }
	}

	public class Accounts : IEnumerable
	{
		internal readonly List<Account> List = new List<Account>();
		public int Count => List.Count;
		public Account this[object index] => Col.Pick(List, index, a => a.DisplayName);
		public IEnumerator GetEnumerator() => List.GetEnumerator();
	}

	/// <summary>A message store: a folder tree and its saved rules.</summary>
	public class Store
	{
		internal Store(NameSpace session, string displayName, string storeID)
		{
			Session = session; DisplayName = displayName; StoreID = storeID;
		}

		internal NameSpace Session { get; }
		internal Folder Root { get; set; }
		/// <summary>The rules as last committed by Rules.Save() (as they go to the file).</summary>
		internal System.Xml.Linq.XElement SavedRules { get; set; }

		public string DisplayName { get; }
		public string StoreID { get; }

		public MAPIFolder GetRootFolder() => Root;

		public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
			=> Root.Find(f => f.DefaultType == folderType) ?? throw new COMException("既定のフォルダーがありません: " + folderType);

		/// <summary>A fresh copy of the saved rules; changes reach the store on Rules.Save().</summary>
		public Rules GetRules() => new Rules(this, StoreFileIO.ReadRules(SavedRules, Session));
	}

	public class Stores : IEnumerable
	{
		internal readonly List<Store> List = new List<Store>();
		public int Count => List.Count;
		public Store this[object index] => Col.Pick(List, index, s => s.DisplayName);
		public IEnumerator GetEnumerator() => List.GetEnumerator();
	}

	/// <summary>Outlook collections count from 1; a string index picks by name (case-insensitive).</summary>
	internal static class Col
	{
		internal static T Pick<T>(List<T> list, object index, Func<T, string> name)
		{
			if (index is string s)
			{
				foreach (var t in list)
					if (string.Equals(name(t), s, StringComparison.OrdinalIgnoreCase)) return t;
			}
			else if (index is IConvertible)
			{
				int i = Convert.ToInt32(index);
				if (1 <= i && i <= list.Count) return list[i - 1];
			}
			throw new COMException("配列のインデックスが範囲外です。");
		}
	}
}
