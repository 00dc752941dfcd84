/*
 * Holds fixed name tables for mail folders and a test for address-book folders.
 * CsBecky.BeckyFolderType maps a Japanese display name to an EBeckyFolderType through a private
 * list, with EBFT_UNKNOWN for anything else. BFolderDisplayNames pairs on-disk folder keys with
 * display names and three flags. Its mail-folder display names are the same strings
 * BeckyFolderType recognises. CheckIsAddressbookFolder looks for the Address.ini file that
 * Addressbook reads, and an instance captures the registry settings once, at construction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CsBecky
{
    public class SDiisplayNamePair
    {
        public String Key { get; set; }
        public String Value { get; set; }
        public Boolean Ignore { get; set; }
        public Boolean DefaultCheck { get; set; }
        public Boolean CheckChild { get; set; }

        public SDiisplayNamePair(string key, string value, bool ignore, bool check, bool checkChild)
        {
            Key = key; Value = value; Ignore = ignore; DefaultCheck = check; CheckChild = checkChild;
        }
    };

    public class CsBecky
    {
        private struct SBeckyFolderTypes
        {
            public string DisplayName;
            public EBeckyFolderType Type;
        };
        /// <summary>
        /// Lookup is an exact, case-sensitive string comparison in list order, and the first match
        /// wins.
        /// </summary>
        static List<SBeckyFolderTypes> BeckyFolderTypeList = new List<SBeckyFolderTypes>()
        {
            new SBeckyFolderTypes(){DisplayName="受信箱",Type=EBeckyFolderType.EBFT_INBOX}
            ,new SBeckyFolderTypes(){DisplayName="送信箱",Type=EBeckyFolderType.EBFT_OUTBOX}
            ,new SBeckyFolderTypes(){DisplayName="草稿",Type=EBeckyFolderType.EBFT_DRAFT}
            ,new SBeckyFolderTypes(){DisplayName="送信済み",Type=EBeckyFolderType.EBFT_SENT}
            ,new SBeckyFolderTypes(){DisplayName="リマインダ",Type=EBeckyFolderType.EBFT_OUTBOX}
            ,new SBeckyFolderTypes(){DisplayName="ごみ箱",Type=EBeckyFolderType.EBFT_TRASH}
        };

        public BeckySetting Setting { get; private set; }

        /// <summary>
        /// The registry is read here only, so Setting does not reflect later registry changes.
        /// </summary>
        public CsBecky()
        {
            GlobalSettings settings = new GlobalSettings();
            Setting = settings.Setting;
        }

        public static EBeckyFolderType BeckyFolderType( string displayName)
        {
            foreach(SBeckyFolderTypes bft in BeckyFolderTypeList)
            {
                if(displayName == bft.DisplayName)
                {
                    return bft.Type;
                }
            }
            return EBeckyFolderType.EBFT_UNKNOWN;
        }

        /// <summary>
        /// Public and mutable, so a change made by any caller is seen by all.
        /// </summary>
        public static List<SDiisplayNamePair> BFolderDisplayNames = new List<SDiisplayNamePair>()
        {
                new SDiisplayNamePair( "!Trash", "ごみ箱", false, false, false),
                new SDiisplayNamePair( "!!!!Agents", "エージェント", true, false, false),
                new SDiisplayNamePair( "!!!!Inbox", "受信箱", false, true, false),
                new SDiisplayNamePair( "!!!!Outbox", "送信箱", false, true, true),
                new SDiisplayNamePair( "!!!Draft", "草稿", false, true, false),
                new SDiisplayNamePair( "!!!Sent", "送信済み", false, true, false),
                new SDiisplayNamePair( "!!!XReminder", "リマインダ", false, true, false),
                new SDiisplayNamePair( "#Attach", "添付ファイル", true, false, false),
                new SDiisplayNamePair( "#Memo", "メモ", true, false, false),
                new SDiisplayNamePair( "#Tml", "テンプレート", true, false, false),
                new SDiisplayNamePair( "#Forward", "転送用", true, false, false),
                new SDiisplayNamePair( "#Reply", "返信用", true, false, false)
        };

        /// <summary>
        /// Looks one level deep and returns true at the first immediate subfolder holding
        /// Address.ini. No subfolders, a missing folder or any exception gives false.
        /// </summary>
        public static bool CheckIsAddressbookFolder(string folder)
        {
            bool ret = false;
            try
            {
                String[] folders = System.IO.Directory.GetDirectories(folder);
                if (folders == null || folders.Length == 0)
                    return false;

                foreach (String f in folders)
                {
                    string iniFile = Seal.Win32.WinFunc.MakePath(null, f, "Address.ini", null);
                    if (System.IO.File.Exists(iniFile))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                ret = false;
            }

            return ret;
        }
    }
}
