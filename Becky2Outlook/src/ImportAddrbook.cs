/*
 * Copies the checked groups of an address-book TreeNode hierarchy into Outlook as contact folders
 * and contacts, one small step at a time through setNextStep. The phases run in order:
 * PreviousStart resets counters and applies the licence cap, PreviousExecute counts the members to
 * import, WorkStart picks or creates the top folder, and WorkExecute seeds the walk.
 * ImportAddrbookFolder walks the tree depth-first using a stack of (destination node, source node,
 * child index) frames. When it reaches a checked group, it hands off to ImportAddrbookMember,
 * which imports members one per step and then returns to the folder walk. Each destination
 * TreeNode keeps its Outlook MAPIFolder in Tag. Failures and cancellations are passed between
 * steps through the shared Terminated flag, which the helpers return as !Terminated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SsOutlook;
using SsSettings;
using Seal;
using Slogger = Seal.Slogger;
using Sealed;
using CsBecky;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook
{
	/// <summary>
	/// Beckyのアドレス帳を Outlookの連絡先に転送するクラス
	/// </summary>
	public partial class ImportAddrbook : ImportWorkerThread
	{
		/// <param name="contactRoot">Outlookのルートフォルダ</param>
		/// <param name="beckyAddrbookFolder">ベキーのアドレス帳フォルダのパス</param>
		/// <param name="createTopFolder">トップレベルフォルダを追加するかどうか</param>
		/// <param name="topFolder">トップレベルフォルダ名</param>
		/// <param name="connectFolderName">フォルダ名を自動的に連結する</param>
		/// <param name="folderOnly">フォルダのみ生成</param>
		public ImportAddrbook(Becky2OutlookLogic logic, ImportAddrbookForm form, TreeNode contactRoot, string beckyAddrbookFolder, string beckyAddrbook, bool createTopFolder, string topFolder, bool connectFolderName, bool folderOnly, TreeNode root):base(logic, form)
		{
			// The folder stack drives the depth-first walk. The member stack is only pushed after
			// being popped or emptied, so it holds at most one pending member frame at a time.
			this.ImportAddrbookFolderStack	= new Stack<ImportAddrbookFolderData>();
			this.ImportMemberStack			= new Stack<ImportMemberData>();
			this.ContactRoot			= contactRoot;
			this.BeckyAddrbookFolder	= beckyAddrbookFolder;
			this.BeckyAddrbook			= beckyAddrbook;
			this.CreateTopFolder		= createTopFolder;
			this.TopFolder				= topFolder;
			this.ConnectFolderName		= connectFolderName;
			this.FolderOnly				= folderOnly;
			this.AddrBookRoot			= root;

			this.Terminated				= true;
			this.TopContact				= null;
			//ルートフォルダとして default の連絡先フォルダを取得しておく
			try
			{
				// createFolder reads the parent Outlook folder from the parent node's Tag, so
				// storing the default Contacts folder here makes ContactRoot's children land in
				// it. If this fails, only a message is logged and Tag is left as it was.
				Outlook.MAPIFolder contacts	= this.Logic.OutlookSession.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);	//連絡先フォルダ
				ContactRoot.Tag = contacts;	//フォルダ情報の退避
			}
			catch(Exception ex)
			{
				this.logMessage("Cannot continue :" + ex.Message);
			}
			//フォルダの確認
			this.ConfirmCreateFolder	= true;
			//フォルダ重複の確認
			this.ConfirmDuplicateFolder	= true;
			//連絡先テーブルの確認
			this.ConfirmCreateContact	= true;
			//連絡先作成時の重複チェックを行う
			this.SkipDuplicateContact	= EBehaviorDuplicateContact.EBDC_CONFIRM;
		}
		#region 前処理
		/// <summary>
		/// 前処理
		/// </summary>
		protected override void PreviousStart()
		{
			// LimitedVolume of 0 means no cap; PreviousExecute reports a limit only when it is
			// positive.
			this.processData.TotalVolume		= 0;
			this.processData.ProcessedVolume	= 0;
			this.processData.PrevPercent		= 0;
			this.processData.LimitedVolume		= 0;
			//ライセンスを確認し、簡易版の場合は件数を制限する。// V2.2.6からの仕様
			Sealed.LicenseInfo PassportInfo = new Sealed.LicenseInfo();
			// Check fills PassportInfo by ref. Any run type ranked below ERUN_SYSTEM gets the cap
			// from Logic.MaxAddressbookConvert.
			this.Logic.LicenseInspector.Check(ref PassportInfo);

			if (PassportInfo.RunType < ELicenseRunType.ERUN_SYSTEM)
			{
				// 制限がかかる
				this.processData.LimitedVolume = Logic.MaxAddressbookConvert;
			}

			this.progressStep(0);
			this.logMessage("処理対象の連絡先件数を算出しています...");
		}

		/// <summary>
		/// 準備
		/// </summary>
		protected override void PreviousExecute()
		{
			// Sums member counts of checked groups over the whole tree; for example, checked
			// groups of 3 and 5 members give a TotalVolume of 8.
			this.countVolumesInNode(this.AddrBookRoot);
			if(0 < this.processData.TotalVolume)
			{
				string volumeData = string.Format("{0} 件の連絡先情報を移行します", this.processData.TotalVolume);
				// 制限がある場合は制限内容をメッセージに表示する
				if(0 < this.processData.LimitedVolume)
				{
					volumeData += string.Format("ライセンス制限により、最大{0}件まで処理されます。", this.processData.LimitedVolume);
				}
				this.logMessage(volumeData);
			}
			else
			{
				this.logMessage("データがありません");
			}
		}

		/// <summary>
		/// Recurses into every child whatever its check state, adding the member count of each
		/// checked node whose Tag is an AddressGroup; a node with no children returns at once.
		/// </summary>
		private void countVolumesInNode(TreeNode parent)
		{
			//データチェック
			if(parent == null || parent.Nodes == null || parent.Nodes.Count == 0) return;
			//メンバーの検出
			foreach(TreeNode node in parent.Nodes)
			{
				// Only checked nodes are counted, and the walk also goes below an unchecked node,
				// as the import enters unchecked parents that have checked descendants.
				if(node.Tag	!= null && node.Checked)
				{
					// A Tag of any other type becomes null through 'as' and contributes nothing.
					AddressGroup group	= node.Tag as AddressGroup;
					if(group != null && group.Members != null && 0 < group.Members.Count)
					{
						this.processData.TotalVolume += group.Members.Count;
					}
				}//if node.Tag
				//フォルダを検出する
				this.countVolumesInNode(node);
			}//foreach node
		}

		/// <summary>
		/// 準備の次に
		/// </summary>
		protected override void PreviousExit()
		{
		}
		#endregion
		#region 処理本体
		/// <summary>
		/// 処理本体の前にすること
		/// </summary>
		protected override void WorkStart()
		{
			//トップフォルダを作成する必要がなければ理歴上の最上位フォルダを利用する
			if(!this.CreateTopFolder || string.IsNullOrEmpty(this.TopFolder))
			{
				// Without a named top folder, new folders go directly under ContactRoot and get no
				// name prefix.
				this.TopContact = this.ContactRoot;
				return;
			}
			//トップフォルダを作成する
			bool flag = true;
			// cRoot is attached under ContactRoot first, so createFolder can use ContactRoot.Tag
			// as the Outlook parent and then store the created folder in cRoot.Tag.
			TreeNode cRoot = new TreeNode(this.TopFolder);
			try
			{
				this.ContactRoot.Nodes.Add(cRoot);
				//フォルダ作成の確認
				flag = this.createFolderOperation(cRoot, this.AddrBookRoot);
				if(flag)
				{
					//フォルダ名はアドレス帳ではなくトップフォルダ名 (cRoot.Text) から作る
					flag = this.createFolder(this.ContactRoot, cRoot, cRoot);
				}
				//作成に失敗したものは取り込まないので抜ける
				if(!flag)
				{
					this.Terminated = true;
					return;
				}
			}
			catch(Exception ex)
			{
				string message = "フォルダの作成に失敗" + System.Environment.NewLine + ex.Message;
				Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
				this.Terminated = true;
				flag = false;
			}
			this.TopContact = cRoot;
		}

		/// <summary>
		/// 処理本体
		/// </summary>
		protected override void WorkExecute()
		{
			// The first frame pairs the destination top node with the source root at child 0;
			// every later frame is pushed by ImportAddrbookFolder itself.
			this.ImportAddrbookFolderStack.Push(new ImportAddrbookFolderData(this.TopContact, this.AddrBookRoot, 0));
			this.setNextStep(new Action(this.ImportAddrbookFolder));
		}

		/// <summary>
		/// Sets need to true if the node or any descendant is checked, and stops descending once it
		/// is true. For example, an unchecked folder whose grandchild is checked yields true.
		/// </summary>
		private void isCheckedNode(ref bool need, TreeNode node)
		{
			if(node.Checked || need)
			{
				need = true;
				return;
			}
			//再帰検索
			if(node.Nodes	== null || node.Nodes.Count == 0) return;
			//子を検索
			foreach(TreeNode child in node.Nodes)
			{
				if(!need)
				{
					this.isCheckedNode(ref need, child);
				}
			}
		}

		/// <summary>
		/// 連絡先フォルダを作成する
		/// </summary>
		private void ImportAddrbookFolder()
		{
			//データが無ければ終わる
			if(this.ImportAddrbookFolderStack.Count	== 0)
			{
				this.SuccessfullyExit();
				return;
			}
			//情報を得る
			ImportAddrbookFolderData datum = null;
			try
			{
				// Count was checked just above; any failure to pop is treated like missing data
				// and cancels the run.
				datum = this.ImportAddrbookFolderStack.Pop();
			}
			catch { datum = null; }
			// Terminated is tested at the start of every step, so a failed progress step or
			// confirmation in the previous step ends the run here.
			if(this.Terminated || datum == null)
			{
				this.CancelExit();
				return;
			}
			//データを展開
			TreeNode cFolder	= datum.Contact;
			TreeNode node		= datum.Addrbook;
			int index			= datum.Index;
			//項目が無ければ一つ上にもどる
			if(node.Nodes == null || node.Nodes.Count	== 0)
			{
				// Dropping a finished frame returns to the frame beneath it, which already points
				// at the parent's next sibling.
				this.setNextStep(new Action(this.ImportAddrbookFolder));
				return;
			}
			if(node.Nodes.Count <= index)
			{
				this.setNextStep(new Action(this.ImportAddrbookFolder));
				return;
			}
			//処理対象のフォルダ
			TreeNode cNode = node.Nodes[index];
			//再帰的に有効なノード有無を確認(配下にチェックがあるかどうか)
			bool need	= false;
			// Subtrees with nothing checked are skipped whole, with no Outlook folder created.
			this.isCheckedNode(ref need, cNode);
			//不要なら次へ
			if(!need)
			{
				//次のフォルダへ
				this.ImportAddrbookFolderStack.Push(new ImportAddrbookFolderData(cFolder, node, index +1));
				//次の処理へ
				this.setNextStep(new Action(this.ImportAddrbookFolder));
				return;
			}
			//連絡先のフォルダ名についてプレフィックスをつける
			string prefix	= "";
			// The parent's text already carries its own prefix, so names build up with depth:
			// parent "Work/Team" and child "Sub" give "Work/Team/Sub". Children of ContactRoot get
			// no prefix.
			if(this.ConnectFolderName && !string.IsNullOrEmpty(cFolder.Text) && cFolder != this.ContactRoot)
			{
				prefix	= cFolder.Text + "/";
			}
			//新しいフォルダを作成
			TreeNode newFolder	= new TreeNode(prefix + cNode.Text);
			// The node is added before the Outlook folder exists; createFolder fills
			// newFolder.Tag.
			cFolder.Nodes.Add(newFolder);
			// createFolder computes the same prefix from cFolder.Text and adds cNode.Text, so the
			// Outlook folder name matches newFolder.Text.
			bool ret	= this.createFolderOperation(newFolder, cNode);
			if(ret)
			{
				//フォルダ作成を試みる
				ret	= this.createFolder(cFolder, newFolder, cNode);
			}
			//失敗すると脱出する
			if(!ret)
			{
				this.CancelExit();
				return;
			}
			//次のフォルダへ
			this.ImportAddrbookFolderStack.Push(new ImportAddrbookFolderData(cFolder, node, index +1));
			//今のフォルダ配下の処理を予約する
			this.ImportAddrbookFolderStack.Push(new ImportAddrbookFolderData(newFolder, cNode, 0));
			//アドレスグループなら対象となる連絡先のInFolder処理を行う
			if(cNode.Tag != null && cNode.Checked)
			{
				// The child frame now sits above the sibling frame, so cNode's subtree is finished
				// before its next sibling is visited.
				AddressGroup group	= cNode.Tag as AddressGroup;
				if(group != null && group.Members != null && 0 < group.Members.Count)
				{
					// In folder-only mode, progress still moves by the member count so the totals
					// from PreviousExecute are reached; a refused step sets Terminated, and the
					// next step checks it.
					if(this.FolderOnly)
					{
						//フォルダのみ生成の場合はメンバーの取り込みは行わず項目数分進捗を進める
						if(!this.progressStep(group.Members.Count))
						{
							this.Terminated	= true;
						}
					}else
					{
						//新フォルダ内で処理する予約をする
						this.ImportMemberStack.Push(new ImportMemberData(newFolder, cNode, group, 0));
						//次の処理へはクローズ
						this.setNextStep(new Action(this.ImportAddrbookMember));
						// The folder stack is left untouched here. ImportAddrbookMember switches
						// back to ImportAddrbookFolder after the last member, and the walk resumes
						// with the child frame pushed above.
						return;
					}
				}
			}
			//次の処理へすすむ
			this.setNextStep(new Action(this.ImportAddrbookFolder));
		}

		/// <summary>
		/// 連絡先情報を書き込む
		/// </summary>
		private void ImportAddrbookMember()
		{
			//データを取り出す
			ImportMemberData datum = null;
			try
			{
				if(0 < this.ImportMemberStack.Count)
				{
					datum = this.ImportMemberStack.Pop();
				}
			}
			catch { datum = null; }
			if(this.Terminated || datum == null)
			{
				this.CancelExit();
				return;
			}
			//データを展開
			AddressGroup group	= datum.Group;
			int index			= datum.Index;
			TreeNode cFolder	= datum.Contact;
			TreeNode node		= datum.Addrbook;
			// Past the last member, no frame is pushed back, so the member stack is empty again
			// when the folder walk resumes.
			if(group.Members.Count <= index)
			{
				this.setNextStep(new Action(this.ImportAddrbookFolder));
				return;
			}
			//対象となる連絡先を取り出す
			Personal person = group.Members[index];
			//連絡先作成について確認する
			bool ret		= this.createMemberOperation(cFolder, node, person);
			//連絡先情報を作成する
			if(ret)
			{
				// createMember is reached only if the confirmation left Terminated unset.
				ret	= this.createMember(cFolder, node, person);
			}
			//失敗すると抜ける
			if(!ret)
			{
				this.CancelExit();
				return;
			}
			//進捗ステップ
			if(!this.progressStep(1))
			{
				this.Terminated	= true; //次のStepで処理中止へ
			}
			//次の連絡先へ行く
			this.ImportMemberStack.Push(new ImportMemberData(cFolder, node, group, index + 1));
			//処理を継続する(フォルダ処理にはもどらない)
			this.setNextStep(new Action(this.ImportAddrbookMember));//監視freeze考慮
		}

		#region 連絡先コンバータで使っていたのをそのまま流用したもの

		/// <summary>フォルダの作成の直前に確認する</summary>
		/// <returns>重複が発見されれば false</returns>
		private bool createFolderOperation(TreeNode contact, TreeNode addrbook)
		{
			//確認を求める
			if(this.ConfirmCreateFolder)
			{
				// The result comes from Terminated, not from the form call, so it is false if a
				// failure here or any earlier step set the flag.
				try
				{
					this.logMessage("フォルダ[" + contact.Text + "]の生成確認中...");
					((ImportAddrbookForm)(this.ParentForm)).ConfirmCreateFolder(this.ContactRoot, contact, this.AddrBookRoot, addrbook);
				}
				catch(Exception ex)
				{
					string message = "フォルダ登録確認例外" + System.Environment.NewLine + ex.Message;
					Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
					this.logMessage("内部的な問題が発生したため、処理を中止しました。");
					this.logMessage(" エラー内容" + ex.Message);
					this.Terminated	= true;
				}
			}
			return !this.Terminated;
		}
		
		/// <summary>フォルダの作成</summary>
		/// <param name="contactParent">生成対象の親</param>
		/// <param name="contact">フォルダ</param>
		/// <param name="addrbook">アドレス帳</param>
		/// <returns>成功確認</returns>
		private bool createFolder(TreeNode contactParent, TreeNode contact, TreeNode addrbook)
		{
			//情報の取得
			Outlook.MAPIFolder oFolder	= null;	//作成先
			try
			{
				// If the parent's Tag is not a MAPIFolder, nothing is created and contact.Tag
				// stays unset; the method still returns !Terminated.
				oFolder	= contactParent.Tag as Outlook.MAPIFolder;
				if(oFolder != null)
				{
					//フォルダ名の算出
					string prefix	= "";
					//連絡先のフォルダ名についてプレフィックスをつける
					if(this.ConnectFolderName && !string.IsNullOrEmpty(contactParent.Text) && contactParent != this.ContactRoot)
					{
						prefix	= contactParent.Text + "/";
					}
					//リネーム後のフォルダ名
					string newName	= prefix + addrbook.Text;
					//存在確認(親配下で同名が無いかどうか)
					bool find			= false;
					Outlook.MAPIFolder foundFolder	= null;
					if(oFolder.Folders != null)
					{
						// Names are compared case-insensitively. Each non-matching folder's COM
						// object is released in finally, and only the match is kept as
						// foundFolder.
						foreach(Outlook.MAPIFolder iFolder in oFolder.Folders)
						{
							try
							{
								//Outlookは大文字小文字同一視
								if(string.Compare(iFolder.Name, newName, true) == 0)
								{
									find		= true;
									foundFolder	= iFolder;
									break;
								}
							}
							finally
							{
								if(foundFolder != iFolder)
								{
									Globals.ReleaseComObject(iFolder);
								}
							}
						}
					}
					//既存または新規作成するフォルダ名は重複する（上書きは行わない）
					if(find)
					{
						//継続するかどうか
						if(!this.duplicateFolderOperation(contact, this.AddrBookRoot, addrbook)) return false;
						//フォルダが有ることにする
						contact.Tag	= foundFolder;
					}else
					{
						//フォルダが無い場合
						try
						{
							//リネーム設定と正規化設定から名前を決める
							this.logMessage("連絡先フォルダ[" + newName + "]を作成中...");
							// The new folder holds contact items, and ShowAsOutlookAB lists it in
							// the Outlook address book.
							foundFolder	= oFolder.Folders.Add(newName, Outlook.OlDefaultFolders.olFolderContacts);
							if(foundFolder != null)
							{
								foundFolder.ShowAsOutlookAB	= true;
								//追加されていることを確認する (Cache許容20msにしているが Sleepは避けたい)
								System.Threading.Thread.Sleep(10);	//Windows側でのキャッシュ誤待機を見越す。
								// The parent's Folders are enumerated again and compared by
								// EntryID to confirm the new folder is listed. If it is missing,
								// an exception is thrown into the catch below.
								bool checkExist	= false;
								foreach(Outlook.Folder iFolder in oFolder.Folders)
								{
									if(iFolder != null && foundFolder.EntryID == iFolder.EntryID)
									{
										checkExist	= true;
										break;
									}
								}
								if(!checkExist)
								{
									throw new Exception("何らかの理由でフォルダの追加に失敗しています");
								}
							}else
							{
								throw new Exception("フォルダの追加に失敗しました");
							}
						}
						catch(Exception ex)
						{
							//作成に失敗すると Outlook側で自動的に追加されることが有る
								//(ローカルな同名の個人用フォルダと認識されている場合)
							//その場合も同じフォルダを使いそのフォルダへ書き込む
							string message = "フォルダ作成例外発生" + Environment.NewLine + ex.Message;
							// Creation errors are only logged and Terminated is not set. finally
							// still stores foundFolder, which is null if Add threw, and
							// createMember then stops the run when it finds no folder in Tag.
							Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
						}
						//フォルダに格納する
						finally
						{
							contact.Tag = foundFolder;
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any other failure sets Terminated, so the caller receives false and cancels.
				string message = "アドレス帳登録例外発生" + System.Environment.NewLine + ex.Message;
				Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
				this.logMessage("内部的な問題が発生したため、処理を中止しました。");
				this.logMessage(" エラー内容" + ex.Message);
				this.Terminated	= true;
			}
			return !this.Terminated;
		}

		/// <summary>フォルダ重複時の振る舞いを確認する</summary>
		/// <returns>wlkでの振る舞い決定取得(false なら処理の継続NG)</returns>
		private bool duplicateFolderOperation(TreeNode contact, TreeNode abRoot, TreeNode addrbook)
		{
			//確認を求める
			if(this.ConfirmDuplicateFolder)
			{
				// As with folder creation, the answer is read back through Terminated after the
				// form call.
				try
				{
					this.logMessage("フォルダ[" + addrbook.Text + "]の重複確認..." );
					((ImportAddrbookForm)(this.ParentForm)).ConfirmDuplicateFolder(this.ContactRoot, contact, abRoot, addrbook);
				}
				catch(Exception ex)
				{
					string message = "アドレス帳重複確認例外発生" + System.Environment.NewLine + ex.Message;
					Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
					this.logMessage("内部的な問題が発生したため、処理を中止しました。");
					this.logMessage(" エラー内容" + ex.Message);
					this.Terminated	= true;
				}
			}
			return !this.Terminated;
		}

		/// <summary>メンバーの作成の直前に確認する</summary>
		/// <returns>false で処理中断</returns>
		private bool createMemberOperation(TreeNode contact, TreeNode addrbook, Personal person)
		{
			//確認を求める
			if(this.ConfirmCreateContact )
			{
				// Member confirmation follows the same pattern: exceptions are logged and set
				// Terminated, and the result is !Terminated.
				try
				{
					this.logMessage("連絡先の生成確認 [" + contact.Text + "]: mail=" + person.MailAddress);
					((ImportAddrbookForm)(this.ParentForm)).ConfirmCreateContact(contact, addrbook, person, !this.ConfirmCreateContact);
				}
				catch(Exception ex)
				{
					string message = "連絡先作成確認例外発生" + System.Environment.NewLine + ex.Message;
					Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
					this.logMessage("内部的な問題が発生したため、処理を中止しました。");
					this.Terminated	= true;
				}
			}
			return !this.Terminated;
		}

		/// <summary>連絡先情報の作成</summary>
		/// <param name="contact">連絡先フォルダオブジェクト</param>
		/// <param name="person">アドレス帳グループノードに紐づくPersonalインスタンス</param>
		/// <returns>false で処理中断</returns>
		private bool createMember(TreeNode contact, TreeNode cFolder, Personal person)
		{
			Outlook.ContactItem contactItem	= null;
			try 
			{
				// contact.Tag is the Outlook folder stored by createFolder; without it the run
				// stops.
				Outlook.MAPIFolder oFolder	= contact.Tag as Outlook.MAPIFolder;
				if(oFolder == null)
				{
					this.logMessage("Outlook 側フォルダの取得に失敗しました。処理を中止します。");
					this.Terminated	= true;
					return false;
				}
				//メールアドレスが重複する連絡先
				string escapedMail	= Becky2OutlookLogic.EscapeDoubleQuote(person.MailAddress);
				//RESTRICT句で検索を実行してコレクションに格納する
				string strFilter = string.Format("[Email1Address]=\"{0}\"", escapedMail);
				// Find returns only the first item whose Email1Address equals the escaped address.
				// A match that is not a ContactItem becomes null through 'as' and is treated as no
				// duplicate.
				contactItem			= oFolder.Items.Find(strFilter) as Outlook.ContactItem;
				// Without a match, the behaviour is forced to EBDC_UPDATE, so the skip test below
				// cannot fire and a fresh contact is added.
				EBehaviorDuplicateContact behDuplicateContact	= this.SkipDuplicateContact;
				//重複が無ければ重複確認を行わない
				if(contactItem == null)
				{
					this.logMessage("連絡先の生成 [" + contact.Text + "]: mail=" + person.MailAddress);
					behDuplicateContact	= EBehaviorDuplicateContact.EBDC_UPDATE;
				}else
				{
					//すでに確認済みになっている場合はダイアログを新規で作らない
					if(this.SkipDuplicateContact == EBehaviorDuplicateContact.EBDC_CONFIRM)
					{
						//Outlookの重複処理を確認
						try
						{
							// The form receives behDuplicateContact by ref and may change it. When
							// SkipDuplicateContact is not EBDC_CONFIRM, the stored choice is
							// applied with no dialog.
							this.logMessage("連絡先重複の処理を確認中 mail=[" + person.MailAddress + "]");
							//contact : becky 連絡先、people : 生成候補の outlook 連絡先
							List<OutlookContactValue> contacts	= this.Logic.OutlookContactValues(contactItem);
							((ImportAddrbookForm)(this.ParentForm)).ConfirmDuplicateContact(contact, contacts, cFolder, person, ref behDuplicateContact);
							if(this.Terminated)
							{
								//中止にする
								return false;
							}
						}
						catch(Exception ex)
						{
							string message = "連絡先重複確認例外発生" + System.Environment.NewLine + ex.Message;
							Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
							this.logMessage("内部的な問題が発生したため、処理を中止しました。");
							this.logMessage(" エラー内容" + ex.Message);
							this.Terminated	= true;
							//中止にする
							return false;
						}
					}
				}
				//登録しないモードだったら（上のコードは、ボタンを押したときは実行されるが、すべてのがキーが確認済みの時は実行されない）
				if(behDuplicateContact == ImportAddrbook.EBehaviorDuplicateContact.EBDC_SKIP)
				{
					//連絡先を追加しない
					this.logMessage("連絡先の生成をスキップ [" + contact.Text + "]: mail=" + person.MailAddress);
					// Skipping still counts as success, so the member step advances progress and
					// moves on.
					return !this.Terminated;
				}
				//重複する連絡先を処理する
				if(contactItem != null)
				{
					try
					{
						this.logMessage("  重複連絡先を削除中");
						// Updating a duplicate means deleting it and adding a new item. A failed
						// delete returns false without setting Terminated, and
						// ImportAddrbookMember then calls CancelExit.
						contactItem.Delete();
						// 現在使用していないポインタを解放する
						Globals.ReleaseComObject(contactItem);
					}
					catch(Exception ex)
					{
						//処理をさせないように抜ける
						string message = "連絡先削除例外発生" + Environment.NewLine + ex.Message;
						Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
						this.logMessage("  対象の連絡先を削除できませんでした");
						this.logMessage("    エラー内容" + ex.Message);
						return false;
					}
				}
				//新規で作成する
				contactItem		= oFolder.Items.Add(System.Type.Missing);
				// Each mapping names a property of Personal and an Outlook property; values are
				// read through reflection.
				Type type		=  typeof(Personal);
				//連絡先にベキーの情報を書き込む
				this.logMessage("連絡先情報登録中 mail=[" + person.MailAddress + "]");
				//DisplayNameベキーのデータがある場合はその値に書き換える
				int pos		= -1;
				//ベキー連絡先情報ノードのループ
				for(int index	= 0; index < Logic.BeckyOutlookContacts.Count; index++)
				{
					// pos keeps the index of the last mapping whose source is DisplayName.
					SBeckyOutlookContact conv	=  Logic.BeckyOutlookContacts[index];
					if(conv.BeckyProp == "DisplayName") pos	=  index;
					//ベキー情報のノードから情報の値を取り出す
					System.Reflection.PropertyInfo info		= type.GetProperty(conv.BeckyProp);
					object val		= null;
					try 
					{
						if(info != null)
						{
							val	= info.GetValue(person); 
						}
					}
					catch { val = null; }
					// A missing property or a getter exception gives an empty string, which is
					// still written to the Outlook property.
					string strVal	= (val == null) ? "" : val.ToString();
					if(strVal != null && !this.Logic.setContactItemProperty(contactItem, conv.OutlookProp, strVal))
					{
						this.logMessage(conv.OutlookProp + "の登録に失敗しました");
					}
				}
				//重複しない連絡先だった場合は書き込みを行う
				contactItem.Save();
				//DisplayNameベキーのデータがある場合はその値に書き換える(Outlookにあとで上書きされないようにここで書き込み)
				if(this.Logic.UseBeckyDisplayName && 0 <= pos)
				{
					// This rewrite happens only when UseBeckyDisplayName is on and a DisplayName
					// mapping exists; it then repeats the read-and-set of the loop and saves
					// again.
					SBeckyOutlookContact conv	=  Logic.BeckyOutlookContacts[pos];
					//ベキー情報のノードから情報の値を取り出す
					System.Reflection.PropertyInfo info		= type.GetProperty(conv.BeckyProp);
					object val		= null;
					try 
					{
						if(info != null)
						{
							val	= info.GetValue(person); 
						}
					}
					catch { val = null; }
					string strVal	= (val == null) ? "" : val.ToString();
					if(strVal != null && !this.Logic.setContactItemProperty(contactItem, conv.OutlookProp, strVal))
					{
						this.logMessage(conv.OutlookProp + "の登録に失敗しました");
					}
					contactItem.Save();
				}
			}
			catch(Exception ex)
			{
				string message = "連絡先登録例外発生" + System.Environment.NewLine + ex.Message;
				Logic.Logger.put(message, Slogger.ELogLevel.DETAIL, "", "", 0); // ファイル出力
				this.logMessage("内部的な問題が発生したため、処理を中止しました。");
				this.logMessage(" エラー内容" + ex.Message);
			this.Terminated	= true;
				//処理を中止する
			}
			finally
			{
				if(contactItem != null)
				{
					// The item's COM reference is released whether creation succeeded or failed.
					Globals.ReleaseComObject(contactItem);
				}
			}
			//処理の継続
			return !this.Terminated;
		}
		#endregion
		/// <summary>処理本体の後に行うこと</summary>
		protected override void WorkExit()
		{
		}
		#endregion

 		#region 終処理
		/// <summary>
		/// 終処理
		/// </summary>
		protected override void ExitStart()
		{
		}

		/// <summary>
		/// 終処理
		/// </summary>
		protected override void ExitExecute()
		{
		}

		/// <summary>
		/// 終処理
		/// </summary>
		protected override void ExitExit()
		{
			// Setting Terminated after the exit phase makes any step still queued cancel at its
			// first check.
			this.Terminated	= true;
		}
		#endregion
		#region アドレス帳処理用のプライベートメンバ (TreeNodeをNodeデータとして保持している)
			#region 処理用の記憶情報クラス
			/// <summary>アドレス帳処理用の記憶情報クラス(ノードを保持)</summary>
			private partial class ImportAddrbookFolderData
			{
				/// <summary>コンストラクタ</summary>
				public ImportAddrbookFolderData(TreeNode contact, TreeNode addrbook, int index)
				{
					// Contact is the destination node whose Tag holds the Outlook folder, Addrbook
					// is the source node, and Index is the next child to visit.
					this.Contact	= contact;
					this.Addrbook	= addrbook;
					this.Index		= index;
				}
			}
			/// <summary>
			/// アドレス帳処理用の記憶情報クラス
			/// </summary>
			private partial class ImportMemberData
			{
				/// <summary>
				/// Index is the next member of group to import into the Outlook folder held in
				/// contact.Tag.
				/// </summary>
				public ImportMemberData(TreeNode contact, TreeNode addrbook, AddressGroup group, int index)
				{
					this.Group	= group;
					this.Index	= index;
					//作成先フォルダは TreeNode で保持
					this.Contact	= contact;
					this.Addrbook	= addrbook;
				}
			}
			#endregion
		#endregion
	}
}
