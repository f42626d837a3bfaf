/*
 * Holds the message texts of the BD-series exceptions as composite format strings; each {n} item
 * takes the argument at that index, so the number and order of arguments must match each text.
 */
namespace Peldatro.BDSeries.Exceptions
{
    internal static class ErrorMessages
    {
        /// <summary>
        /// Takes three arguments: the frame kind, its size in bytes and the error code.
        /// </summary>
        internal const string AddFrameException = "The {0} frame of {1} bytes could not be added to the file (error {2}).";
        internal const string DecodeAndDewarpFrameException = "Error decoding and dewarping a frame of camera {0}.";
        internal const string DontSupportParamValueException = "The parameter {0} does not support the value {1}.";
        internal const string EPTZWrapperDisposeException = "Error releasing the fisheye correction of camera {0}.";
        /// <summary>
        /// Has no format items, so it needs no arguments.
        /// </summary>
        internal const string ErrorOfParsePresetNumberException = "The preset number could not be read.";
        internal const string ErrorOfRequestCreationException = "The request {0} to camera {1} could not be created.";
        internal const string FisheyeInitializationException = "Error initializing the fisheye correction of camera {0}.";
        internal const string GetAvailableCamerasListException = "The search for BD-series cameras failed.";
        /// <summary>
        /// The items are out of text order: {0} is the port and {1} the camera, so the port is
        /// passed first.
        /// </summary>
        internal const string MotionDetectorRecreateException = "The alarm listener of camera {1} could not be made again for port {0}.";
        internal const string ParseFPSException = "The frame rate could not be read.";
        internal const string ParseResolutionException = "The resolution could not be read.";
        internal const string ProcessSearchResponseException = "Error processing the search response from {0}.";
        internal const string ProfileConfigSetException = "Error setting the profile configuration of {0}.";
        internal const string PtzCommandFailureException = "The PTZ command failed.";
        /// <summary>
        /// Takes two arguments: what the resolutions are of, then where they are loaded from.
        /// </summary>
        internal const string ResolutionsListLoadException = "The list of {0} resolutions could not be loaded from {1}.";
        internal const string ResponseOfMotionDetectionParametresException = "Wrong response to the motion detection request {0} from camera {1}.";
        /// <summary>
        /// Takes five arguments: width and height, then pan, tilt and zoom.
        /// </summary>
        internal const string SetDewarpFishEyeImageException = "Error setting the dewarped image {0}x{1} (pan {2}, tilt {3}, zoom {4}).";
        internal const string SetFishEyeParametrsException = "Error setting the fisheye parameters of camera {0}.";
        internal const string TalkHandlerDisposeException = "TalkHandler disposing exception while talking to device '{0}'.";
        internal const string TalkHandlerException = "TalkHandler exception while talking to device '{0}'.";
        internal const string TalkHandlerInitException = "TalkHandler initialization exception while talking to device '{0}'.";
        /// <summary>
        /// {0} is the audio format and {1} the device, which the text quotes.
        /// </summary>
        internal const string UnknownEncodeAudioFormatException = "Unknown audio format {0} to encode for device '{1}'.";
    }
}
