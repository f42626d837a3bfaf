/*
 * Provides fixed English labels for the camera and stream properties: MAC, frame rate, resolution,
 * audio and video formats, key frame interval, bitrate and compression limits, rate control,
 * firmware and web versions, audio gain, lighting and LED indication. As internal const strings
 * they are visible only inside this assembly, and their values are compiled into each place that
 * uses them.
 */
namespace Peldatro.DeviceStreamReceptionInterface
{
    internal static class Messages
    {
        internal const string MAC = "MAC address";
        internal const string Framerate = "Frame rate";
        internal const string Resolution = "Resolution";
        internal const string VideoFormat = "Video format";
        internal const string AudioFormat = "Audio format";
        /// <summary>
        /// Unlike its neighbours, AudioDisabled names a state rather than a property.
        /// </summary>
        internal const string AudioDisabled = "Audio disabled";
        internal const string KeyInterval = "Key frame interval";
        internal const string Bitrate = "Bitrate";
        internal const string MaxCompression = "Maximum compression";
        internal const string MinCompression = "Minimum compression";
        internal const string RateControl = "Rate control";
        internal const string MaxFramerate = "Maximum frame rate";
        internal const string FirmwareVersion = "Firmware version";
        internal const string WebVersion = "Web version";
        internal const string FirmwareFileName = "Firmware file name";
        internal const string AudioInputGain = "Audio input gain";
        internal const string Lighting = "Lighting";
        internal const string LedIrLighting = "IR LED lighting";
        internal const string Indication = "LED indication";
        internal const string BitrateLimit = "Bitrate limit";
    }
}
