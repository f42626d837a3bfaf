using System;
using System.Runtime.Serialization;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Provides a class to manage all BaseData framework exception.
    /// </summary>
    [Serializable]
    public class CultureChangeException : DifferentPublishException
    {
        /// <summary>
        /// Creates a new CultureChangeException
        /// </summary>
        /// <param name="culture">Bad culture</param>
        public CultureChangeException(string culture)
            : base(string.Format(ErrorMessages.CultureChangeException, culture))
        { 
            // Marked forserviceonly so the culture error is published for service use only.
            publishVariant = PublishVariants.forserviceonly;
        }

        /// <summary>
        /// Creates a new CultureChangeException
        /// </summary>
        /// <param name="culture">Bad culture</param>
        /// <param name="inner">Wrapped exception</param>
        public CultureChangeException(string culture, Exception inner)
            : base(string.Format(ErrorMessages.CultureChangeException, culture), inner) 
        {
            // The same publish variant as the single-argument constructor, so wrapping an inner
            // exception does not change how the error is published.
            publishVariant = PublishVariants.forserviceonly;
        }
        
        /// <summary>
        /// Creates a new CultureChangeException
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected CultureChangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
