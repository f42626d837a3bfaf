using System.Drawing;

namespace OEMResources
{
    /// <summary>
    /// The editions the product is built for.
    /// </summary>
    public enum VersionItems
    {
        None,
        Oem1,
        Fenlatix,
        Weltator,
        Peldatro,
        Karabiner,
        EVLEFEN
    }

    /// <summary>
    /// The names, addresses and art that differ from one edition to another.
    /// </summary>
    public static class Items
    {
        /// <summary>The edition the running program is; each program sets it at start.</summary>
        public static VersionItems OemVersion = VersionItems.None;

        /// <summary>Prefix of the product's assemblies (the NVR driver scan looks for TradeMark + ".*.dll").</summary>
        public const string TradeMark = "Peldatro";
        public const string ShortProductName = "Peldatro";
        public const string PELVITIXName = "EvbeVex";
        public const string ManualName = "Manual.pdf";
        public const string SupportMail = "support@peldatro.local";
        public const string IPVisorCpyrightLable = "Peldatro";

        /// <summary>Name of the recording service, as it is installed and as it runs.</summary>
        public const string RecordServiceName = "SelteVan";
        /// <summary>Where the recording service publishes its IControlInterface (see SelteVan.exe.config).</summary>
        public const string IPCConnectString = "ipc://SelteVan/ControlInterface";
        public const string TCPConnectString = "tcp://localhost:18085/ControlInterface";

        private static Icon formIcon;

        /// <summary>The windows' icon (a blank placeholder).</summary>
        public static Icon FormIcon
        {
            get
            {
                if (formIcon == null)
                    formIcon = new Icon(typeof(Items).Assembly.GetManifestResourceStream("OEMResources.FormIcon.ico"));
                return formIcon;
            }
        }
    }
}
