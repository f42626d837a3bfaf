/*
 * Holds readable names of the SQL connection settings as internal constants for this assembly.
 */
namespace Peldatro.CamManager
{
    internal static class Messages
    {
        internal const string SQLServer = "SQL server";
        internal const string SQLDbName = "database name";
        internal const string SQLLogin = "SQL login";
        internal const string SQLPassword = "SQL password";
    }
}
