/*
 * Converts a tree of Becky filter nodes into Outlook inbound rules on a worker thread that runs in
 * three phases. The Previous phase counts every node under the root for progress and applies a
 * licence cap. The Work phase resolves the rules collection from the source account's delivery
 * store and the root folder from the target account's store, then handles one folder node per step
 * through a stack and setNextStep. For each folder node it asks the form for confirmation, finds
 * the matching Outlook mail folder, deletes or skips rules that already exist, and hands the node
 * to OutlookRules. The Exit phase releases the COM objects that the Work phase acquired.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;

using CsBecky;


namespace Becky2Outlook
{
    public partial class ImportRule : ImportWorkerThread
    {
        public ImportRule(Becky2OutlookLogic logic, ImportRuleForm form, 
                Outlook.Account olAccount, Outlook.Account olTarget, System.Windows.Forms.TreeNode rootNode,
                EImportType import_type)
            :base(logic, form)
        {
            // The stack holds the folder nodes still to be handled; ImportFolderRule pops one node
            // per step.
            ImportRuleStack = new Stack<ImportRuleData>();

            OutlookAccount = olAccount;
            TargetAccount = olTarget;
            RootNode = rootNode;
            ImportType = import_type;

            // The flag starts set, so PreviousExecute and ImportFolderRule see a cancelled state
            // until something clears it; ExitExit sets it again at the end.
            Terminated = true;
            ConfirmCreateRule = true;
            // By default the user is asked before an existing rule is overwritten; EBDC_SKIP would
            // skip such rules without asking.
            ConfirmOverwriteRule = EBehaviorOverwriteRule.EBDC_CONFIRM;
        }


        #region 前処理
        /// <summary>
        /// Resets the progress counters before counting. A LimitedVolume of zero means there is no
        /// cap.
        /// </summary>
        protected override void PreviousStart()
        {
            processData.TotalVolume = 0;
            processData.ProcessedVolume = 0;
            processData.PrevPercent = 0;
            processData.LimitedVolume = 0;

            // ライセンス制限
            Sealed.LicenseInfo info = new Sealed.LicenseInfo();
            // Check fills info by reference. Any run type below Registered caps the work at
            // MaxRuleConvert rules.
            base.Logic.LicenseInspector.Check(ref info);
            if (info.RunType < Sealed.ELicenseRunType.Registered)
                processData.LimitedVolume = base.Logic.MaxRuleConvert;

            progressStep(0);
            logMessage("処理対象の振り分けルール数を算出しています...");
        }

        protected override void PreviousExecute()
        {
            if (Terminated)
                return;

            // TotalVolume ends up as the number of all descendants of the root, at every depth;
            // the root itself is not counted.
            countChildNode(RootNode);

            String processMessage = String.Format("{0} 件の振り分けルールを移行します", processData.TotalVolume);
            // ライセンス制限
            if (0 < processData.LimitedVolume)
                processMessage += String.Format("ライセンス制限により、最大{0}件まで処理されます。", processData.LimitedVolume);
            logMessage(processMessage);
        }

        /// <summary>
        /// Counts depth-first. For example, a root with 2 folders that each hold 3 filter nodes
        /// gives 2 + 6 = 8.
        /// </summary>
        private void countChildNode(TreeNode parent)
        {
            foreach (TreeNode child in parent.Nodes)
            {
                ++processData.TotalVolume;

                if (child.Nodes != null)
                    countChildNode(child);
            }
        }

        protected override void PreviousExit()
        {
        }
        #endregion


        #region 実行処理
        /// <summary>
        /// Rules are read from the source account's delivery store, but destination folders are
        /// looked up under the target account's store root. A failure at any stage leaves
        /// StoreRules null and cancels the run.
        /// </summary>
        protected override void WorkStart()
        {
            // インバウンドルールを操作できるストアを確定
            SessionStore = OutlookAccount.DeliveryStore;
            if (SessionStore != null)
            {
                // 代表ストアのルールを取得
                try
                {
                    // GetRules can throw, for example when the store does not support rules. The
                    // catch logs the error to the screen and to the logger, then cancels.
                    StoreRules = SessionStore.GetRules();
                }
                catch (Exception ex)
                {
                    String errmsg = String.Format("ルールを指定するストアを特定できません。{0} エラー:{1}", Environment.NewLine, ex.Message);
                    logMessage(errmsg);
                    Logic.Logger.put(errmsg);
                    StoreRules = null;
                    CancelExit();
                }
            }

            StoreRootFolder = null;
            if (SessionStore != null && StoreRules != null)
            {
                // 対象ストア（ルール保護の対象アカウント示すストア）のルートフォルダを取得
                TargetStore = TargetAccount.DeliveryStore;
                if (TargetStore != null)
                    StoreRootFolder = TargetStore.GetRootFolder();
            }

            // A second check covers the cases that produce null without throwing, such as a target
            // account with no delivery store.
            if (SessionStore == null || StoreRules == null || StoreRootFolder == null)
            {
                String errmsg = "ルールを指定するルートフォルダを特定できません";
                logMessage(errmsg);
                StoreRules = null;
                CancelExit();
            }
        }

        /// <summary>
        /// Seeds the walk with the root's last child. Each later step pushes the previous sibling,
        /// so the top-level folders are handled from last to first.
        /// </summary>
        protected override void WorkExecute()
        {
            if (RootNode.LastNode != null)
                ImportRuleStack.Push(new ImportRuleData(RootNode.LastNode));
            setNextStep(new Action(this.ImportFolderRule));
        }

        /// <summary>
        /// Runs once per scheduled step. An empty stack means every sibling is done and the run
        /// ends successfully; a cancel or a failed import ends it as cancelled.
        /// </summary>
        protected void ImportFolderRule()
        {
            if (ImportRuleStack.Count == 0)
            {
                SuccessfullyExit();
                return;
            }

            ImportRuleData poppedData = null;
            try
            {
                poppedData = ImportRuleStack.Pop();
            }
            catch { poppedData = null; }
            if (Terminated || poppedData == null)
            {
                CancelExit();
                return;
            }


            // まず処理して
            TreeNode folderNode = poppedData.Node;
            if (!importFolderRule(folderNode))
            {
                CancelExit();
                return;
            }


            #region 次の処理を設定する

            // Both branches schedule this method again. When there is no previous sibling, the
            // next call finds the stack empty and finishes.
            if (folderNode.PrevNode == null)
            {
                // 前ポインタがなくなったら次の処理で終了
                setNextStep(new Action(this.ImportFolderRule));
            }
            else
            {
                // 前ポインタがあったらフォルダルールの再帰処理に加える
                ImportRuleStack.Push(new ImportRuleData(folderNode.PrevNode));
                setNextStep(new Action(this.ImportFolderRule));
            }
            #endregion

        }

        /// <summary>
        /// Confirmation comes before creation, so a cancel in the confirmation dialog stops the run
        /// before any rule is touched.
        /// </summary>
        protected bool importFolderRule(TreeNode folderNode)
        {
            if (!createRuleOperation(folderNode)) return false;
            return createRule(folderNode);
        }

        private bool createRuleOperation(TreeNode folderNode)
        {
            if (ConfirmCreateRule)
            {
                // The dialog is shown through the owning form and can set Terminated. That is why
                // the result is read back from the flag.
                ImportRuleForm form = (ImportRuleForm)ParentForm;
                form.ConfirmCreateRule(folderNode, ImportType);
            }
            return !Terminated;
        }

        /// <summary>
        /// Searches the Outlook Rules collection, which is 1-based, so the index starts at 1. The
        /// first rule whose name matches exactly gets its position written to existRuleIndex.
        /// </summary>
        protected bool findRule(Outlook.Rules rules, String name, ref int existRuleIndex)
        {
            int index = 1;

            if (rules != null)
            {
                foreach (Outlook.Rule rule in rules)
                {
                    try
                    {
                        if (rule.Name == name)
                        {
                            existRuleIndex = index;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception while reading a rule stops the whole search, and the method
                        // reports that nothing was found.
                        Logic.Logger.put("既存ルール検索例外発生" + Environment.NewLine + ex.Message);
                        break;
                    }
                    finally
                    {
                        // The finally block also runs on the match return and on the break. Each
                        // enumerated rule is released either way, and existRuleIndex is assigned
                        // before the increment.
                        ++index;
                        SsOutlook.Globals.ReleaseComObject(rule);
                    }
                }
            }
            return false;
        }

        protected Outlook.MAPIFolder findMapiFolder(String path)
        {
            // ストアフォルダ直下のフォルダから検索
            string rootPath = StoreRootFolder.FolderPath;
            return findMapiFolders(rootPath, StoreRootFolder, path);
        }
        /// <summary>
        /// Does a depth-first search for a mail folder whose full FolderPath equals rootPath, a
        /// backslash and path, compared case-insensitively. For example, rootPath \\Store and path
        /// Inbox\Work match the folder \\Store\Inbox\Work.
        /// </summary>
        protected Outlook.MAPIFolder findMapiFolders(String rootPath, Outlook.MAPIFolder parent, String path)
        {
            // 移動先指定（@outlook_path）を準備
            // 省略（行頭に\\）は絶対パススタイルの完全一致ということで
            string expPath = rootPath + "\\" + path;

            // 全部
            Outlook.MAPIFolder folder = null;
            foreach (Outlook.MAPIFolder child in parent.Folders)
            {
                try
                {
                    // Only folders whose default item type is mail can match, so a calendar or
                    // contacts folder with the same path is passed over but still searched below.
                    if (child.DefaultItemType == Outlook.OlItemType.olMailItem && (String.Compare(child.FolderPath, expPath, true) == 0))
                    {
                        folder = child;
                        return folder;
                    }

                    folder = findMapiFolders(rootPath, child, path);
                    if (folder != null)
                        return folder;
                }
                catch (Exception ex)
                {
                    // A child that throws is logged and skipped. The search goes on with its next
                    // sibling.
                    Logic.Logger.put("ルール検索例外発生" + Environment.NewLine + ex.Message);
                    continue;
                }
                finally
                {
                    // Every child visited at this level is released except the one being returned.
                    // When the match is found deeper, it is the deeper folder that is kept.
                    if (child != folder)
                    {
                        SsOutlook.Globals.ReleaseComObject(child);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false only when the run must stop, that is on a cancel, a failed check or an
        /// exception. A missing folder or a skipped rule still returns true, so the walk continues.
        /// </summary>
        protected virtual bool createRule(TreeNode folderNode)
        {
            // 親フォルダをエラー表示用に取得
            Outlook.MAPIFolder folder = null;
            Outlook.Folders parent = null;

            try
            {
                // One progress unit counts this folder node. A cancel from the progress step only
                // sets the flag, and the method still returns false at the end.
                if (!progressStep(1))
                    Terminated = true;

                // outlook path生成
                String the_path = Becky2OutlookLogic.convertBkFolderToOutlookFolder(folderNode.Text);
                // 末尾には \\ を付けない
                the_path = the_path.TrimEnd(new char[] { '\\' });
                // Trailing backslashes are trimmed because findMapiFolders adds the separator
                // itself and FolderPath has no trailing one.
                folder = findMapiFolder(the_path);
                if (folder == null)
                {
                    logMessage("スキップ：振り分け先のフォルダ [" + the_path + "]がありません。");
                    // skipRule advances progress for the node's whole subtree so that the totals
                    // still add up to TotalVolume.
                    skipRule(folderNode);
                    return true;
                }

                OutlookRules rules = new OutlookRules(Logic, this, StoreRules, folder, ImportType, the_path);
                List<OutlookRuleItem> deleteRules = new List<OutlookRuleItem>();
                // The flag starts true when skipping is the set behaviour. The overwrite dialog
                // can change it through ref.
                bool skipVerified = (ConfirmOverwriteRule == EBehaviorOverwriteRule.EBDC_SKIP);

                #region 既存ルールの検査
                // Fills deleteRules with the existing rules that clash with this folder's rules. A
                // false result means the check itself failed.
                if (!rules.findRule(ref deleteRules))
                {
                    logMessage("既存ルールの検査中にエラーが発生しました。");
                    return false;
                }
                if (0 < deleteRules.Count && ConfirmOverwriteRule == EBehaviorOverwriteRule.EBDC_CONFIRM)
                {
                    ImportRuleForm form = (ImportRuleForm)ParentForm;
                    form.ConfirmOverwriteRule(rules, ImportType, ref skipVerified);
                    if (Terminated)
                        return false;
                }
                // When the user chose to skip, or skipping is configured, the existing rules stay
                // as they are and nothing new is created for this folder.
                if (0 < deleteRules.Count && skipVerified == true)
                {
                    foreach (OutlookRuleItem item in deleteRules)
                        logMessage("スキップしています：仕分けルール [" + item.Rule.Name + "]");
                    skipRule(folderNode);
                    return true;
                }
                #endregion

                #region ルールを指定してあるなら削除する
                if (0 < deleteRules.Count)
                {
                    // Removing an item by position moves the later items down. Deleting from the
                    // last entry first therefore keeps the stored indices of earlier entries
                    // valid, as long as the list is in ascending index order.
                    for (int idxDelete = deleteRules.Count - 1; 0 <= idxDelete; idxDelete--)
                    {
                        OutlookRuleItem item = deleteRules[idxDelete];
                        logMessage("既存のルールを削除中... 仕分けルール[" + item.Rule.Name + "]");

                        try
                        {
                            if (StoreRules != null)
                                StoreRules.Remove(item.Index);
                        }
                        catch (Exception ex)
                        {
                            logMessage("ルールの削除時にエラーが発生しました。" + Environment.NewLine + "エラー詳細:" + ex.Message);
                            // A failed deletion stops the whole run, which avoids creating
                            // duplicates next to a rule that could not be removed.
                            Terminated = true;
                            return false;
                        }
                    }
                }
                #endregion

                logMessage("フォルダ [" + the_path + "] への振り分けルールを登録中...");

                if (StoreRules == null)
                    throw new Exception("内部エラー：ルールを生成するオブジェクトを獲得できません。Outlookのアカウントを確認してください。");

                rules.convertRules(folderNode);
                // The short sleep after adding the rules gives Outlook time to process the custom
                // rules internally.
                System.Threading.Thread.Sleep(10);   // Outlookにもカスタムルールの内部処理を促すことが必要でした
            }
            catch (Exception ex)
            {
                Logic.Logger.put("ルール登録時例外発生" + Environment.NewLine + ex.Message);
                logMessage("内部的なエラーでルールの登録に失敗しました。処理を中止します。" + Environment.NewLine + "エラー詳細:" + ex.Message);
                Terminated = true;
            }
            finally
            {
                if (parent != null)
                    SsOutlook.Globals.ReleaseComObject(parent);
                // The folder found by findMapiFolder is kept alive until this point and released
                // here whether creation succeeded or not.
                if (folder != null)
                    SsOutlook.Globals.ReleaseComObject(folder);
                parent = null;
                folder = null;
            }

            return !Terminated;
        }

        /// <summary>
        /// The count starts at 1 for the folder node itself, but only count - 1 is reported,
        /// because createRule already advanced progress by 1 for this node. For example, a folder
        /// with 2 filters that each have 1 child gives a count of 5, and progressStep(4) plus the
        /// earlier 1 makes 5.
        /// </summary>
        protected void skipRule(TreeNode folderNode)
        {
            // インクリメントするだけ
            int count = 1;
            foreach (TreeNode child in folderNode.Nodes)
                skipRuleNode(child, ref count);

            if (!progressStep(count - 1))
                Terminated = true;
        }

        protected void skipRuleNode(TreeNode node, ref int count)
        {
            ++count;

            // このへんは全てインクリメント
            foreach (TreeNode child in node.Nodes)
                skipRuleNode(child, ref count);
        }

        /// <summary>
        /// Adds one filter node to the Outlook conditions, then recurses into its children. Nodes
        /// whose Command does not start with '@', nodes without a colon and nodes with fewer than
        /// two entries are skipped and still return true, and their children are not visited.
        /// </summary>
        internal bool addCondition(ref Outlook.RuleConditions conditions, ref Outlook.RuleConditions exceptions, TreeNode parent, ref String errmsg)
        {
            bool retVal = true;
            // Indents the log line with one space for each tree level, so nested conditions show
            // their depth.
            string lv = new string(' ', parent.Level);

            logMessage(String.Format("{0}ルール [{1}] を処理中...", lv, parent.Text));

            BeckyFilterItem item = parent.Tag as BeckyFilterItem;
            if (item == null || item.Command[0] != '@')
                return true;


            // The first entry has the form header:value. It is split at the first colon, all
            // spaces and tabs are removed from the header, and the value is kept as is. For
            // example, "Subject: hello" gives the key Subject and the value " hello".
            int indexof = item.Nodes[0].IndexOf(':');   // ":" という条件検査したフィルターノードの行ってつじつま良しなので、
            if (indexof < 0)
                return true;

            String[] vals = new string[2];
            vals[0] = item.Nodes[0].Substring(0, indexof);
            vals[1] = item.Nodes[0].Substring(indexof + 1);
            vals[0] = vals[0].Replace(" ", "");
            vals[0] = vals[0].Replace("\t", "");
            if (item.Nodes.Length < 2)
                return true;

            // A second entry of X marks the filter as an exception rather than a condition.
            Outlook.RuleConditions currentConditions = (item.Nodes[1] == "X") ? exceptions : conditions;

            Outlook.TextRuleCondition textCondition = null;
            Outlook.AddressRuleCondition addrCondition = null;
            try
            {
                if (fromBeckyCondition(currentConditions, ref textCondition, ref addrCondition, vals[0]) == false)
                {
                    logMessage(String.Format(" [{0}]は変換可能なヘッダ形式ではありませんでした", vals[0]));
                    return true;
                }

                if (textCondition != null)
                {
                    dynamic text = textCondition.Text;
                    // The existing Text or Address array is extended instead of replaced, so
                    // several filters on the same header build up one condition. The condition is
                    // enabled even if the value was empty.
                    if (toTextCondition(ref text, vals[1]))
                        textCondition.Text = text;
                    textCondition.Enabled = true;
                }
                else if (addrCondition != null)
                {
                    dynamic addrs = addrCondition.Address;
                    if (toAddrCondition(ref addrs, vals[1]))
                        addrCondition.Address = addrs;
                    addrCondition.Enabled = true;
                }

                // Each converted filter node advances progress by one unit.
                if (!progressStep(1))
                    Terminated = true;

                if (parent.Nodes != null && 0 < parent.Nodes.Count)
                {
                    foreach (TreeNode child in parent.Nodes)
                    {
                        // The recursion stops at the first child that fails and logs the message
                        // that the child set.
                        if ((retVal = addCondition(ref conditions, ref exceptions, child, ref errmsg)) == false)
                        {
                            logMessage(errmsg);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errmsg = "　登録に失敗しました。無効なルールが含まれているかもしれません。";
                Logic.Logger.put("ルール登録例外" + Environment.NewLine + ex.Message);
                retVal = false;
            }
            finally
            {
                // Releases whichever condition wrapper fromBeckyCondition handed out, whether the
                // method succeeded or threw.
                if (addrCondition != null)
                    SsOutlook.Globals.ReleaseComObject(addrCondition);
                if (textCondition != null)
                    SsOutlook.Globals.ReleaseComObject(textCondition);
            }

            return retVal;
        }

        private bool createOutlookRule(TreeNode folderNode, bool IsIncoming)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Matches the stripped header key exactly and case-sensitively. It fills at most one of
        /// the two ref parameters, and an unknown key returns false and leaves both untouched.
        /// </summary>
        private bool fromBeckyCondition(Outlook.RuleConditions conditions, ref Outlook.TextRuleCondition textCondition, ref Outlook.AddressRuleCondition addrCondition, string key)
        {
            bool retVal = true;
            switch (key)
            {
                // A key of * maps to the whole message header condition.
                case "*":
                    textCondition = conditions.MessageHeader;
                    break;
                case "Subject":
                    textCondition = conditions.Subject;
                    break;
                case "[body]":
                    textCondition = conditions.Body;
                    break;
                // この辺はみんな宛先に変換
                case "To":
                case "Cc":
                case "Bcc":
                case "To,Cc,Bcc":
                    addrCondition = conditions.RecipientAddress;
                    break;
                // この辺はみんな送信者に変換
                case "Sender":
                case "From":
                case "X-Sender":
                case "From,Sender,X-Sender":
                    addrCondition = conditions.SenderAddress;
                    break;
                default:
                    retVal = false;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Appends param to the existing string array. For example, {"a"} with "b" gives {"a","b"}.
        /// An empty param returns false and leaves text unchanged.
        /// </summary>
        private bool toTextCondition(ref dynamic text, string param)
        {
            // 空の条件はfalseで返す
            if (String.IsNullOrEmpty(param))
                return false;

            // 複数文字列サポート
            List<String> arrayText = new List<string>();
            // 既存の文字列を追加
            if (text != null)
            {
                foreach (string sep in (text as string[]))
                    arrayText.Add(sep);
            }

            // 新規追加
            arrayText.Add(param);

            // 代入
            text = arrayText.ToArray();

            return true;
        }

        /// <summary>
        /// Works the same way as toTextCondition, but for the address array of a sender or
        /// recipient condition.
        /// </summary>
        private bool toAddrCondition(ref dynamic addr, string param)
        {
            // 空の条件はfalseで返す
            if (String.IsNullOrEmpty(param))
                return false;

            // 複数文字列サポート
            List<String> arrayAddr = new List<string>();

            // 既存の文字列を追加
            if (addr != null)
            {
                foreach (string sep in (addr as string[]))
                    arrayAddr.Add(sep);
            }

            // 新規追加
            arrayAddr.Add(param);

            // 代入
            addr = arrayAddr.ToArray();

            return true;
        }

        #region 後始末
        protected override void WorkExit()
        {
        }


        protected override void ExitStart()
        {
        }

        protected override void ExitExecute()
        {
        }

        /// <summary>
        /// Sets the flag so that no later step runs, then releases the objects acquired in
        /// WorkStart, checking each one because WorkStart can end early with some of them still
        /// null.
        /// </summary>
        protected override void ExitExit()
        {
            Terminated = true;
            if (StoreRootFolder != null)
                SsOutlook.Globals.ReleaseComObject(StoreRootFolder);
            if (TargetStore != null)
                SsOutlook.Globals.ReleaseComObject(TargetStore);
            if (StoreRules != null )
                SsOutlook.Globals.ReleaseComObject(StoreRules);
            if (SessionStore != null)
                SsOutlook.Globals.ReleaseComObject(SessionStore);
        }
        #endregion

        protected partial class ImportRuleData
        {
            /// <summary>
            /// Wraps one folder node as an entry on the work stack.
            /// </summary>
            public ImportRuleData(TreeNode node)
            {
                Node = node;
            }
        }
    }

}
