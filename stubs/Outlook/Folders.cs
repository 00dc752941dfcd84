// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), used because Outlook
// cannot run here: folders of the stand-in's store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>A folder of a store. Every folder is made as a Folder.</summary>
	public class MAPIFolder
	{
		internal MAPIFolder(Store store, MAPIFolder parent, string name, OlItemType itemType, string entryID, OlDefaultFolders? defaultType)
		{
			Store = store; ParentFolder = parent; Name = name; DefaultItemType = itemType;
			EntryID = entryID; DefaultType = defaultType;
			Folders = new Folders(this);
			Items = new Items(this);
		}

		internal MAPIFolder ParentFolder { get; private set; }
		/// <summary>The default folder type this folder is registered with, if any.</summary>
		internal OlDefaultFolders? DefaultType { get; }

		public string Name { get; }
		public string EntryID { get; }
		public OlItemType DefaultItemType { get; }
		public bool ShowAsOutlookAB { get; set; }
		public Store Store { get; }
		public Folders Folders { get; }
		public Items Items { get; }
		/// <summary>The parent folder; for a store's root, the NameSpace.</summary>
		public object Parent => (object)ParentFolder ?? Store.Session;
		/// <summary>\\store\folder\sub</summary>
		public string FolderPath => ParentFolder == null ? "\\\\" + Name : ParentFolder.FolderPath + "\\" + Name;

		/// <summary>Removes the folder with all below it; a store's root or default folder cannot go.</summary>
		public void Delete()
		{
			if (ParentFolder == null || DefaultType != null)
				throw new COMException("このフォルダーは削除できません: " + Name);
			ParentFolder.Folders.List.Remove(this);
			ParentFolder = null;
		}

		/// <summary>This folder or the first below it that matches, depth first.</summary>
		internal MAPIFolder Find(Func<MAPIFolder, bool> match)
		{
			if (match(this)) return this;
			foreach (var f in Folders.List)
			{
				var found = f.Find(match);
				if (found != null) return found;
			}
			return null;
		}
	}

	public class Folder : MAPIFolder
	{
		internal Folder(Store store, MAPIFolder parent, string name, OlItemType itemType, string entryID, OlDefaultFolders? defaultType)
			: base(store, parent, name, itemType, entryID, defaultType) { }
	}

	/// <summary>The subfolders of one folder.</summary>
	public class Folders : IEnumerable
	{
		private readonly MAPIFolder owner;
		internal readonly List<MAPIFolder> List = new List<MAPIFolder>();

		internal Folders(MAPIFolder owner) { this.owner = owner; }

		public int Count => List.Count;
		public MAPIFolder this[object index] => Col.Pick(List, index, f => f.Name);
		public IEnumerator GetEnumerator() => List.GetEnumerator();

		/// <summary>
		/// Makes a subfolder. type (OlDefaultFolders) gives its item type: contacts for
		/// olFolderContacts, mail otherwise; without it the parent's item type. A name already
		/// there (case-insensitive) throws COMException.
		/// </summary>
		public MAPIFolder Add(string name, object type = null)
		{
			if (string.IsNullOrEmpty(name))
				throw new COMException("フォルダー名が指定されていません。");
			foreach (var f in List)
				if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
					throw new COMException("フォルダーを作成できません。同じ名前のフォルダーが既に存在します: " + name);
			var itemType = (type is OlDefaultFolders || type is int) ? ItemTypeOf((OlDefaultFolders)type) : owner.DefaultItemType;
			var folder = new Folder(owner.Store, owner, name, itemType, StoreFileIO.NewID(), null);
			List.Add(folder);
			return folder;
		}

		internal static OlItemType ItemTypeOf(OlDefaultFolders type)
			=> type == OlDefaultFolders.olFolderContacts ? OlItemType.olContactItem : OlItemType.olMailItem;
	}
}
