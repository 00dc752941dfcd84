// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), used because Outlook
// cannot run here: the items of a folder (contacts only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>The items of one folder.</summary>
	public class Items : IEnumerable
	{
		private readonly MAPIFolder owner;
		internal readonly List<ContactItem> List = new List<ContactItem>();

		internal Items(MAPIFolder owner) { this.owner = owner; }

		public int Count => List.Count;
		public object this[object index] => Col.Pick(List, index, c => c.FullName);
		public IEnumerator GetEnumerator() => List.GetEnumerator();

		/// <summary>A new contact of a contacts folder; it enters the folder on Save().</summary>
		public dynamic Add(object type = null)
		{
			if (owner.DefaultItemType != OlItemType.olContactItem)
				throw new COMException("このフォルダーには連絡先以外のアイテムを作成できません (stand-in).");
			return new ContactItem(owner);
		}

		/// <summary>
		/// The first item whose property equals the value (case-insensitive), or null.
		/// Filter: [Property]="value" where "" stands for a quote ('value' with '' works alike).
		/// </summary>
		public object Find(string filter)
		{
			string f = (filter ?? "").Trim();
			int close = f.IndexOf(']');
			int eq = close < 0 ? -1 : f.IndexOf('=', close);
			string value = eq < 0 ? "" : f.Substring(eq + 1).Trim();
			if (!f.StartsWith("[") || eq < 0 || f.Substring(close + 1, eq - close - 1).Trim().Length != 0
				|| value.Length < 2 || (value[0] != '"' && value[0] != '\'') || value[value.Length - 1] != value[0])
				throw new COMException("条件が正しくありません: " + filter);
			string q = value[0].ToString();
			value = value.Substring(1, value.Length - 2).Replace(q + q, q);
			var prop = typeof(ContactItem).GetProperty(f.Substring(1, close - 1).Trim());
			if (prop == null || prop.PropertyType != typeof(string))
				throw new COMException("プロパティが不明です: " + filter);
			foreach (var c in List)
				if (string.Equals((string)prop.GetValue(c), value, StringComparison.OrdinalIgnoreCase))
					return c;
			return null;
		}
	}

	/// <summary>A contact; every field is a string, null until set.</summary>
	public class ContactItem
	{
		private readonly MAPIFolder folder;

		internal ContactItem(MAPIFolder folder) { this.folder = folder; PropertyAccessor = new PropertyAccessor(this); }

		/// <summary>Empty until the first Save().</summary>
		public string EntryID { get; internal set; } = "";
		public PropertyAccessor PropertyAccessor { get; }

		public string FullName { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string NickName { get; set; }
		public string Email1Address { get; set; }
		public string Email1DisplayName { get; set; }
		public string WebPage { get; set; }
		public string CompanyName { get; set; }
		public string Department { get; set; }
		public string Body { get; set; }
		public string HomeTelephoneNumber { get; set; }
		public string BusinessTelephoneNumber { get; set; }
		public string MobileTelephoneNumber { get; set; }
		public string BusinessFaxNumber { get; set; }
		public string BusinessAddressPostalCode { get; set; }
		public string BusinessAddressState { get; set; }
		public string BusinessAddressCity { get; set; }
		public string BusinessAddressStreet { get; set; }
		public string BusinessAddressCountry { get; set; }

		/// <summary>Puts the contact in its folder (once).</summary>
		public void Save()
		{
			if (EntryID.Length == 0) EntryID = StoreFileIO.NewID();
			if (!folder.Items.List.Contains(this)) folder.Items.List.Add(this);
		}

		public void Delete()
		{
			if (!folder.Items.List.Remove(this))
				throw new COMException("アイテムは既に削除されています。");
		}
	}

	/// <summary>MAPI properties of an item by proptag URL; only a few a contact has.</summary>
	public class PropertyAccessor
	{
		private readonly ContactItem item;

		internal PropertyAccessor(ContactItem item) { this.item = item; }

		/// <summary>"http://schemas.microsoft.com/mapi/proptag/0x0037001e" and the like; throws for a property the item lacks.</summary>
		public object GetProperty(string SchemaName)
		{
			string tag = SchemaName ?? "";
			int at = tag.LastIndexOf("/0x", StringComparison.OrdinalIgnoreCase);
			uint code = 0;
			if (at >= 0) uint.TryParse(tag.Substring(at + 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code);
			string value = null;
			switch (code >> 16)
			{
				case 0x0037: value = item.FullName; break;   // PR_SUBJECT
				case 0x1000: value = item.Body; break;       // PR_BODY
			}
			if (value == null)
				throw new COMException("プロパティ \"" + SchemaName + "\" は不明か、見つかりません。");
			return value;
		}
	}
}
