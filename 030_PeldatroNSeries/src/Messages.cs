/*
 * Gives typed, read-only access to the localized strings in the Peldatro.NSeries.Messages
 * resource. These are log texts, display names for picture settings, and the message templates
 * used by the exception types. Every property looks up its key on each read, through one shared
 * ResourceManager and with the culture in Culture. Changing Culture therefore affects all later
 * reads without rebuilding anything. The exception templates are format strings whose placeholders
 * Exceptions.cs fills with the camera address and other values.
 */
using System.Globalization;
using System.Resources;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Strings of Messages.resx.
    /// </summary>
    internal class Messages
    {
        /// <summary>
        /// Stays null until the ResourceManager property is first read. After that, the same
        /// instance is reused for the life of the process.
        /// </summary>
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the name of the embedded resource in the assembly that
                // contains Messages. Otherwise every GetString call fails with
                // MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Peldatro.NSeries.Messages", typeof(Messages).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Null by default. When it is null, the ResourceManager uses the current UI culture of the
        /// calling thread, and falls back to the neutral resources for keys that culture does not
        /// have.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each read calls GetString again, and the resulting string is not cached. A key that is
        /// absent from every resource set returns null instead of throwing.
        /// </summary>
        internal static string Auto { get { return ResourceManager.GetString("Auto", Culture); } }
        internal static string Off { get { return ResourceManager.GetString("Off", Culture); } }
        /// <summary>
        /// Lookup is case-sensitive by default, so each key string must match the name in
        /// Messages.resx exactly.
        /// </summary>
        internal static string Log_BeginMethod { get { return ResourceManager.GetString("Log_BeginMethod", Culture); } }
        internal static string Log_EndMethod { get { return ResourceManager.GetString("Log_EndMethod", Culture); } }
        internal static string Log_SubscribeToEvent { get { return ResourceManager.GetString("Log_SubscribeToEvent", Culture); } }
        internal static string Log_UnSubscribeToEvent { get { return ResourceManager.GetString("Log_UnSubscribeToEvent", Culture); } }
        internal static string Log_ConnectingRequestMotionDetector { get { return ResourceManager.GetString("Log_ConnectingRequestMotionDetector", Culture); } }
        internal static string Log_ConnectingDoneMotionDetector { get { return ResourceManager.GetString("Log_ConnectingDoneMotionDetector", Culture); } }
        internal static string Log_ConnectingRequestMotionDetectorPort { get { return ResourceManager.GetString("Log_ConnectingRequestMotionDetectorPort", Culture); } }
        internal static string Log_ConnectingDoneMotionDetectorPort { get { return ResourceManager.GetString("Log_ConnectingDoneMotionDetectorPort", Culture); } }
        internal static string Log_ConnectingRequestInputDetection { get { return ResourceManager.GetString("Log_ConnectingRequestInputDetection", Culture); } }
        internal static string Log_ConnectingDoneInputDetection { get { return ResourceManager.GetString("Log_ConnectingDoneInputDetection", Culture); } }
        internal static string Log_TotalDetectionArea { get { return ResourceManager.GetString("Log_TotalDetectionArea", Culture); } }
        internal static string Log_ChangeDeviceStatus { get { return ResourceManager.GetString("Log_ChangeDeviceStatus", Culture); } }
        internal static string Log_InvalidHttpPort { get { return ResourceManager.GetString("Log_InvalidHttpPort", Culture); } }
        internal static string Log_StreamAutoRequest { get { return ResourceManager.GetString("Log_StreamAutoRequest", Culture); } }
        internal static string MSG_FileNotFound { get { return ResourceManager.GetString("MSG_FileNotFound", Culture); } }
        /// <summary>
        /// Each white balance mode has its own key. Adding a mode means adding both a key here and
        /// an entry in the resource file.
        /// </summary>
        internal static string WhiteBalance_sunny { get { return ResourceManager.GetString("WhiteBalance_sunny", Culture); } }
        internal static string WhiteBalance_cloudy { get { return ResourceManager.GetString("WhiteBalance_cloudy", Culture); } }
        internal static string WhiteBalance_fluorescent { get { return ResourceManager.GetString("WhiteBalance_fluorescent", Culture); } }
        internal static string WhiteBalance_incandescent { get { return ResourceManager.GetString("WhiteBalance_incandescent", Culture); } }
        /// <summary>
        /// From here on, each string is a format template used by the exception of the same name.
        /// Its placeholders must match the arguments passed there: {0} for most of them; {0} and
        /// {1} for DeviceResponseNotContainParamException and SysVerParseException; none for
        /// UnknownSettingsTypeException and GetAvailableCamerasListException. A missing key returns
        /// null, and string.Format then throws while the exception is being constructed.
        /// </summary>
        internal static string DeviceConnectTimeoutException { get { return ResourceManager.GetString("DeviceConnectTimeoutException", Culture); } }
        internal static string DeviceResponseNotContainParamException { get { return ResourceManager.GetString("DeviceResponseNotContainParamException", Culture); } }
        internal static string FillCamMACException { get { return ResourceManager.GetString("FillCamMACException", Culture); } }
        internal static string GetVideoConfigConnectException { get { return ResourceManager.GetString("GetVideoConfigConnectException", Culture); } }
        internal static string NoFrameRateValuesException { get { return ResourceManager.GetString("NoFrameRateValuesException", Culture); } }
        internal static string ParseFrameRateException { get { return ResourceManager.GetString("ParseFrameRateException", Culture); } }
        internal static string SetMotionDetectorEventsException { get { return ResourceManager.GetString("SetMotionDetectorEventsException", Culture); } }
        internal static string SysVerParseException { get { return ResourceManager.GetString("SysVerParseException", Culture); } }
        internal static string UnknownSettingsTypeException { get { return ResourceManager.GetString("UnknownSettingsTypeException", Culture); } }
        internal static string GetAvailableCamerasListException { get { return ResourceManager.GetString("GetAvailableCamerasListException", Culture); } }
        internal static string TalkHandlerInitException { get { return ResourceManager.GetString("TalkHandlerInitException", Culture); } }
        internal static string MotionDetectorOnException { get { return ResourceManager.GetString("MotionDetectorOnException", Culture); } }
    }
}
