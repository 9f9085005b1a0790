namespace DSigner.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Runtime.CompilerServices;

    [CompilerGenerated, GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        private static Settings defaultInstance = ((Settings)(SettingsBase.Synchronized(new Settings())));

        [UserScopedSetting, DefaultSettingValue("stdtime.gov.hk")]
        public string TimeServerUrl
        {
            get
            {
                return ((string)(this["TimeServerUrl"]));
            }
            set
            {
                this["TimeServerUrl"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://crl1.hongkongpost.gov.hk/crl/eCertCA1-10CRL1.crl")]
        public string CRL1
        {
            get
            {
                return ((string)(this["CRL1"]));
            }
            set
            {
                this["CRL1"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://crl1.hongkongpost.gov.hk/crl/eCertCA1-14CRL1.crl")]
        public string CRL2
        {
            get
            {
                return ((string)(this["CRL2"]));
            }
            set
            {
                this["CRL2"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://crl1.hongkongpost.gov.hk/crl/eCertCA1-15CRL1.crl")]
        public string CRL3
        {
            get
            {
                return ((string)(this["CRL3"]));
            }
            set
            {
                this["CRL3"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://crl1.eCert.gov.hk/crl/eCertCA2-15CRL1.crl")]
        public string CRL4
        {
            get
            {
                return ((string)(this["CRL4"]));
            }
            set
            {
                this["CRL4"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://crl1.eCert.gov.hk/crl/eCertCA2-17CRL1.crl")]
        public string CRL5
        {
            get
            {
                return ((string)(this["CRL5"]));
            }
            set
            {
                this["CRL5"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://crl1.eCert.gov.hk/crl/eCertSCA3-17CRL1.crl")]
        public string CRL6
        {
            get
            {
                return ((string)(this["CRL6"]));
            }
            set
            {
                this["CRL6"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://dg-sign.com/CRL1/SignCa1.crl")]
        public string CRL7
        {
            get
            {
                return ((string)(this["CRL7"]));
            }
            set
            {
                this["CRL7"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://dg-sign.com/CRL2/SignCa2.crl")]
        public string CRL8
        {
            get
            {
                return ((string)(this["CRL8"]));
            }
            set
            {
                this["CRL8"] = value;
            }
        }

        [UserScopedSetting, DefaultSettingValue("http://dg-sign.com/CRL3/SignCa3.crl")]
        public string CRL9
        {
            get
            {
                return ((string)(this["CRL9"]));
            }
            set
            {
                this["CRL9"] = value;
            }
        }
    }
}
