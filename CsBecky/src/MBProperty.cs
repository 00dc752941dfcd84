/*
 * Plain data holders for one mailbox's settings: MbAccount for the account section and MbMisc for
 * the misc section, with trailing comments naming the key each property corresponds to. The
 * default constructors set strings to empty, flags to false, numbers to 0 and enums to their
 * standard or default members, so no property starts null. The copy constructors copy every
 * property, and because members are strings, values and enums, a copy shares no mutable state with
 * its source. MailBoxProperty bundles one of each.
 */
using System;
using System.IO;
using Seal.Win32;
using Seal.General;

namespace CsBecky
{
    /// <summary>
    /// Nothing here checks values; every property accepts whatever it is given.
    /// </summary>
    public class MbAccount
    {
        /// <summary>
        /// Defaults describe a POP3 account with standard authentication, no SSL flags and nothing
        /// kept on the server.
        /// </summary>
        public MbAccount()
        {
            Name = "";
            MailAddress = "";
            YourName = "";
            RecvProtocol = ERecvProtocol.ERP_POP3;
            RecvServer = "";
            SendServer = "";
            Pop3s = false;
            Op25b = false;
            Smtps = false;
            Imaps = false;
            UserId = "";
            Password = "";
            Pop3Auth = EAuthentication.EAUTH_STANDARD;
            ImapAuth = EAuthentication.EAUTH_STANDARD;
            LeaveMessagesOnServer = false;
            DeleteAfter = 0;
            ConnectOnStart = false;
            ConnectOnOpen = false;
        }

        // Copy constructor.
        public MbAccount(MbAccount src)
        {
            // Copies member by member. A property added to the class must also be added here and
            // to the default constructor, or copies will silently lose it.
            Name = src.Name;
            MailAddress = src.MailAddress;
            YourName = src.YourName;
            RecvProtocol = src.RecvProtocol;
            RecvServer = src.RecvServer;
            SendServer = src.SendServer;
            Pop3s = src.Pop3s;
            Op25b = src.Op25b;
            Smtps = src.Smtps;
            Imaps = src.Imaps;
            UserId = src.UserId;
            Password = src.Password;
            Pop3Auth = src.Pop3Auth;
            ImapAuth = src.ImapAuth;
            LeaveMessagesOnServer = src.LeaveMessagesOnServer;
            DeleteAfter = src.DeleteAfter;
            ConnectOnStart = src.ConnectOnStart;
            ConnectOnOpen = src.ConnectOnOpen;
        }

        public String Name  { get; set; }                       // [Acount].Name = Name=<display label>
        public String MailAddress { get; set; }                 // [Acount].MailAddress = MailAddress=<mail address>
        public String YourName { get; set; }                    // [Acount].YourName = YourName=<name>
        public ERecvProtocol RecvProtocol { get; set; }         // [Acount].RecvProtocol = PopProtocol=
        public String RecvServer { get; set; }                  // [Acount].RecvServer = Pop3Server=
        public String SendServer { get; set; }                  // [Acount].SendServer = SmtpServer=
        public Boolean Pop3s { get; set; }                      // [Acount].Pop3s = Pop3sFlag=
        public Boolean Op25b { get; set; }                      // [Acount].Op25b = Pop3PpFlag=  // OP25B...
        public Boolean Smtps { get; set; }                      // [Acount].Smtps = SmtpsFlag=
        public Boolean Imaps { get; set; }                      // [Acount].Imaps = Imap4sFlag=
        public String UserId { get; set; }                      // [Acount].UserId = UserID=
        public String Password { get; set; }                    // [Acount].Password = Password=
        public EAuthentication Pop3Auth { get; set; }           // [Acount].Pop3Auth = PopAuth=
        public EAuthentication ImapAuth { get; set; }           // [Acount].ImapAuth = ImapAuth=
        public Boolean LeaveMessagesOnServer { get; set; }      // [Acount].LeaveMessagesOnServer = Pop3NotDelFlag=
        public Int32 DeleteAfter { get; set; }                  // [Acount].DeleteAfter = Pop3DelDate=
        public Boolean ConnectOnStart { get; set; }             // [Acount].ConnectOnStart = ConnectStart=
        public Boolean ConnectOnOpen { get; set; }              // [Acount].ConnectOnOpen = ConnectFolderOpen=
    }

    public class MbMisc
    {
        /// <summary>
        /// Defaults are port 0, no SMTP authentication, the default SSL/TLS mode and no server-side
        /// folders.
        /// </summary>
        public MbMisc()
        {
            SmtpPort = 0;
            Pop3Port = 0;
            Imap4Port = 0;
            SmtpAuth = false;
            SmtpAuthCram_md5 = false;
            SmtpAuthLogin = false;
            SmtpAuthPlain = false;
            SmtpUserId = "";
            SmtpPassword = "";
            SslTlsRecieve = ESslTls.EST_DEFAULT;
            SslTlsSend = ESslTls.EST_DEFAULT;
            SkipVerifyingCertificate = false;
            UseClientCertificate = false;
            CommonName = "";
            Esmtp = false;
            PopBeforeSmtp = false;
            PbsWait = 0;
            PbsServer = "";
            PbsUserId = "";
            PbsPassword = "";
            PbsAuthentication = EAuthentication.EAUTH_STANDARD;
            PbsPop3s = false;
            ImapFolder = "";
            PlaceTrashbox = false;
            PlaceDraftbox = false;
            PlaceSentbox = false;
            PlaceTasks = false;
            ShowExtendedNamespaceAsFolders = false;
            UpdateUnreadStatesOnEveriConnection = false;
            TrashFolder = "";
            DraftFolder = "";
            SentFolder = "";
            AutoRetrieveNames = false;
        }

        // Copy constructor.
        public MbMisc(MbMisc src)
        {
            // The same rule as in MbAccount's copy constructor applies: each new property needs a
            // line here and one in the default constructor.
            SmtpPort = src.SmtpPort;
            Pop3Port = src.Pop3Port;
            Imap4Port = src.Imap4Port;
            SmtpAuth = src.SmtpAuth;
            SmtpAuthCram_md5 = src.SmtpAuthCram_md5;
            SmtpAuthLogin = src.SmtpAuthLogin;
            SmtpAuthPlain = src.SmtpAuthPlain;
            SmtpUserId = src.SmtpUserId;
            SmtpPassword = src.SmtpPassword;
            SslTlsRecieve = src.SslTlsRecieve;
            SslTlsSend = src.SslTlsSend;
            SkipVerifyingCertificate = src.SkipVerifyingCertificate;
            UseClientCertificate = src.UseClientCertificate;
            CommonName = src.CommonName;
            Esmtp = src.Esmtp;
            PopBeforeSmtp = src.PopBeforeSmtp;
            PbsWait = src.PbsWait;
            PbsServer = src.PbsServer;
            PbsUserId = src.PbsUserId;
            PbsPassword = src.PbsPassword;
            PbsAuthentication = src.PbsAuthentication;
            PbsPop3s = src.PbsPop3s;
            ImapFolder = src.ImapFolder;
            PlaceTrashbox = src.PlaceTrashbox;
            PlaceDraftbox = src.PlaceDraftbox;
            PlaceSentbox = src.PlaceSentbox;
            PlaceTasks = src.PlaceTasks;
            ShowExtendedNamespaceAsFolders = src.ShowExtendedNamespaceAsFolders;
            UpdateUnreadStatesOnEveriConnection = src.UpdateUnreadStatesOnEveriConnection;
            TrashFolder = src.TrashFolder;
            DraftFolder = src.DraftFolder;
            SentFolder = src.SentFolder;
            AutoRetrieveNames = src.AutoRetrieveNames;
        }

        // 優先度は独自で考える。ポート番号 0 はデフォルト値を使う。
        public int SmtpPort { get; set; }            // [Misc].SmtpPort = SmtpPortNo=
        public int Pop3Port { get; set; }            // [Misc].Pop3Port = PopPortNo=
        public int Imap4Port { get; set; }           // [Misc].Imap4Port = Imap4PortNo=

        // 優先度は独自で考える。
        public Boolean SmtpAuth { get; set; }        // [Misc].SmtpAuth = SmtpAuthFlag=            
        /// <summary>
        /// The three SMTP authentication type flags are independent of each other and of SmtpAuth.
        /// More than one can be true at once, and nothing here makes them exclusive.
        /// </summary>
        public Boolean SmtpAuthCram_md5 { get; set; }            // [Misc].SmtpAuthCram_md5 = SmtpAuthTypeCramMD5 
        public Boolean SmtpAuthLogin { get; set; }               // [Misc].SmtpAuthLogin = SmtpAuthTypeLogin
        public Boolean SmtpAuthPlain { get; set; }               // [Misc].SmtpAuthPlain = SmtpAuthTypePlain
        public String SmtpUserId { get; set; }       // [Misc].SmtpUserId = SmtpAuthID=
        public String SmtpPassword { get; set; }     // [Misc].SmtpPassword = SmtpAuthPass=

        /// <summary>
        /// Receive and send each have their own SSL/TLS mode, and both stay EST_DEFAULT until set.
        /// </summary>
        public ESslTls SslTlsRecieve { get; set; }      // [Misc].SslTlsRecieve = SslTlsFlagP=
        public ESslTls SslTlsSend { get; set; }         // [Misc].SslTlsSend = SslTlsFlagS=

        public Boolean SkipVerifyingCertificate { get; set; }    // [Misc].SkipVerifyingCertificate = SslTlsFlagV=
        public Boolean UseClientCertificate { get; set; }       // [Misc].UseClientCertificate = SslTlsFlagC=
        public String CommonName { get; set; }       // [Misc].CommonName = SslTlsCommonName=
        public Boolean Esmtp { get; set; }           // [Misc].Esmtp = EsmtpFlag=
        public Boolean PopBeforeSmtp { get; set; }   // [Misc].PopBeforeSmtp = OP25BNewFlag=
        /// <summary>
        /// The Pbs group (wait, server, credentials, authentication and Pop3s flag) is separate
        /// from the account's own server and credentials and has its own defaults.
        /// </summary>
        public int PbsWait { get; set; }             // [Misc].PbsWait = OP25BNewWait=
        public String PbsServer { get; set; }        // [Misc].PbsServer = OP25BNewSvr=
        public String PbsUserId { get; set; }        // [Misc].PbsUserId = OP25BNewID=
        public String PbsPassword { get; set; }      // [Misc].PbsPassword = OP25BNewPass=
        public EAuthentication PbsAuthentication { get; set; }    // [Misc].PbsAuthentication = OP25BNewStyle=
        public Boolean PbsPop3s { get; set; }        // [Misc].PbsPop3s = OP25BNewSsl=
        public String ImapFolder { get; set; }       // [Misc].ImapFolder = Path=
        /// <summary>
        /// These four Place flags and the three folder paths below default to false and empty.
        /// Nothing here ties a path to its flag.
        /// </summary>
        public Boolean PlaceTrashbox { get; set; }               // [Misc].PlaceTrashbox = ServerRecycleFlag=
        public Boolean PlaceDraftbox { get; set; }               // [Misc].PlaceDraftbox = ServerDraftFlag=
        public Boolean PlaceSentbox { get; set; }                // [Misc].PlaceSentbox = ServerSentFlag=
        public Boolean PlaceTasks { get; set; }                  // [Misc].PlaceTasks = ServerTaskFlag=
        public Boolean ShowExtendedNamespaceAsFolders { get; set; }               // [Misc].ShowExtendedNamespaceAsFolders = GetOtherUsersSharedFlag=
        public Boolean UpdateUnreadStatesOnEveriConnection { get; set; }        // [Misc].UpdateUnreadStatesOnEveriConnection = GetUnSeenCountFlag=
        public String TrashFolder { get; set; }      // [Misc].TrashFolder = ServerRecyclePath=
        public String DraftFolder { get; set; }      // [Misc].DraftFolder = ServerDraftPath=
        public String SentFolder { get; set; }       // [Misc].SentFolder = ServerSentPath=
        public Boolean AutoRetrieveNames { get; set; }      // [Misc].AutoRetrieveNames = ServerCacheFlag=
    }

    /// <summary>
    /// The default constructor is the only one, so copying a MailBoxProperty means using the
    /// MbAccount and MbMisc copy constructors explicitly.
    /// </summary>
    public class MailBoxProperty
    {
        /// <summary>
        /// Both parts have public setters, so a caller may replace either one, including with null.
        /// </summary>
        public MbAccount Account { get; set; }
        public MbMisc Misc { get; set; }
        /// <summary>
        /// Each instance gets fresh MbAccount and MbMisc objects. Two instances never share them
        /// unless a caller assigns the same object to both.
        /// </summary>
        public MailBoxProperty()
        {
            Account = new MbAccount();
            Misc = new MbMisc();
        }
    }
}
