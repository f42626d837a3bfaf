/*
 * Keeps the player's user-facing texts as string constants, error texts in one class and other
 * messages in another. Braced numbers such as {0} are composite-format items, so a text that has
 * them must be formatted with at least as many arguments as its highest index plus one.
 */
namespace Peldatro.Player
{
    /// <summary>
    /// Texts of the player's failures; most name the camera in {0}, and those without items can be
    /// shown as they stand.
    /// </summary>
    internal static class ErrorMessages
    {
        internal const string TitlePixFormatIsNotSupport = "The on-screen text cannot be drawn into a frame of pixel format {0}.";
        internal const string VideoPlayerDisposeException = "The video player of camera {0} could not be closed.";
        internal const string VideoPlayerInitException = "The video player of camera {0} could not be created.";
        internal const string VideoPlayerManagementException = "The video player could not carry out the command.";
        internal const string VideoPlayerParamsSettingException = "The video player parameters could not be set: {0}.";
        internal const string VideoPlayerStartException = "The video player of camera {0} could not be started.";
        /// <summary>
        /// Five items, {0} to {4}: formatting it with fewer than five arguments throws a
        /// FormatException instead of giving the text.
        /// </summary>
        internal const string SetDisplayedAreaException = "The displayed area {0} could not be set (panel {1}, resolution {2}, overlay {3}, scale {4}).";
        internal const string VideoFramePlayException = "A video frame of camera {0} could not be shown.";
        internal const string AudioFramePlayException = "An audio frame of camera {0} could not be played.";
        internal const string VideoFrameIncomingException = "A video frame of camera {0} could not be queued.";
        internal const string AudioFrameIncomingException = "An audio frame of camera {0} could not be queued.";
        internal const string DeviceVideoFrameDecodingException = "A video frame of camera {0} could not be decoded.";
        internal const string InputVideoQueueClearException = "The queue of incoming video frames could not be cleared.";
        internal const string InputAudioQueueClearException = "The queue of incoming audio frames could not be cleared.";
        internal const string OSDShowException = "The on-screen text could not be drawn.";
        internal const string CriticalErrorProcessingException = "A handler of the player's critical error failed.";
        internal const string PlayerEndDisposingProcessingException = "A handler of the player's end of disposing failed.";
        /// <summary>
        /// {0} stands between "could not" and "its window", so the argument has to read as a verb
        /// there.
        /// </summary>
        internal const string ParentControlInvokeException = "The video player could not {0} its window.";
        internal const string UnknownStreamVideoResolutionException = "The video resolution of camera {0} is unknown.";
        /// <summary>
        /// No format items: a literal brace would have to be doubled if this text were ever passed
        /// through formatting.
        /// </summary>
        internal const string MainFormHandleMissingException = "No window is there for the sound output.";
        internal const string AudioPlayerInitException = "The sound output could not be created.";
    }

    /// <summary>
    /// Texts that are not errors.
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// {0} takes the scale value.
        /// </summary>
        internal const string Scale = "Scale: {0}";
    }
}
