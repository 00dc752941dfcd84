/*
 * BMailBox casts integers read from MailBox.ini straight into these enums, so member order fixes
 * the meaning of each stored number.
 */
namespace CsBecky
{
	public enum ERecvProtocol
	{
		ERP_POP3,
		ERP_IMAP4rev1
	}

	public enum EBeckyFolderType
	{
		EBFT_UNKNOWN,
		EBFT_MAILBOX,   //初期のＩＮＢＯＸ
		EBFT_INBOX,
		EBFT_OUTBOX,    //送信箱
		EBFT_SENT,      //送信済み箱
		EBFT_DRAFT,     //下書き
		EBFT_TRASH
	}

	public enum ESslTls
	{
		EST_DEFAULT,
		EST_OVER_TLS_1,
		EST_OVER_SSL_3,
		EST_OVER_SSL_2,
		EST_STARTTLS
	}

	public enum EAuthentication
	{
		EAUTH_STANDARD,
		EAUTH_APOP,
		EAUTH_CRAM_MD5,
		EAUTH_NTLM
	}


}
