using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook
{
	/// <summary>
	/// An existing Outlook rule and its 1-based position in the store's rules.
	/// </summary>
	public class OutlookRuleItem
	{
		public Outlook.Rule Rule { get; set; }
		public int Index { get; set; }
	}

	/// <summary>
	/// The Outlook rule made from one Becky! filter block: it is named after the import type and
	/// the target folder, and moves (sent mail: copies) the mail into that folder.
	/// </summary>
	public class OutlookRules
	{
		private Becky2OutlookLogic logic;
		private ImportRule importRule;
		private Outlook.Rules rules;
		private Outlook.MAPIFolder folder;
		private EImportType importType;

		public string RuleName { get; private set; }

		public OutlookRules(Becky2OutlookLogic logic, ImportRule importRule, Outlook.Rules rules, Outlook.MAPIFolder folder, EImportType importType, string path)
		{
			this.logic = logic;
			this.importRule = importRule;
			this.rules = rules;
			this.folder = folder;
			this.importType = importType;
			RuleName = "Becky! " + Becky2OutlookLogic.ImportRuleTitle(importType) + " " + path;
		}

		/// <summary>
		/// Collects the rules that carry this rule's name; false when the rules cannot be read.
		/// </summary>
		public bool findRule(ref List<OutlookRuleItem> found)
		{
			try
			{
				for (int index = 1; index <= rules.Count; index++)
				{
					Outlook.Rule rule = rules[index];
					if (rule.Name == RuleName)
						found.Add(new OutlookRuleItem() { Rule = rule, Index = index });
				}
			}
			catch (Exception ex)
			{
				logic.Logger.put("既存ルール検索例外発生" + Environment.NewLine + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates the rule, adds each filter line's condition or exception through the worker's
		/// addCondition, points it at the folder and saves the rules.
		/// </summary>
		public void convertRules(TreeNode folderNode)
		{
			bool outgoing = (importType == EImportType.OUTGOING_RULE || importType == EImportType.OUTGOING_FILTER);
			Outlook.Rule rule = rules.Create(RuleName, outgoing ? Outlook.OlRuleType.olRuleSend : Outlook.OlRuleType.olRuleReceive);
			Outlook.RuleConditions conditions = rule.Conditions;
			Outlook.RuleConditions exceptions = rule.Exceptions;
			string errmsg = "";
			foreach (TreeNode child in folderNode.Nodes)
			{
				if (!importRule.addCondition(ref conditions, ref exceptions, child, ref errmsg))
					throw new Exception(errmsg);
			}
			Outlook.MoveOrCopyRuleAction action = outgoing ? rule.Actions.CopyToFolder : rule.Actions.MoveToFolder;
			action.Folder = folder;
			action.Enabled = true;
			rule.Enabled = true;
			rules.Save();
		}
	}
}
