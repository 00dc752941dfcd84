/*
 * Static helpers for an Outlook add-in: MAPI P/Invoke declarations and property-tag tables, checks
 * on dates, mail addresses and address-entry types, mail-header string parsing, and disabling an
 * add-in. Property reads go two ways. ContactItemProperty and DumpOutlookProperty turn a tag code
 * from one of the two tables into a proptag URL for PropertyAccessor.GetProperty. GetMAPIProperty
 * instead queries the object for IMAPIProp and calls HrGetOneProp inside a
 * MAPIInitialize/MAPIUninitialize pair. DisableAddin tries the LocalMachine registry, then
 * CurrentUser, and only then the COMAddIns collection, stopping at the first step that succeeds.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Office.Tools.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Seal.Slogger;
using System.Windows.Forms;


namespace SsOutlook
{
    public partial class Globals
    {
		public const string HEADER_MESSAGE_ID = "Message-Id";
		public const string HEADER_IN_REPLY_TO = "In-Reply-To";

		#region COM
		/// <summary>
		/// GetMAPIProperty parses IID_IMAPIProp into a Guid for Marshal.QueryInterface, so these
		/// strings must stay in the hyphenated form the Guid constructor accepts.
		/// </summary>
		private const string IID_IMAPISession   = "00020300-0000-0000-C000-000000000046";
		private const string IID_IMAPIProp      = "00020303-0000-0000-C000-000000000046";
		private const string IID_IMAPITable     = "00020301-0000-0000-C000-000000000046";
		private const string IID_IMAPIMsgStore  = "00020306-0000-0000-C000-000000000046";
		private const string IID_IMAPIFolder    = "0002030C-0000-0000-C000-000000000046";
		private const string IID_IMAPISpoolerService = "0002031E-0000-0000-C000-000000000046";
		private const string IID_IMAPIStatus    = "0002031E-0000-0000-C000-000000000046";
		private const string IID_IMessage       = "00020307-0000-0000-C000-000000000046";
		private const string IID_IAddrBook      = "00020309-0000-0000-C000-000000000046";
		private const string IID_IProfSect      = "00020304-0000-0000-C000-000000000046";
		private const string IID_IMAPIContainer = "0002030B-0000-0000-C000-000000000046";
		private const string IID_IABContainer   = "0002030D-0000-0000-C000-000000000046";
		private const string IID_IMsgServiceAdmin = "0002031D-0000-0000-C000-000000000046";
		private const string IID_IProfAdmin     = "0002031C-0000-0000-C000-000000000046";
		private const string IID_IMailUser      = "0002030A-0000-0000-C000-000000000046";
		private const string IID_IDistList      = "0002030E-0000-0000-C000-000000000046";
		private const string IID_IAttachment    = "00020308-0000-0000-C000-000000000046";
		private const string IID_IMAPIControl   = "0002031B-0000-0000-C000-000000000046";
		private const string IID_IMAPILogonRemote = "00020346-0000-0000-C000-000000000046";
		private const string IID_IMAPIForm      = "00020327-0000-0000-C000-000000000046";

		[DllImport("MAPI32.DLL", EntryPoint = "HrGetOneProp@12", CharSet = CharSet.Ansi)]
		public static extern int HrGetOneProp32(
			IntPtr pmp,
			uint ulPropTag,
			out IntPtr ppProp
			);

		[DllImport("MAPI32.DLL", EntryPoint = "MAPIFreeBuffer@4", CharSet = CharSet.Ansi)]
		public static extern void MAPIFreeBuffer32(
			IntPtr lpBuffer
			);

		[DllImport("MAPI32.DLL", EntryPoint = "HrGetOneProp", CharSet = CharSet.Ansi)]
		public static extern int HrGetOneProp64(
			IntPtr pmp,
			uint ulPropTag,
			out IntPtr ppProp
			);

		[DllImport("MAPI32.DLL", EntryPoint = "MAPIFreeBuffer", CharSet = CharSet.Ansi)]
		public static extern void MAPIFreeBuffer64(
			IntPtr lpBuffer
			);

		[DllImport("MAPI32.DLL", EntryPoint = "HrSetOneProp@8", CharSet = CharSet.Ansi)]
		public static extern void HrSetOneProp(  
			IntPtr pmp,
			IntPtr pprop
			);

		/// <summary>
		/// MAPIInitialize and MAPIUninitialize are called in pairs; GetMAPIProperty makes one pair
		/// on every path once it has initialized.
		/// </summary>
		[DllImport("MAPI32.DLL", EntryPoint = "MAPIInitialize", CharSet = CharSet.Ansi)]
		public static extern int MAPIInitialize(      
			IntPtr lpMapiInit
			);

		[DllImport("MAPI32.DLL", EntryPoint = "MAPIUninitialize", CharSet = CharSet.Ansi)]
		public static extern void MAPIUninitialize();

		#endregion

		//アドインを登録する際のパス名、[Outlookアドイン名]にアドイン名は入る
		private static String AddinRegistryPath = "Software\\Microsoft\\Office\\Outlook\\Addins\\";

		/// <summary>
		/// ContactItemProperty searches this table by Name and uses the first match. The sent_time
		/// and receive_time codes equal PR_CLIENT_SUBMIT_TIME and PR_MESSAGE_DELIVERY_TIME in
		/// PropertyTagList.
		/// </summary>
		public static Globals.OutlookPropertyTag[] ContactItemPropertyTagList = 
		{
			new Globals.OutlookPropertyTag
			{
				// Names are compared with ==, so a caller must pass the exact lowercase spelling.
				Name = "to",
				Code = 0X0E04001F
			},
			new Globals.OutlookPropertyTag
			{
				Name = "cc",
				Code = 0X0E03001F
			},
			new Globals.OutlookPropertyTag
			{
				Name = "bcc",
				Code = 0X0E02001F
			},
			new Globals.OutlookPropertyTag
			{
				Name = "subject",
				Code = 0X0037001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "sent_time",
				Code = 0X00390040
			},
			new Globals.OutlookPropertyTag
			{
				Name = "receive_time",
				Code = 0X0E060040
			},
			new Globals.OutlookPropertyTag
			{
				Name = "mail_header",
				Code = 0X007D001E
			}
		};

		/// <summary>
		/// DumpOutlookProperty walks this table in order, so log lines follow this order and Name
		/// is used only as the log label.
		/// </summary>
		public static Globals.OutlookPropertyTag[] PropertyTagList = {
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SEARCH_KEY",
				Code = 0x300b0102
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_MESSAGE_SIZE",
				Code = 0x0E080003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_MESSAGE_CLASS",
				Code = 0x001A001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SUBJECT",
				Code = 0x0037001e
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SUBJECT_W",
				Code = 0x0037001F
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENDER_NAME",
				Code = 0x0C1A001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENDER_ADDRESSTYPE",
				Code = 0x0C1E001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENDER_EMAIL_ADDRESS",
				Code = 0x0C1F001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENT_REPRESENTING_NAME",
				Code = 0x0042001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENT_REPRESENTING_ADDRTYPE",
				Code = 0x0064001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENT_REPRESENTING_EMAIL_ADDRESS",
				Code = 0x0065001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SUBJECT_PREFIX",
				Code = 0x003D001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RECEIVED_BY_NAME",
				Code = 0x0040001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RECEIVED_BY_ADDRESSTYPE",
				Code = 0x0075001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RECEIVED_BY_EMAIL_ADDRESS",
				Code = 0x0076001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_MESSAGE_DELIVERY_TIME",
				Code = 0x0E060040
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_CLIENT_SUBMIT_TIME",
				Code = 0x00390040
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_MSG_STATUS",
				Code = 0x0E170003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_PARENT_NAME",
				Code = 0x3008001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_PLAIN_TEXT",
				Code = 0x0070001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RTF_COMPRESSED",
				Code = 0x10090102
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RTF_IN_SYNC",
				Code = 0x0E1F000B
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RTF_SYNC_PREFIX_COUNT",
				Code = 0x0E200003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RTF_SYNC_TRAILING_COUNT",
				Code = 0x0E210003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SERVICE_UID",
				Code = 0x3D0C0102
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SORT_LOCALE_ID",
				Code = 0x30090003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_SENTIMENT",
				Code = 0x7FF6001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_MESSAGE_CC_ME",
				Code = 0x7FF900FF
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_MESSAGE_RECIP_ME",
				Code = 0x7FFD00FF
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_ORIGINAL_SENDER_NAME",
				Code = 0x0079001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_ORIGINAL_SENDER_ADDRTYPE",
				Code = 0x007A001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_ORIGINAL_SENDER_EMAIL_ADDRESS",
				Code = 0x007B001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_ORIGINAL_SENDER_ENTRYID",
				Code = 0x005B0102
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_ORIGINAL_SENDER_SEARCH_KEY",
				Code = 0x005C0102
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_RECIPIENT_REASSIGNMENT_PROHIBITED",
				Code = 0x0E2B000B
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_NDR_DIAG_CODE",
				Code = 0x0C050003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_NDR_REASON_CODE",
				Code = 0x0c040003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_NDR_STATUS_CODE",
				Code = 0x0C200003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_OWNER_APPT_ID",
				Code = (uint)0x0062 << 16 | 3
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_DISCLOSURE_OF_RECIPIENTS",
				Code = 0x7FF80003
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_DELEGATION",
				Code = 0x7FFB00FF
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_ORIGINAL_AUTHOR_NAME",
				Code = 0x4D001E
			},
			new Globals.OutlookPropertyTag
			{
				Name = "PR_READ_RECEIPT_REQUESTED",
				Code = 0x0029000b
			},
		};


		/// <summary>
		/// The cast truncates toward zero: 1000 gives 1370, and 1001 gives 1371.37, which becomes
		/// 1371. The factor sits a little above Base64's 4/3.
		/// </summary>
		public static ulong almostMimeEncodeSize(ulong attachment_size)
		{
			return (ulong)((double)attachment_size * 1.37);
		}

		/// <summary>
		/// Excelで処理できる日付かのチェック
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public static bool IsValidDateTime(DateTime time)
		{
			// Both bounds are inclusive: years 1999 and 2222 pass, while 1998 and 2223 fail.
			if (time.Year < 1999 || 2222 < time.Year)
			{
				return false;
			}

			return true;
		}

		public static bool IsValidMailAddress(string address)
		{
			// The MailAddress constructor rejects null and empty input with argument exceptions
			// rather than FormatException, which the catch below does not handle, so those inputs
			// are screened here.
			if (String.IsNullOrEmpty(address))
			{
				return false;
			}

			try
			{
				// The constructor also accepts forms like "Name <a@b>", so the address it parses
				// must be the whole input.
				var ma = new System.Net.Mail.MailAddress(address);	// もらったアドレスで顕在化できるMailAddressのオブジェクトを生成する
				if (ma.Address != address) return false;
			}
			catch (System.FormatException)
			{	// おそらくMailAddressに顕在化できなかった場合はここ。
				return false;
			}

			return true;
		}

		public static bool IsExchangeAddressEntry(Outlook.OlAddressEntryUserType user_type)
		{
			// Exchange distribution lists are not in this set; IsExchangeDistributionList tests
			// for them separately.
			Outlook.OlAddressEntryUserType[] exchange_types = { 
				Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry,
				Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry,
				Outlook.OlAddressEntryUserType.olExchangePublicFolderAddressEntry,
				Outlook.OlAddressEntryUserType.olExchangeAgentAddressEntry,
				Outlook.OlAddressEntryUserType.olExchangeOrganizationAddressEntry
			};

			foreach (var type in exchange_types)
			{
				if (user_type == type)
				{
					return true;
				}
			}
			return false;

		}

		public static bool IsExchangeDistributionList(Outlook.OlAddressEntryUserType user_type)
		{
			return (user_type == Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry);
		}

		public static bool IsDistributionList(Outlook.OlAddressEntryUserType user_type)
		{
			return (user_type == Outlook.OlAddressEntryUserType.olOutlookDistributionListAddressEntry);
		}

		public static bool DisableAddin(Outlook.Application application, object addin, string addinName, ref string errmsg)
		{
			// Until the COM stage, b_result means a registry step has already disabled the add-in.
			bool b_result = false;
			// For addinName "Foo" the key is Software\Microsoft\Office\Outlook\Addins\Foo, under
			// LocalMachine first and under CurrentUser next.
			string _AddinRegistryPath = AddinRegistryPath + addinName;

			// サブキーの取得を試みる
			RegistryKey subkey = null;

			try
			{
				subkey = Registry.LocalMachine.OpenSubKey(_AddinRegistryPath, true);	// SetValue のため書き込み可で開く (権限がなければ catch へ)
					// A missing key gives null without an exception, so the next stage runs with
					// errmsg left untouched.
					if( subkey != null )
					{
						subkey.SetValue("LoadBehavior", 2);		// ロードしないで登録状態に戻す
						b_result = true;
					}
			}
			catch(Exception e)
			{
				// errmsg can keep this message even when the CurrentUser or COM step later returns
				// true, so callers should judge by the return value.
				errmsg = e.Message;
				b_result = false;
			}
			finally
			{
				if (subkey != null) subkey.Close();
			}

			// subkeyが取得できなければ、カレントユーザーの情報を調べる
			if (b_result == false)
			{
				// サブキーの取得を試みる
				subkey = Registry.CurrentUser.OpenSubKey(_AddinRegistryPath, true);	// SetValue のため書き込み可で開く

				// subkeyが取得できた場合、レジストリの設定し、trueで終了
				try
				{
					if (subkey != null)
					{
						subkey.SetValue("LoadBehavior", 2);		// ロードしないで登録状態に戻す
						b_result = true;
					}
				}
				catch (Exception e)
				{
					errmsg = e.Message;
				}
				finally
				{
					if (subkey != null) subkey.Close();
				}
			}

			if(b_result == true)
			{
				return b_result;
			}

			// From here b_result means no error yet; it is cleared by a failure inside the loop or
			// by finding no match.
			b_result = true;

			Object objCOMAddIns = null;
			Microsoft.Office.Core.COMAddIns comAddins = null;
			try
			{
				objCOMAddIns = application.COMAddIns.Application;

				if (objCOMAddIns != null)
				{
					comAddins = (objCOMAddIns as Outlook.Application).COMAddIns;
					if (comAddins == null)
					{
						errmsg = "アドインのリストを取得できませんでした";
						return false;
					}

					// Add-ins are matched by Description, not by ProgId or Guid, so addinName must
					// equal the text Outlook shows as the description.
					foreach ( Microsoft.Office.Core.COMAddIn comaddin in comAddins ) {
						try
						{
							string description = comaddin.Description;
							string guid = comaddin.Guid;
							bool b_conn = comaddin.Connect;

							if (description == addinName)
							{
								// error情報をセットしない
								comaddin.Connect = false;
								// Returning from inside the loop still runs the inner finally for
								// this add-in and the outer finally for the collection and the
								// application object.
								return true;
							}
						}
						catch (Exception e)
						{
							errmsg = e.Message;
							b_result = false;
							// The first add-in whose properties throw ends the search with that
							// exception's message.
							break;
						}
						finally{ Globals.ReleaseComObject(comaddin); }
					}
				}
            }
			finally
			{
				if (comAddins != null)
				{
					Globals.ReleaseComObject(comAddins); comAddins = null;
				}

				if (objCOMAddIns != null)
				{
					Globals.ReleaseComObject(objCOMAddIns); objCOMAddIns = null;
				}
			}

			// b_result is still true only when the loop finished without a match or an error.
			if (b_result == true)
			{
				errmsg = "アドインリストに [" + addinName + "]が見つかりませんでした";
				b_result = false;
			}

			return b_result;
		}

		//アウトルック業務で作成した、Outlookの分からないプロパティを取得するのに使用する
		//プロパティのnameが一致するものを返す。
		public static object ContactItemProperty(Outlook.PropertyAccessor accessor, Outlook.ContactItem contact, String propertyName)
		{
			string sOutlookPathPropertyTag = null;

			foreach (var v in Globals.ContactItemPropertyTagList)
			{
				if (v.Name == propertyName)
				{
					sOutlookPathPropertyTag = string.Format("http://schemas.microsoft.com/mapi/proptag/0x{0:x8}", v.Code);
					break;
				}
			}

			if (sOutlookPathPropertyTag == null)
			{
				// An unknown name throws before the accessor is used, so callers must pass a Name
				// from ContactItemPropertyTagList.
				throw new Exception("Dont entry proprty!");
			}
			return accessor.GetProperty(sOutlookPathPropertyTag);
		}

		public static void DumpOutlookProperty(Outlook.PropertyAccessor accessor, SscLogger logger)
		{
			foreach (var p in PropertyTagList)
			{
				//プロパティの候補を調べ、値が取れたプロパティのみ、ログに出力
				try
				{
					// Each tag has its own try, so a property the item lacks, which makes
					// GetProperty throw, is skipped and the dump goes on.
					String sOutlookPathPropertyTag = string.Format("http://schemas.microsoft.com/mapi/proptag/0x{0:x8}", p.Code);
					var obj = accessor.GetProperty(sOutlookPathPropertyTag);
					if (obj != null)
                    {
						string sValue = obj.ToString();

						if (!string.IsNullOrEmpty(sValue))
						{
							// Only values that are non-null and have a non-empty ToString are
							// logged.
							logger.put(string.Format("{0}:{1}", p.Name, sValue), ELogLevel.OK);
						}
					}
				}
				catch
				{
				}
			}
		}

		//MAPIプロパティのIDを指定して、プロパティに対応した文字列を取得する
		public static string GetMAPIProperty(
			object addrEntry,
			uint propertyTag
			)
		{
			// Returning before MAPIInitialize means this path needs no MAPIUninitialize.
			if (addrEntry == null)
			{
				return "";
			}
			Globals.MAPIInitialize(IntPtr.Zero);

			// GetIUnknownForObject and a successful QueryInterface each add a reference, which the
			// finally below releases.
			IntPtr pUnknown = Marshal.GetIUnknownForObject(addrEntry);
			Guid iidMAPIProp = new Guid(Globals.IID_IMAPIProp);
			IntPtr pMAPIProp = IntPtr.Zero;
			// A failed QueryInterface returns early before the try, so this path releases pUnknown
			// and uninitializes MAPI itself.
			if (Marshal.QueryInterface(pUnknown, ref iidMAPIProp, out pMAPIProp) != 0)
			{
				Marshal.Release(pUnknown);
				Globals.MAPIUninitialize();
				return "";
			}

			IntPtr pValue = IntPtr.Zero;
			string ret_val = "";

			try
			{
				//BinaryプロパティでないIDであれば文字列に変換できるはず
				if (IntPtr.Size == 4)
				{
					Globals.HrGetOneProp32(pMAPIProp, propertyTag, out pValue);
				}
				else
				{
					Globals.HrGetOneProp64(pMAPIProp, propertyTag, out pValue);
				}
				// Success is judged by pValue being set, not by the returned code; the finally
				// still runs after this return.
				if (pValue == IntPtr.Zero)
				{
					return "";
				}
				// The Value field of the SPropValue at pValue is read as a pointer to an ANSI
				// string, so only tags whose value is such a string give meaningful text.
				ret_val = Marshal.PtrToStringAnsi(new IntPtr(((Globals.SPropValue)Marshal.PtrToStructure(pValue, typeof(Globals.SPropValue))).Value));
			}
			finally
			{
				//メモリ解放
				if (pValue != IntPtr.Zero)
				{
					// The buffer is freed through the entry point of the same bitness as the one
					// that allocated it.
					if (IntPtr.Size == 4)
					{
						//32 bit
						Globals.MAPIFreeBuffer32(pValue);
					}
					else
					{
						//64 bit
						Globals.MAPIFreeBuffer64(pValue);
					}
				}
				if (pMAPIProp != IntPtr.Zero)
				{
					Marshal.Release(pMAPIProp);
				}
				if (pUnknown != IntPtr.Zero)
				{
					Marshal.Release(pUnknown);
				}
				Globals.MAPIUninitialize();
			}

			return ret_val;
		}

		//Base64されたメールの件名をデコードする
		public static string DecodeMailSubject(string subject)
		{
			if ( string.IsNullOrEmpty(subject))
			{
				return subject;
			}

			// An encoded word such as =?ISO-2022-JP?B?xxxx?= splits into "=", the charset, "B",
			// the payload and "=", so front[1] is the charset, front[2] the encoding letter and
			// front[3] the data.
			string[] front = subject.Split('?');
			if (front.Length < 4)
			{
				return subject;
			}

			byte[] bytes;
			// Only "B" or "b" (Base64) is decoded; any other encoding letter returns the subject
			// as given.
			if (front[2] == "B" || front[2] == "b")
			{	// Base64で符号化されている
				// A malformed payload returns the subject as given.
				try { bytes = Convert.FromBase64String( front[3] ); } catch (FormatException) { return subject; }
				// An empty payload gives an empty string rather than the input.
				if (bytes.Length == 0)
				{
					return "";
				}
			}
			else
			{
				return subject;
			}

			try
			{
				// An unknown charset name makes GetEncoding throw, and the catch below returns the
				// subject as given.
				Encoding enc = Encoding.GetEncoding(front[1]);
				if (enc != null)
				{
					var decoded_title = enc.GetString(bytes);
					// If decoding yields an empty string, the input subject is returned instead.
					if (!string.IsNullOrEmpty(decoded_title))
					{
						return decoded_title;
					}
				}
			}
			catch
			{
			}

			return subject;
		}

		//入力の文字列からメールアドレスを取得する
		//入力文字の書式は
		// 「xxxxxxxxx」 yyy@zzz
		// "aaaa" <bbb@www>
		// ……のような形式を解析して、アドレス部分のみを返す
		public static bool getNameAndAddr(string mail_token, ref string mailaddress, ref string name)
		{
			bool bExistAddr = false;
			if (string.IsNullOrEmpty(mail_token))
			{
				return bExistAddr;
			}

			int i;
			// i ends at the first character that is neither a space nor a tab; name and address
			// positions start from it.
			for (i = 0; i != mail_token.Length; i++)
			{
				if (mail_token[i] != ' ' && mail_token[i] != '\t')
				{
					break;
				}
			}

			// For null, empty or all-blank input the method returns false and leaves both ref
			// arguments untouched.
			if (i == mail_token.Length)
			{	// 全文SPかTABなら抜ける
				return false;
			}

			// quot flips on each double quote, so '<' and '(' inside quoted text do not start the
			// address.
			int quot = 0;
			int namestr = 0;
			int nameend = 0;
			int addrstr = i;
			int addrend = mail_token.Length;
			for (int last_index = i; last_index < mail_token.Length; last_index++)
			{

				if (mail_token[last_index] == '"')
				{
					quot ^= 1;
				}
				else if (mail_token[last_index] == '<' && quot == 0)
				{
					addrstr = last_index + 1;
					int end = mail_token.IndexOf('>', addrstr);
					// With no closing '>', IndexOf returns -1, so addrend stays at the end of the
					// token and the address runs to the end.
					if (last_index < end)
					{
						addrend = end;
					}
					namestr = i;
					nameend = last_index;
					break;
				}
				else if (Globals.isLastChar(mail_token, last_index, '(') && quot == 0)
				{
					// Only the last '(' counts, as decided by isLastChar. For Name (a@b) the name
					// is Name and the address is a@b.
					namestr = i;
					nameend = last_index;
					addrstr = last_index + 1;
					addrend = addrstr;
					// 最後の閉括弧までをアドレスとする
					int sp = addrend;
					// The loop keeps the position of the last ')' in the token, so text up to that
					// parenthesis becomes the address.
					while (true)
					{
						int ep = mail_token.IndexOf(')', sp);
						if (ep < 0)
						{
							break;
						}

						addrend = ep;
						sp = ep + 1;
					}

					break;
				}
			}

			// With no '<' or '(' both name bounds stay 0, so the name is empty.
			if (namestr < nameend)
			{
				name = mail_token.Substring(namestr, nameend - namestr);
			}
			else
			{
				name = "";
			}
			// With no bracket the whole token from the first non-blank character is the address,
			// so yyy@zzz returns true with an empty name.
			if (addrstr < addrend)
			{
				mailaddress = mail_token.Substring(addrstr, addrend - addrstr);
				bExistAddr = true;
			}
			else
			{
				mailaddress = "";
				bExistAddr = false;
			}

			char[] del_tag = { ' ', '\t' };
			// Only spaces and tabs are trimmed, so quotes around a name such as "aaaa" are kept.
			name = name.Trim(del_tag);
			mailaddress = mailaddress.Trim(del_tag);

			return bExistAddr;
		}

		private static bool isLastChar(string token, int index, char c)
		{
			// True only when token[index] is c and c does not appear again after index.
			bool b = (token[index] == c);

			if (!b)
			{	// 指定位置の文字がcでない
				return false;
			}

			// IndexOf from index+1 returns -1 when c does not appear again, including when index
			// is the last position, and any hit is at least 1, so this test means c appears later.
			if (0 < token.IndexOf(c, index + 1) )
			{	// 同じ文字がこれ以降に現れる場合はfalse
				b = false;
			}
			
			return b;
		}

	}
}
