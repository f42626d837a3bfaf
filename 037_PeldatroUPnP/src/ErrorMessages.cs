/*
 * Message texts for the UPnP part's exceptions; entries with {0}, {1} or {2} are composite-format
 * templates whose placeholders need matching arguments.
 */
namespace Peldatro.UPnP
{
    internal static class ErrorMessages
    {
        internal const string CallbackExecException = "A handler of a UPnP device search event failed.";
        internal const string ICMPRequestException = "The device {0} did not answer the ICMP request within {1} s (status {2}).";
        internal const string UPnPGetCameraInfoException = "The UPnP description of the camera {0} could not be read.";
        internal const string UPnPGetCameraInfoTimeoutException = "The camera {0} did not give its UPnP description within {1} s.";
        /// <summary>
        /// CameraFinderNew publishes this when unsubscribing or disposing the device finder fails;
        /// the finder is still cleared.
        /// </summary>
        internal const string UPnPStopSearchException = "The UPnP device search could not be stopped.";
    }
}
