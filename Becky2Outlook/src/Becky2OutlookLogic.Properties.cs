using System.Collections.Generic;

namespace Becky2Outlook
{
	/// <summary>
	/// The four kinds of sorting rule import: Outlook rules or Biz Filter rule sets, for incoming
	/// or sent mail.
	/// </summary>
	public enum EImportType
	{
		INCOMING_RULE,
		OUTGOING_RULE,
		INCOMING_FILTER,
		OUTGOING_FILTER
	}

	/// <summary>
	/// One row of the contact mapping: an Outlook ContactItem property and the Becky! Personal
	/// property written into it, each with its title.
	/// </summary>
	public class SBeckyOutlookContact
	{
		public string OutlookTitle { get; set; }
		public string OutlookProp { get; set; }
		public string BeckyHeader { get; set; }
		public string BeckyProp { get; set; }
	}

	public partial class Becky2OutlookLogic
	{
		/// <summary>
		/// Trial caps; 0 until the licence state is known.
		/// </summary>
		public int MaxAddressbookConvert { get; set; }
		public int MaxFolderConvert { get; set; }
		public int MaxRuleConvert { get; set; }

		public List<SBeckyOutlookContact> BeckyOutlookContacts { get; set; }
		public Becky2OutlookRibbon Ribbon { get; private set; }
		public LocalSettings localSettings;
		public CsBecky.GlobalSettings BeckyGlobalSettings { get; set; } = new CsBecky.GlobalSettings();

		/// <summary>
		/// When set, Becky!'s display name is written over the one Outlook makes on the first save.
		/// </summary>
		public bool UseBeckyDisplayName { get; set; }
	}
}
