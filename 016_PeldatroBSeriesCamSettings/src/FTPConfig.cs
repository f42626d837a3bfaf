/*
 * Read-only view over an FTP_CONFIG record that turns its text buffers into strings and passes the
 * ports through unchanged.
 */
namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// FTP upload settings (two servers) read from FTP_CONFIG.
    /// </summary>
    public class FTPConfig
    {
        /// <summary>
        /// Set once by the constructor; every getter reads it.
        /// </summary>
        private FTP_CONFIG config;

        public FTPConfig(FTP_CONFIG config)
        {
            this.config = config;
        }

        public FTP_CONFIG InternalData { get { return config; } }
        /// <summary>
        /// Uses MailConfig.GetText, so each text is the whole buffer decoded as ASCII, trailing
        /// zero bytes included, and a null buffer gives an empty string.
        /// </summary>
        public string FtpUrl { get { return MailConfig.GetText(config.ftpURL); } }
        public string FtpPath { get { return MailConfig.GetText(config.ftpPath); } }
        public string FtpUser { get { return MailConfig.GetText(config.ftpUser); } }
        public string FtpPsw { get { return MailConfig.GetText(config.ftpPsw); } }
        public int FtpPort { get { return config.ftpPort; } }
        public string FtpURL2 { get { return MailConfig.GetText(config.ftpURL2); } }
        public string FtpPath2 { get { return MailConfig.GetText(config.ftpPath2); } }
        public string FtpUser2 { get { return MailConfig.GetText(config.ftpUser2); } }
        public string FtpPsw2 { get { return MailConfig.GetText(config.ftpPsw2); } }
        public int FtpPort2 { get { return config.ftpPort2; } }
    }
}
