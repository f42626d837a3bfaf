/*
 * Message texts for stream reception errors. UpdateFirmwareException is a String.Format pattern
 * that takes the device as {0}; the other two take no arguments.
 */
namespace Peldatro.DeviceStreamReceptionInterface
{
    internal static class ErrorMessages
    {
        internal const string UpdateFirmwareException = "The firmware of the device {0} could not be updated.";
        internal const string ObjectToByteArrayFormatException = "The object could not be converted to a byte array.";
        internal const string DeserializationException = "The object could not be read from the received bytes.";
    }
}
