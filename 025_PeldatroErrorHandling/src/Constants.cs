/*
 * Holds two shared integer limits as compile-time constants.
 */
namespace Peldatro.ErrorHandling
{
    public class Constants
    {
        public const int maxLogSize = 204800;
        public const int maxOldLogs = 10;
    }
}
