using System.Windows.Forms;
using VideoSource;

namespace Peldatro.Camera
{
    public static class TalkModeMenager
    {
        /// <summary>
        /// Returns true only when a warning was shown because the audio format is unsupported; a
        /// null camera or stream info returns false without a message.
        /// </summary>
        public static bool CheckIsTalkModeEnableAndShowMessage(IAMCamera camera)
        {
            bool IsTalkModeDsiable = false;
            if (camera != null && camera.StreamInfo != null)
            {
                StreamFormat StreamFormat = camera.StreamInfo.AudioFormat;
                CamType type = camera.type;
                string NotSupportedMessag = string.Empty;

                // For MJpeg cameras both AAC and G726 block two-way audio, so one message lists
                // both.
                if ((type == CamType.MJpeg) && ((StreamFormat == StreamFormat.AAC) || (StreamFormat == StreamFormat.G726)))
                {
                    NotSupportedMessag = string.Format(Messages.TalkModeIsNotSupported, "AAC, G726");
                }
                else if (type == CamType.VOD)
                {
                    // VOD cameras get a message naming only the format actually in use.
                    if (StreamFormat == StreamFormat.AAC)
                    {
                        NotSupportedMessag = string.Format(Messages.TalkModeIsNotSupported, "AAC");
                    }
                    if (StreamFormat == StreamFormat.G726)
                    {
                        NotSupportedMessag = string.Format(Messages.TalkModeIsNotSupported, "G726");
                    }
                }
                // An empty message means the format is allowed for this camera type; other camera
                // types always pass.
                if (NotSupportedMessag != string.Empty)
                {
                    MessageBox.Show(NotSupportedMessag, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    IsTalkModeDsiable = true;
                }
            }
            return IsTalkModeDsiable;
        }

        /// <summary>
        /// When false, the failure is reported as an initialisation error with an error icon, not
        /// as busy.
        /// </summary>
        public static void ShowTakModeIsBusyMessage(bool IsTalkModeBusy)
        {
            if (IsTalkModeBusy)
            {
                MessageBox.Show(Messages.TalkModeIsBusy, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show(Messages.TalkModeInitError, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
