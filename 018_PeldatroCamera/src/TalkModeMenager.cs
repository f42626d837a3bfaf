/*
 * Decides whether a camera's audio format allows talk mode, and shows Windows Forms message boxes
 * when it does not or when talk mode cannot start.
 */
using System.Windows.Forms;
using VideoSource;

namespace Peldatro.Camera
{
    public static class TalkModeMenager
    {
        /// <summary>
        /// For CamType.MJpeg with AAC or G726 audio, or CamType.VOD with either format, it shows a
        /// warning naming the format and returns true. A null camera, a null StreamInfo, or any
        /// other combination shows nothing and returns false.
        /// </summary>
        public static bool CheckIsTalkModeEnableAndShowMessage(IAMCamera camera)
        {
            bool isTalkModeDisabled = false;
            if (camera != null && camera.StreamInfo != null)
            {
                StreamFormat audioFormat = camera.StreamInfo.AudioFormat;
                CamType type = camera.type;
                string notSupportedMessage = string.Empty;

                if ((type == CamType.MJpeg) && ((audioFormat == StreamFormat.AAC) || (audioFormat == StreamFormat.G726)))
                {
                    notSupportedMessage = string.Format(Messages.TalkModeIsNotSupported, "AAC, G726");
                }
                else if (type == CamType.VOD)
                {
                    if (audioFormat == StreamFormat.AAC)
                    {
                        notSupportedMessage = string.Format(Messages.TalkModeIsNotSupported, "AAC");
                    }
                    if (audioFormat == StreamFormat.G726)
                    {
                        notSupportedMessage = string.Format(Messages.TalkModeIsNotSupported, "G726");
                    }
                }
                // An empty message means no unsupported type and format combination matched.
                if (notSupportedMessage != string.Empty)
                {
                    MessageBox.Show(notSupportedMessage, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    isTalkModeDisabled = true;
                }
            }
            return isTalkModeDisabled;
        }

        /// <summary>
        /// Passing true shows the busy warning. Passing false shows the initialisation error with
        /// an error icon.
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
