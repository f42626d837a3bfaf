/*
 * Message texts for the exceptions of the device search and of the handlers it calls back.
 */
namespace Peldatro.CamSearch
{
    internal static class ErrorMessages
    {
        internal const string BackgroundSearchTimerTickException = "Error in a step of the background device search.";
        internal const string CompletedDeviceSearchCallbackException = "Error in the handler of the end of a device search.";
        internal const string DeviceFoundCallbackException = "Error in the handler of a found device.";
        /// <summary>
        /// {0} is filled in through String.Format. DeviceModelFindingException passes the device's
        /// MAC address there.
        /// </summary>
        internal const string DeviceModelFindingException = "The model of the device {0} could not be found.";
        internal const string DeviceSeriesUnknowException = "The series of the device {0} is unknown.";
        /// <summary>
        /// Each {0} in these texts needs exactly one String.Format argument, or formatting throws a
        /// FormatException.
        /// </summary>
        internal const string GetDeviceChannelsException = "The number of channels of the device {0} could not be read.";
    }
}
