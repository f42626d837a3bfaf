/*
 * Read-only view over a MAIL_CONFIG record. Byte and number fields pass through unchanged, the
 * per-channel flag arrays are never null, and text buffers become strings through GetText, which
 * FTPConfig also uses.
 */
using System.Text;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// E-mail notification settings read from MAIL_CONFIG; the texts are the whole buffers,
    /// trailing zeros included.
    /// </summary>
    public class MailConfig
    {
        private MAIL_CONFIG config;

        public MailConfig(MAIL_CONFIG config)
        {
            this.config = config;
        }

        public MAIL_CONFIG InternalData { get { return config; } }
        public byte MotionMailOpen { get { return config.MotionMailOpen; } }
        /// <summary>
        /// A null array comes back as a new empty array, so callers can loop over Length without a
        /// null check.
        /// </summary>
        public byte[] MotionMail { get { return config.MotionMail ?? new byte[0]; } }
        public byte[] SensorMail { get { return config.SensorMail ?? new byte[0]; } }
        public byte ProtocolType { get { return config.ProtocolType; } }
        public int SmtpPort { get { return config.SmtpPort; } }
        public string FromMailAddr { get { return GetText(config.FromMailAddr); } }
        public string ToMailAddr { get { return GetText(config.ToMailAddr); } }
        public string SmtpServer { get { return GetText(config.SmtpServer); } }
        public string SmtpUser { get { return GetText(config.SmtpUser); } }
        public string SmtpPassword { get { return GetText(config.SmtpPassword); } }
        public string SubjectMail { get { return GetText(config.SubjectMail); } }

        internal static string GetText(byte[] buffer)
        {
            // Decodes every byte, so a 64-byte buffer holding a 10-character address yields a
            // 64-character string ending in 54 '\0' characters; bytes above 127 become '?'.
            return buffer == null ? "" : Encoding.ASCII.GetString(buffer);
        }
    }
}
