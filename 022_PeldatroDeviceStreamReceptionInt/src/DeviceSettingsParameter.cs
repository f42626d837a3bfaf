/*
 * Enumerates the device settings that can be identified by a code, numbered in sequence from 0x1
 * to 0x15.
 */
namespace Peldatro.DeviceStreamReceptionInterface
{
    public enum DeviceSettingsParameter
    {
        /// <summary>
        /// Zero is the enum's default value, so a field that was never assigned reads as Unknown.
        /// </summary>
        Unknown = 0,
        MacAddress = 0x1,
        DeviceMacAddress = 0x2,
        Framerate = 0x3,
        MaxFramerate = 0x4,
        Resolution = 0x5,
        VideoFormat = 0x6,
        AudioFormat = 0x7,
        AudioDisabled = 0x8,
        KeyInterval = 0x9,
        Bitrate = 0xA,
        MaxCompression = 0xB,
        MinCompression = 0xC,
        RateControl = 0xD,
        FirmwareVersion = 0xE,
        WebVersion = 0xF,
        FirmwareFileName = 0x10,
        AudioInputGain = 0x11,
        Lighting = 0x12,
        LedIrLighting = 0x13,
        LedIndicatior = 0x14,
        BitrateLimit = 0x15,
    }
}
