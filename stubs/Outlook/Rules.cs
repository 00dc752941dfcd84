// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), used because Outlook
// cannot run here: the rules of a store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// The rules of one store as Store.GetRules() read them. Create and Remove change only this
	/// list; Save() commits it to the store.
	/// </summary>
	public class Rules : IEnumerable
	{
		private readonly Store store;
		internal readonly List<Rule> List;

		internal Rules(Store store, List<Rule> list) { this.store = store; List = list; }

		public int Count => List.Count;
		public Rule this[object index] => Col.Pick(List, index, r => r.Name);
		public IEnumerator GetEnumerator() => List.GetEnumerator();

		public Rule Create(string Name, OlRuleType RuleType)
		{
			var rule = new Rule(Name, RuleType) { ExecutionOrder = List.Count + 1 };
			List.Add(rule);
			return rule;
		}

		/// <summary>Removes the rule at a 1-based position (or of that name).</summary>
		public void Remove(object Index) => List.Remove(this[Index]);

		/// <summary>Commits the list to the store; an enabled condition or action without its value throws.</summary>
		public void Save(object showProgress = null)
		{
			foreach (var r in List)
			{
				foreach (var c in new[] { r.Conditions, r.Exceptions })
				{
					if (c.Texts.Any(t => t.Enabled && !(t.Text is string[] a && a.Length > 0))
					 || c.Addresses.Any(t => t.Enabled && !(t.Address is string[] a && a.Length > 0)))
						throw new COMException("ルール \"" + r.Name + "\" に無効な条件が含まれているため保存できません。");
				}
				foreach (var a in new[] { r.Actions.MoveToFolder, r.Actions.CopyToFolder })
					if (a.Enabled && a.Folder == null)
						throw new COMException("ルール \"" + r.Name + "\" に無効なアクションが含まれているため保存できません。");
			}
			store.SavedRules = StoreFileIO.WriteRules(List);
		}
	}

	public class Rule
	{
		internal Rule(string name, OlRuleType type) { Name = name; RuleType = type; }

		public string Name { get; set; }
		public bool Enabled { get; set; } = true;
		public OlRuleType RuleType { get; }
		public int ExecutionOrder { get; set; }
		public RuleConditions Conditions { get; } = new RuleConditions();
		public RuleConditions Exceptions { get; } = new RuleConditions();
		public RuleActions Actions { get; } = new RuleActions();
	}

	/// <summary>The conditions (or exceptions) of a rule; each is off until Enabled.</summary>
	public class RuleConditions
	{
		public TextRuleCondition Subject { get; } = new TextRuleCondition();
		public TextRuleCondition Body { get; } = new TextRuleCondition();
		public TextRuleCondition MessageHeader { get; } = new TextRuleCondition();
		public TextRuleCondition BodyOrSubject { get; } = new TextRuleCondition();
		public AddressRuleCondition RecipientAddress { get; } = new AddressRuleCondition();
		public AddressRuleCondition SenderAddress { get; } = new AddressRuleCondition();

		internal IEnumerable<TextRuleCondition> Texts => new[] { Subject, Body, MessageHeader, BodyOrSubject };
		internal IEnumerable<AddressRuleCondition> Addresses => new[] { RecipientAddress, SenderAddress };
	}

	public class TextRuleCondition
	{
		private string[] text;
		public bool Enabled { get; set; }
		/// <summary>A string array (null until set).</summary>
		public object Text { get => text; set => text = StringArray(value); }

		internal static string[] StringArray(object value)
			=> value is string s ? new[] { s } : (value as IEnumerable)?.Cast<object>().Select(o => o?.ToString()).ToArray();
	}

	public class AddressRuleCondition
	{
		private string[] address;
		public bool Enabled { get; set; }
		/// <summary>A string array (null until set).</summary>
		public object Address { get => address; set => address = TextRuleCondition.StringArray(value); }
	}

	public class RuleActions
	{
		public MoveOrCopyRuleAction MoveToFolder { get; } = new MoveOrCopyRuleAction();
		public MoveOrCopyRuleAction CopyToFolder { get; } = new MoveOrCopyRuleAction();
	}

	public class MoveOrCopyRuleAction
	{
		public bool Enabled { get; set; }
		public MAPIFolder Folder { get; set; }
	}
}
