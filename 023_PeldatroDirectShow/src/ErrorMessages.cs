/*
 * Message texts for DirectShow graph errors. FrameQueueLimitException takes three format
 * arguments: the queue kind, its owner and the limit. GraphObjectReleaseException takes one.
 */
namespace Peldatro.DirectShow
{
    internal static class ErrorMessages
    {
        internal const string FrameQueueLimitException = "The {0} frame queue of {1} has exceeded its limit of {2} frames.";
        internal const string GraphObjectReleaseException = "The DirectShow graph objects could not be released: {0}.";
        internal const string GraphParaliticIleusException = "The DirectShow graph has stopped passing frames.";
    }
}
