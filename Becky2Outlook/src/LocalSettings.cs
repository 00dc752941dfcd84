/*
 * Defines a serializable settings object holding one option, the filter add-in choice, which
 * defaults to BIZ_FILTER. It also defines a file-bound SsSettings<LocalSetting> subclass. After
 * construction and after each Read, the subclass replaces a null Data with defaults, so callers
 * can reach Data.Option without a null check.
 */
namespace Becky2Outlook
{
    using SsSettings;
    using System.Xml.Serialization;

    [System.Serializable()]
    public class LocalSetting
    {
        public SecOption Option { get; set; }

        public LocalSetting()
        {
            Option = new SecOption();
        }

        public enum EFilterAddin
        {
            BIZ_FILTER,
            BIZ_PLUS
        };

        public class SecOption
        {
            public EFilterAddin FilterAddin { get; set; }
            public SecOption()
            {
                FilterAddin = EFilterAddin.BIZ_FILTER;
            }
            public SecOption(SecOption src)
            {
                FilterAddin = src.FilterAddin;
            }
            /// <summary>
            /// Copies into the existing instance, so other code holding this SecOption sees the new
            /// value; the copy constructor makes a separate object instead.
            /// </summary>
            public void CopyFrom(SecOption src)
            {
                FilterAddin = src.FilterAddin;
            }
        }
    }

    public class LocalSettings : SsSettings<LocalSetting>
    {
        /// <summary>
        /// Passes a null deserialize delegate to the base; if the base leaves Data null, a default
        /// LocalSetting is created here.
        /// </summary>
        public LocalSettings(string filename) : base(filename, (SsSettings<LocalSetting>.FTryDeserialize)null)
        {
            if (null == Data)
            {
                Data = new LocalSetting();
                try
                {
                    Data.Option.FilterAddin = LocalSetting.EFilterAddin.BIZ_FILTER;
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps the base result as the return value even when Data had to be replaced by defaults.
        /// </summary>
        public override bool Read()
        {
            bool ret = base.Read();
            if (null == Data)
            {
                Data = new LocalSetting();
            }
            return ret;
        }

        public override bool Write()
        {
            return base.Write();
        }
    }
}
