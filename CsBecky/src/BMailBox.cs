/*
 * Loads one mailbox's settings from the MailBox.ini file in its folder into a MailBoxProperty. It
 * then builds the mailbox's folder tree and any incoming or outgoing filter. The constructor reads
 * the settings first, and Enable records whether that read succeeded. Any exception thrown while
 * reading the Account section discards the whole property, so a mailbox is either fully loaded or
 * has no settings. The password fields are always set to empty strings rather than read. Each
 * filter is null when its IFilter.def or OFilter.def file is absent.
 */
using System;
using System.IO;
using Seal.Win32;

namespace CsBecky
{
	public class BMailBox
	{
		public MailBoxProperty FMailBoxProperty { get; set; }

		public bool Enable { get; set; }

		public BMailBoxFolder MbFolder { get; set; }

		public BeckyFilter InFilter { get; set; }

		public BeckyFilter OutFilter { get; set; }

		public BMailBox(string folder, int index)
		{
			// The index is used only to name a mailbox whose Name key is empty.
			FMailBoxProperty = this.getMailBoxProperty(folder, index);
			Enable = (FMailBoxProperty != null);

			// MbFolder reads prop.Account.Name, so it is built only when the settings loaded; a
			// mailbox whose settings failed keeps MbFolder null.
			if (FMailBoxProperty != null) MbFolder = new BMailBoxFolder(FMailBoxProperty, folder);

			// Filters are loaded even when the settings failed, so a disabled mailbox can still
			// have filters.
			string path = WinFunc.MakePath(null, folder, "IFilter.def");
			if (!File.Exists(path))
				InFilter = null;
			else
				InFilter = new BeckyFilter(path);

			path = WinFunc.MakePath(null, folder, "OFilter.def");
			if (!File.Exists(path))
				OutFilter = null;
			else
				OutFilter = new BeckyFilter(path);

		}

		/// <summary>
		/// Returns a fully populated property, or null if any read in the try block throws.
		/// </summary>
		private MailBoxProperty getMailBoxProperty(string folder, int index)
		{
			MailBoxProperty mbProp = new MailBoxProperty();

			Win32IniFile ini = new Win32IniFile(WinFunc.MakePath(null, folder, "MailBox.ini"));
			string section = "Account";
			try
			{
				string name = ini.ReadString(section, "Name");
				// For example, index 3 with an empty or missing Name gives "Mailbox3".
				mbProp.Account.Name = string.IsNullOrEmpty(name) ? string.Format("Mailbox{0}", index) : name;
				mbProp.Account.MailAddress = ini.ReadString(section, "MailAddress");
				mbProp.Account.YourName = ini.ReadString(section, "YourName");
				// The stored integer is cast without checking, so 0 gives ERP_POP3, 1 gives
				// ERP_IMAP4rev1, and any other number becomes an unnamed enum value.
				mbProp.Account.RecvProtocol = (ERecvProtocol)ini.ReadInteger(section, "Protocol", 0);
				mbProp.Account.RecvServer = ini.ReadString(section, "MailServer");
				mbProp.Account.SendServer = ini.ReadString(section, "SMTPServer");
				mbProp.Account.Pop3s = ini.ReadInteger(section, "SSLPOP", 0) != 0;
				// Op25b is true for any SMTP port other than 25. For example, 587 gives true,
				// while a missing key falls back to 25 and gives false.
				mbProp.Account.Op25b = !(ini.ReadInteger(section, "SMTPPort", 25) == 25);
				mbProp.Account.Smtps = ini.ReadInteger(section, "SSLSMTP", 0) != 0;
				mbProp.Account.Imaps = ini.ReadInteger(section, "SSLIMAP", 0) != 0;
				mbProp.Account.UserId = ini.ReadString(section, "UserID");
				// Passwords are never taken from the file.
				mbProp.Account.Password = "";
				mbProp.Account.Pop3Auth = (EAuthentication)ini.ReadInteger(section, "POP3Auth", 0);
				mbProp.Account.ImapAuth = (EAuthentication)ini.ReadInteger(section, "IMAPAuth", 0);
				mbProp.Account.LeaveMessagesOnServer = ini.ReadInteger(section, "LeaveServer", 0) != 0;
				mbProp.Account.DeleteAfter = (int)ini.ReadInteger(section, "KeepDays", 0);
				mbProp.Account.ConnectOnOpen = ini.ReadInteger(section, "AutoConnect", 0) != 0;
				mbProp.Account.ConnectOnStart = ini.ReadInteger(section, "AutoConnectOnStart", 0) != 0;

				mbProp.Misc.SmtpPort = (int)ini.ReadInteger(section, "SMTPPort", 25);
				mbProp.Misc.Pop3Port = (int)ini.ReadInteger(section, "POP3Port", 110);
				mbProp.Misc.Imap4Port = (int)ini.ReadInteger(section, "IMAP4Port", 143);
				mbProp.Misc.SmtpAuth = ini.ReadInteger(section, "SMTPAUTH", 0) != 0;
				// The value is a bit set. For example, 5 turns on CRAM-MD5 (4) and PLAIN (1) and
				// leaves LOGIN (2) off.
				uint smtpAuthMode = ini.ReadInteger(section, "SMTPAUTHMODE", 0);
				mbProp.Misc.SmtpAuthCram_md5 = (smtpAuthMode & 4) != 0;
				mbProp.Misc.SmtpAuthLogin = (smtpAuthMode & 2) != 0;
				mbProp.Misc.SmtpAuthPlain = (smtpAuthMode & 1) != 0;
				mbProp.Misc.SmtpUserId = ini.ReadString(section, "SMTPUserID");
				mbProp.Misc.SmtpPassword = "";
				mbProp.Misc.SslTlsRecieve = (ESslTls)ini.ReadInteger(section, "SSLver", 0);
				mbProp.Misc.SslTlsSend = (ESslTls)ini.ReadInteger(section, "SSLverSend", 0);
				mbProp.Misc.SkipVerifyingCertificate = ini.ReadInteger(section, "NoVerifySSL", 0) != 0;
				mbProp.Misc.UseClientCertificate = ini.ReadInteger(section, "ClientCert", 0) != 0;
				mbProp.Misc.CommonName = ini.ReadString(section, "ClientCertName");
				mbProp.Misc.Esmtp = ini.ReadInteger(section, "ESMTP", 0) != 0;
				mbProp.Misc.PopBeforeSmtp = ini.ReadInteger(section, "POPSMTP", 0) != 0;
				mbProp.Misc.PbsWait = (int)ini.ReadInteger(section, "POPSMTPwait", 300);
				mbProp.Misc.PbsServer = ini.ReadString(section, "PBSServer");
				mbProp.Misc.PbsUserId = ini.ReadString(section, "PBSUserID");
				mbProp.Misc.PbsPassword = "";
				// The variable is reused for PBSAuth. Zero maps to standard authentication and any
				// other value, such as 2, maps to APOP.
				smtpAuthMode = ini.ReadInteger(section, "PBSAuth", 0);
				mbProp.Misc.PbsAuthentication = smtpAuthMode == 0 ? EAuthentication.EAUTH_STANDARD : EAuthentication.EAUTH_APOP;
				mbProp.Misc.PbsPop3s = ini.ReadInteger(section, "PBSSSL", 0) != 0;
				mbProp.Misc.ImapFolder = ini.ReadString(section, "IMAPDir");
				mbProp.Misc.PlaceTrashbox = ini.ReadInteger(section, "OnlineTrash", 0) != 0;
				mbProp.Misc.PlaceDraftbox = ini.ReadInteger(section, "OnlineDraft", 0) != 0;
				mbProp.Misc.PlaceSentbox = ini.ReadInteger(section, "OnlineSent", 0) != 0;
				mbProp.Misc.PlaceTasks = ini.ReadInteger(section, "OnlineTask", 0) != 0;
				mbProp.Misc.ShowExtendedNamespaceAsFolders = ini.ReadInteger(section, "NameSpace", 0) != 0;
				mbProp.Misc.UpdateUnreadStatesOnEveriConnection = ini.ReadInteger(section, "CheckFolders", 0) != 0;
				mbProp.Misc.TrashFolder = ini.ReadString(section, "OnlineTrashName");
				mbProp.Misc.DraftFolder = ini.ReadString(section, "OnlineDraftName");
				mbProp.Misc.SentFolder = ini.ReadString(section, "OnlineSentName");
				mbProp.Misc.AutoRetrieveNames = ini.ReadInteger(section, "AutoFolderNames", 0) != 0;
			}
			catch (Exception)
			{
				// Partial results are dropped, so the caller sees null and leaves the mailbox
				// disabled.
				mbProp = null;
			}

			return mbProp;
		}
	}
}
