// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), used because Outlook
// cannot run here: reads and writes the stand-in's store as a readable XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// The store file: &lt;OutlookStore&gt; with &lt;Store&gt; (its &lt;Folder&gt; tree with
	/// &lt;Contact&gt;s, and its saved &lt;Rules&gt;) and &lt;Account&gt;s naming their store.
	/// </summary>
	internal static class StoreFileIO
	{
		/// <summary>
		/// The stub makes each EntryID from a new GUID as 32 upper-case hex digits. Outlook's own
		/// EntryIDs are also hex strings, but they are longer and their length varies.
		/// </summary>
		internal static string NewID() => Guid.NewGuid().ToString("N").ToUpperInvariant();

		private static IEnumerable<PropertyInfo> ContactFields
			=> typeof(ContactItem).GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != nameof(ContactItem.EntryID));

		private static IEnumerable<PropertyInfo> ConditionFields => typeof(RuleConditions).GetProperties();

		internal static void Save(NameSpace ns, string path)
		{
			var root = new XElement("OutlookStore",
				ns.Stores.List.Select(s => new XElement("Store",
					new XAttribute("StoreID", s.StoreID), new XAttribute("DisplayName", s.DisplayName),
					new XAttribute("Default", s == ns.DefaultStore),
					WriteFolder(s.Root), s.SavedRules)),
				ns.Accounts.List.Select(a => new XElement("Account",
					new XAttribute("DisplayName", a.DisplayName), new XAttribute("SmtpAddress", a.SmtpAddress),
					new XAttribute("UserName", a.UserName), new XAttribute("DeliveryStore", a.DeliveryStore.StoreID))));
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			// Entitized line ends keep a contact's CR LF as it was.
			var settings = new System.Xml.XmlWriterSettings { Indent = true, NewLineHandling = System.Xml.NewLineHandling.Entitize };
			using (var w = System.Xml.XmlWriter.Create(path, settings))
				new XDocument(root).Save(w);
		}

		private static XElement WriteFolder(MAPIFolder f)
			=> new XElement("Folder",
				new XAttribute("Name", f.Name), new XAttribute("EntryID", f.EntryID),
				new XAttribute("DefaultItemType", f.DefaultItemType),
				f.DefaultType == null ? null : new XAttribute("DefaultFolder", f.DefaultType),
				f.ShowAsOutlookAB ? new XAttribute("ShowAsOutlookAB", true) : null,
				f.Items.List.Select(c => new XElement("Contact", new XAttribute("EntryID", c.EntryID),
					ContactFields.Where(p => p.GetValue(c) != null).Select(p => new XElement(p.Name, p.GetValue(c))))),
				f.Folders.List.Select(WriteFolder));

		internal static void Load(NameSpace ns, string path)
		{
			var doc = XDocument.Load(path);
			foreach (var se in doc.Root.Elements("Store"))
			{
				var store = new Store(ns, (string)se.Attribute("DisplayName"), (string)se.Attribute("StoreID"));
				store.Root = ReadFolder(store, null, se.Element("Folder"));
				ns.Stores.List.Add(store);
				if ((bool?)se.Attribute("Default") == true || ns.DefaultStore == null) ns.DefaultStore = store;
			}
			// Rules last: their target folders may be in any store.
			foreach (var se in doc.Root.Elements("Store"))
				ns.Stores.List.First(s => s.StoreID == (string)se.Attribute("StoreID")).SavedRules = se.Element("Rules");
			foreach (var ae in doc.Root.Elements("Account"))
				ns.Accounts.List.Add(new Account {
					DisplayName = (string)ae.Attribute("DisplayName"), SmtpAddress = (string)ae.Attribute("SmtpAddress"),
					UserName = (string)ae.Attribute("UserName"),
					DeliveryStore = ns.Stores.List.FirstOrDefault(s => s.StoreID == (string)ae.Attribute("DeliveryStore")) });
		}

		private static Folder ReadFolder(Store store, MAPIFolder parent, XElement fe)
		{
			var def = (string)fe.Attribute("DefaultFolder");
			var folder = new Folder(store, parent, (string)fe.Attribute("Name"),
				(OlItemType)Enum.Parse(typeof(OlItemType), (string)fe.Attribute("DefaultItemType")), (string)fe.Attribute("EntryID"),
				def == null ? (OlDefaultFolders?)null : (OlDefaultFolders)Enum.Parse(typeof(OlDefaultFolders), def));
			folder.ShowAsOutlookAB = (bool?)fe.Attribute("ShowAsOutlookAB") ?? false;
			foreach (var ce in fe.Elements("Contact"))
			{
				var c = new ContactItem(folder) { EntryID = (string)ce.Attribute("EntryID") };
				foreach (var p in ContactFields)
					p.SetValue(c, (string)ce.Element(p.Name));
				folder.Items.List.Add(c);
			}
			foreach (var sub in fe.Elements("Folder"))
				folder.Folders.List.Add(ReadFolder(store, folder, sub));
			return folder;
		}

		/// <summary>The rules as saved: conditions and exceptions that are on or hold values, move/copy targets by EntryID.</summary>
		internal static XElement WriteRules(List<Rule> rules)
			=> new XElement("Rules", rules.Select(r => new XElement("Rule",
				new XAttribute("Name", r.Name ?? ""), new XAttribute("Enabled", r.Enabled),
				new XAttribute("RuleType", r.RuleType), new XAttribute("ExecutionOrder", r.ExecutionOrder),
				WriteConditions("Conditions", r.Conditions), WriteConditions("Exceptions", r.Exceptions),
				new XElement("Actions", WriteAction("MoveToFolder", r.Actions.MoveToFolder), WriteAction("CopyToFolder", r.Actions.CopyToFolder)))));

		private static XElement WriteConditions(string name, RuleConditions c)
			=> new XElement(name, ConditionFields.Select(p =>
			{
				var cond = p.GetValue(c);
				var (enabled, values, valueName) = cond is TextRuleCondition t
					? (t.Enabled, (string[])t.Text, "Text")
					: (((AddressRuleCondition)cond).Enabled, (string[])((AddressRuleCondition)cond).Address, "Address");
				return enabled || values != null
					? new XElement(p.Name, new XAttribute("Enabled", enabled), values?.Select(v => new XElement(valueName, v)))
					: null;
			}));

		private static XElement WriteAction(string name, MoveOrCopyRuleAction a)
			=> a.Enabled || a.Folder != null
				? new XElement(name, new XAttribute("Enabled", a.Enabled), a.Folder == null ? null : new XAttribute("Folder", a.Folder.EntryID))
				: null;

		/// <summary>New Rule objects from saved rules (none when never saved).</summary>
		internal static List<Rule> ReadRules(XElement rules, NameSpace ns)
		{
			var list = new List<Rule>();
			if (rules == null) return list;
			foreach (var re in rules.Elements("Rule"))
			{
				var rule = new Rule((string)re.Attribute("Name"), (OlRuleType)Enum.Parse(typeof(OlRuleType), (string)re.Attribute("RuleType"))) {
					Enabled = (bool)re.Attribute("Enabled"), ExecutionOrder = (int)re.Attribute("ExecutionOrder") };
				ReadConditions(re.Element("Conditions"), rule.Conditions);
				ReadConditions(re.Element("Exceptions"), rule.Exceptions);
				ReadAction(re.Element("Actions")?.Element("MoveToFolder"), rule.Actions.MoveToFolder, ns);
				ReadAction(re.Element("Actions")?.Element("CopyToFolder"), rule.Actions.CopyToFolder, ns);
				list.Add(rule);
			}
			return list;
		}

		private static void ReadConditions(XElement e, RuleConditions c)
		{
			foreach (var ce in e?.Elements() ?? Enumerable.Empty<XElement>())
			{
				var cond = typeof(RuleConditions).GetProperty(ce.Name.LocalName)?.GetValue(c);
				if (cond is TextRuleCondition t)
				{
					t.Enabled = (bool)ce.Attribute("Enabled");
					if (ce.Elements("Text").Any()) t.Text = ce.Elements("Text").Select(x => x.Value).ToArray();
				}
				else if (cond is AddressRuleCondition a)
				{
					a.Enabled = (bool)ce.Attribute("Enabled");
					if (ce.Elements("Address").Any()) a.Address = ce.Elements("Address").Select(x => x.Value).ToArray();
				}
			}
		}

		private static void ReadAction(XElement e, MoveOrCopyRuleAction a, NameSpace ns)
		{
			if (e == null) return;
			a.Enabled = (bool)e.Attribute("Enabled");
			var id = (string)e.Attribute("Folder");
			if (id != null) a.Folder = ns.FindFolder(id);
		}
	}
}
