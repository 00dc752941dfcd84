/*
 * Builds an in-memory copy of address books kept as folders on disk. BeckyAddressbook resolves the
 * root folder, using the registry data directory when none is given, and makes one Addressbook per
 * subfolder. Each Addressbook reads Address.ini for an optional redirected path. It then walks the
 * folders under that path depth first, wrapping one AddressGroup per folder in an STreeElement
 * tree. The *.bab files in each folder are cut into lines, each line is decoded on its own, and
 * the lines are grouped into vCard blocks. Each block becomes a Personal, whose name fields may
 * then be rebuilt from its display name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Seal.Collections;
using Seal.General;
using Seal.Win32;

namespace CsBecky
{
    /// <summary>
    /// All loading happens in the constructor. The instance keeps the list it built and is not
    /// refreshed if the folders change later.
    /// </summary>
    public class BeckyAddressbook
    {
        public string RootFolder { get; set; }
        public List<Addressbook> Addressbooks { get; set; }
        /// <summary>
        /// This is read only while the constructor scans, so setting it afterwards changes nothing.
        /// It filters the top level only; Addressbook still reads every folder beneath.
        /// </summary>
        public bool ExcludeChild;
        public BeckyAddressbook( string addrbookFolder, bool excludeChild = false )
        {
            ExcludeChild = excludeChild;     // '~'で始まるフォルダは含めない

            Addressbooks = new List<Addressbook>();
            // A null folder means the default location: the registry DataDir, with trailing
            // backslashes removed, joined with "AddrBook" by WinFunc.MakePath.
            if (addrbookFolder == null)
            {
                GlobalSettings settings = new GlobalSettings();
                String beckyDataFolder = settings.Setting.DataDir;
                beckyDataFolder = beckyDataFolder.TrimEnd('\\');
                addrbookFolder = WinFunc.MakePath(null, beckyDataFolder, "AddrBook", null);
            }

            // An empty string skips the scan, leaving Addressbooks empty and RootFolder null. A
            // folder that does not exist makes Directory.GetDirectories throw, and nothing here
            // catches it.
            if (!String.IsNullOrEmpty(addrbookFolder))
            {
                RootFolder = addrbookFolder;
                string[] folders = Directory.GetDirectories(addrbookFolder);
                foreach (String d in folders)
                {
                    string dirname = Path.GetFileName(d);
                    if( ExcludeChild && dirname[0] == '~' )
                        continue;
                    // Addressbook catches its own errors, so a book that fails to load is still
                    // added, with Enable false. Callers should check Enable.
                    Addressbook abook = new Addressbook(dirname, d);
                    Addressbooks.Add(abook);
                }
            }
        }
    }
    /// <summary>
    /// One contact, parsed from the lines of a single vCard block. Any property the block lacks
    /// stays null. Because the whole parse sits inside one catch-all, a failure part way through
    /// keeps the fields set so far.
    /// </summary>
    public class Personal
    {
        public string DisplayName { get; set; }
        public string Note { get; set; }
        public string Company { get; set; }
        public string Section { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string HomePhone { get; set; }
        public string CompanyPhone { get; set; }
        public string FaxNumber { get; set; }
        public string MobilePhone { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Pref { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string MailAddress { get; set; }
        public string Url { get; set; }
        public string Nickname { get; set; }
        /// <summary>
        /// Shared by isAsciiString, which compares the Shift_JIS byte count with the character
        /// count.
        /// </summary>
        static Encoding sjisEncoder = Encoding.GetEncoding("Shift_JIS");

        public Personal(List<string> vcard_org)
        {
            // An empty block returns at once with every field null.
            if (vcard_org.Count <= 0)
                return;
            try
            {
                List<string> vcard = new List<string>();
                // vcard の正規化
                foreach (String vline in vcard_org)
                {
                    if (vline.Length == 0)
                        continue;
                    // Folding is undone first: a line starting with a space continues the previous
                    // one and is appended after Trim, so "NOTE:abc" followed by " def" becomes
                    // "NOTE:abcdef". Empty lines are dropped, and a continuation line that comes
                    // before any property line is discarded.
                    if (vline[0] != ' ')
                    {
                        vcard.Add(vline);
                    }
                    else
                    {
                        if (vcard.Count != 0)
                            vcard[vcard.Count - 1] += vline.Trim();
                    }
                }

                foreach (String line in vcard)
                {
                    // The first colon splits the name and parameters from the value, so the value
                    // may itself hold colons. For example, "TEL;HOME:03-1234" gives command
                    // {"TEL","HOME"} and value "03-1234". Lines without a colon are skipped.
                    int n = line.IndexOf(':');
                    if (n < 0)
                        continue;

                    string[] command = line.Substring(0, n).Split(';');
                    string value = line.Substring(n + 1);

                    // Every parameter after the name is checked for ENCODING=. BASE64 and
                    // QUOTED-PRINTABLE values are decoded as Shift_JIS text. Any other encoding,
                    // or a lower-case spelling, leaves the value as it is.
                    for (int i = 1; i < command.Length; i++)
                    {
                        String parameter = "";
                        if (matchString(command[i], ref parameter, @"ENCODING=(.*)"))
                        {
                            if (parameter == "BASE64")
                                value = Encoding.GetEncoding("Shift-JIS").GetString(Convert.FromBase64String(value));
                            else if (parameter == "QUOTED-PRINTABLE")
                                value = QuotedPrintable.Decode(value, Encoding.GetEncoding("Shift_JIS"));
                        }
                    }

                    // Structured properties use the ';'-separated fields. Single-value properties
                    // (FN, NOTE, EMAIL, URL, nickname) keep the whole value, semicolons included.
                    string[] parms = value.Split(';');
                    if (command[0] == "FN")
                    {
                        DisplayName = value;
                    }
                    else if (command[0] == "N")
                    {
                        // N is read as last;first;middle. MiddleName is reset to empty whenever a
                        // first name is present, so a two-field N leaves it empty rather than
                        // null.
                        if (parms.Length > 0) LastName = parms[0];
                        if (1 < parms.Length)
                        {
                            FirstName = parms[1];
                            MiddleName = "";
                        }
                        if (2 < parms.Length) MiddleName = parms[2];

                        // When the first-name slot holds the honorific 様 and a middle name exists,
                        // the middle name moves up. For example, "山田;様;太郎" gives LastName 山田,
                        // FirstName 太郎 and an empty MiddleName.
                        if ((FirstName == "様") && !String.IsNullOrEmpty(MiddleName))
                        {
                            FirstName = MiddleName;
                            MiddleName = "";
                        }
                    }
                    else if (command[0] == "NOTE")
                    {
                        Note = value;
                    }
                    else if (command[0] == "ORG")
                    {
                        // ORG is read as company;section, and any further fields are ignored.
                        if (parms.Length > 0) Company = parms[0];
                        if (1 < parms.Length) Section = parms[1];
                    }
                    else if (command[0] == "TEL")
                    {
                        // Only the first parameter picks the phone slot, in bare or TYPE= form,
                        // and only the first value field is kept. A later TEL of the same type
                        // overwrites an earlier one, and unrecognised types are dropped.
                        if (1 < command.Length && parms.Length > 0)
                        {
                            if (command[1] == "HOME" || command[1] == "TYPE=HOME")
                                HomePhone = parms[0];
                            else if (command[1] == "WORK" || command[1] == "TYPE=WORK")
                                CompanyPhone = parms[0];
                            else if (command[1] == "FAX" || command[1] == "TYPE=FAX")
                                FaxNumber = parms[0];
                            else if (command[1] == "CELL" || command[1] == "TYPE=CELL")
                                MobilePhone = parms[0];
                        }
                    }
                    else if (command[0] == "ADR")
                    {
                        // ADR fields 0 and 1 (the vCard post-office box and extended address) are
                        // skipped. Fields 2 to 6 fill street, city, Pref, Zip and country.
                        if (2 < parms.Length) Street = parms[2];
                        if (3 < parms.Length) City = parms[3];
                        if (4 < parms.Length) Pref = parms[4];
                        if (5 < parms.Length) Zip = parms[5];
                        if (6 < parms.Length) Country = parms[6];
                    }
                    else if (command[0] == "EMAIL")
                    {
                        // Each EMAIL replaces the previous one, so the last in the block wins and
                        // its parameters are ignored.
                        MailAddress = value;
                    }
                    else if (command[0] == "URL")
                    {
                        Url = value;
                    }
                    else if (command[0] == "X-BECKY-NICKNAME")
                    {
                        Nickname = value;
                    }
                }

                // Properties cannot be passed by ref, so the name parts are copied to locals and
                // written back only when customNameConvert reports a change. MiddleName is passed
                // by value and never altered there.
                String displayName = DisplayName;
                String firstName = FirstName;
                String lastName = LastName;
                String middleName = MiddleName;
                if( customNameConvert(ref displayName, ref firstName, ref lastName, middleName))
                {
                    DisplayName = displayName;
                    FirstName = firstName;
                    LastName = lastName;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the first capture group of the first match. The pattern is not anchored, so it
        /// can match anywhere in the text. When the method returns false, value is left unchanged.
        /// </summary>
        private bool matchString(string text, ref string value, string regexp)
        {
            bool ret = false;
            System.Text.RegularExpressions.MatchCollection mc =
                System.Text.RegularExpressions.Regex.Matches(text, regexp);

            if (mc != null)
            {
                if (0 < mc.Count && mc[0].Groups != null && 1 < mc[0].Groups.Count)
                {
                    value = mc[0].Groups[1].Value;
                    return true;
                }
            }
            return ret;
        }
        /// <summary>
        /// True when every character encodes to one Shift_JIS byte, which covers ASCII and
        /// half-width katakana. A null argument would throw, but every caller tests for empty
        /// first.
        /// </summary>
        private bool isAsciiString(String data)
        {
            return (sjisEncoder.GetByteCount(data) == data.Length);
        }

        /// <summary>
        /// Exact matches only, so a token with the honorific joined to the name, or with trailing
        /// text, is not recognised.
        /// </summary>
        private bool isCompellation(String token)
        {
            if (token == "様" || token == "さま" || token == "殿" || token == "社長" || token == "会長" || token == "部長")
                return true;
            return false;
        }
        /// <summary>
        /// Rebuilds the name parts from the display name, which is split on ASCII spaces and
        /// full-width spaces; a run of spaces yields empty tokens that still count. If both parts
        /// are empty, the display name becomes the last name. Returns true when any ref argument
        /// was reassigned.
        /// </summary>
        private bool customNameConvert(ref String displayName, ref String firstName, ref String lastName, string middleName)
        {
            bool ret = false;

            String[] token = null;
            if (!String.IsNullOrEmpty(displayName))
                token  = System.Text.RegularExpressions.Regex.Split(displayName, @" |　");

            if (String.IsNullOrEmpty(firstName) && String.IsNullOrEmpty(lastName))
            {
                lastName = displayName;
                ret = true;
            }

            if (token == null)       // token は displayName が Empty の時のみ null になる。表示名未定義はありえない。
                return ret;

            // Name parts that are both present and double-byte are kept as they are. A Latin
            // display name such as "John Smith" fails the inner test, so only non-ASCII display
            // names are re-split here; a non-empty display name is guaranteed at this point by the
            // token check.
            if (String.IsNullOrEmpty(firstName) || String.IsNullOrEmpty(lastName) || isAsciiString(firstName) || isAsciiString(lastName))
            {
                if(String.IsNullOrEmpty(displayName) || !isAsciiString(displayName))
                {
                    // With one token, the whole display name becomes the last name and the first
                    // name is cleared.
                    if (token.Length == 1)
                    {
                        lastName = displayName;
                        firstName = "";
                        ret = true;
                    }
                    else if (token.Length == 2)
                    {
                        // With two tokens, the first is the last name. The second is the first
                        // name unless it is an honorific, so "山田 様" leaves the first name empty.
                        if (isCompellation(token[1]))
                        {
                            lastName = token[0];
                            firstName = "";
                        }
                        else
                        {
                            lastName = token[0];
                            firstName = token[1];
                        }
                        ret = true;
                    }
                    else if (3 <= token.Length)
                    {
                        // 苗字は単語の１つ目
                        // 名前は敬称の前まで
                        // 敬称はようするにさま、様、殿、社長、会長、部長。
                        int si;
                        // The honorific search starts at the third token, so the second token is
                        // always kept. For example, "山田 花 子 様" stops at index 3 and gives first
                        // name "花子", with the tokens joined without a space.
                        for(si = 2; si < token.Length; si++)
                        {
                            if (isCompellation(token[si]))
                                break;
                        }
                        lastName = token[0];
                        firstName = "";
                        for( int ti = 1; ti < si; ti++)
                        {
                            firstName += token[ti];
                        }
                        // Tokens from the first honorific onward are dropped.
                        ret = true;
                    }
                }
            }
            return ret;
        }
   }
    /// <summary>
    /// One node per folder. Members stays null when the folder has no .bab file. It becomes a list,
    /// possibly empty, once at least one such file is found.
    /// </summary>
    public class AddressGroup
    {
        public AddressGroup( String name, String path)
        {
            Name = name;
            Path = path;
            Members = null;
        }
        public string Name { get; set; }        // フォルダ名（フォルダ内のファイルではない）
        public String Path { get; set; }        // パス名
        public List<Personal> Members { get; set; }
    }

    /// <summary>
    /// One address book folder. Root wraps an AddressGroup for RootPath, but only subfolders of
    /// RootPath are read, so the root node's Members stays null even if .bab files sit directly in
    /// it.
    /// </summary>
    public class Addressbook
    {
        public bool Enable { get; set; }
        public string DisplayName { get; set; }
        public string FolderName { get; set; }
        public STreeElement Root { get; set; }
        public string RootPath { get; set; }

        public Addressbook(string name, string folder)
        {
            try
            {
                // Attentions!!
                // 渡されてくるフォルダ名は、先頭が一文字"~"だとVistaでは除外フォルダになる。
                FolderName = name;
                // FolderName keeps the leading '@' or '~'; only DisplayName has it removed, so
                // "~Work" shows as "Work".
                if (name[0] == '@' || name[0] == '~')
                    DisplayName = name.Substring(1);
                else
                    DisplayName = name;

                // Address.ini is always read from the folder itself. Its [Settings] Path, when not
                // empty, moves into RootPath the place where groups are read from.
                string iniPath = folder + "\\Address.ini";
                Win32IniFile ini = new Win32IniFile(iniPath);
                String FolderSettings = ini.ReadString("Settings", "Path", null);
                if (String.IsNullOrEmpty(FolderSettings))
                    RootPath = folder;
                else
                    RootPath = FolderSettings;

                AddressGroup ag = new AddressGroup(FolderName, RootPath);
                Root = new STreeElement(ag);

                String[] folders = Directory.GetDirectories(RootPath);
                foreach (String sFolder in folders)
                {
                    string sDirname = Path.GetFileName(sFolder);
                    readAddressGroup(Root, sDirname, sFolder);
                }
                // Reached only when the ini read and the top-level folder listing succeed. An
                // exception there sets Enable false, possibly after Root was already created.
                // Failures inside groups are caught by readAddressGroup and do not clear Enable.
                Enable = true;
            }
            catch
            {
                Enable = false;
            }
        }
        /// <summary>
        /// Depth first: the node is attached to its parent before its subfolders and files are
        /// read. An exception therefore leaves that node in the tree with whatever was loaded
        /// before it, and the method returns false.
        /// </summary>
        bool readAddressGroup(STreeElement parent, String name, String group_path)
        {
            bool ret = true;
            try
            {
                AddressGroup ag = new AddressGroup(name, group_path);
                STreeElement ste = new STreeElement(ag);
                parent.Add(ste);

                String[] subFolders = Directory.GetDirectories(group_path);
                foreach (String path in subFolders)
                {
                    string dirname = Path.GetFileName(path);
                    readAddressGroup(ste, dirname, path);
                }

                // Only this folder's own .bab files are read here; subfolders were handled by the
                // recursion above. The vCards of all files are pooled before any Personal is
                // built, so Members keeps file order, then block order.
                String[] babFiles = Directory.GetFiles(group_path, "*.bab");
                if (babFiles != null && 0 < babFiles.Length)
                {
                    ag.Members = new List<Personal>();
                    List<List<string>> vcards = new List<List<string>>();
                    foreach (String babFile in babFiles)
                    {
                        readVcards(ref vcards, babFile);
                    }

                    foreach( List<String> vcard in vcards)
                    {
                        Personal p = new Personal(vcard);
                        ag.Members.Add(p);
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Appends every complete vCard block in the file to vcards. It returns true in all cases,
        /// including a missing or unreadable file, which simply adds nothing.
        /// </summary>
        private bool readVcards(ref List<List<String>> vcards, string filename)
        {
            if (!File.Exists(filename))
                return true;

            byte[] data = null;
            try
            {
                data = File.ReadAllBytes(filename);
            }
            catch
            {
                return true;
            }

            if (data == null)
                return true;

            // 読み込んだデータを行ごとに配置していく。
            List<string> lines = new List<string>();

            Encoding sjis_enc = Encoding.GetEncoding(932);
            Encoding utf8_enc = Encoding.UTF8;

            try
            {
                List<byte> line = new List<byte>();
                foreach (byte d in new List<byte>(data) { 0x0d })
                {
                    // Lines end at CR or LF; CRLF leaves an empty line, which is skipped, so it ends
                    // one line. The CR added after the data keeps a final line that has no end.
                    if (d == 0x0d || d == 0x0a)
                    {
                        if (0 < line.Count)
                        {
                            byte[] lineData = line.ToArray();
                            // The encoding is chosen per line by Common.DiscermEncoding, falling
                            // back to UTF-8 when it returns null. One file may therefore mix
                            // encodings line by line.
                            Encoding enc = Common.DiscermEncoding(lineData);
                            if (enc == null)
                                enc = utf8_enc;

                            String enc_line = enc.GetString(lineData);
                            lines.Add(enc_line);
                        }
                        line = new List<byte>();
                        continue;
                    }
                    line.Add(d);
                }
            }
            catch
            {
                // A decoding error discards every line of this file, so none of its vCards are
                // added.
                return true;
            }

            // 読み込んだ行データをVCARDに分割する。
            List<string> vcard = null;
            // Lines outside BEGIN:VCARD...END:VCARD are skipped. The BEGIN line is stored by the
            // check after the branch, and the END line is stored explicitly before the flag
            // clears, so each block keeps both markers; Personal ignores them as unknown
            // properties. A block with no END before the file ends is dropped. Matching ignores
            // case and tests only the start of the line.
            bool BeginFlag = false;
            foreach (String line in lines)
            {
                if (!BeginFlag)
                {
                    if (matchRegExp(line, @"^BEGIN:VCARD"))
                    {
                        vcard = new List<string>();
                        BeginFlag = true;
                    }
                }
                else
                {
                    if (matchRegExp(line, @"^END:VCARD"))
                    {
                        vcard.Add(line);
                        vcards.Add(vcard);
                        vcard = null;
                        BeginFlag = false;
                    }
                }
                if (BeginFlag && vcard != null)
                {
                    vcard.Add(line);
                }
            }

            return true;
        }
        /// <summary>
        /// Case-insensitive test for any match of the pattern; the callers' patterns are anchored
        /// with ^.
        /// </summary>
        private bool matchRegExp(string text, string regexp)
        {
            bool ret = false;
            System.Text.RegularExpressions.MatchCollection mc =
                System.Text.RegularExpressions.Regex.Matches(text, regexp, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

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
}
