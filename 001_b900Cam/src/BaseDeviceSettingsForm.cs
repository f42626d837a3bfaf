using System.Windows.Forms;

namespace b900Cam
{
    public enum SettingsCategory
    {
        ImageSettings,
        Video
    }

    /// <summary>
    /// Asks the device to save the settings of a category (for the given channels); true when saved.
    /// </summary>
    public delegate bool SaveSettingsNeededHandler(object settings, SettingsCategory category, int[] channels);

    /// <summary>
    /// Base of the B-series device settings dialogs: a read-only mode, and saving through the device that opened it.
    /// </summary>
    public class BaseDeviceSettingsForm : Form
    {
        public event SaveSettingsNeededHandler SaveSettingsNeeded;

        public bool ReadOnly { get; set; }

        public int[] DeviceChannels { get; set; }

        protected bool OnSaveSettingsNeeded(object settings, SettingsCategory category, int[] channels = null)
        {
            SaveSettingsNeededHandler handler = SaveSettingsNeeded;
            return handler != null && handler(settings, category, channels);
        }
    }
}
