/*
 * Message texts for a missing key file and for an unreadable list of licensed cameras.
 */
namespace Peldatro.XFire
{
    internal static class ErrorMessages
    {
        internal const string KeyFileNotFoundException = "The key file is not found.";
        internal const string GetAvailableCameraListException = "The list of licensed cameras could not be read from the key file.";
    }
}
