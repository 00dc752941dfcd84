/*
 * Outlook add-in logic that ties together startup, licensing, folder-name mapping, Becky
 * data-folder selection and contact field mapping. AddIn_Startup runs onStartup and then
 * Application_Startup, which subscribes the license handlers and calls InitializeLogic.
 * InitializeLogic prepares the local settings file, optionally loads a Japanese translation, and
 * initializes licensing. License changes set the conversion caps and refresh the ribbon. Each
 * wizard first asks the user to confirm Becky is closed and then opens a modal form. The contact
 * helpers read and write ContactItem properties by name using the table built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Office.Interop.Outlook;
using SsOutlook;
using Sealed;
using Seal.General;
using Seal.Win32;
using CsBecky;
using Exception = System.Exception;

namespace Becky2Outlook
{
	public partial class Becky2OutlookLogic : LicensedAddinLogic
	{
		/// <summary>
		/// Recomputes the conversion caps on each license change. All three caps are first reset to
		/// 0. Only the None and Trial run types then raise them to 30 address-book entries, 10
		/// folders and 5 rules. The ribbon is reached through ThisAddIn.ExplorerRibbon, so a
		/// missing ribbon is skipped rather than dereferenced.
		/// </summary>
		private void LicenseConditionChanged(Sealed.ELicenseType type, Sealed.Sealed.ELicenseCondition condition)
		{
			var info = CheckLicense();
			this.MaxAddressbookConvert = 0;
			this.MaxFolderConvert = 0;
			this.MaxRuleConvert = 0;

			if (info.RunType == Sealed.ELicenseRunType.None || info.RunType == Sealed.ELicenseRunType.Trial)
			{
				this.MaxAddressbookConvert = 30;
				this.MaxFolderConvert = 10;
				this.MaxRuleConvert = 5;
			}
			ThisAddIn.ExplorerRibbon?.onLicenseChanged(info.Enabled, info);
		}




		#region Outlook Folder List
		// outlookのフォルダを日本語化する。
		static public List<KeyValuePair<string, string>> OutlookBeckyFolderPairs = new List<KeyValuePair<string, string>>
		{
			new KeyValuePair<string, string>("受信トレイ","受信箱"),
			new KeyValuePair<string, string>("送信トレイ","送信箱"),
			new KeyValuePair<string, string>("下書き","草稿"),
			new KeyValuePair<string, string>("削除済みアイテム","ごみ箱"),
			new KeyValuePair<string, string>("送信済みアイテム","送信済み"),
		};

		#endregion

		/// <summary>
		/// Matches the Key side of OutlookBeckyFolderPairs, which holds the Outlook names, exactly
		/// and case-sensitively. A Becky name such as "受信箱" is therefore not reported as reserved.
		/// </summary>
		static public bool IsOutlookReservedFolderName(String folderName)
		{
			foreach (KeyValuePair<string, string> p in OutlookBeckyFolderPairs)
			{
				if (p.Key == folderName)
				{
					return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Reverse lookup from a Becky name on the Value side to the Outlook name on the Key side,
		/// so "草稿" gives "下書き". Any name not in the table, such as "Work", comes back unchanged.
		/// </summary>
		static public string OutlookFolderName(String beckyFolderName)
		{
			foreach (KeyValuePair<string, string> p in OutlookBeckyFolderPairs)
			{
				if (p.Value == beckyFolderName)
				{
					return p.Key;
				}
			}
			return beckyFolderName;

		}

		/// <summary>
		/// Starts from Inbox, so any Becky type without a case below, including the inbox type
		/// itself, maps to olFolderInbox.
		/// </summary>
		static public Microsoft.Office.Interop.Outlook.OlDefaultFolders OutlookFolderType(CsBecky.EBeckyFolderType bkType)
		{
			Microsoft.Office.Interop.Outlook.OlDefaultFolders folder_type = Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox;
			switch (bkType)
			{
				case CsBecky.EBeckyFolderType.EBFT_DRAFT:
					folder_type = Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDrafts;
					break;
				case CsBecky.EBeckyFolderType.EBFT_OUTBOX:
					folder_type = Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox;
					break;
				case CsBecky.EBeckyFolderType.EBFT_SENT:
					folder_type = Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail;
					break;
				case CsBecky.EBeckyFolderType.EBFT_TRASH:
					folder_type = Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDeletedItems;
					break;
			}
			return folder_type;
		}
		/// <summary>
		/// Rewrites a backslash-separated Becky folder path into an Outlook path; a null path
		/// throws at Split. Only the first one or two segments are translated through
		/// BFolderDisplayNames. For example, with "A\B\C", if A matches a key whose CheckChild is
		/// set and B also matches a key, A is dropped and the result is B's display name followed
		/// by "\C".
		/// </summary>
		static public String convertBkFolderToOutlookFolder(string folderPath)
		{
			String result = "";
			String[] subPath = folderPath.Split('\\');

			if (subPath.Length == 0)
			{
				return result;  // empty
			}

			foreach (var p in CsBecky.CsBecky.BFolderDisplayNames)
			{
				if (subPath[0] == p.Key)
				{
					subPath[0] = p.Value;
					// Entries without CheckChild replace only the first segment, and the loop
					// stops at the first key that matches.
					if (!p.CheckChild) // not include child nodes
						break;

					// A single-segment path has no second segment to fold into the first.
					if (subPath.Length <= 1)
						break;
					// Becky folder second
					foreach (var q in CsBecky.CsBecky.BFolderDisplayNames)
					{
						if (subPath[1] == q.Key)
						{

							// The array is copied into a list so that the first segment can be
							// removed. The second segment, now at index 0, then takes its display
							// name.
							var list = new List<String>(subPath);
							list.RemoveAt(0);
							list[0] = q.Value;
							subPath = list.ToArray();
							break;
						}

					}
					break;
				}
			}
			// change first path
			subPath[0] = OutlookFolderName(subPath[0]);
			result = String.Join(@"\", subPath);
			return result;
		}
		/// <summary>
		/// Returns without opening anything unless the user confirms that Becky is not running.
		/// </summary>
		public void accountWizard()
		{
			if (!this.CheckBeckyIsnotRunning())
			{
				return;
			}
			var form = new AccountForm(this);
			form.ShowDialog();

		}

		/// <summary>
		/// The import type is passed to RuleForm unchanged. No confirmation means no form.
		/// </summary>
		public void ruleWizard(EImportType import_type)
		{
			if (!this.CheckBeckyIsnotRunning())
			{
				return;
			}
			var form = new RuleForm(this, import_type);
			form.ShowDialog();

		}
		/// <summary>
		/// Shows the same AccountForm as accountWizard, behind the same confirmation prompt.
		/// </summary>
		public void mailWizard()
		{
			if (!this.CheckBeckyIsnotRunning())
			{
				return;
			}
			var form = new AccountForm(this);
			form.ShowDialog();

		}

		/// <summary>
		/// Builds the 18-row contact mapping table. Row order becomes the order of
		/// OutlookContactValues. Each OutlookProp string must match a branch in
		/// getContactItemProperty and setContactItemProperty; otherwise reads yield null and writes
		/// return false.
		/// </summary>
		public  Becky2OutlookLogic(Assembly assembly) : base(assembly)
		{
			BeckyOutlookContacts = new List<SBeckyOutlookContact>()
			{
				new SBeckyOutlookContact(){OutlookTitle = "電子メールアドレス", OutlookProp = "Email1Address", BeckyHeader="メールアドレス", BeckyProp="MailAddress"},
				new SBeckyOutlookContact(){OutlookTitle = "Webページ", OutlookProp = "WebPage", BeckyHeader="Webサイト", BeckyProp="Url"},
				new SBeckyOutlookContact(){OutlookTitle = "勤務先", OutlookProp = "CompanyName", BeckyHeader="会社名/団体名", BeckyProp="Company"},
				new SBeckyOutlookContact(){OutlookTitle = "部署", OutlookProp = "Department", BeckyHeader="部署", BeckyProp="Section"},
				new SBeckyOutlookContact(){OutlookTitle = "メモ", OutlookProp = "Body", BeckyHeader="備考", BeckyProp="Note"},

				new SBeckyOutlookContact(){OutlookTitle = "姓", OutlookProp = "LastName", BeckyHeader="姓", BeckyProp="LastName"},
				new SBeckyOutlookContact(){OutlookTitle = "名", OutlookProp = "FirstName", BeckyHeader="名", BeckyProp="FirstName"},
				new SBeckyOutlookContact(){OutlookTitle = "ニックネーム", OutlookProp = "NickName", BeckyHeader="ニックネーム", BeckyProp="Nickname"},
				new SBeckyOutlookContact(){OutlookTitle = "自宅電話番号", OutlookProp = "HomeTelephoneNumber", BeckyHeader="自宅電話番号", BeckyProp="HomePhone"},
				new SBeckyOutlookContact(){OutlookTitle = "勤務先電話番号", OutlookProp = "BusinessTelephoneNumber", BeckyHeader="勤務先電話番号", BeckyProp="CompanyPhone"},
				new SBeckyOutlookContact(){OutlookTitle = "携帯電話番号", OutlookProp = "MobileTelephoneNumber", BeckyHeader="携帯電話番号", BeckyProp="MobilePhone"},
				new SBeckyOutlookContact(){OutlookTitle = "勤務先FAX番号", OutlookProp = "BusinessFaxNumber", BeckyHeader="FAX番号", BeckyProp="FaxNumber"},
				new SBeckyOutlookContact(){OutlookTitle = "郵便番号", OutlookProp = "BusinessAddressPostalCode", BeckyHeader="郵便番号", BeckyProp="Zip"},
				new SBeckyOutlookContact(){OutlookTitle = "都道府県", OutlookProp = "BusinessAddressState", BeckyHeader="都道府県", BeckyProp="Pref"},
				new SBeckyOutlookContact(){OutlookTitle = "市区町村", OutlookProp = "BusinessAddressCity", BeckyHeader="市区町村", BeckyProp="City"},
				new SBeckyOutlookContact(){OutlookTitle = "番地", OutlookProp = "BusinessAddressStreet", BeckyHeader="番地", BeckyProp="Street"},
				new SBeckyOutlookContact(){OutlookTitle = "国/地域名", OutlookProp = "BusinessAddressCountry", BeckyHeader="国", BeckyProp="Country"},
				new SBeckyOutlookContact(){OutlookTitle = "表示名", OutlookProp = "Email1DisplayName", BeckyHeader="表示名", BeckyProp="DisplayName"},
			};

			this.Title = this.AddinFileNode;
		}

		/// <summary>
		/// Stores the ribbon and gives it a back-reference to this logic. onLicenseInitialized and
		/// onLicenseChanged use Ribbon without a null check, so it must be set before license
		/// events arrive.
		/// </summary>
		public void setRibbon(Becky2OutlookRibbon ribbon)
		{
			this.Ribbon = ribbon;
			if (this.Ribbon != null)
			{
				this.Ribbon.setLogic(this);
			}
		}


		/// <summary>
		/// A null logic makes this a no-op. onStartup runs before Application_Startup, so the
		/// application wrapper exists before licensing is initialized.
		/// </summary>
		public static void AddIn_Startup(Microsoft.Office.Interop.Outlook.Application application, Becky2OutlookLogic logic)
		{
			if (logic != null)
			{
				try
				{
					logic.onStartup(application);
					logic.Application_Startup();
				}
				catch (Exception ex)
				{
					AddinLogic.LocalLog?.WriteLine("ThisAddIn_Startup ex: " + ex.Message);
					// The exception still reaches the caller after being logged.
					throw;
				}
			}
		}

		/// <summary>
		/// Static and shared by every instance; Application_Startup sets it to true.
		/// </summary>
		public static bool AddinStarted { get; set; } = false;
		protected override ApplicationWrapper CreateApplicationWrapper(Microsoft.Office.Interop.Outlook.Application application)
		{
			return new ApplicationWrapper(this, application);
		}
		static public bool LogicInitialized { get; set; } = false;
		/// <summary>
		/// The handlers are subscribed before InitializeLogic, so any license event raised while it
		/// runs is already handled.
		/// </summary>
		void Application_Startup()
		{
			AddinStarted = true;

			this.OnLicenseInitialized += onLicenseInitialized;
			this.OnLicenseChanged += onLicenseChanged;
			// OnLicenseChanged now has two handlers. Both call CheckLicense, and both refresh a
			// ribbon: one through Ribbon, the other through ThisAddIn.ExplorerRibbon after setting
			// the caps.
			this.OnLicenseChanged += LicenseConditionChanged;
			this.OnInformationChanged += onInformationChanged;

			this.InitializeLogic(this.getLcid());



		}

		private void onLicenseInitialized(object sender, SealedEventArgs e)
		{
			var info = this.CheckLicense();
			Ribbon.onLicenseChanged(info.Enabled, info);

		}
		private void onLicenseChanged(Sealed.ELicenseType type, Sealed.Sealed.ELicenseCondition condition)
		{
			var info = CheckLicense();
			Ribbon.onLicenseChanged(info.Enabled, info);

		}

		private void onInformationChanged(object sender, SealedEventArgs e)
		{
		}

		/// <summary>
		/// Order matters here. Local settings are created before the base initialization, and the
		/// embedded Japanese translation is tried only when the base left no translator and lcid is
		/// 1041. A translation failure is logged and licensing still initializes. Any other failure
		/// is logged and the final debug line is still written.
		/// </summary>
		public override void InitializeLogic(uint lcid, string translate_filepath = null)
		{
			this.setLocalSettings();
			base.InitializeLogic(lcid,translate_filepath);
			try
			{
				this.AddinAssembly.GetManifestResourceNames();
				if (this.LanguageTranslator == null && lcid == 1041)
				{
					// A missing resource gives a null stream, and in that case the translator is
					// skipped silently.
					using (var stream = this.AddinAssembly.GetManifestResourceStream("Becky2Outlook.Becky2Outlook.ja"))
					{
						if (stream != null)
						{
							using (var reader = new StreamReader(stream))
							{
								try
								{
									this.SetTranslator(lcid, reader);
								}
								catch (Exception ex)
								{
									this.ErrorLog("Ready to translation failed:" + ex.Message);
								}
							}
						}
					}
				}
				this.InitializeLicenseInspector();
				this.CheckLicense();

			}
			catch (Exception ex)
			{
				AddinLogic.LocalLog?.WriteLine("initializeLogic ex:" + ex.Message);
				this.ErrorLog(ex.Message);
			}
			this.DebugLog("finished to initialize logic");
		}
		/// <summary>
		/// The settings path is AppDataPath, a separator, then AddinFileNode plus ".internal". The
		/// file is written when absent, so later reads find it on disk. Errors are only logged,
		/// which leaves localSettings at its previous value.
		/// </summary>
		private void setLocalSettings()
		{
			try
			{
				var dataPath = this.AppDataPath;
				var settingPath = dataPath + Path.DirectorySeparatorChar + this.AddinFileNode + ".internal";

				localSettings = new LocalSettings(settingPath);
				if (!File.Exists(localSettings.FileName))
				{
					localSettings.Write();
				}
			}
			catch (Exception ex)
			{
				this.ErrorLog(ex.Message);
			}
		}
		/// <summary>
		/// Logs the quit message before the base shutdown runs.
		/// </summary>
		public override void onQuit()
		{
			this.TraceLog(this.AddinFileNode + " " + this.tr("quit"));
			base.onQuit();
		}
		/// <summary>
		/// Only a Yes answer returns true. Every caller treats false as a reason to abort its
		/// wizard.
		/// </summary>
		public bool CheckBeckyIsnotRunning()
		{
			if (MessageBox.Show("Becky! Internel Mail を終了させていますか？" + Environment.NewLine +
				"移行処理中に Becky!が動作すると、深刻な問題を発生させる恐れがあります。" + Environment.NewLine +
				"Becky! を終了させていますか？",
				"Becky!の終了確認",
				MessageBoxButtons.YesNo) != DialogResult.Yes)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// If no data folder is configured, this keeps asking until a folder containing B2.ini is
		/// chosen or the dialog is cancelled. On cancel or any exception (logged) it returns the
		/// settings still disabled, so callers must check Setting.Enabled.
		/// </summary>
		public CsBecky.GlobalSettings getSafeBeckyGlobalSettings()
		{
			// Once a data folder has been accepted, later calls return the cached settings without
			// showing a dialog.
			if (this.BeckyGlobalSettings.Setting.Enabled == true)
			{
				return this.BeckyGlobalSettings;
			}
			try
			{
				// ファイルダイアログを開くコード
				FolderBrowserDialog dialog = new FolderBrowserDialog();

				// 一行目に表示させる文字列を指定する
				dialog.Description = "Becky! のデータフォルダを指定してください。";
				// Myコンピュータを起点とする
				dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
				// デフォルト（起動）Cドライブとする
				dialog.SelectedPath = "C:\\";

				// ［新しいフォルダ］ボタンを表示する
				dialog.ShowNewFolderButton = false;

				// Parents the dialog to Outlook's active window so that it appears modal over
				// Outlook.
				var hwnd = new OfficeWin32Window(this.OutlookApplication.ActiveWindow());
				WindowWrapper wind = new WindowWrapper(hwnd == null ? IntPtr.Zero : hwnd.Handle);

				bool bFinish = false;
				// Loops until a folder containing B2.ini is chosen or the dialog is closed some
				// other way. An invalid choice shows an error and then reopens the same dialog.
				do
				{
					DialogResult result = dialog.ShowDialog(wind);

					switch (result)
					{
						case DialogResult.OK: //フォルダー選択後、[OK]ボタンを押したとき
							String beckyFolder = dialog.SelectedPath;
							if (checkBeckyDataDir(beckyFolder))
							{
								// DataDir is set before Enabled, so the settings never report
								// enabled without a directory.
								this.BeckyGlobalSettings.Setting.DataDir = beckyFolder;
								this.BeckyGlobalSettings.Setting.Enabled = true;
								bFinish = true;
							}
							else
							{
								MessageBox.Show("指定のフォルダは Becky! のデータフォルダではありません", "選択エラー",
																MessageBoxButtons.OK);
							}
							break;
						// Cancel or any other close ends the loop with Enabled left unchanged.
						default:                  //ダイアログボックスを[キャンセル]などで閉じたとき
							bFinish = true;
							break;
					}
				} while (bFinish == false);
			}
			catch (Exception ex)
			{
				this.ErrorLog(ex.Message);
			}
			return BeckyGlobalSettings;
		}
		/// <summary>
		/// A folder counts as a Becky data folder only if the path built from dataDir and "B2.ini"
		/// exists as a file.
		/// </summary>
		bool checkBeckyDataDir(string dataDir)
		{
			if (File.Exists(WinFunc.MakePath(null, dataDir, "B2.ini", null)))
			{
				return true;
			}
			return false;

		}

		#region Becky Import Method

		/// <summary>
		/// Doubles each double quote, following the quoting convention of CSV fields; for example,
		/// a"b becomes a""b. A null input is returned as null.
		/// </summary>
		static public string EscapeDoubleQuote(string src)
		{
			if (src == null)
			{
				return src;
			}
			return src.Replace("\"", "\"\"");
		}


		/// <summary>
		/// Both outgoing types, rule and filter, get the sent label. Every other value gets the
		/// received label.
		/// </summary>
		static public String CompactionTitle(EImportType import_type)
		{
			String compaction;
			if (import_type == EImportType.OUTGOING_RULE || import_type == EImportType.OUTGOING_FILTER)
			{
				compaction = "送信済み";
			}
			else
			{
				compaction = "受信";
			}
			return compaction;
		}

		/// <summary>
		/// The default branch covers the incoming rule type and any other value.
		/// </summary>
		static public string ImportFormTitle(EImportType import_type)
		{
			String title;
			switch (import_type)
			{
				case EImportType.OUTGOING_RULE:
					title = "送信済みメールの振り分けルール処理";
					break;
				case EImportType.OUTGOING_FILTER:
					title = "送信済みメールの Biz Filter 用振り分けルール処理";
					break;
				case EImportType.INCOMING_FILTER:
					title = "受信メールのBiz Filter 用振り分けルール処理";
					break;
				default:
					title = "受信メールの振り分けルール処理";
					break;
			}
			return title;
		}
		/// <summary>
		/// The same four-way split as ImportFormTitle, giving a shorter rule label.
		/// </summary>
		static public string ImportRuleTitle(EImportType import_type)
		{
			String rule_name;
			switch (import_type)
			{
				case EImportType.OUTGOING_RULE:
					rule_name = "送信済みルール";
					break;
				case EImportType.INCOMING_FILTER:
					rule_name = "Biz Filter 用受信ルール";
					break;
				case EImportType.OUTGOING_FILTER:
					rule_name = "Biz Filter 用送信済みルール";
					break;
				default:
					rule_name = "受信ルール";
					break;
			}
			return rule_name;
		}
		/// <summary>
		/// Each import type gets its own form colour, with LemonChiffon as the fallback.
		/// </summary>
		static public System.Drawing.Color ImportFormBackColor(EImportType import_type)
		{
			System.Drawing.Color back_color;
			switch (import_type)
			{
				case EImportType.OUTGOING_RULE:
					back_color = System.Drawing.Color.LightPink;
					break;
				case EImportType.OUTGOING_FILTER:
					back_color = System.Drawing.Color.LawnGreen;
					break;
				case EImportType.INCOMING_FILTER:
					back_color = System.Drawing.Color.SandyBrown;
					break;
				default:
					back_color = System.Drawing.Color.LemonChiffon;
					break;
			}
			return back_color;
		}
		#endregion

		#region ContactImport
		/// <summary>
		/// Produces one value per table row, in table order. Properties that are unknown or fail to
		/// read carry a null value instead of being left out.
		/// </summary>
		public List<OutlookContactValue> OutlookContactValues(ContactItem contact)
		{
			List<OutlookContactValue> outlook_contacts = new List<OutlookContactValue>();
			foreach (var p in this.BeckyOutlookContacts)
			{
				object value = getContactItemProperty(contact, p.OutlookProp);
				var outlook_contact = new OutlookContactValue(p.OutlookTitle, p.OutlookProp, value);
				outlook_contacts.Add(outlook_contact);
			}
			return outlook_contacts;
		}
		/// <summary>
		/// Linear search that returns the first entry whose OutlookProp matches, or null if none
		/// matches.
		/// </summary>
		public OutlookContactValue GetOutlookContactValue(List<OutlookContactValue> list, String property)
		{
			foreach (var p in list)
			{
				if (p.OutlookProp == property)
				{
					return p;
				}
			}
			return null;
		}
		/// <summary>
		/// Any exception thrown while reading the property is swallowed and becomes null, so
		/// callers cannot tell a failed read from an empty property or an unknown name.
		/// </summary>
		public object getContactItemProperty(Microsoft.Office.Interop.Outlook.ContactItem contact, string propName)
		{
			object value = null;
			try
			{
				if (propName == "Email1DisplayName") { value = contact.Email1DisplayName; }
				else if (propName == "Email1Address") { value = contact.Email1Address; }
				else if (propName == "NickName") { value = contact.NickName; }
				else if (propName == "WebPage") { value = contact.WebPage; }
				else if (propName == "CompanyName") { value = contact.CompanyName; }
				else if (propName == "Department") { value = contact.Department; }
				else if (propName == "Body") { value = contact.Body; } //addendum
				else if (propName == "FirstName") { value = contact.FirstName; }
				else if (propName == "LastName") { value = contact.LastName; }
				else if (propName == "HomeTelephoneNumber") { value = contact.HomeTelephoneNumber; }
				else if (propName == "BusinessTelephoneNumber") { value = contact.BusinessTelephoneNumber; }
				else if (propName == "MobileTelephoneNumber") { value = contact.MobileTelephoneNumber; }
				else if (propName == "BusinessFaxNumber") { value = contact.BusinessFaxNumber; }
				else if (propName == "BusinessAddressPostalCode") { value = contact.BusinessAddressPostalCode; }
				else if (propName == "BusinessAddressState") { value = contact.BusinessAddressState; }
				else if (propName == "BusinessAddressCity") { value = contact.BusinessAddressCity; }
				else if (propName == "BusinessAddressStreet") { value = contact.BusinessAddressStreet; }
				else if (propName == "BusinessAddressCountry") { value = contact.BusinessAddressCountry; }
				else
				{
					value = null;
				}
			}
			catch
			{
				value = null;
			}
			return value;
		}

		/// <summary>
		/// Returns false for an unknown property name or when the assignment throws; the other
		/// properties receive data as given.
		/// </summary>
		public bool setContactItemProperty(Microsoft.Office.Interop.Outlook.ContactItem contact, string propName, string data)
		{
			bool ret = true;
			try
			{
				if (propName == "Email1DisplayName") { contact.Email1DisplayName = data; }
				else if (propName == "Email1Address") { contact.Email1Address = data; }
				else if (propName == "NickName") { contact.NickName = data; }
				else if (propName == "WebPage") { contact.WebPage = data; }
				else if (propName == "CompanyName") { contact.CompanyName = data; }
				else if (propName == "Department") { contact.Department = data; }
				else if (propName == "Body")
				{
					// Turns the literal two-character sequence backslash-n into real line breaks,
					// so the text a\nb becomes two lines. A null data value throws here and the
					// method returns false.
					String note = data.Replace(@"\n", Environment.NewLine);
					contact.Body = note;
				}
				else if (propName == "FirstName") { contact.FirstName = data; }
				else if (propName == "LastName") { contact.LastName = data; }
				else if (propName == "HomeTelephoneNumber") { contact.HomeTelephoneNumber = data; }
				else if (propName == "BusinessTelephoneNumber") { contact.BusinessTelephoneNumber = data; }
				else if (propName == "MobileTelephoneNumber") { contact.MobileTelephoneNumber = data; }
				else if (propName == "BusinessFaxNumber") { contact.BusinessFaxNumber = data; }
				else if (propName == "BusinessAddressPostalCode") { contact.BusinessAddressPostalCode = data; }
				else if (propName == "BusinessAddressState") { contact.BusinessAddressState = data; }
				else if (propName == "BusinessAddressCity") { contact.BusinessAddressCity = data; }
				else if (propName == "BusinessAddressStreet") { contact.BusinessAddressStreet = data; }
				else if (propName == "BusinessAddressCountry") { contact.BusinessAddressCountry = data; }
				else
				{
					ret = false;
				}
			}
			catch
			{
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Follows the same pattern as the other wizards: confirm that Becky is closed, then show
		/// ContactForm modally.
		/// </summary>
		public void contactWizard()
		{
			if (this.CheckBeckyIsnotRunning() == false)
			{
				return;
			}

			var form = new ContactForm(this);
			form.ShowDialog();

		}


		#endregion

	}
}
