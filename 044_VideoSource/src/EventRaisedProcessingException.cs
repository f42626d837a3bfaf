using System;
using System.Runtime.Serialization;
using Peldatro.ApplicationLog;
using Peldatro.DifferentPublishExceptions;

namespace VideoSource
{
    /// <summary>
    /// A handler of AppEvents.AppEventOccur failed on an event; the event's name and text go
    /// into the message.
    /// </summary>
    [Serializable]
    public class EventRaisedProcessingException : DifferentPublishException
    {
        public EventRaisedProcessingException(IAMAppEvent appEvent, Exception inner)
            : base(string.Format("Processing of the event {0} ({1}) failed.",
                appEvent != null ? appEvent.Name : "", appEvent != null ? appEvent.Message : ""), inner)
        { }

        protected EventRaisedProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
