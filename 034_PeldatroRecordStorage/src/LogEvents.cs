/*
 * Defines log entries for starting and stopping auto-clean and lost-file registration and for
 * finished clean runs. Each class only formats a LogEventMessages resource string with its
 * arguments and passes the text to the Event base with EventType.EVENT_CRITICAL_INFO and an empty
 * third argument.
 */
using Peldatro.ApplicationLog;

namespace Peldatro.RecordStorage
{
    public class AutoCleanRunEvent : Event
    {
        /// <summary>
        /// The clean type is turned into text by SmallHelpMethods.TransformAutoCleanType before it
        /// is placed in the message.
        /// </summary>
        public AutoCleanRunEvent(string folder, AutoCleanType cleanType)
            : base(string.Format(LogEventMessages.AutoCleanRunEvent,
                    folder,
                    SmallHelpMethods.TransformAutoCleanType(cleanType)),
                    EventType.EVENT_CRITICAL_INFO, "")
        {

        }
    }


    public class AutoCleanStopEvent : Event
    {
        public AutoCleanStopEvent(string folder, AutoCleanType cleanType)
            : base(string.Format(LogEventMessages.AutoCleanStopEvent,
                    folder,
                    SmallHelpMethods.TransformAutoCleanType(cleanType)),
                    EventType.EVENT_CRITICAL_INFO, "")
        {

        }
    }



    public class RegisterLostFilesRunEvent : Event
    {
        public RegisterLostFilesRunEvent(string folder)
            : base(string.Format(LogEventMessages.RegisterLostFilesRunEvent,
                    folder),
                    EventType.EVENT_CRITICAL_INFO, "")
        {

        }
    }


    public class RegisterLostFilesStopEvent : Event
    {
        public RegisterLostFilesStopEvent(string folder)
            : base(string.Format(LogEventMessages.RegisterLostFilesStopEvent,
                    folder),
                    EventType.EVENT_CRITICAL_INFO, "")
        {

        }
    }


    public class CleanEvent : Event
    {
        public CleanEvent(string folder, int filesDeleted)
            : base(string.Format(LogEventMessages.CleanEvent,
                    folder,
                    filesDeleted),
                    EventType.EVENT_CRITICAL_INFO, "")
        {

        }


        /// <summary>
        /// The size is given in bytes and logged in whole megabytes, since integer division
        /// truncates twice: 5,500,000 / 1024 = 5371, then 5371 / 1024 = 5.
        /// </summary>
        public CleanEvent(string folder, int filesDeleted, long size)
            : base(string.Format(LogEventMessages.CleanEventWithSize,
                    folder,
                    filesDeleted,
                    size / 1024 / 1024),
                    EventType.EVENT_CRITICAL_INFO, "")
        {

        }
    }
}
