/*
 * Converts the Becky! sorting rules stored on folder tree nodes into BizFilter rules for one
 * Outlook account, and saves them under a per-user data folder named BizFilter or BizPlus. The
 * constructor opens the rule set for the target account. PreviousStart confirms the account and
 * resets the progress counters and the license cap. PreviousExecute picks the inbox or the
 * sent-items folder as the trigger and takes that folder's existing rules as CurrentRules.
 * createRule handles one folder node: it finds the matching Outlook folder and keeps, replaces or
 * adds a rule at the front of CurrentRules.TargetFolders, with addCondition building the condition
 * tree. SuccessfullyExit asks before saving, and both of its branches post WM_IMPORT_COMPLETED to
 * the parent form.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using CsBecky;
using Seal;
using Seal.Collections;
using Seal.Slogger;
using Sealed;
using SsSettings;
using SsOutlook;
using SsOutlook.BizFilter;
using SsModelDefine;
using Microsoft.Office.Interop.Outlook;

namespace Becky2Outlook
{
    public partial class ImportBizFilterRule : ImportRule
    {
        /// <summary>
        /// Reuses the base's fifth step message ID as the completion notice; SuccessfullyExit posts
        /// it whether the user saves or declines.
        /// </summary>
        private const int WM_IMPORT_COMPLETED = WM_USER_STEP5;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logic">Becky!->Outlookロジック</param>
        /// <param name="olTarget">転送先Outlookアカウント</param>
        public ImportBizFilterRule(Becky2OutlookLogic logic, ImportRuleForm form, Account olAccount, Account olTarget, TreeNode rootNode, EImportType import_type)
            : base(logic, form, olAccount, olTarget, rootNode, import_type)
        {
            // The rule set is opened with the target account's SMTP address, not olAccount's, so
            // the rules loaded and saved go with olTarget.
            string   accountSmtp = olTarget.SmtpAddress;
            string   filter_folder_path = buildBizFilterPath();
            // buildBizFilterPath has already created the directory; filterDataPath turns it into
            // the path _AccountRule reads from and writes to.
            filter_folder_path = _FolderRule.filterDataPath(filter_folder_path);

            this.BizFilterRule = new _AccountRule(filter_folder_path, accountSmtp);
        }
        /// <summary>
        /// Builds the per-user filter data directory under roaming AppData, creating the company
        /// and add-in folders when absent. The add-in folder is "BizFilter" when FilterAddin is
        /// BIZ_FILTER and "BizPlus" for any other value.
        /// </summary>
        private string buildBizFilterPath()
        {
            string sfpath = null;
            string filter_path = (Logic.localSettings.Data.Option.FilterAddin == LocalSetting.EFilterAddin.BIZ_FILTER) ? "BizFilter" : "BizPlus";

            // The result is ApplicationData, then AddinCompany, then the add-in folder, each
            // joined by the platform separator; each level is created only if it is not there.
            sfpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            sfpath += System.IO.Path.DirectorySeparatorChar + this.Logic.AddinCompany;
            if (!System.IO.Directory.Exists(sfpath))
            {
                System.IO.Directory.CreateDirectory(sfpath);
            }
            sfpath += System.IO.Path.DirectorySeparatorChar + filter_path;
            if (!System.IO.Directory.Exists(sfpath))
            {
                System.IO.Directory.CreateDirectory(sfpath);
            }
            return sfpath;
        }
        /// <summary>
        /// 開始前処理
        /// </summary>
        protected override void PreviousStart()
        {
            // Any answer but Yes cancels before base.PreviousStart runs, so the counters below are
            // not reset and no license check is made.
            if(System.Windows.Forms.DialogResult.Yes != System.Windows.Forms.MessageBox.Show(
                string.Format("対象のOutlookアカウントは[{0}]となっています。"+Environment.NewLine
                        + "よろしいですか？", this.TargetAccount.DisplayName), "アカウントの確認",
                    MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
            {
                CancelExit();
                return;
            }

            base.PreviousStart();

            // The counters are cleared so that totals from an earlier run do not carry into this
            // run's percentages.
            this.processData.TotalVolume = 0;
            this.processData.ProcessedVolume = 0;
            this.processData.PrevPercent = 0;
            this.processData.LimitedVolume = 0;

            // A run type below TRY_2 caps the number of processed rules at MaxRuleConvert through
            // LimitedVolume; otherwise the cap stays 0.
            LicenseInfo li = new LicenseInfo();
            ((this.Logic) as Becky2OutlookLogic).LicenseInspector.Check(ref li);
            if (li.RunType < ELicenseRunType.TRY_2)
            {
                this.processData.LimitedVolume = ((this.Logic) as Becky2OutlookLogic).MaxRuleConvert;
            }
            // A zero step reports the start without counting anything as processed.
            this.progressStep(0);
            this.logMessage("処理対象の振り分けルール数を算出しています...");
        }

        /// <summary>
        /// 実行前処理
        /// </summary>
        protected override void PreviousExecute()
        {
            base.PreviousExecute();

            // The COM references are declared outside the try so that the finally block can
            // release whichever were obtained before a failure.
            Store deliveryStore = null;
            MAPIFolder olInbox = null;
            MAPIFolder olOutbox = null;

            try
            {
                deliveryStore = this.TargetAccount.DeliveryStore;
                if (null == deliveryStore)
                {
                    this.logMessage("アカウントのストアを特定できませんでした");
                    // Setting Terminated here makes WorkStart return at once.
                    this.Terminated = true;
                    return;
                }
                // Both the inbox and sent items are registered with the rule set whatever the
                // import type; only TriggerFolder decides whose rules are edited. OUTGOING_FILTER
                // picks sent items, and any other type picks the inbox.
                olInbox = deliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                _FolderInfo inboxFolder = new _FolderInfo(olInbox);
                olOutbox = deliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                _FolderInfo outboxFolder = new _FolderInfo(olOutbox);

                if (this.ImportType == EImportType.OUTGOING_FILTER)
                {
                    this.TriggerFolder = outboxFolder;
                }
                else
                {
                    this.TriggerFolder = inboxFolder;
                }
                this.BizFilterRule.AddFolder(inboxFolder);
                this.BizFilterRule.AddFolder(outboxFolder);

                this.BizFilterRule.LazyLoad(this.Logic.Logger);
                // CurrentRules is the rule list indexed by the trigger folder; createRule removes
                // and inserts entries in its TargetFolders.
                this.CurrentRules = this.BizFilterRule.FilterRules[this.TriggerFolder];
            }
            catch (System.Exception e)
            {
                // Any failure while resolving the folders or loading the rules stops the run, with
                // the exception text shown in the log.
                this.logMessage("内部エラーにより中断しました：" + Environment.NewLine + e.Message);
                this.Terminated = true;
                return;
            }
            finally
            {
                // The raw folder and store references are released on every path; only the
                // _FolderInfo wrappers built from them are kept.
                if (null != olInbox) SsOutlook.Globals.ReleaseComObject(olInbox);
                if (null != olOutbox) SsOutlook.Globals.ReleaseComObject(olOutbox);
                if (null != deliveryStore) SsOutlook.Globals.ReleaseComObject(deliveryStore);            
            }
        }
        /// <summary>
        /// 処理前処理
        /// </summary>
        protected override void WorkStart()
        {
            // Skips store setup when PreviousExecute has already failed.
            if (this.Terminated) return;

            this.StoreRootFolder = null;
            // A TargetStore set earlier is reused; otherwise the delivery store of the target
            // account is taken.
            if (null == this.TargetStore)
            {
                this.TargetStore = this.TargetAccount.DeliveryStore;
            }
            if (null != this.TargetStore)
            {
                this.StoreRootFolder = this.TargetStore.GetRootFolder();
            }
            // A missing store or root folder is reported both in the window log and in the logger,
            // and then cancels the run.
            if (null == this.TargetStore || null == this.StoreRootFolder)
            {
                string msg = "ルールを指定するルートフォルダを特定できません";

                this.logMessage(msg);
                this.Logic.Logger.put(msg, ELogLevel.INFO, "", "");
                CancelExit();
            }
        }

        /// <summary>
        /// 成功終了処理
        /// </summary>
        protected override void SuccessfullyExit()
        {
            if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(
                "Biz Filter ルールを保存します。よろしいですか？", "保存の確認",
                MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
            {
                // A failed Save is only logged; the completion message is posted either way, so
                // the parent form gets it on every path.
                if (false == this.BizFilterRule.Save(this.Logic.Logger))
                {
                    this.logMessage("保存処理に失敗しました");
                }
                else
                {
                    this.logMessage("処理を終了しました");
                }

                ThreadViewForm.PostMessage(this.ParentForm.Handle, WM_IMPORT_COMPLETED, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                this.logMessage("処理を中止しました");
                ThreadViewForm.PostMessage(this.ParentForm.Handle, WM_IMPORT_COMPLETED, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// 振り分けルール生成
        /// </summary>
        /// <param name="folderNode"></param>
        /// <returns></returns>
        protected override bool createRule(TreeNode folderNode)
        {
            MAPIFolder olFolder = null;
            try
            {
                // When progressStep returns false, Terminated is set, but this node is still
                // processed and the method then returns false.
                if (false == this.progressStep(1))
                {
                    this.Terminated = true;
                }
                // The Becky folder text is mapped to an Outlook path without its trailing
                // backslash; a path with no matching folder skips the node and returns true, so
                // the run goes on.
                string target_path = Becky2OutlookLogic.convertBkFolderToOutlookFolder(folderNode.Text);
                target_path = target_path.TrimEnd('\\');
                olFolder = this.findMapiFolder(target_path);
                if (null == olFolder)
                {
                    this.logMessage("スキップ：振り分け先のフォルダ ["+target_path + "]がありません。");
                    this.skipRule(folderNode);
                    return true;
                }
                _FolderInfo target = new _FolderInfo(olFolder);
                _TargetFolder found = this.BizFilterRule.FindFolderTarget(
                                                    this.TriggerFolder, 
                                                    target);

                // skip_rule starts true only for EBDC_SKIP. Under EBDC_CONFIRM, with an existing
                // rule, the form may change it through ref. Any other setting leaves it false,
                // which replaces the existing rule.
                bool skip_rule = ConfirmOverwriteRule == ImportRule.EBehaviorOverwriteRule.EBDC_SKIP;
                if (null != found && ConfirmOverwriteRule == EBehaviorOverwriteRule.EBDC_CONFIRM)
                {
                    ((ImportRuleForm)this.ParentForm).ConfirmOverwriteBizFilterRule(found.Name,
                                    this.ImportType, ref skip_rule);
                    // Terminated is checked here because the user may stop the run from the
                    // confirmation dialog.
                    if (this.Terminated) return false;
                }

                if (null != found && skip_rule)
                {
                    // 既存ルールを残すケース
                    this.logMessage("スキップしています：振り分け先のフォルダルール ["+target_path + "]");
                    // A kept rule is moved to index 0, like new rules, so rules handled in this
                    // run end up first. For example, [A, B, C] with B kept becomes [B, A, C].
                    this.CurrentRules.TargetFolders.Remove(found);
                    this.CurrentRules.TargetFolders.Insert(0, found);
                    this.skipRule(folderNode);
                    return true;
                }

                // The old entry is removed before conversion, so if bkRuleToBizFilterRule returns
                // false, this folder has no entry left in the list.
                if (null != found)
                {
                    // 既存ルールを置き換えるケース
                    this.CurrentRules.TargetFolders.Remove(found);
                }

                // Becky!ルールをBizFilterルールに変換して登録
                _TargetFolder targetFolder = new _TargetFolder(olFolder);
                this.logMessage("フォルダ [" + target_path + "] への振り分けルールを登録中...");

                if (false == bkRuleToBizFilterRule(targetFolder, folderNode))
                {
                    this.logMessage("ルールを変換できませんでした：" + folderNode.Text);
                }
                else
                {
                    this.CurrentRules.TargetFolders.Insert(0, targetFolder);
                    System.Threading.Thread.Sleep(10);          // なぜか 10ms は要るみたい
                }
            }
            catch (System.Exception e)
            {
                // Any exception is logged at INFO level and stops the run; the finally block
                // releases olFolder either way, and the result is !Terminated.
                string msg = "ルール登録時例外発生" + Environment.NewLine + e.Message;
                Logic.Logger.put(msg, ELogLevel.INFO, "", "");
                this.logMessage("内部的なエラーでルールの登録に失敗しました。処理を中止します。"
                            + Environment.NewLine + "エラー詳細:" + e.Message);
                this.Terminated = true;
            }
            finally
            {
                if (null != olFolder) SsOutlook.Globals.ReleaseComObject(olFolder);
            }
            return !this.Terminated;
        }

        /// <summary>
        /// Becky！ルールを BizFilterルールに変換する
        /// </summary>
        /// <param name="target_folder"></param>
        /// <param name="folderNode"></param>
        /// <returns></returns>
        private bool bkRuleToBizFilterRule(_TargetFolder target_folder, TreeNode folderNode)
        {
            bool enabled = true;
            // enabled starts true and is cleared by addCondition when a "$X" item is seen; the
            // rule is marked Disabled only if the conversion also succeeded.
            target_folder.Name = folderNode.Text.TrimEnd('\\');

            bool ret = addCondition(target_folder.TopCondition, folderNode, ref enabled);
            if (ret && enabled == false)
            {
                target_folder.Disabled = true;
            }
            return ret;
        }
        private bool addCondition(STreeElement element, TreeNode parent, ref bool enabled)
        {
            bool match = false;

            // Indents the log line by the node's depth in the tree.
            string toplevelHeader = new string(' ', parent.Level);

            logMessage(string.Format("{0}ルール [{1}] を処理中...", toplevelHeader, parent.Text));
            List < BeckyFilterItem > fitems = parent.Tag as List<BeckyFilterItem>;
            // A missing or empty item list makes the conversion fail, so createRule logs it and
            // inserts nothing.
            if (null == fitems || 0 == fitems.Count)
            {
                return false;
            }

            int prev_level = 0;

            STreeElement prev_element = null;
            foreach (var fitem in fitems)
            {
                if (null == fitem) continue;
                // "$X" anywhere in the command, the start included, disables the rule.
                if (0 <= fitem.Command.IndexOf("$X", StringComparison.OrdinalIgnoreCase))
                {
                    // ルールを無効化
                    enabled = false;
                    continue;
                }
                if(fitem.Command[0] != '@') continue;

                // Nodes[0] must hold "keys:text", and a second field must exist for the NotExist
                // flag read by fromBeckyCondition.
                int item_index = fitem.Nodes[0].IndexOf(':');
                if (item_index < 0) continue;
                if (fitem.Nodes.Length < 2) continue;

                // The level is the text after '@'. For example, "@2" gives 2, and "@" or
                // non-numeric text leaves TryParse's 0.
                string lvCount = fitem.Command.Substring(1);
                int cur_level = 0;
                int.TryParse(lvCount, out cur_level);

                // The split is at the first colon, so "Subject:a:b" gives keys "Subject" and text
                // "a:b".
                var keys = fitem.Nodes[0].Substring(0, item_index);
                var text = fitem.Nodes[0].Substring(item_index + 1);

                keys = keys.Replace(" ", "");     // Keys に " " が入っていることがあった
                text = text.Replace("\t", "");    // Text に "\t" が入っている
                try
                {
                    logMessage(string.Format("条件[{0}:{1}]を登録中", keys, text));
                    _Condition bkFilter = fromBeckyCondition(fitem.Nodes, keys, text);
                    var ele = new STreeElement(bkFilter.DisplayName);
                    ele.Value = bkFilter;
                    // Placement follows the level. The first condition goes under element. The
                    // same level makes it a sibling of the previous one. A deeper level makes it a
                    // child of the previous one. A shallower level climbs one parent per level.
                    // For example, levels 0, 1, 1, 0 give c1 under element, c2 and c3 under c1,
                    // and c4 under element again.
                    if (null == prev_element)
                    {
                        element.Add(ele);
                        prev_element = ele;
                        prev_level = cur_level;
                    }
                    else if (prev_level == cur_level)
                    {
                        var parentElement = prev_element.Parent;
                        if (null == parentElement)
                        {
                            logMessage(string.Format("ツリー構造を構築できませんでした"));
                            return false;
                        }
                        parentElement.Add(ele);
                        prev_element = ele;
                        prev_level = cur_level;
                    }
                    else if (prev_level < cur_level)
                    {
                        // A jump of more than one level is logged, and the new condition is still
                        // made a direct child of the previous one.
                        if (1 < (cur_level - prev_level))
                        {
                            logMessage(string.Format("AND条件のネストレベルを無視しました。"));
                        }
                        prev_element.Add(ele);
                        prev_element = ele;
                        prev_level = cur_level;
                    }
                    else
                    {
                        var ele_parent = prev_element.Parent;
                        // Climbs once per level of difference but stops at the first element
                        // without a parent.
                        for (int lvdiff = cur_level; lvdiff < prev_level; lvdiff++)
                        {
                            if (null != ele_parent.Parent)
                            {
                                ele_parent = ele_parent.Parent;
                            }
                        }
                        ele_parent.Add(ele);
                        prev_element = ele;
                        prev_level = cur_level;
                    }

                    // Each condition also counts one progress step; a refused step sets
                    // Terminated, but the loop still finishes this rule.
                    if (false == this.progressStep(1))
                    {
                        this.Terminated = true;
                    }
                    match = true;
                }
                catch (System.Exception e)
                {
                    string msg = "　登録に失敗しました。無効なルールが含まれているかもしれません。";
                    logMessage(msg);
                    Logic.Logger.put("ルール登録例外" + Environment.NewLine + e.Message, ELogLevel.INFO, "", "");
                    return false;   // 条件が一つ欠けたルールは登録しない
                }
            }
            return match;
        }
        /// <summary>
        /// The comparison defaults to EQUAL, and MatchType is always MATCH_ANY. In nodes[2], 'W'
        /// selects CONTAINS, 'I' ignore-case and 'R' regular expression; an 'X' in nodes[1] sets
        /// NotExist. For example, flags "WI" give a case-insensitive contains match.
        /// </summary>
        private _Condition fromBeckyCondition(string[] nodes, string keys, string text)
        {
            _Condition bkFilter = new _Condition();
            bkFilter.ComparisonType = EStrComparisonType.EQUAL;
            // A line with only two fields has no flags.
            if (nodes.Length < 3) nodes = new string[] { nodes[0], nodes[1], "" };
            if (0 <= nodes[2].IndexOf('W'))
            {
                bkFilter.ComparisonType = EStrComparisonType.CONTAINS;
            }
            bkFilter.IgnoreCase = 0 <= nodes[2].IndexOf('I');
            bkFilter.Keys = bkKeysToBizFilterKeys(keys);
            bkFilter.MatchType = EStrMatchType.MATCH_ANY;
            bkFilter.NotExist = 0 <= nodes[1].IndexOf('X');
            bkFilter.RegExp = 0 <= nodes[2].IndexOf('R');
            bkFilter.Text = text;

            return bkFilter;
        }

        private List<string> bkKeysToBizFilterKeys(string keys)
        {
            // Keys are comma-separated and matched exactly. "[body]" and "[filename]" are renamed,
            // and any other key passes through, so "From,[body]" becomes From and Body. The
            // continue statement skips the Add of the raw key.
            string[] bkkeys = keys.Split(',');
            List<string> bfKeys = new List<string>();

            foreach (var bkkey in bkkeys)
            {
                switch (bkkey)
                {
                    case "[body]":
                        bfKeys.Add("Body");
                        continue;
                    case "[filename]":
                        bfKeys.Add("AttachFileName");
                        continue;
                    default: break;
                }
                bfKeys.Add(bkkey);
            }
            return bfKeys;
        }
    }
}
