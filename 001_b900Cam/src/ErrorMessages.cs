/*
 * Keeps one fixed message template per error case as internal string constants, so they are
 * visible only inside this assembly. Most templates are composite format strings with numbered
 * placeholders, and many put the device in {0}. The code that raises or logs an error fills in the
 * values.
 */
namespace b900Cam
{
    internal static class ErrorMessages
    {
        /// <summary>
        /// When a template goes through String.Format, it needs one argument more than its highest
        /// placeholder index, or FormatException is thrown.
        /// </summary>
        internal const string AudioFormatsDenotationException = "The audio formats of device '{0}' could not be told apart.";
        internal const string AvailablePortException = "No free port to reach device '{0}'.";
        /// <summary>
        /// This text has no placeholders, so String.Format ignores any arguments passed with it.
        /// </summary>
        internal const string BedValueException = "Wrong value.";
        internal const string CamConnectException = "Could not connect to device '{0}'.";
        internal const string CloseChannelException = "Could not close the channel of device '{0}'.";
        internal const string ConfigureVideoException = "The video of device '{0}' could not be configured.";
        internal const string FileTimeParsingException = "The time could not be read from the file name '{0}'.";
        /// <summary>
        /// The byte count is the second argument even though it is read first; the device is the
        /// first.
        /// </summary>
        internal const string FrameMemCpyException = "Could not copy a frame of {1} bytes from device '{0}'.";
        internal const string FrameReceivingCallbackException = "Error receiving a frame from device '{0}'.";
        internal const string FrameStreamToFileException = "The file '{1}' of device '{0}' could not be saved to '{2}'.";
        internal const string GetCamModelException = "The model of device '{0}' could not be read.";
        internal const string GetFirmwareHttpException = "The firmware version of device '{0}' could not be read over HTTP.";
        internal const string ImageSettingsOutOfRangeException = "The value of '{0}' is out of range.";
        internal const string LocalFileReadException = "The local file '{0}' could not be read.";
        internal const string LocalFileSeekException = "Could not seek in the local file '{0}'.";
        internal const string LogoffException = "Could not log off from device '{0}'.";
        /// <summary>
        /// Takes three arguments: the device, the file name, and the free byte count.
        /// </summary>
        internal const string NotEnoughSpaceOnDriveException = "Not enough space on the drive for the file '{1}' of device '{0}' ({2} bytes free).";
        internal const string OpenFileSearchSessionException = "Could not open a file search session on device '{0}'.";
        internal const string OutAudioDecodeException = "Could not decode the audio of device '{0}'.";
        internal const string OutAudioDecoderCreateException = "Could not create the audio decoder for device '{0}'.";
        internal const string PerformFileSearchException = "The file search on device '{0}' for {1} failed.";
        internal const string PingException = "Device '{0}' does not answer.";
        internal const string ReconnectException = "Could not reconnect to device '{0}'.";
        /// <summary>
        /// The attempt number goes in {1}, after the device.
        /// </summary>
        internal const string ReconnectTimerAccessException = "The reconnect timer of device '{0}' could not be reached (attempt {1}).";
        internal const string RemoteSnapshotSaveCriticalException = "The snapshot '{1}' of device '{0}' could not be saved.";
        internal const string RemoteSnapshotSaveException = "The snapshot '{1}' of device '{0}' could not be saved ({2}).";
        internal const string RequestFailedException = "The request '{0}' failed.";
        internal const string SDKMessageProcessingException = "Error processing a message of the device SDK.";
        /// <summary>
        /// Unlike the device-first templates, {0} is the request and {1} its target; the next
        /// template uses the same order.
        /// </summary>
        internal const string SDKRequestExecutionException = "The request {0} to '{1}' failed.";
        internal const string SDKRequestInvalidException = "The request {0} to '{1}' cannot be made now.";
        /// <summary>
        /// The first two arguments are printed joined by a colon, and the error comes third.
        /// </summary>
        internal const string SDKResponseCodeException = "Device '{0}:{1}' answered with the error {2}.";
        /// <summary>
        /// {2} comes before {1} in the text, so the received count is the third argument and the
        /// expected size the second.
        /// </summary>
        internal const string SDKResponseInvalidException = "Invalid response from '{0}': {2} of {1} bytes received.";
        internal const string SensorFormLoadException = "The sensor settings could not be loaded.";
        internal const string StreamRecordingFileHeaderCreationException = "The header of the recording file of device '{0}' could not be created.";
        internal const string TalkHandlerDisposeException = "TalkHandler disposing exception while talking to device '{0}'.";
        internal const string TalkHandlerException = "TalkHandler exception while talking to device '{0}'.";
        internal const string TalkHandlerInitException = "TalkHandler initialization exception while talking to device '{0}'.";
        /// <summary>
        /// Unlike the other TalkHandler texts, {0} here is the total byte count and {1} the sent
        /// count, not a device.
        /// </summary>
        internal const string TalkHandlerSendException = "Only {1} of {0} bytes of sound were sent.";
        internal const string TmpFileStreamCloseException = "The temporary file '{0}' of {1} could not be closed.";
        /// <summary>
        /// Same argument order as the file-saving templates above: the device first, then the file
        /// name.
        /// </summary>
        internal const string WritedFileRegistrationException = "The file '{1}' of device '{0}' could not be registered.";
    }
}
