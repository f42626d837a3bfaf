using System;
using System.Runtime.Serialization;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Provides a class to manage all BaseData framework exception.
    /// </summary>
    [Serializable]
    public class FiledGetCultureException : DifferentPublishException
    {
        /// <summary>
        /// Creates a new Filed get Culture Exception
        /// </summary>
        public FiledGetCultureException() : base(ErrorMessages.FiledGetCultureException)
        {
            // All constructors set forserviceonly. The AppCulture getter throws this exception and
            // then catches and publishes it itself.
            publishVariant = PublishVariants.forserviceonly;
        }

        /// <summary>
        /// Creates a new Filed get Culture Exception
        /// </summary>
        /// <param name="inner">Wrapped exception</param>
        public FiledGetCultureException(Exception inner): base(ErrorMessages.FiledGetCultureException, inner)
        {
            publishVariant = PublishVariants.forserviceonly;
        }
        
        /// <summary>
        /// Creates a new Filed get Culture Exception
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected FiledGetCultureException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
