/*
 * Holds values read once from the current user's registry key for the mail program's settings.
 * GlobalSettings opens that key in its constructor and fills a new BeckySetting. If the key is
 * missing or reading throws, the defaults stay: empty strings and Enabled false. Enabled is not
 * read from the registry but follows VersionString.
 */
using System;
using Microsoft.Win32;

namespace CsBecky
{
    public class BeckySetting
    {
        public BeckySetting()
        {
            Enabled = false;
            ActivePlugIns = "";
            DataDir = "";
            NoLoadPin = "";
            VersionString = "";
        }

        // Copy constructor.
        public BeckySetting(BeckySetting src)
        {
            VersionString = src.VersionString;
            Enabled = src.Enabled;
            ActivePlugIns = src.ActivePlugIns;
            DataDir = src.DataDir;
            NoLoadPin = src.NoLoadPin;
        }

        private string versionString;
        public bool Enabled { get; set; }
        public String ActivePlugIns { get; set; }
        public String DataDir { get; set; }
        public String NoLoadPin { get; set; }
        public String VersionString
        {
            get {return versionString;}
            // Enabled follows VersionString, so assigning it also sets Enabled; the copy
            // constructor therefore assigns it before the source's Enabled.
            set 
            {
                versionString = value;
                Enabled = !String.IsNullOrEmpty(versionString);
            }
        }
    }

    public class GlobalSettings
    {

        // Attention
        // グローバル設定の場所はバージョンアップのたびに変わっている。
        // B2++の時  @"Software\WildCard\B2\Settings"
        // B2sB01~B01e2 @"Software\WildCard\B2Plus\Settings"
        // B2 Ver. 1.50 から @"Software\RimArts\B2\Settings" に変更。

        private String rootName = @"Software\RimArts\B2\Settings";
        public GlobalSettings()
        {
            Setting = new BeckySetting();
            try
            {
                RegistryKey rkRoot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(rootName);
                if (rkRoot != null)
                {
                    // The as-cast yields null for a missing value or a non-string one such as a
                    // DWORD. These properties can therefore be null even though the defaults are
                    // empty strings, and a null VersionString leaves Enabled false.
                    Setting.ActivePlugIns = rkRoot.GetValue("ActivePlugIns") as String;
                    Setting.DataDir = rkRoot.GetValue("DataDir") as String;
                    Setting.NoLoadPin = rkRoot.GetValue("NoLoadPin") as String;
                    Setting.VersionString = rkRoot.GetValue("VersionString") as String;
                    rkRoot.Close();
                }
            }
            catch
            {
            }
        }

        public BeckySetting Setting { get; private set; }
    }
}
