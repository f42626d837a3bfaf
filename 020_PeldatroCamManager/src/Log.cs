namespace Peldatro.CamManager
{
    /// <summary>
    /// The manager's own log: a line goes to the log4net logger of its category.
    /// </summary>
    internal static class Log
    {
        public enum EventType { ftInfo }

        public enum Categories { CamManager }

        public static void Write(EventType type, Categories category, string message)
        {
            log4net.LogManager.GetLogger(category.ToString()).Info(message);
        }
    }
}
