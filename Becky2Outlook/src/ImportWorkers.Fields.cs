using System.Collections.Generic;
using System.Windows.Forms;
using CsBecky;
using SsOutlook.BizFilter;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook
{
	public partial class ImportWorkerThread
	{
		public Becky2OutlookLogic Logic { get; private set; }
	}

	public partial class ImportAddrbook
	{
		/// <summary>
		/// What to do with a contact whose mail address is already in the folder.
		/// </summary>
		public enum EBehaviorDuplicateContact
		{
			EBDC_CONFIRM,
			EBDC_UPDATE,
			EBDC_SKIP
		}

		private Stack<ImportAddrbookFolderData> ImportAddrbookFolderStack;
		private Stack<ImportMemberData> ImportMemberStack;
		private TreeNode ContactRoot;
		private TreeNode AddrBookRoot;
		private TreeNode TopContact;
		private string BeckyAddrbookFolder;
		private string BeckyAddrbook;
		private bool CreateTopFolder;
		private string TopFolder;
		private bool ConnectFolderName;
		private bool FolderOnly;

		public bool ConfirmCreateFolder;
		public bool ConfirmDuplicateFolder;
		public bool ConfirmCreateContact;
		public EBehaviorDuplicateContact SkipDuplicateContact;

		private partial class ImportAddrbookFolderData
		{
			public TreeNode Contact;
			public TreeNode Addrbook;
			public int Index;
		}

		private partial class ImportMemberData
		{
			public TreeNode Contact;
			public TreeNode Addrbook;
			public AddressGroup Group;
			public int Index;
		}
	}

	public partial class ImportFolder
	{
		private Outlook.Account OutlookAccount;
		private BMailBox BeckyMailBox;
		private TreeNode OutlookRootNode;
		private TreeNode BeckyRootNode;
		private Stack<ImportFolderData> ImportFolderStack;

		public bool ConfirmCreateFolder;
		public bool ConfirmDuplicateFolder;

		private partial class ImportFolderData
		{
			public TreeNode OutlookFolder;
			public TreeNode BeckyFolder;
			public int Index;
		}
	}

	public partial class ImportRule
	{
		/// <summary>
		/// What to do with rules that exist already: ask (CONFIRM), keep them (SKIP), or nothing
		/// chosen yet (NONE).
		/// </summary>
		public enum EBehaviorOverwriteRule
		{
			EBDC_NONE,
			EBDC_CONFIRM,
			EBDC_SKIP
		}

		protected Stack<ImportRuleData> ImportRuleStack;
		protected Outlook.Account OutlookAccount;
		protected Outlook.Account TargetAccount;
		protected TreeNode RootNode;
		protected EImportType ImportType;
		protected Outlook.Store SessionStore;
		protected Outlook.Rules StoreRules;
		protected Outlook.Store TargetStore;
		protected Outlook.MAPIFolder StoreRootFolder;

		public bool ConfirmCreateRule;
		public EBehaviorOverwriteRule ConfirmOverwriteRule;

		protected partial class ImportRuleData
		{
			public TreeNode Node;
		}
	}

	public partial class ImportBizFilterRule
	{
		private _AccountRule BizFilterRule;
		private _FolderInfo TriggerFolder;
		private _FolderRule CurrentRules;
	}
}
