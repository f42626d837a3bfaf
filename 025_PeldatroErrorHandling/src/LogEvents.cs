/*
 * Events for the application log about archiving and cleaning the error log. Each event builds its
 * text from a Messages resource and passes it to the Event base with EventType.Error and an empty
 * third argument.
 */
using System;
using Peldatro.ApplicationLog;

namespace Peldatro.ErrorHandling
{
    class LogEvents
    {
        public class ErrorLogArchivationEvent : Event
        {
            /// <summary>
            /// When succeeded is true, the success text is used. fileName fills the format slot.
            /// </summary>
            public ErrorLogArchivationEvent(string fileName, bool succeeded)
                : base(String.Format(succeeded ? Messages.SuccessfulArchivation : Messages.ArchivationError, fileName), EventType.Error, "")
            {
            }
        }

        /// <summary>
        /// Chooses the success or failure text based on succeeded, and fills the format slot with
        /// fileName.
        /// </summary>
        public class ErrorLogArchiveCleanEvent : Event
        {
            public ErrorLogArchiveCleanEvent(string fileName,bool succeeded)
                : base(String.Format(succeeded ? Messages.SuccessfulArchiveClean : Messages.ArchiveCleanError, fileName), EventType.Error, "")
            {
            }
        }

        /// <summary>
        /// The text is the fixed ArchiveCleanErrUnkn resource.
        /// </summary>
        public class ErrorLogArchiveCleanErrorEvent : Event
        {
            public ErrorLogArchiveCleanErrorEvent(bool succeeded)
                : base(Messages.ArchiveCleanErrUnkn, EventType.Error, "")
            {
            }
        }

        /// <summary>
        /// The text comes from the ErrorLogArchivationErrorMessage resource.
        /// </summary>
        public class ErrorLogArchivationError : Event
        {
            public ErrorLogArchivationError(String errorText)
                : base(string.Format(Messages.ErrorLogArchivationErrorMessage), EventType.Error, "")
            {
            }
        }
    }
}
