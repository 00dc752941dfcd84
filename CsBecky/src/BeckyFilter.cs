/*
 * Reads a filter definition file decoded as code page 932 and split into lines at CRLF pairs.
 * Outside a block, lines such as "Version=3" set the four integer header properties. A line
 * starting ":Begin" opens a block and one starting ":End" closes it. Each "command:parameters"
 * line inside a block becomes a BeckyFilterItem with tab-separated Nodes, and each non-empty block
 * is appended to Filters in file order. BeckyFilterItem's copy constructor gives the copy its own
 * Nodes array.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Seal.General;

namespace CsBecky
{
    public class BeckyFilter
    {
        private const string HVersion = "Version";
        private const string HAutoSorting = "AutoSorting";
        private const string HOnlyRead = "OnlyRead";
        private const string HOnlyOneFolder = "OnlyOneFolder";
        private const string HBegin = ":Begin";
        private const string HEnd = ":End";
        private const string CR = "\r\n";

        public int Version { get; set; }
        public int AutoSorting { get; set; }
        public int OnlyRead { get; set; }
        public int OnlyOneFolder { get; set; }
        public List<List<BeckyFilterItem>> Filters { get; set; }

        /// <summary>
        /// These patterns are anchored at the line start and accept digits only. A line such as
        /// "Version=-1" or " Version=1" does not match, and the property keeps its value.
        /// </summary>
        string isVersion = String.Format(@"^{0}=(\d+)", HVersion);
        string isAutoSorting = String.Format(@"^{0}=(\d+)", HAutoSorting);
        string isOnlyRead = String.Format(@"^{0}=(\d+)", HOnlyRead);
        string isOnlyOneFolder = String.Format(@"^{0}=(\d+)", HOnlyOneFolder);
        string isBegin = String.Format(@"^{0}", HBegin);
        string isEnd = String.Format(@"^{0}", HEnd);

        /// <summary>
        /// A missing file leaves Filters empty and every header property at 0.
        /// </summary>
        public BeckyFilter(String filename)
        {
            Filters = new List<List<BeckyFilterItem>>();
            read(filename);
        }

        private bool read(String filename)
        {
            if (!File.Exists(filename))
                return true;

            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs, Encoding.GetEncoding(932));      // SHIFT-JIS
            String data = sr.ReadToEnd();
            sr.Close();
            fs.Close();

            List<BeckyFilterItem> filter = null;
            bool bBeginFlag = false;
            // Regex.Split on the CRLF pattern means a lone LF does not end a line.
            foreach (String line in System.Text.RegularExpressions.Regex.Split(data, CR))
            {
                int iValue = 0;
                if (!bBeginFlag)
                {
                    // Header lines are tested only outside a block, and in this order. A repeated
                    // header overwrites the earlier value.
                    if (matchInteger(line, ref iValue, isVersion))
                    {
                        Version = iValue;
                    }
                    else if (matchInteger(line, ref iValue, isAutoSorting))
                    {
                        AutoSorting = iValue;
                    }
                    else if (matchInteger(line, ref iValue, isOnlyRead))
                    {
                        OnlyRead = iValue;
                    }
                    else if (matchInteger(line, ref iValue, isOnlyOneFolder))
                    {
                        OnlyOneFolder = iValue;
                    }
                    else if (matchRegExp(line, isBegin))
                    {
                        filter = new List<BeckyFilterItem>();
                        bBeginFlag = true;
                    }
                }
                else
                {
                    // フィルタ終了判定
                    if (matchRegExp(line, isEnd))
                    {
                        // A block with no items is dropped. A block still open when the file ends
                        // is dropped as well, since only :End adds it.
                        if (0 < filter.Count)
                            Filters.Add(filter);

                        filter = null;
                        bBeginFlag = false;
                        continue;
                    }


                    if (bBeginFlag && filter != null)
                    {
                        int n = line.IndexOf(':');
                        // Inside a block, lines with no colon, or with the colon as the first
                        // character, are ignored.
                        if (n > 0)
                        {
                            BeckyFilterItem item = new BeckyFilterItem();
                            item.Command = line.Substring(0, n);

                            String parameter = line.Substring(n + 1);
                            if (item.Command == "!M" || item.Command == "!Y")  // 転送先/分類先環境変数
                            {
                                // For !M and !Y, the text before the first backslash goes to
                                // MailBox, so "!M:box\folder" gives MailBox "box" and Nodes
                                // {"folder"}. A backslash at position 0 leaves MailBox null and
                                // the parameter whole.
                                int j = parameter.IndexOf(@"\");
                                if (0 < j)
                                {
                                    item.MailBox = parameter.Substring(0, j);
                                    parameter = parameter.Substring(j + 1);
                                }
                            }
                            // Splitting on tabs, "X:a<tab>b" gives Nodes {"a","b"}, and an empty
                            // parameter gives one empty node.
                            item.Nodes = parameter.Split('\t');
                            filter.Add(item);
                        }
                    }
                } // if (!bBeginFlag) ...
            }

            return true;
        }
        /// <summary>
        /// Returns false when the pattern does not match. Otherwise it returns whatever
        /// Common.StringToInteger reports for the captured digits.
        /// </summary>
        private bool matchInteger(string text, ref int value, string regexp)
        {
            bool ret = false;
            System.Text.RegularExpressions.MatchCollection mc =
                System.Text.RegularExpressions.Regex.Matches(text, regexp);

            if (mc != null)
            {
                if (0 < mc.Count && mc[0].Groups != null && 1 < mc[0].Groups.Count)
                {
                    String buf = mc[0].Groups[1].Value;
                    ret = Common.StringToInteger(ref value, buf);
                }
            }
            return ret;
        }
        private bool matchRegExp(string text, string regexp)
        {
            bool ret = false;
            System.Text.RegularExpressions.MatchCollection mc =
                System.Text.RegularExpressions.Regex.Matches(text, regexp);

            if (mc != null)
            {
                if (0 < mc.Count)
                {
                    ret = true;
                }
            }
            return ret;
        }
    }

    public class BeckyFilterItem
    {
        public BeckyFilterItem()
        {
            Command = null;
            MailBox = null;
            Nodes = null;
        }
        /// <summary>
        /// Nodes is copied into a new array, so replacing an element in the copy does not change
        /// the source. The strings themselves are shared, and strings are immutable.
        /// </summary>
        public BeckyFilterItem(BeckyFilterItem src)
        {
            Command = src.Command;
            MailBox = src.MailBox;
            if (src.Nodes == null)
            {
                Nodes = null;
            }
            else
            {
                Nodes = new string[src.Nodes.Length];
                src.Nodes.CopyTo(Nodes, 0);
            }
        }
        public String Command { get; set; }
        public String MailBox { get; set; }
        public String[] Nodes { get; set; }
    }
}
