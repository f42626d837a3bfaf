/*
 * Carries a fixed ErrorMessages text with no format arguments, optionally chaining an inner
 * exception, and is marked WithoutPublish like the other exceptions.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DirectShow
{
    [Serializable]
    public class GraphParaliticIleusException : DifferentPublishException
    {
        public GraphParaliticIleusException()
            : base(ErrorMessages.GraphParaliticIleusException)
        {
            publishVariant = PublishVariants.WithoutPublish;
        }

        public GraphParaliticIleusException(Exception inner)
            : base(ErrorMessages.GraphParaliticIleusException, inner)
        {
            publishVariant = PublishVariants.WithoutPublish;
        }

        /// <summary>
        /// Deserialization path; unlike the public constructors it does not assign publishVariant.
        /// </summary>
        protected GraphParaliticIleusException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
