/*
 * Exception for failures while handling a shortcut event. It formats the key into the
 * ErrorMessages.ShorticutEventProcessingException text. Overloads take the key as ShorticutKeys or
 * as a string, with or without an inner exception. Every public constructor sets publishVariant to
 * PublishVariants.forserviceonly.
 */
using System;
using System.Runtime.Serialization;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Provides a class to manage all BaseData framework exception.
    /// </summary>
    [Serializable]
    public class ShorticutEventProcessingException : DifferentPublishException
    {
        public ShorticutEventProcessingException(ShorticutKeys sKey) : 
            base(string.Format(ErrorMessages.ShorticutEventProcessingException, sKey)) 
        {
            publishVariant = PublishVariants.forserviceonly;
        }

        public ShorticutEventProcessingException(ShorticutKeys sKey, Exception inner): 
            base(string.Format(ErrorMessages.ShorticutEventProcessingException, sKey), inner)
        {
            publishVariant = PublishVariants.forserviceonly;
        }

        public ShorticutEventProcessingException(string sKey) : 
            base(string.Format(ErrorMessages.ShorticutEventProcessingException, sKey)) {
            publishVariant = PublishVariants.forserviceonly;
        }

        public ShorticutEventProcessingException(string sKey, Exception inner): 
            base(string.Format(ErrorMessages.ShorticutEventProcessingException, sKey), inner)
        {
            publishVariant = PublishVariants.forserviceonly;
        }

        /// <summary>
        /// Rebuilds a serialized instance from SerializationInfo, as a [Serializable] exception
        /// needs, and does not set publishVariant itself.
        /// </summary>
        protected ShorticutEventProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
