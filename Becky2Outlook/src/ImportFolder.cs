/*
 * Recreates the chosen Becky! folder hierarchy as MAPI folders under an Outlook account by walking
 * the Becky and Outlook TreeNode trees in step. The walk uses an explicit stack of frames, each
 * holding an Outlook node, a Becky node and the index of the next child. Each ImportAccountFolder
 * call handles one child and schedules itself again with setNextStep until the stack is empty,
 * then calls SuccessfullyExit. Every created MAPIFolder is stored in its Outlook node's Tag, which
 * createFolder later reads as the parent for that node's children. PreviousStart and
 * PreviousExecute set the license cap and count the checked nodes as the total.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CsBecky;
using SsSettings;
using SsOutlook;
using SsModelDefine;
using Seal;
using Seal.Slogger;
using Sealed;

namespace Becky2Outlook
{
    /// <summary>
    /// フォルダ移行ワーカースレッドクラス
    /// </summary>
    public partial class ImportFolder : ImportWorkerThread
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="olAccount">移行先Outlookアカウント</param>
        /// <param name="bkMailbox">Becky!アカウント</param>
        public ImportFolder(Becky2OutlookLogic logic, ImportAccountFolderForm form, Microsoft.Office.Interop.Outlook.Account olAccount,
                    TreeNode olRootNode, BMailBox bkMailbox, TreeNode bkRootNode) : base(logic, form)
        {
            this.OutlookAccount = olAccount;
            this.BeckyMailBox = bkMailbox;
            this.OutlookRootNode = olRootNode;
            this.BeckyRootNode = bkRootNode;
            // Both prompts start enabled; ImportFolderStack is created empty here and seeded by
            // WorkExecute.
            this.ConfirmCreateFolder = true;
            this.ConfirmDuplicateFolder = true;
            this.ImportFolderStack = new Stack<ImportFolderData>();
        }

        /// <summary>
        /// 開始前処理
        /// </summary>
        protected override void PreviousStart()
        {
            this.processData.TotalVolume = 0;
            this.processData.ProcessedVolume = 0;
            this.processData.PrevPercent = 0;
            this.processData.LimitedVolume = 0;

            // Below TRY_2, LimitedVolume caps the folders at MaxFolderConvert; PreviousExecute
            // mentions the cap only when it is above 0.
            LicenseInfo li = new LicenseInfo();
            ((this.Logic) as Becky2OutlookLogic).LicenseInspector.Check(ref li);
            if (li.RunType < ELicenseRunType.TRY_2)
            {
                this.processData.LimitedVolume = ((this.Logic) as Becky2OutlookLogic).MaxFolderConvert;
            }
            this.progressStep(0);
            this.logMessage("処理対象のフォルダー数を算出しています...");
        }

        /// <summary>
        /// 実行前処理
        /// </summary>
        protected override void PreviousExecute()
        {
            // The total is every checked node in the Becky tree, the root included; for example,
            // an unchecked root with three checked descendants gives 3.
            this.countupSelectedFolders(this.BeckyRootNode);
            string msg = string.Format("{0} 件のフォルダーを移行します", this.processData.TotalVolume);
            if (0 < this.processData.LimitedVolume)
            {
                msg += string.Format("ライセンス制限により、最大{0}件まで処理されます。", this.processData.LimitedVolume);
            }
            this.logMessage(msg);
        }
        private void countupSelectedFolders(TreeNode parent)
        {
            if (null == parent) return;
            // A checked node counts even under an unchecked parent, and the recursion always
            // descends into every child.
            if (true == parent.Checked)
            {
                this.processData.TotalVolume++;
            }
            if (null == parent.Nodes || 0 == parent.Nodes.Count)
            {
                return;
            }

            foreach (TreeNode node in parent.Nodes)
            {
                countupSelectedFolders(node);
            }
        }

        /// <summary>
        /// 終了前処理
        /// </summary>
        protected override void PreviousExit()
        {
        }

        /// <summary>
        /// 処理前処理
        /// </summary>
        protected override void WorkStart()
        {
        }

        /// <summary>
        /// 処理内部要素
        /// Becky!上のフォルダの移行
        /// </summary>
        protected override void WorkExecute()
        {
            // The seed frame pairs the two roots at child index 0; the Outlook root's Tag must
            // hold a MAPIFolder for createFolder to work below it.
            this.ImportFolderStack.Push(new ImportFolderData(this.OutlookRootNode, this.BeckyRootNode, 0));
            setNextStep(ImportAccountFolder);
        }

        /// <summary>
        /// Outlookアカウントフォルダ移行処理
        /// 指定のBecky!アカウントからフォルダ情報を取得し、同じ構造の
        /// フォルダをOutlookアカウント配下に作成する
        /// </summary>
        private void ImportAccountFolder()
        {
            // An empty stack means every frame has been worked through, so this is the only
            // successful way out.
            if (this.ImportFolderStack.Count == 0)
            {
                SuccessfullyExit();
                return;
            }
            ImportFolderData pickup = null;
            try
            {
                // Pop on an empty Stack throws; the catch turns that into a null frame, which
                // cancels the run.
                pickup = this.ImportFolderStack.Pop();
            }
            catch
            {
                pickup = null;
            }
            if (this.Terminated || null == pickup)
            {
                CancelExit();
                return;
            }

            TreeNode olFolderParent = pickup.OutlookFolder;
            TreeNode bkFolderParent = pickup.BeckyFolder;
            int index = pickup.Index;

            // フォルダ終了条件
            if (null == bkFolderParent.Nodes || 0 == bkFolderParent.Nodes.Count)
            {
                // 上位階層を参照中か、指定フォルダに要素がなければここが抜け道
                setNextStep(ImportAccountFolder);
                return;
            }
            // A frame whose index is past its last child is dropped without being pushed back, so
            // the walk resumes at the frame below it.
            if (bkFolderParent.Nodes.Count <= index)
            {
                // フォルダ直下の走査が終了したら、次にポップした階層から処理が始まる
                // もし、次にポップした階層も走査が終了していた、次に回せば
                // 終了となる
                setNextStep(ImportAccountFolder);
                return;
            }
            TreeNode bkFolder = bkFolderParent.Nodes[index];

            // 選択されてないなら移行しない
            bool need = false;
            // need becomes true if the node or any descendant is checked, so an unchecked folder
            // with checked children is still created as their parent. A subtree with nothing
            // checked is passed over by advancing the index without descending.
            isCheckedNode(ref need, bkFolder);
            if (false == need)
            {
                this.ImportFolderStack.Push(new ImportFolderData(olFolderParent, bkFolderParent, index + 1));
                setNextStep(ImportAccountFolder);
                return;
            }

            TreeNode olFolder = null;
            bool reservedName = false;
            // The reserved-name lookup applies only when OutlookFolderName changed the text and
            // the result is reserved. Such names are first matched case-insensitively among the
            // account's top-level nodes, and otherwise among the current Outlook parent's
            // children.
            string moveTargetFolderName = Becky2OutlookLogic.OutlookFolderName(bkFolder.Text);
            if (moveTargetFolderName != bkFolder.Text 
                && Becky2OutlookLogic.IsOutlookReservedFolderName(moveTargetFolderName))
            {
                reservedName = true;
            }

            if (reservedName)
            {
                // OutLookで特別な意味があるフォルダ
                // 先に親ノードの要素名で検索
                foreach (TreeNode item in OutlookRootNode.Nodes)
                {
                    if (0 == String.Compare(item.Text, moveTargetFolderName, true))
                    {
                        olFolder = item;
                        break;
                    }
                }
            }
            if (null == olFolder)
            {
                foreach (TreeNode item in olFolderParent.Nodes)
                {
                    if (0 == String.Compare(item.Text, moveTargetFolderName, true))
                    {
                        olFolder = item;
                        break;
                    }
                }
            }

            if (null != olFolder)
            {
                // Only non-reserved matches are offered to the duplicate prompt; its return value
                // is ignored, and Terminated is checked directly.
                if (false == reservedName)
                {
                    this.confirmDuplicateFolderOperation(olFolder.Text);
                    if (true == this.Terminated)
                    {
                        CancelExit();
                        return;
                    }
                }
                // An existing folder counts toward progress only when checked, and the walk still
                // descends into it through the frames pushed below.
                if (bkFolder.Checked)
                {
                    if (false == this.progressStep(1))
                    {
                        this.Terminated = true;
                    }
                }
            }
            else
            {
                // The new node is added to the Outlook tree before the MAPI folder exists; if
                // either step fails, the run is cancelled.
                olFolder = new TreeNode(moveTargetFolderName);
                olFolderParent.Nodes.Add(olFolder);

                bool ret = true;
                if (true == ret) ret = createFolderOperation(olFolder, bkFolder);
                if (true == ret) ret = this.createFolder(olFolderParent, olFolder, bkFolder);
                if (!ret)
                {
                    CancelExit();
                    return;
                }
                // Like an existing folder, a new one counts toward progress only when the user
                // checked it.
                if (bkFolder.Checked && false == this.progressStep(1))
                {
                    this.Terminated = true;
                }
            }

            // ここから次のアクションを予約する
            this.ImportFolderStack.Push(new ImportFolderData(olFolderParent, bkFolderParent, index + 1));
            this.ImportFolderStack.Push(new ImportFolderData(olFolder, bkFolder, 0));
            setNextStep(ImportAccountFolder);
        }

        /// <summary>
        /// Results build up through ref, and once need is true the remaining children are not
        /// visited; callers pass need as false.
        /// </summary>
        private void isCheckedNode(ref bool need, TreeNode node)
        {
            if( node.Checked || need)
            {
                need = true;
                return;
            }
            if (null == node.Nodes || 0 == node.Nodes.Count) return;
            foreach (TreeNode tn in node.Nodes)
            {
                if (false == need)
                {
                    isCheckedNode(ref need, tn);
                }
            }
        }

        /// <summary>
        /// フォルダ作成の確認
        /// </summary>
        /// <param name="olNode">Outlookのフォルダノード(転送先ノード）</param>
        /// <param name="bkNode">Becky!のフォルダノード（転送元ノード）</param>
        /// <returns></returns>
        private bool createFolderOperation(TreeNode olNode, TreeNode bkNode)
        {
            // With the prompt disabled, nothing is asked and the result is just the current
            // !Terminated.
            if (ConfirmCreateFolder)
            {
                try
                {
                    // A node whose Tag already holds a folder needs no confirmation.
                    if (null != olNode.Tag)
                    {
                        return true;
                    }
                    // 待機処理
                    logMessage("フォルダ[" + olNode.Text + "]の生成確認中...");
                    ((ImportAccountFolderForm)this.ParentForm).ConfirmCreateFolder(this.OutlookRootNode, olNode, this.BeckyRootNode, bkNode);
                }
                catch (Exception e)
                {
                    string msg = "フォルダ作成確認例外発生" + System.Environment.NewLine + e.Message;
                    this.Logic.Logger.put(msg, ELogLevel.INFO, "", "");
                    this.logMessage("内部的な問題が発生したため、処理を中止しました。");
                    this.logMessage(" エラー内容" + e.Message);
                    this.Terminated = true;
                }
            }
            return !this.Terminated;
        }

        /// <summary>
        /// 既存フォルダスキップの確認
        /// </summary>
        /// <param name="folder">フォルダ名称</param>
        /// <returns></returns>
        private bool confirmDuplicateFolderOperation(string folder)
        {
            // With the prompt disabled, the duplicate is only logged as skipped; the caller checks
            // Terminated afterwards in both cases.
            if (!this.ConfirmDuplicateFolder)
            {
                logMessage(" 既存フォルダ [" + folder + "] をスキップしました");
            }
            else
            {
                try
                {
                    // 待機処理
                    logMessage(" 既存フォルダ[" + folder + "]のスキップ確認中...");
                    ((ImportAccountFolderForm)this.ParentForm).ConfirmDuplicateFolder(folder);
                }
                catch (Exception e)
                {
                    string msg = "既存フォルダ重複確認例外発生" + System.Environment.NewLine + e.Message;
                    this.Logic.Logger.put(msg, ELogLevel.INFO, "", "");
                    this.logMessage("内部的な問題が発生したため、処理を中止しました。");
                    this.logMessage(" エラー内容" + e.Message);
                    this.Terminated = true;
                }
            }            
            return !this.Terminated;
        }

        /// <summary>
        /// フォルダ作成
        /// </summary>
        /// <param name="olParent"></param>
        /// <param name="olNode"></param>
        /// <param name="bkNode"></param>
        /// <returns></returns>
        private bool createFolder(TreeNode olParent, TreeNode olNode, TreeNode bkNode)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder mapiParent = null;
            try
            {
                // The parent's Tag must hold the MAPIFolder set by an earlier createFolder or by
                // the root; without it, the run stops.
                mapiParent = olParent.Tag as Microsoft.Office.Interop.Outlook.MAPIFolder;
                if (null == mapiParent)
                {
                    this.logMessage("内部的な問題が発生したため、処理を中止します。");
                    this.Terminated = true;
                    return false;
                }

                string moveTargetFolderName = Becky2OutlookLogic.OutlookFolderName(bkNode.Text);

                Microsoft.Office.Interop.Outlook.MAPIFolder mapi = null;
                try
                {
                    // チェックのあるなしにかかわらず、フォルダは作成する
                    this.logMessage("フォルダ[" + moveTargetFolderName + "]を作成中...");
                    // bkNode.Tag must hold an EBeckyFolderType, or the cast throws into the outer
                    // catch. Only the drafts and inbox types are passed to Folders.Add; every
                    // other folder is added by name alone.
                    var defaultFolderType = Becky2OutlookLogic.OutlookFolderType((EBeckyFolderType)bkNode.Tag);
                    if (Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDrafts == defaultFolderType
                     || Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox == defaultFolderType)
                    {
                        mapi = mapiParent.Folders.Add(moveTargetFolderName, defaultFolderType);
                    }
                    else
                    {
                        mapi = mapiParent.Folders.Add(moveTargetFolderName);
                    }
                }
                catch (Exception ex)
                {
                    // A failed create logs the error and stops the run, so the method returns
                    // false and the folder is neither counted nor used as a parent.
                    mapi = null;
                    this.logMessage("フォルダ[" + moveTargetFolderName + "]を作成時に内部的な問題が発生しました"
                    + System.Environment.NewLine + "エラー：" + ex.Message);
                    this.Terminated = true;
                }
                finally
                {
                    // The Tag always receives the result, null on failure, and that object becomes
                    // the parent for this node's children.
                    olNode.Tag = mapi;
                }
            }
            catch (Exception e)
            {
                // Failures outside the folder creation itself, such as the Tag cast, are logged at
                // INFO level and stop the run.
                string msg = "フォルダ移行例外発生" + System.Environment.NewLine + e.Message;
                Logic.Logger.put(msg, ELogLevel.INFO, "", "");
                this.logMessage("内部的な問題が発生したため、処理を中止します。");
                this.logMessage(" エラー内容" + e.Message);
                this.Terminated = true;
                return false;
            }
            return !this.Terminated;
        }

        /// <summary>
        /// 終了前処理
        /// </summary>
        protected override void WorkExit()
        {
        }

        /// <summary>
        /// 完了前処理
        /// </summary>
        protected override void ExitStart()
        {
        }

        /// <summary>
        /// 完了処理
        /// </summary>
        protected override void ExitExecute()
        {
        }

        /// <summary>
        /// 完了後処理
        /// </summary>
        protected override void ExitExit()
        {
            // Marks the worker as finished once the exit steps have run.
            this.Terminated = true;
        }

        private partial class ImportFolderData
        {
            /// <summary>
            /// A stack frame for the walk: the Outlook and Becky nodes being scanned and the index
            /// of the next Becky child.
            /// </summary>
            public ImportFolderData(TreeNode outlook, TreeNode becky, int index)
            { this.OutlookFolder = outlook; this.BeckyFolder = becky; this.Index = index; }
        }
    }
}
